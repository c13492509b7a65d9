using UnityEngine;

/// <summary>
/// Town hints: picks the best hint for the current node and, while it shows, makes the tracked
/// sounds clearer (SoundTracker reads IsAudioHintActive and HintMultiplier).
/// </summary>
[DisallowMultipleComponent]
public class StageHintController : MonoBehaviour
{
    [SerializeField, Min(0.1f)] private float hintDuration = 5f;
    [SerializeField, Min(1f)] private float hintMultiplier = 1.5f;

    private float audioHintEndTime = float.NegativeInfinity;
    private bool legacyKeyboardInputDisabled;

    public float HintDuration => hintDuration;

    public float HintMultiplier => hintMultiplier;

    public string ActiveHintText { get; private set; } = string.Empty;

    public bool IsAudioHintActive => Time.time < audioHintEndTime;

    public void TryShowHintForCurrentNode()
    {
        GameManager manager = GameManager.Instance;
        HintContentManager hints = manager != null ? manager.GetComponent<HintContentManager>() : null;
        ActiveHintText = hints != null ? hints.GetBestHint(manager.Story?.CurrentNodeId) : string.Empty;
        if (!string.IsNullOrEmpty(ActiveHintText))
        {
            audioHintEndTime = Time.time + hintDuration;
        }
    }

    public void SetLegacyKeyboardInputDisabled(bool disabled)
    {
        legacyKeyboardInputDisabled = disabled;
    }

    /// <summary>
    /// The presentation catalog's "hint.&lt;phase&gt;" text for the current node's phase.
    /// </summary>
    public static string GetFallbackHintForCurrentNode()
    {
        string phase = StoryNodePhase.Normalize(GameManager.Instance?.Story?.CurrentNodeId);
        return string.IsNullOrEmpty(phase) ? string.Empty : StoryPresentationCatalog.Get("hint." + phase, string.Empty);
    }
}
