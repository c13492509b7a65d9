using System;

/// <summary>
/// Serializable shapes for sound to-do data; nothing reads them yet.
/// </summary>
[Serializable]
public class SoundTodoItem
{
    public string cueId;
    public string description;
    public string status;
    public string assignee;
}

[Serializable]
public class SoundTodoSection
{
    public string id;
    public string label;
    public SoundTodoItem[] items;
}

[Serializable]
public class SoundTodoData
{
    public SoundTodoSection[] sections;
}
