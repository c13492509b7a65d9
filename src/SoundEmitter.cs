using UnityEngine;

/// <summary>
/// A looping cue on this object's AudioSource whose volume SoundTracker sets from the player's
/// distance while the emitter is enabled.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class SoundEmitter : MonoBehaviour
{
    [SerializeField] private string cueId = string.Empty;
    [SerializeField, Min(0f)] private float minDistance = 1f;
    [SerializeField, Min(0f)] private float maxDistance = 20f;
    [SerializeField, Range(0f, 1f)] private float trackedVolumeFloor = 0.25f;
    [SerializeField, Range(0f, 1f)] private float trackedVolumeCeiling = 0.7f;

    private AudioSource source;

    // Looked up on first use: other components may call in from their Awake before this one's.
    public AudioSource Source
    {
        get
        {
            if (source == null) source = GetComponent<AudioSource>();
            return source;
        }
    }

    public float MinDistance => minDistance;

    public float MaxDistance => maxDistance;

    public float TrackedVolumeFloor => trackedVolumeFloor;

    public float TrackedVolumeCeiling => trackedVolumeCeiling;

    private void OnEnable()
    {
        SoundTracker.Instance?.Register(this);
    }

    private void OnDisable()
    {
        SoundTracker.Instance?.Unregister(this);
    }

    public void SetCue(string id)
    {
        cueId = id;
    }

    public void Play()
    {
        // Story refreshes call Play on every node change; a playing loop is not restarted.
        if (Source.isPlaying) return;

        AudioCueLibrary.Instance?.ApplyCueToSource(Source, cueId);
        Source.loop = true;
        Source.Play();
    }

    public void Stop()
    {
        Source.Stop();
    }

    /// <summary>
    /// The tracked volume is scaled by the cue's volume and the SFX setting.
    /// </summary>
    public void SetTrackedVolume(float volume)
    {
        AudioCueLibrary library = AudioCueLibrary.Instance;
        Source.volume = library != null ? library.ComputeSfxVolume(cueId, volume) : volume;
    }

    /// <summary>
    /// A bell is heard faintly from across the alley and clearly up close.
    /// </summary>
    public void ApplyBellPresenceProfile()
    {
        ApplyProfile(1.5f, 18f, 0.05f, 0.8f);
    }

    /// <summary>
    /// The guide footsteps fade to silence away from the checkpoint and are full near it.
    /// </summary>
    public void ApplyCheckpointGuideProfile()
    {
        ApplyProfile(2f, 30f, 0f, 1f);
    }

    private void ApplyProfile(float min, float max, float floor, float ceiling)
    {
        minDistance = min;
        maxDistance = max;
        trackedVolumeFloor = floor;
        trackedVolumeCeiling = ceiling;
    }
}
