/*
 * Static store for the music and effects levels, kept in PlayerPrefs. The getters clamp the stored
 * values into 0..1 and return 0.5 when nothing is stored. ApplyVolumes writes clamped values and
 * then raises VolumesChanged, so listening controllers reapply their volume.
 */
using System;
using UnityEngine;

/// <summary>
/// Player-chosen BGM / SFX master levels (0..1), persisted with PlayerPrefs.
/// </summary>
public static class GameAudioSettings
{
    public const string BgmVolumeKey = "settings.bgm.volume";
    public const string SfxVolumeKey = "settings.sfx.volume";
    public const string LanguageKey = "settings.language.code";
    public const float DefaultVolume = 0.5f;

    public static event Action VolumesChanged;

    public static float GetBgmVolume() =>
        Mathf.Clamp01(PlayerPrefs.GetFloat(BgmVolumeKey, DefaultVolume));

    public static float GetSfxVolume() =>
        Mathf.Clamp01(PlayerPrefs.GetFloat(SfxVolumeKey, DefaultVolume));

    public static void ApplyVolumes(float bgm, float sfx)
    {
        PlayerPrefs.SetFloat(BgmVolumeKey, Mathf.Clamp01(bgm));
        PlayerPrefs.SetFloat(SfxVolumeKey, Mathf.Clamp01(sfx));
        NotifyChanged();
    }

    /// <summary>
    /// This is public so callers can ask listeners to reapply volume without writing new values.
    /// </summary>
    public static void NotifyChanged() => VolumesChanged?.Invoke();
}
