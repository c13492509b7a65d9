using UnityEngine;

/// <summary>
/// Game_Room's ending cutscene: ending music, the cassette's rear footsteps and the memo ending
/// reveal, then the end of the demo.
/// </summary>
[DisallowMultipleComponent]
public class RoomCutsceneController : MonoBehaviour
{
    private bool started;

    public bool BeginEndingSequence(EndingController ending)
    {
        StoryCanvasController canvas = StoryCanvasController.Active;
        if (started || canvas == null) return false;

        started = true;
        GameManager.Instance?.StoryPlayer?.SetPresentationLocked(true);
        GameBgmController.Instance?.PlayEndingBgmForCutscene();
        ending.PlayFinalFootstep();
        canvas.PlayEndingReveal(ending.NotifyFinishedFromRoomCutscene);
        return true;
    }
}
