/*
 * Holds the latest subtitle text and mirrors it onto StoryCanvasController.Active, skipping the
 * display call when no canvas is active.
 */
using UnityEngine;

public class SubtitleUI : MonoBehaviour
{
    private string currentText = string.Empty;

    public void SetText(string text)
    {
        // Null input is stored as empty, so CurrentText never returns null.
        currentText = text ?? string.Empty;
        StoryCanvasController.Active?.ShowDialogue(currentText, 0f);
    }

    public void Clear()
    {
        currentText = string.Empty;
        StoryCanvasController.Active?.HideDialogue();
    }

    public string CurrentText => currentText;
}
