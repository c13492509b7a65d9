using UnityEngine;

/// <summary>
/// reverse_voice_01: a voice calls from voiceDirection and the way on lies in correctDirection.
/// Sits on ReverseVoiceAreaRoot, which the story shows only in the alley phase.
/// </summary>
[DisallowMultipleComponent]
public class ReverseVoicePuzzleController : MonoBehaviour
{
    private const string VoiceCueId = "shrine_voice";
    private const string WarningCueId = "interaction_fail";

    [SerializeField] private float voiceDistance = 8f;

    private ReverseVoicePuzzleData data;

    public bool IsCleared =>
        data != null && GameManager.Instance != null &&
        GameManager.Instance.Puzzles.IsCleared(data.id);

    public string CorrectDirection => data?.correctDirection;

    private bool IsActive => data != null && ReverseVoiceGameplayGate.IsReverseVoiceGameplayActive() && !IsCleared;

    private void Awake()
    {
        data = JsonLoader.LoadJson<ReverseVoicePuzzleData>("Puzzle/reverse_voice_01.json");
        if (data == null)
            Debug.LogError("[ReverseVoicePuzzleController] Failed to load reverse_voice_01.json");
    }

    private void OnEnable()
    {
        // The area is shown when the story reaches the alley, and the voice starts then.
        if (IsActive)
            PlayVoice();
    }

    public ReverseVoiceResult SubmitDirection(string direction)
    {
        if (data == null || !ReverseVoiceGameplayGate.IsReverseVoiceGameplayActive())
            return ReverseVoiceResult.Inactive;
        if (IsCleared)
            return ReverseVoiceResult.AlreadyCleared;
        if (direction != data.correctDirection)
            return ReverseVoiceResult.WrongDirection;

        GameManager.Instance.Puzzles.MarkCleared(data.id);
        StoryCanvasController.MarkMemoCompleted(3);
        Debug.Log("[ReverseVoicePuzzleController] reverse_voice_01 cleared");
        return ReverseVoiceResult.Success;
    }

    /// <summary>
    /// A wrong path was entered: true, with the warning cue, only while the puzzle is live.
    /// </summary>
    public bool TryTrigger()
    {
        if (!IsActive)
            return false;

        AudioCueLibrary.Instance?.PlayOneShot(WarningCueId, transform.position);
        return true;
    }

    public void ResetPuzzle()
    {
        PlayVoice();
    }

    /// <summary>
    /// The voice sounds to the left or right of the alley start, where a reset puts the player.
    /// </summary>
    private void PlayVoice()
    {
        Transform origin = TownAlleyStartPointLocator.Find();
        if (origin == null)
            origin = transform;

        Vector3 side = data.voiceDirection == "LEFT" ? -origin.right : origin.right;
        AudioCueLibrary.Instance?.PlayOneShot(VoiceCueId, origin.position + side * voiceDistance);
    }
}
