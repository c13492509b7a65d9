/*
 * Shows the reverse-rain effect object and plays a looping rain ambience only while the story's
 * current node is in the reverse_voice_alley phase. Awake locates the effect object, from the
 * serialized reference or by a name search, prepares an AudioSource and forces both off. OnEnable
 * and Start bind to the story manager's node-change event and evaluate the current node. After
 * that, each node change switches the rain on or off through SetRainActive. Volume is derived from
 * the saved OST setting and re-applied whenever GameAudioSettings raises VolumesChanged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Town 씬의 역방향 맵 전용 비 이벤트를 제어합니다.
/// Phase "reverse_voice_alley" 일 때만 Environment_Props/FX_ReverseRain을 표시합니다.
/// 일반 방향 맵과 역방향이 아닌 노드(최초 튜토리얼 등)에서는 항상 숨김입니다.
/// </summary>
[DisallowMultipleComponent]
public class TownReverseVoiceRainController : MonoBehaviour
{
    /// <summary>
    /// The object name is searched for when no reference is assigned; the cue id is looked up in
    /// AudioCueLibrary for the clip, the loop flag and the volume.
    /// </summary>
    private const string ReverseRainObjectName = "FX_ReverseRain";
    private const string RainAmbientCueId = "rain_reverse_main";

    [SerializeField] private GameObject reverseRainRoot;

    private AudioSource rainAmbientSource;
    private bool storyBound;

    private void Awake()
    {

        if (reverseRainRoot == null)
        {
            reverseRainRoot = FindReverseRainRoot();
        }

        EnsureRainAmbientSource();

        // Starting hidden and silent keeps the rain from showing before the story state has been
        // checked.
        if (reverseRainRoot != null)
        {
            reverseRainRoot.SetActive(false);
        }

        StopRainAmbient();
    }

    private void OnEnable()
    {
        GameAudioSettings.VolumesChanged += HandleVolumesChanged;
        BindStory();
        RefreshState();
    }

    /// <summary>
    /// If the story manager was not available during OnEnable, this gives BindStory a second
    /// chance; when the handler is already bound, storyBound makes the call a no-op.
    /// </summary>
    private void Start()
    {
        BindStory();
        RefreshState();
    }

    private void OnDisable()
    {
        GameAudioSettings.VolumesChanged -= HandleVolumesChanged;
        UnbindStory();
    }

    private void BindStory()
    {
        if (storyBound) return;
        var story = GameManager.Instance?.Story;
        if (story == null) return;

        story.OnNodeChanged += OnNodeChanged;
        storyBound = true;
    }

    private void UnbindStory()
    {
        if (!storyBound) return;
        var story = GameManager.Instance?.Story;
        if (story != null)
        {
            story.OnNodeChanged -= OnNodeChanged;
        }
        storyBound = false;
    }

    private void OnNodeChanged(string nodeId)
    {
        SetRainActive(StoryNodePhase.IsPhase(nodeId, "reverse_voice_alley"));
    }

    private void HandleVolumesChanged()
    {
        ApplyRainAmbientVolume();
    }

    private void RefreshState()
    {
        // A missing GameManager or story yields an empty node id rather than null.
        string current = GameManager.Instance?.Story?.CurrentNodeId ?? string.Empty;
        SetRainActive(StoryNodePhase.IsPhase(current, "reverse_voice_alley"));
    }

    private void SetRainActive(bool active)
    {
        // Retries the search lazily; if the object is still not found, it returns before touching
        // the audio, so the ambience is neither started nor stopped.
        if (reverseRainRoot == null)
        {
            reverseRainRoot = FindReverseRainRoot();
            if (reverseRainRoot == null) return;
        }

        reverseRainRoot.SetActive(active);

        if (active)
        {
            PlayRainAmbient();
        }
        else
        {
            StopRainAmbient();
        }
    }

    private void EnsureRainAmbientSource()
    {
        if (rainAmbientSource != null) return;

        rainAmbientSource = GetComponent<AudioSource>();
        if (rainAmbientSource == null)
        {
            rainAmbientSource = gameObject.AddComponent<AudioSource>();
        }

        // A spatialBlend of 0 makes the source 2D, so it plays at the same level anywhere; with
        // playOnAwake off, it starts only through PlayRainAmbient.
        rainAmbientSource.spatialBlend = 0f;
        rainAmbientSource.loop = true;
        rainAmbientSource.playOnAwake = false;
    }

    private void PlayRainAmbient()
    {
        EnsureRainAmbientSource();
        if (rainAmbientSource == null) return;

        var library = AudioCueLibrary.Instance;
        if (library == null) return;

        var clip = library.GetClip(RainAmbientCueId);
        if (clip == null)
        {
            Debug.LogWarning($"[{nameof(TownReverseVoiceRainController)}] Missing clip for cue: {RainAmbientCueId}");
            return;
        }

        if (rainAmbientSource.clip != clip)
        {
            rainAmbientSource.clip = clip;
        }

        // The loop flag follows the cue entry and overrides the true set in
        // EnsureRainAmbientSource; if the cue lookup fails, looping is turned off.
        rainAmbientSource.loop = library.TryGetCue(RainAmbientCueId, out AudioCueEntry cue) && cue.loop;
        ApplyRainAmbientVolume();

        // Repeated activations, such as successive nodes in the same phase, leave a clip that is
        // already playing running instead of restarting it.
        if (!rainAmbientSource.isPlaying)
        {
            rainAmbientSource.Play();
        }
    }

    private void StopRainAmbient()
    {
        if (rainAmbientSource != null)
        {
            rainAmbientSource.Stop();
        }
    }

    private void ApplyRainAmbientVolume()
    {
        if (rainAmbientSource == null) return;

        var library = AudioCueLibrary.Instance;
        // The saved setting is divided by 100, so 80 becomes 0.8. The library combines it with
        // per-cue settings; without a library, it is multiplied by the global BGM volume. Settings
        // are reloaded on every call.
        float ostValue = PlayerSettingsLoader.Load().ostVolume / 100f;
        rainAmbientSource.volume = library != null
            ? library.ComputeBgmVolume(RainAmbientCueId, ostValue)
            : ostValue * GameAudioSettings.GetBgmVolume();
    }

    private static GameObject FindReverseRainRoot()
    {
        // GameObject.Find only returns active objects, and the effect is kept inactive, so the
        // fallback walks every root of the active scene, including inactive descendants.
        var direct = GameObject.Find(ReverseRainObjectName);
        if (direct != null) return direct;

        var scene = SceneManager.GetActiveScene();
        foreach (var root in scene.GetRootGameObjects())
        {
            var found = FindInChildren(root.transform, ReverseRainObjectName);
            if (found != null) return found.gameObject;
        }

        return null;
    }

    private static Transform FindInChildren(Transform parent, string objectName)
    {
        // Depth-first search that checks a node before its children; the first match found is
        // returned.
        if (parent.name == objectName) return parent;

        for (int i = 0; i < parent.childCount; i++)
        {
            var found = FindInChildren(parent.GetChild(i), objectName);
            if (found != null) return found;
        }

        return null;
    }
}
