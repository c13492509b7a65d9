using UnityEngine;

/// <summary>
/// Optional post-gain for cutscene playback on the same AudioSource as PlayOneShot SFX.
/// Prefer per-shot Source Volume; use this only when a track is still too quiet after tuning.
/// </summary>
[DisallowMultipleComponent]
public sealed class CutsceneAudioGain : MonoBehaviour
{
    [SerializeField, Range(1f, 6f)]
    private float gain = 1f;

    public float Gain
    {
        get => gain;
        // The setter caps at 4 while the inspector range goes to 6, so a gain above 4 can only
        // come from the inspector.
        set => gain = Mathf.Clamp(value, 1f, 4f);
    }

    /// <summary>
    /// Runs on the audio thread, so the gain is read once into a local for the whole buffer.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels)
    {
        float g = gain;
        // At unity gain the buffer is left untouched.
        if (g <= 1.001f || data == null)
            return;

        for (int i = 0; i < data.Length; i++)
        {
            float v = data[i] * g;
            // Hard-clips to [-1, 1]; for example, 0.4 at gain 3 becomes 1.0.
            data[i] = v > 1f ? 1f : v < -1f ? -1f : v;
        }
    }
}
