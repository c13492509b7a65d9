/*
 * Shows or hides a pulsing emissive highlight on this object's child renderers, depending on the
 * current story node and on which puzzles are cleared. Awake caches the renderers and turns on
 * emission in their shared materials. OnEnable subscribes to the story manager's node-change event
 * and evaluates visibility, which is then re-evaluated on every node change until OnDisable
 * unsubscribes. Configure changes mode and colour after creation and re-applies both steps. Update
 * animates the emission only while showDebugMarkers is set.
 */
using UnityEngine;

/// <summary>
/// 퍼즐 지점을 표시하는 간단한 하이라이트 오브젝트.
/// 씬 안의 Town Puzzle Markers 아래에 붙여 사용합니다.
/// </summary>
[DisallowMultipleComponent]
public class TownPuzzleMarker : MonoBehaviour
{
    /// <summary>
    /// Selects which story and puzzle condition RefreshVisibility checks to decide whether the
    /// marker is shown.
    /// </summary>
    public enum MarkerMode
    {
        ReverseVoiceStart = 0,   // 방향 소리 모드 전용 퍼즐 시작 전까지 표시
        ReverseVoiceSuccess = 1  // 방향 소리 모드 전용 퍼즐 성공 전까지 표시
    }

    /// <summary>
    /// When false, RefreshVisibility disables every renderer and Update skips the pulse, so the
    /// marker stays hidden whatever its mode.
    /// </summary>
    [SerializeField] private bool showDebugMarkers = false;
    [SerializeField] private MarkerMode mode = MarkerMode.ReverseVoiceStart;
    [SerializeField] private Color emissionColor = new Color(0.25f, 0.95f, 1f, 1f);
    [SerializeField] private float emissionBase = 1.8f;
    [SerializeField] private float emissionPulse = 1.2f;
    [SerializeField] private float emissionSpeed = 2.5f;

    private Renderer[] renderers;
    /// <summary>
    /// Prevents BindStory from adding the handler twice and UnbindStory from removing one never
    /// added; if the story manager is missing at OnEnable, the marker stays unbound.
    /// </summary>
    private bool storyBound;

    public void Configure(MarkerMode markerMode, Color markerColor)
    {
        mode = markerMode;
        emissionColor = markerColor;
        EnsureRenderers();
        SetupMaterials();
        RefreshVisibility();
    }

    private void Awake()
    {
        EnsureRenderers();
        SetupMaterials();
    }

    private void OnEnable()
    {
        BindStory();
        RefreshVisibility();
    }

    private void OnDisable()
    {
        UnbindStory();
    }

    private void Update()
    {
        if (!showDebugMarkers || !gameObject.activeInHierarchy || renderers == null || renderers.Length == 0) return;

        // The sine is remapped to 0..1, so brightness runs from emissionBase to emissionBase +
        // emissionPulse; with the defaults that is 1.8 to 3.0, repeating about every 2.5 seconds
        // (2π / 2.5).
        float pulse = emissionBase + (Mathf.Sin(Time.time * emissionSpeed) * 0.5f + 0.5f) * emissionPulse;
        Color c = emissionColor * pulse;

        foreach (var rend in renderers)
        {
            if (rend == null) continue;
            var mats = rend.materials;
            foreach (var mat in mats)
            {
                if (mat == null) continue;
                mat.SetColor("_EmissionColor", c);
            }
        }
    }

    private void BindStory()
    {
        if (storyBound) return;
        var sm = GameManager.Instance?.Story;
        if (sm == null) return;
        sm.OnNodeChanged += OnNodeChanged;
        storyBound = true;
    }

    private void UnbindStory()
    {
        if (!storyBound) return;
        var sm = GameManager.Instance?.Story;
        if (sm != null) sm.OnNodeChanged -= OnNodeChanged;
        storyBound = false;
    }

    private void OnNodeChanged(string nowNodeId)
    {
        RefreshVisibility();
    }

    private void RefreshVisibility()
    {
        EnsureRenderers();

        if (!showDebugMarkers)
        {
            foreach (var rend in renderers)
            {
                if (rend != null) rend.enabled = false;
            }
            return;
        }

        var activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        // Outside this scene the whole GameObject is deactivated, which also runs OnDisable and
        // drops the story subscription.
        if (activeScene.name != "Game_TownPuzzle")
        {
            gameObject.SetActive(false);
            return;
        }

        var gm = GameManager.Instance;
        var sm = gm?.Story;
        var pm = gm?.Puzzles;
        // Without a story or puzzle manager there is no state to test, so the marker is treated as
        // hidden.
        if (sm == null || pm == null)
        {
            foreach (var rend in renderers)
            {
                if (rend != null) rend.enabled = false;
            }
            return;
        }

        bool show = false;
        switch (mode)
        {
            case MarkerMode.ReverseVoiceStart:
                // The start marker appears in the telephone_area phase only after rhythm_01 is
                // cleared; the success marker shows in reverse_voice_alley until reverse_voice_01
                // is cleared.
                show = StoryNodePhase.IsPhase(sm.CurrentNodeId, "telephone_area") && pm.IsCleared("rhythm_01");
                break;
            case MarkerMode.ReverseVoiceSuccess:
                show = StoryNodePhase.IsPhase(sm.CurrentNodeId, "reverse_voice_alley")
                    && !pm.IsCleared("reverse_voice_01");
                break;
        }

        foreach (var rend in renderers)
        {
            if (rend != null) rend.enabled = show;
        }
    }

    /// <summary>
    /// Works on sharedMaterials, so the emission keyword and base colour are written to the
    /// material assets themselves and affect every renderer that uses them.
    /// </summary>
    private void SetupMaterials()
    {
        EnsureRenderers();
        if (renderers == null) return;
        foreach (var rend in renderers)
        {
            if (rend == null) continue;
            foreach (var mat in rend.sharedMaterials)
            {
                if (mat == null) continue;
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", emissionColor * emissionBase);
            }
        }
    }

    /// <summary>
    /// Collected once, including inactive children; renderers added later are not picked up.
    /// </summary>
    private void EnsureRenderers()
    {
        if (renderers == null)
            renderers = GetComponentsInChildren<Renderer>(true);
    }
}
