using System;
using UnityEngine;

/// <summary>
/// One cue as deserialized from the cue data; the shown code reads only its loop flag, the rest is
/// consumed by the cue library.
/// </summary>
[Serializable]
public class AudioCueEntry
{
    public string id;
    public string folder;
    public string clip;
    public bool loop;
    public bool spatial;
    public float volume;
    public string note;
}

[Serializable]
public class AudioCuesData
{
    public AudioCueEntry[] cues;
}
