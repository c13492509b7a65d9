using UnityEngine;

/// <summary>
/// Guaranteed exit: if the player enters the trigger while the reverse-voice
/// puzzle has not yet been solved, submit its correct direction (LEFT as
/// fallback) and resume the story. No-op once the puzzle is cleared.
/// </summary>
public class PuzzleSuccessTrigger : MonoBehaviour
{
    [SerializeField] private ReverseVoicePuzzleController voiceController;
    [SerializeField] private StoryPlayer storyPlayer;
    private bool triggered;

    public void BindVoiceController(ReverseVoicePuzzleController controller)
    {
        voiceController = controller;
    }

    private void Awake()
    {
        EnsureReferences();
    }

    private void EnsureReferences()
    {
        if (storyPlayer == null && GameManager.Instance != null)
            storyPlayer = GameManager.Instance.StoryPlayer;

        if (voiceController == null)
            voiceController = UnityEngine.Object.FindFirstObjectByType<ReverseVoicePuzzleController>(FindObjectsInactive.Include);
    }

    private void OnTriggerEnter(Collider other)
    {
        // The flag is set only after a success or a detected clear, so a failed submission lets
        // the next entry try again.
        if (triggered || !other.CompareTag("Player")) return;

        EnsureReferences();
        if (voiceController == null) return;

        // An already cleared puzzle disarms the trigger without advancing the story a second time.
        if (voiceController.IsCleared)
        {
            triggered = true;
            return;
        }

        // Submit the puzzle's correct direction, falling back to LEFT.
        string answer = voiceController.CorrectDirection;
        if (string.IsNullOrEmpty(answer)) answer = "LEFT";

        // A non-success result leaves the story paused and no cue plays.
        if (voiceController.SubmitDirection(answer) != ReverseVoiceResult.Success)
            return;

        triggered = true;
        AudioCueLibrary.Instance?.PlayOneShot("puzzle_success", other.transform.position);
        storyPlayer?.TryAdvance();
    }
}

/// <summary>
/// Decides whether reverse-voice gameplay is currently active, based on the
/// active scene, the current story node and whether rhythm_01 is cleared.
/// </summary>
public static class ReverseVoiceGameplayGate
{
    private const string RhythmPuzzleId = "rhythm_01";

    /// <summary>
    /// With no story loaded, gameplay counts as active so that the puzzle is not locked out.
    /// </summary>
    public static bool IsReverseVoiceGameplayActive()
    {
        var game = GameManager.Instance;
        var story = game?.StoryPlayer?.Story;
        if (story == null) return true;

        string activeNodeId = story.CurrentNodeId;

        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game_TownPuzzle")
        {
            // Inactive until rhythm_01 has been cleared.
            if (game.Puzzles != null && !game.Puzzles.IsCleared(RhythmPuzzleId))
                return false;
            return StoryNodePhase.IsPhase(activeNodeId, "reverse_voice_alley");
        }

        // In other scenes the shrine phase also counts as active, and the rhythm_01 requirement
        // does not apply there.
        return StoryNodePhase.IsPhase(activeNodeId, "reverse_voice_alley") ||
               StoryNodePhase.IsPhase(activeNodeId, "shrine");
    }
}
