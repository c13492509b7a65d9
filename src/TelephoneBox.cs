using UnityEngine;

/// <summary>
/// The phone in the booth: interacting plays the rhythm pattern.
/// </summary>
public class TelephoneBox : MonoBehaviour, IInteractable
{
    [SerializeField] private RhythmPuzzleController controller;

    public void BindController(RhythmPuzzleController rhythm)
    {
        controller = rhythm;
    }

    public void Interact(InteractionController interactor)
    {
        controller.PlayPattern();
    }
}
