using System;

/// <summary>
/// Data shapes for puzzle JSON files.
/// </summary>
[Serializable]
public class RhythmPuzzleData
{
    public string id;
    public int[] pattern;
}

/// <summary>
/// Directions are plain strings; PuzzleSuccessTrigger falls back to "LEFT" when the correct
/// direction is empty.
/// </summary>
[Serializable]
public class ReverseVoicePuzzleData
{
    public string id;
    public string voiceDirection;
    public string correctDirection;
}
