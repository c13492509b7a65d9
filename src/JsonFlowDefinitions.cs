/*
 * Serializable data classes that mirror the JSON files for the story chain, dialogue lines, notes,
 * hints and presentation entries. Each wrapper class holds a single array, so one JSON root object
 * deserializes into it. StoryManager uses StoryFlowData, indexing nodes by id and following their
 * next links.
 */
using System;

[Serializable]
public class StoryFlowData
{
    public StoryNodeData[] nodes;
}

[Serializable]
public class StoryNodeData
{
    public string id;
    /// <summary>
    /// Id of the following node; StoryManager follows it only when that id is among the loaded
    /// nodes.
    /// </summary>
    public string next;
    /// <summary>
    /// When non-empty, PuzzleManager must report this puzzle cleared before TryAdvance leaves the
    /// node.
    /// </summary>
    public string requirePuzzle;
}

[Serializable]
public class DialoguesData
{
    public DialogueData[] dialogues;
}

[Serializable]
public class DialogueData
{
    public string id;
    // 다중 언어 확장을 위한 ko/en/ja 필드.
    public string text;
    public string ko;
    public string en;
    public string ja;
    public string next;
    public float duration;
    public float delay;
    public float advanceDelay;
    public bool autoAdvance;
}

[Serializable]
public class NotesData
{
    public NoteEntry[] notes;
}

[Serializable]
public class NoteEntry
{
    public string id;
    public string title;
    public string content;
    public string unlockNode;
}

[Serializable]
public class HintsData
{
    public HintEntry[] hints;
}

[Serializable]
public class HintEntry
{
    public string id;
    public string content;
    public string ko;
    public string en;
    public string ja;
    public string unlockNode;
    public string requiresPuzzleCleared;
    public string requiresPuzzleUncleared;
    public string bellPuzzleId;
    /// <summary>
    /// Both bell bounds start at -1 rather than 0 when an instance is constructed.
    /// </summary>
    public int minBellCount = -1;
    public int maxBellCount = -1;
    public int priority;
}

[Serializable]
public class StoryPresentationData
{
    public StoryPresentationEntry[] entries;
}

[Serializable]
public class StoryPresentationEntry
{
    public string id;
    public string ko;
    public string en;
    public string ja;
    public float duration;
}
