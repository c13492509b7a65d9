/*
 * An interactable lamp that hands its number to the rhythm controller when used, and plays a fail
 * cue at its position when PressLamp returns false.
 */
using UnityEngine;
using Game.Player;

namespace Game.Puzzle
{
    /// <summary>
    /// A numbered street lamp of the rhythm puzzle.
    /// </summary>
    public class StreetLamp : MonoBehaviour, IInteractable, IInteractionPrompt
    {
        [SerializeField] private int lampNumber = 1;
        [SerializeField] private RhythmPuzzleController controller;

        public string PromptText => "[E] 가로등을 작동시킨다";

        public void BindController(RhythmPuzzleController rhythm)
        {
            controller = rhythm;
        }

        public void Interact(InteractionController interactor)
        {
            // The controller must already be set, either by the field or through BindController.
            if (!controller.PressLamp(lampNumber))
                AudioCueLibrary.Instance?.PlayOneShot("interaction_fail", transform.position);
        }
    }
}
