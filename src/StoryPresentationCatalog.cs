using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Presentation texts (prompts, events, memo and ending lines) by id, loaded once from
/// Story/story_presentation.json.
/// </summary>
public static class StoryPresentationCatalog
{
    private const string DataPath = "Story/story_presentation.json";
    private static Dictionary<string, StoryPresentationEntry> entriesById;

    public static void Reload()
    {
        entriesById = null;
    }

    public static string Get(string id, string fallback)
    {
        StoryPresentationEntry entry = Find(id);
        return entry != null ? StoryTextUtility.Resolve(entry.ko, entry.en, entry.ja, fallback) : fallback;
    }

    public static float GetDuration(string id, string text)
    {
        StoryPresentationEntry entry = Find(id);
        if (entry != null && entry.duration > 0f)
        {
            return entry.duration;
        }

        // Without a set duration, longer text stays longer: 2 s at least, 8 s at most.
        return Mathf.Clamp(1.5f + 0.06f * text.Length, 2f, 8f);
    }

    private static StoryPresentationEntry Find(string id)
    {
        if (entriesById == null)
        {
            Load();
        }

        return entriesById.TryGetValue(id, out StoryPresentationEntry entry) ? entry : null;
    }

    private static void Load()
    {
        // A failed load stays empty until Reload, so it is logged once.
        entriesById = new Dictionary<string, StoryPresentationEntry>();
        StoryPresentationData data = JsonLoader.LoadJson<StoryPresentationData>(DataPath);
        if (data?.entries == null)
        {
            Debug.LogError($"[StoryPresentationCatalog] Failed to load {DataPath}");
            return;
        }

        foreach (StoryPresentationEntry entry in data.entries)
        {
            if (!string.IsNullOrEmpty(entry.id))
            {
                entriesById[entry.id] = entry;
            }
        }
    }
}
