/*
 * Keeps the set of cleared puzzle ids; null or empty ids are never stored and always read as not
 * cleared, and marking twice or clearing an unknown id changes nothing.
 */
using System.Collections.Generic;

/// <summary>
/// Global completion registry of cleared puzzle IDs.
/// </summary>
public class PuzzleManager
{
    private readonly HashSet<string> cleared = new HashSet<string>();

    public bool IsCleared(string puzzleId)
    {
        return !string.IsNullOrEmpty(puzzleId) && cleared.Contains(puzzleId);
    }

    public void MarkCleared(string puzzleId)
    {
        if (string.IsNullOrEmpty(puzzleId)) return;
        cleared.Add(puzzleId);
    }

    public void Clear(string puzzleId)
    {
        if (string.IsNullOrEmpty(puzzleId)) return;
        cleared.Remove(puzzleId);
    }
}
