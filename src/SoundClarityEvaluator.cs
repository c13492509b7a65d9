using UnityEngine;

/// <summary>
/// Maps distance / POI radius to clarity (1 = clear, 0 = muffled).
/// </summary>
public static class SoundClarityEvaluator
{
    public static float Evaluate(float distance, float minDistance, float maxDistance)
    {
        // If the range is empty or inverted, clarity becomes a hard step at minDistance.
        if (maxDistance <= minDistance) return distance <= minDistance ? 1f : 0f;
        float t = Mathf.InverseLerp(minDistance, maxDistance, distance);
        // t=0 at center -> clarity 1; t=1 at edge -> clarity 0
        return Mathf.Clamp01(1f - t);
    }

    public static float ApplyHint(float clarity, float hintMultiplier)
    {
        return Mathf.Clamp01(clarity * hintMultiplier);
    }

    public static float EvaluateVolume(float clarity, bool applyHint, float hintMultiplier)
    {
        // The defaults map clarity 0 to a volume of 0.25 and clarity 1 to 0.7.
        return EvaluateVolume(clarity, applyHint, hintMultiplier, 0.25f, 0.7f);
    }

    /// <param name="volumeFloor">Volume at clarity 0 (use 0 for walk-triggered POI steps).</param>
    /// <param name="volumeCeiling">Volume at clarity 1 (use 1 for graph-enter POI prompts).</param>
    public static float EvaluateVolume(
        float clarity,
        bool applyHint,
        float hintMultiplier,
        float volumeFloor,
        float volumeCeiling)
    {
        float baseVol = Mathf.Lerp(volumeFloor, volumeCeiling, Mathf.Clamp01(clarity));
        if (!applyHint) return baseVol;
        // With the hint on, volume never falls below 0.92 whatever the clarity or multiplier, and
        // it is capped at 1.
        return Mathf.Clamp01(Mathf.Max(baseVol * hintMultiplier, 0.92f));
    }
}
