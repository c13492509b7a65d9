using UnityEngine;
using Game.Player;

namespace Game.Puzzle
{
    /// <summary>
    /// The rope at the torii where the collected bells are hung; hanging all of them clears
    /// bells_01 and moves the story on.
    /// </summary>
    public class ToriiBellRope : MonoBehaviour, IInteractable, IInteractionPrompt
    {
        [SerializeField] private BellPuzzleController controller;

        private InteractableFlashFeedback flashFeedback;

        public string PromptText => "[E] 방울을 건다";

        public void BindController(BellPuzzleController bell)
        {
            controller = bell;
        }

        private void Awake()
        {
            flashFeedback = GetComponent<InteractableFlashFeedback>();
            if (flashFeedback == null)
                flashFeedback = gameObject.AddComponent<InteractableFlashFeedback>();
        }

        public void Interact(InteractionController interactor)
        {
            if (controller.TryComplete())
            {
                GameManager.Instance?.StoryPlayer?.RequestAdvanceFromInteraction();
                return;
            }

            flashFeedback.Flash(Color.red, 0.2f);
            AudioCueLibrary.Instance?.PlayOneShot("interaction_fail", transform.position);
        }
    }
}
