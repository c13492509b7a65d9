using Game.Core;
using UnityEngine;

/// <summary>
/// Reads the player settings file from disk on every call, so each scene sees the current file.
/// </summary>
public static class PlayerSettingsLoader
{
    private const string SettingsPath = "Settings/player_settings.json";

    public static PlayerSettingsData Load()
    {
        PlayerSettingsData data = JsonLoader.LoadJson<PlayerSettingsData>(SettingsPath);
        if (data == null)
        {
            Debug.LogWarning($"[PlayerSettingsLoader] Could not read {SettingsPath}; using defaults.");
            return new PlayerSettingsData();
        }

        return data;
    }

    public static (string memo, string hint, string cancel) GetActionNames()
    {
        PlayerSettingsData data = Load();
        return (data.memoActionName, data.hintActionName, data.cancelActionName);
    }

    public static string ResolveActionName(string configured, string fallback)
    {
        return string.IsNullOrWhiteSpace(configured) ? fallback : configured;
    }
}
