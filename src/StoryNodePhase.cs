/*
 * Pure string helpers. A node id belongs to a phase when it equals the phase id or extends it with
 * an underscore-led suffix. Normalize reduces such ids to a short list of known phase names.
 */
using System;

/// <summary>
/// Maps story_flow.json node ids (story_phase / story_beat) to Area* scene phase ids.
/// </summary>
public static class StoryNodePhase
{
    public static bool IsPhase(string nodeId, string phaseId)
    {
        if (string.IsNullOrEmpty(nodeId) || string.IsNullOrEmpty(phaseId)) return false;
        // For example, IsPhase("telephone_area_done", "telephone_area") is true, but
        // "telephone_areas" is false because the underscore is required.
        return nodeId == phaseId || nodeId.StartsWith(phaseId + "_", StringComparison.Ordinal);
    }

    /// <summary>Returns phase id for scene logic; non-matching ids stay unchanged.</summary>
    public static string Normalize(string nodeId)
    {
        if (string.IsNullOrEmpty(nodeId)) return string.Empty;
        // Ids without an underscore come back unchanged. Otherwise the first matching prefix wins,
        // so "ending_intro" becomes "ending" and "shrine_gate" becomes "shrine".
        if (nodeId.IndexOf('_') < 0) return nodeId;

        if (nodeId.StartsWith("wake_up_", StringComparison.Ordinal)) return "wake_up";
        if (nodeId.StartsWith("follow_sound_", StringComparison.Ordinal)) return "follow_sound";
        if (nodeId.StartsWith("telephone_area_", StringComparison.Ordinal)) return "telephone_area";
        if (nodeId.StartsWith("reverse_voice_alley_", StringComparison.Ordinal)) return "reverse_voice_alley";
        if (nodeId.StartsWith("return_room_", StringComparison.Ordinal)) return "return_room";
        if (nodeId.StartsWith("ending_", StringComparison.Ordinal)) return "ending";
        if (nodeId.StartsWith("shrine_", StringComparison.Ordinal)) return "shrine";

        return nodeId;
    }
}
