/*
 * Starts the title music once, in Start. ResolveClip prefers the cue library's title_bgm clip and
 * its loop flag, and otherwise uses the clip assigned in the inspector. ApplyVolume runs again
 * whenever the settings report a volume change.
 */
using UnityEngine;

/// <summary>
/// Title screen: title_bgm cue, falling back to an assigned clip.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public class MainMenuBgmController : MonoBehaviour
{
    [SerializeField, Range(0f, 1f)]
    private float fallbackVolume = 0.7f;
    [SerializeField]
    private AudioClip titleClip;

    private const string TitleCueId = "title_bgm";
    private const float TitleVolumeScale = 0.85f;

    AudioSource source;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        source.spatialBlend = 0f;
        source.loop = true;
        source.playOnAwake = false;
    }

    void Start()
    {
        ResolveClip();
        // With no clip from either source the controller warns and stays silent; later volume
        // changes still set the volume, but nothing plays.
        if (source.clip == null)
        {
            Debug.LogWarning("[MainMenuBgmController] title BGM clip not assigned.", this);
            return;
        }

        ApplyVolume();
        source.Play();
    }

    void OnEnable()
    {
        GameAudioSettings.VolumesChanged += HandleVolumesChanged;
    }

    void OnDisable()
    {
        GameAudioSettings.VolumesChanged -= HandleVolumesChanged;
    }

    void HandleVolumesChanged() => ApplyVolume();

    void ResolveClip()
    {
        var library = AudioCueLibrary.Instance;
        if (library != null)
        {
            var clip = library.GetClip(TitleCueId);
            if (clip != null)
            {
                source.clip = clip;
                // When the cue entry is missing, loop stays true as set in Awake.
                if (library.TryGetCue(TitleCueId, out var cue))
                    source.loop = cue.loop;
                return;
            }
        }

        if (titleClip != null)
            source.clip = titleClip;
    }

    void ApplyVolume()
    {
        if (source == null) return;
        var library = AudioCueLibrary.Instance;
        // The library formula is used only when the current clip is the library's title clip; an
        // assigned fallback clip uses the local formula below.
        if (library != null && library.GetClip(TitleCueId) != null && source.clip == library.GetClip(TitleCueId))
        {
            source.volume = library.ComputeBgmVolume(TitleCueId, TitleVolumeScale);
            return;
        }

        // With the defaults and a stored level of 0.5: 0.7 × 0.85 × 0.5 = 0.2975.
        source.volume = Mathf.Clamp01(fallbackVolume * TitleVolumeScale * GameAudioSettings.GetBgmVolume());
    }
}
