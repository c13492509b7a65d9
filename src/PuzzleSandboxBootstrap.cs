/*
 * On Start, marks the chosen puzzles cleared in the global registry, then moves the story to a
 * starting node.
 */
using UnityEngine;

/// <summary>
/// Test-only helper: marks puzzles cleared and jumps the story to a sandbox node.
/// </summary>
public class PuzzleSandboxBootstrap : MonoBehaviour
{
    [SerializeField] private bool startAtShrine = true;
    [SerializeField] private bool markRhythmCleared = true;
    [SerializeField] private bool markReverseVoiceCleared = true;
    [SerializeField] private bool startAtReverseVoiceAlley;

    private void Start()
    {
        // Without a GameManager nothing is marked or moved.
        if (GameManager.Instance == null) return;

        if (markRhythmCleared)
            GameManager.Instance.Puzzles.MarkCleared("rhythm_01");

        if (markReverseVoiceCleared)
            GameManager.Instance.Puzzles.MarkCleared("reverse_voice_01");

        var story = GameManager.Instance.Story;
        // Puzzles are still marked when there is no story to move.
        if (story == null) return;

        // startAtShrine wins over startAtReverseVoiceAlley; with both off the story stays where it
        // is.
        if (startAtShrine)
        {
            story.JumpToNode("shrine");
            return;
        }

        if (startAtReverseVoiceAlley)
            story.JumpToNode("reverse_voice_alley");
    }
}
