using UnityEngine;
using Game.Player;

/// <summary>
/// The room's radio: at wake_up it plays the radio and moves the story on.
/// </summary>
[DisallowMultipleComponent]
public class RoomRadioStoryInteractable : MonoBehaviour, IInteractable, IInteractionPrompt
{
    private const string RadioCueId = "radio";

    // TownUIController localizes this prompt through the presentation catalog.
    public string PromptText => "[E] 라디오를 살펴본다";

    public void Interact(InteractionController interactor)
    {
        StoryPlayer player = GameManager.Instance?.StoryPlayer;
        if (player?.Story == null || player.Story.CurrentNodeId != "wake_up")
        {
            return;
        }

        AudioCueLibrary.Instance?.PlayOneShot(RadioCueId, transform.position);
        player.RequestAdvanceFromInteraction();
    }
}
