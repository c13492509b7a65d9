/*
 * Plays background music on one 2D looping AudioSource, picking the cue from the active scene and
 * the story's current node. Scene loads, story node changes and volume changes each lead to
 * Refresh or ApplyVolume. Refresh resolves a cue id, and ApplyCue swaps the clip only when the cue
 * differs or playback has stopped. Volume combines this controller's percentage with the cue
 * library's calculation, or with the stored BGM level when there is no library.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// In-game BGM: ingame_bgm during story, ending_bgm at the ending node.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public class GameBgmController : MonoBehaviour
{
    public static GameBgmController Instance { get; private set; }

    AudioSource source;
    StoryManager boundStory;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Only this component is destroyed, not its GameObject, so other components on that
            // object keep working.
            Destroy(this);
            return;
        }

        Instance = this;
        source = GetComponent<AudioSource>();
        source.spatialBlend = 0f;
        source.loop = true;
        source.playOnAwake = false;
    }

    void OnEnable()
    {
        GameAudioSettings.VolumesChanged += HandleVolumesChanged;
        SceneManager.sceneLoaded += HandleSceneLoaded;
        // Binding is tried here, in Start and on every scene load. BindStoryManager ignores a
        // repeat of the same story, so the node handler is not added twice.
        BindStoryIfReady();
    }

    string currentCueId = string.Empty;
    int volumePercent = 100;

    public int VolumePercent => volumePercent;

    void Start()
    {
        // The stored ostVolume is read only here; later changes come through SetVolumePercent.
        volumePercent = PlayerSettingsLoader.Load().ostVolume;
        BindStoryIfReady();
        Refresh();
    }

    void OnDisable()
    {
        GameAudioSettings.VolumesChanged -= HandleVolumesChanged;
        SceneManager.sceneLoaded -= HandleSceneLoaded;
        UnbindStory();
    }

    void OnDestroy()
    {
        UnbindStory();
        if (Instance == this)
            Instance = null;
    }

    void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        BindStoryIfReady();
        Refresh();
    }

    void HandleVolumesChanged() => ApplyVolume();

    public void BindStoryManager(StoryManager story)
    {
        if (story == boundStory) return;
        UnbindStory();
        boundStory = story;
        if (boundStory == null) return;
        boundStory.OnNodeChanged += HandleNodeChanged;
    }

    public void Refresh()
    {
        ApplyCue(ResolveCueId());
    }

    public void PlayEndingBgmForCutscene()
    {
        if (SceneManager.GetActiveScene().name != "Game_Room")
            return;
        ApplyCue("ending_bgm");
    }

    public void SetVolumePercent(int percent)
    {
        volumePercent = Mathf.Clamp(percent, 0, 100);
        ApplyVolume();
    }

    void BindStoryIfReady()
    {
        var story = GameManager.Instance?.Story;
        if (story != null)
            BindStoryManager(story);
    }

    void UnbindStory()
    {
        if (boundStory == null) return;
        boundStory.OnNodeChanged -= HandleNodeChanged;
        boundStory = null;
    }

    void HandleNodeChanged(string _) => Refresh();

    /// <summary>
    /// Any scene other than Game_Room or Game_TownPuzzle yields an empty id, and ApplyCue then
    /// stops the music. Game_Room at node "ending" yields ending_bgm, and every other allowed case
    /// yields ingame_bgm.
    /// </summary>
    static string ResolveCueId()
    {
        var stage = SceneManager.GetActiveScene().name;
        if (stage != "Game_Room" && stage != "Game_TownPuzzle")
            return string.Empty;

        if (stage == "Game_Room")
        {
            var nodeId = GameManager.Instance?.Story?.CurrentNodeId ?? string.Empty;
            if (nodeId == "ending")
                return "ending_bgm";
        }

        return "ingame_bgm";
    }

    void ApplyCue(string cueId)
    {
        if (string.IsNullOrEmpty(cueId))
        {
            StopBgm();
            return;
        }

        // If the same cue is still playing, only the volume is refreshed, so a node change does
        // not restart the track.
        if (cueId == currentCueId && source != null && source.isPlaying)
        {
            ApplyVolume();
            return;
        }

        currentCueId = cueId;
        var library = AudioCueLibrary.Instance;
        if (library == null || source == null)
            return;

        var clip = library.GetClip(cueId);
        if (clip == null)
        {
            Debug.LogWarning($"[GameBgmController] Missing clip for cue: {cueId}", this);
            return;
        }

        if (source.isPlaying)
            source.Stop();

        source.clip = clip;
        // Looping follows the cue's flag and is turned off when no cue entry is found.
        source.loop = library.TryGetCue(cueId, out var cue) && cue.loop;
        ApplyVolume();
        source.Play();
    }

    void StopBgm()
    {
        currentCueId = string.Empty;
        if (source != null)
            source.Stop();
    }

    void ApplyVolume()
    {
        if (source == null || string.IsNullOrEmpty(currentCueId)) return;
        var library = AudioCueLibrary.Instance;
        // Without a library, volumePercent 80 and a stored BGM level of 0.5 give 0.8 × 0.5 = 0.4.
        source.volume = library != null
            ? library.ComputeBgmVolume(currentCueId, volumePercent / 100f)
            : (volumePercent / 100f) * GameAudioSettings.GetBgmVolume();
    }
}
