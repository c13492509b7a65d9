using System;
using UnityEngine;

/// <summary>
/// One cue of Audio/audio_cues.json; the cue library reads all of it, other components only its loop
/// flag.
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
