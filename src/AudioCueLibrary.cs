/*
 * Keeps a scene-wide registry of audio cues read from a JSON file, mapping each cue id to its
 * settings and an AudioClip. Awake claims the singleton slot, fills cuesById and clipsById from
 * the JSON and Resources, lets inspector bindings replace clips for matching ids, then adds a 2D
 * AudioSource for UI sounds. Callers ask for clips, lengths or volumes, or play cues as world
 * one-shots, on the UI source or on an AudioSource they pass in. Every volume is the cue's own
 * volume times a caller scale times the global setting from GameAudioSettings, clamped to 0..1.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioCueLibrary : MonoBehaviour
{
    // ---- Singleton ----
    public static AudioCueLibrary Instance { get; private set; }

    [SerializeField] private CueClipBinding[] clipBindings;
    private AudioSource uiSource;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Destroy(this) removes only the duplicate component, not its GameObject, and the
            // early return leaves the registered instance's data untouched.
            Destroy(this);
            return;
        }
        Instance = this;

        // LoadCues must run before LoadClipBindings so that bindings overwrite the Resources clips
        // stored for the same id.
        LoadCues();
        LoadClipBindings();
        EnsureUiSource();
    }

    private void EnsureUiSource()
    {
        if (uiSource != null) return;

        uiSource = gameObject.AddComponent<AudioSource>();
        uiSource.playOnAwake = false;
        uiSource.spatialBlend = 0f;
        // Lets UI sounds keep playing while AudioListener.pause is set.
        uiSource.ignoreListenerPause = true;
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the slot, so a rejected duplicate being destroyed
        // does not unregister the live one.
        if (Instance == this) Instance = null;
    }
    private readonly Dictionary<string, AudioCueEntry> cuesById = new Dictionary<string, AudioCueEntry>();
    private readonly Dictionary<string, AudioClip> clipsById = new Dictionary<string, AudioClip>();

    private void LoadCues()
    {
        cuesById.Clear();
        AudioCuesData data = JsonLoader.LoadJson<AudioCuesData>("Audio/audio_cues.json");
        if (data?.cues == null)
        {
            Debug.LogError("Failed to load audio_cues.json");
            return;
        }

        foreach (AudioCueEntry entry in data.cues)
        {
            if (entry == null || string.IsNullOrEmpty(entry.id)) continue;
            // A repeated id replaces the earlier entry; a failed Resources load stores null, which
            // GetClip then returns.
            cuesById[entry.id] = entry;
            // Loaded from Resources by folder and name; LoadClipBindings then overrides bound cues.
            clipsById[entry.id] = Resources.Load<AudioClip>(entry.folder + "/" + entry.clip);
        }
    }

    private void LoadClipBindings()
    {
        if (clipBindings == null) return;

        foreach (CueClipBinding binding in clipBindings)
        {
            // A binding may add an id that the JSON lacks, so GetClip can find a clip for which
            // TryGetCue fails.
            if (binding == null || string.IsNullOrEmpty(binding.id) || binding.clip == null) continue;
            clipsById[binding.id] = binding.clip;
        }
    }

    public bool TryGetCue(string cueId, out AudioCueEntry entry)
    {
        entry = null;
        return !string.IsNullOrEmpty(cueId) && cuesById.TryGetValue(cueId, out entry);
    }

    public AudioClip GetClip(string cueId)
    {
        return !string.IsNullOrEmpty(cueId) && clipsById.TryGetValue(cueId, out AudioClip clip) ? clip : null;
    }

    public AudioClip FindClipByAssetName(string assetName)
    {
        if (string.IsNullOrWhiteSpace(assetName)) return null;

        // Bindings are searched first and case-insensitively, so a bound clip wins over a
        // Resources clip with the same name.
        if (clipBindings != null)
        {
            foreach (CueClipBinding binding in clipBindings)
            {
                if (binding?.clip != null &&
                    string.Equals(binding.clip.name, assetName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return binding.clip;
                }
            }
        }

        foreach (AudioClip clip in clipsById.Values)
        {
            if (clip != null &&
                string.Equals(clip.name, assetName, System.StringComparison.OrdinalIgnoreCase))
            {
                return clip;
            }
        }

        return null;
    }

    public float GetClipLength(string cueId)
    {
        AudioClip clip = GetClip(cueId);
        return clip != null ? clip.length : 0f;
    }

    public float GetCueVolumeMultiplier(string cueId)
    {
        // A missing cue or a volume of zero or less yields 1; a volume of 0.5 yields 0.5.
        return TryGetCue(cueId, out AudioCueEntry entry) && entry.volume > 0f
            ? entry.volume
            : 1f;
    }

    public float ComputeSfxVolume(string cueId, float dynamicScale = 1f)
    {
        // Example: cue volume 0.8, dynamicScale 2 and SFX setting 0.75 give 1.2, which is clamped
        // to 1.
        return Mathf.Clamp01(GetCueVolumeMultiplier(cueId) * dynamicScale * GameAudioSettings.GetSfxVolume());
    }

    public float ComputeBgmVolume(string cueId, float extraScale = 1f)
    {
        return Mathf.Clamp01(GetCueVolumeMultiplier(cueId) * extraScale * GameAudioSettings.GetBgmVolume());
    }

    public void ApplyCueToSource(AudioSource source, string cueId, bool playImmediately = false)
    {
        if (source == null || string.IsNullOrEmpty(cueId)) return;

        AudioClip clip = GetClip(cueId);
        if (clip == null)
        {
            Debug.LogWarning($"[AudioCueLibrary] Missing clip for cue: {cueId}");
            return;
        }

        source.clip = clip;

        // For a cue known only through a binding, the clip is set but the source keeps its
        // existing loop, spatialBlend and volume.
        if (TryGetCue(cueId, out AudioCueEntry entry))
        {
            source.loop = entry.loop;
            source.spatialBlend = entry.spatial ? 1f : 0f;
            source.volume = ComputeSfxVolume(cueId);
        }

        if (playImmediately)
            source.Play();
    }

    public void PlayOneShot(string cueId, Vector3 position)
    {
        AudioClip clip = GetClip(cueId);
        if (clip == null)
        {
            Debug.LogWarning($"[AudioCueLibrary] Missing clip for cue: {cueId}");
            return;
        }

        // A binding-only cue plays at the plain global SFX volume at the given position, without
        // any cue or caller scaling.
        if (!cuesById.TryGetValue(cueId, out AudioCueEntry entry))
        {
            AudioSource.PlayClipAtPoint(clip, position, GameAudioSettings.GetSfxVolume());
            return;
        }

        float volume = ComputeSfxVolume(cueId);

        if (entry.spatial)
        {
            AudioSource.PlayClipAtPoint(clip, position, volume);
            return;
        }

        // Non-spatial cues are placed at the main camera rather than at the given position;
        // without a main camera they fall back to that position.
        Vector3 listenerPos = Camera.main != null ? Camera.main.transform.position : position;
        AudioSource.PlayClipAtPoint(clip, listenerPos, volume);
    }

    public void PlayUiOneShot(string cueId, float startOffsetSeconds = 0f, float volumeMultiplier = 1f)
    {
        AudioClip clip = GetClip(cueId);
        if (clip == null)
        {
            Debug.LogWarning($"[AudioCueLibrary] Missing clip for cue: {cueId}");
            return;
        }

        EnsureUiSource();
        // A negative multiplier is raised to 0 and so silences the sound.
        float volume = ComputeSfxVolume(cueId, Mathf.Max(0f, volumeMultiplier));

        // Playing from an offset replaces whatever the UI source was playing, while PlayOneShot
        // layers the sound over it.
        if (startOffsetSeconds > 0f)
        {
            uiSource.clip = clip;
            uiSource.loop = false;
            uiSource.volume = volume;
            // Keeps the start time inside the clip; a 2 s clip with an offset of 5 starts at 1.99
            // s.
            uiSource.time = Mathf.Clamp(startOffsetSeconds, 0f, Mathf.Max(0f, clip.length - 0.01f));
            uiSource.Play();
        }
        else
        {
            uiSource.PlayOneShot(clip, volume);
        }
    }

    /// <summary>
    /// Serializable so that Unity can show and save the clipBindings array in the inspector.
    /// </summary>
    [System.Serializable]
    public class CueClipBinding
    {
        public string id;
        public AudioClip clip;
    }
}
