using UnityEngine;

/// <summary>
/// A looping lure voice on a wrong-path trigger's LureSound, using the AudioSource beside it.
/// ReverseVoiceLureDirector turns it on and off.
/// </summary>
public class ReverseVoiceLureEmitter : MonoBehaviour
{
    [SerializeField] private string cueId;
    [SerializeField] private float minDistance;
    [SerializeField] private float maxDistance;

    public string CueId => cueId;

    public void Configure(string cue, float min, float max)
    {
        cueId = cue;
        minDistance = min;
        maxDistance = max;
    }

    public void Play()
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source.isPlaying)
            return;

        AudioCueLibrary.Instance?.ApplyCueToSource(source, cueId);
        source.loop = true;
        source.spatialBlend = 1f;
        source.minDistance = minDistance;
        source.maxDistance = maxDistance;
        source.Play();
    }

    public void Stop()
    {
        GetComponent<AudioSource>().Stop();
    }
}
