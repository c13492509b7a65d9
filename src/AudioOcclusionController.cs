/*
 * Sets the cutoff frequency of the sibling low-pass filter from a clarity value. Clarity is
 * clamped to 0..1 and mapped linearly between the muffled and clear cutoffs, and Awake starts the
 * filter fully muffled.
 */
using UnityEngine;

/// <summary>
/// Muffles audio through a low-pass filter according to clarity (1 = clear, 0 = muffled).
/// </summary>
[RequireComponent(typeof(AudioLowPassFilter))]
public class AudioOcclusionController : MonoBehaviour
{
    [SerializeField] private float clearCutoff = 22000f;
    [SerializeField] private float muffledCutoff = 800f;
    private AudioLowPassFilter lowPass;

    void Awake()
    {
        lowPass = GetComponent<AudioLowPassFilter>();
        SetClarity(0f);
    }

    public void SetClarity(float clarity01)
    {
        if (lowPass == null) return;
        // With the default cutoffs, clarity 0.5 gives 800 + 0.5 × 21200 = 11400 Hz.
        lowPass.cutoffFrequency = Mathf.Lerp(muffledCutoff, clearCutoff, Mathf.Clamp01(clarity01));
    }

    /// <summary>
    /// This only stores the new range; the filter keeps its cutoff until SetClarity is called
    /// again.
    /// </summary>
    public void SetCutoffRange(float muffled, float clear)
    {
        muffledCutoff = muffled;
        clearCutoff = clear;
    }
}
