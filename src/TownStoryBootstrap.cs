/*
 * Prepares the town puzzle scene and reconciles story state with it; Awake and Start do nothing in
 * any other scene. Awake applies saved brightness settings and keeps one rhythm controller, bell
 * controller and story bridge on this object, destroying the others. It binds scene interactables,
 * presentation objects and the reverse-voice puzzle to them, creates or repositions trigger
 * volumes and markers, and finally deactivates the reverse-voice area. One frame after Start, a
 * coroutine repeats the trigger and marker setup, normalizes the current story node and refreshes
 * the story player.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Game.Audio;
using Game.Core;
using Game.Puzzle;
using Game.UI;
using Game.World;

/// <summary>
/// The negative execution order runs this Awake before default-order scripts, so the controllers
/// and bindings already exist when their Awake methods run.
/// </summary>
[DefaultExecutionOrder(-200)]
[DisallowMultipleComponent]
public class TownStoryBootstrap : MonoBehaviour
{
    [SerializeField]
    [HideInInspector]
    private string targetNodeId = "follow_sound";

    private void Awake()
    {
        if (SceneManager.GetActiveScene().name != "Game_TownPuzzle")
            return;

        ApplySceneBrightness();
        EnsureTownPuzzleWiring();

        // Runs after the wiring so the reverse-voice controller and its triggers are found and
        // bound while the area is still active; afterwards the area stays inactive until something
        // activates it.
        DeactivateReverseVoiceAreaUntilStoryEnables();
    }

    private static void ApplySceneBrightness()
    {
        // 在场景加载最早阶段兜底：每次进入 Town 都读磁盘，避免被 DDOL 旧值或发布默认值带偏。
        PlayerSettingsData settings = PlayerSettingsLoader.Load();
        RenderSettings.ambientIntensity = Mathf.Max(0f, settings.sceneBrightness);

        if (!settings.fullBrightScene)
            return;

        // Full-bright mode disables fog, lightmaps and shadows globally, then removes lightmap and
        // shadow use from every renderer, inactive ones included, so objects enabled later match.
        RenderSettings.fog = false;
        LightmapSettings.lightmaps = new LightmapData[0];
        QualitySettings.shadows = ShadowQuality.Disable;

        Renderer[] allRenderers = FindObjectsByType<Renderer>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < allRenderers.Length; i++)
        {
            Renderer renderer = allRenderers[i];
            renderer.lightmapIndex = -1;
            renderer.receiveShadows = false;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    private static void DeactivateReverseVoiceAreaUntilStoryEnables()
    {
        // GameObject.Find returns only active objects, so without an active Gameplay root nothing
        // is deactivated; the area itself is found by walking transforms, which also reaches
        // inactive children.
        if (GameObject.Find("Gameplay") == null)
            return;

        Transform reverseArea = FindReverseVoiceAreaRootTransform();
        if (reverseArea != null)
            reverseArea.gameObject.SetActive(false);
    }

    private void Start()
    {
        if (SceneManager.GetActiveScene().name != "Game_TownPuzzle")
            return;

        // The coroutine resumes on the next frame, after the Start methods of objects loaded with
        // the scene have run.
        StartCoroutine(SyncFsmAfterStoryLoad());
    }

    private static void ClearTownPuzzles()
    {
        PuzzleManager puzzles = GameManager.Instance?.Puzzles;
        if (puzzles == null)
        {
            // GameManager 未就绪时静默失败会让旧 state 持续干扰后续 Town 序列，需要可见警告。
            Debug.LogWarning("[TownStoryBootstrap] GameManager not ready — Town puzzle cleared state not reset.");
            return;
        }

        for (int i = 0; i < TownPuzzleIds.Length; i++)
            puzzles.Clear(TownPuzzleIds[i]);

        Debug.Log("[TownStoryBootstrap] Cleared Town puzzle state (rhythm_01, reverse_voice_01, bells_01).");
    }

    /// <summary>
    /// These ids are reset by ClearTownPuzzles, whose log message names the same three, so the two
    /// must be changed together.
    /// </summary>
    private static readonly string[] TownPuzzleIds =
    {
        "rhythm_01",
        "reverse_voice_01",
        "bells_01"
    };

    private void EnsureTownPuzzleWiring()
    {
        RhythmPuzzleController rhythm = GetComponent<RhythmPuzzleController>();
        if (rhythm == null)
            rhythm = gameObject.AddComponent<RhythmPuzzleController>();

        BellPuzzleController bell = GetComponent<BellPuzzleController>();
        if (bell == null)
            bell = gameObject.AddComponent<BellPuzzleController>();

        TownRhythmStoryBridge bridge = GetComponent<TownRhythmStoryBridge>();
        if (bridge == null)
            bridge = gameObject.AddComponent<TownRhythmStoryBridge>();

        // Destroys every rhythm, bell and bridge component elsewhere in the scene, inactive ones
        // included, so the later Bind calls target only the instances on this object.
        RemoveDuplicateControllers(rhythm, bell, bridge);
        WireInteractables(rhythm, bell);
        WireTelephoneBox(rhythm);
        WireBellPresentation(bell);

        ReverseVoicePuzzleController voicePuzzle = FindReverseVoiceController();
        WireReverseVoice(voicePuzzle);
        EnsureReverseVoiceCheckpointTrigger();
        EnsureTownZoneStoryTriggers();
        EnsureSuccessTrigger(voicePuzzle);
        EnsureReverseVoiceRainController();
        EnsurePuzzleMarkers();

        bridge.BindRhythmController(rhythm);

        WireTownSceneMusic();
        EnsureEntranceFenceWiring(bell);

        if (GetComponent<TownGuideSoundController>() == null)
            gameObject.AddComponent<TownGuideSoundController>();
    }

    private static void EnsureEntranceFenceWiring(BellPuzzleController bell)
    {
        if (bell == null)
            return;

        // The fence is looked up by its exact scene name, so if it is renamed this exit is skipped
        // with only a warning.
        GameObject fence = FindSceneObjectByName("SM_entrance_fence_02 (5)");
        if (fence == null)
        {
            Debug.LogWarning("[TownStoryBootstrap] SM_entrance_fence_02 (5) not found — entrance fence exit skipped.");
            return;
        }

        Transform interactTransform = fence.transform.Find("EntranceFenceInteract");
        if (interactTransform == null)
        {
            // When the child is missing, it is created at the fence origin with a solid,
            // non-trigger 4×2.5×1.5 box raised 1.2 units, so it acts as a physical barrier.
            GameObject interactObject = new GameObject("EntranceFenceInteract");
            interactObject.transform.SetParent(fence.transform, false);
            interactObject.transform.localPosition = Vector3.zero;
            interactObject.transform.localRotation = Quaternion.identity;
            interactObject.transform.localScale = Vector3.one;

            BoxCollider fenceBlockCollider = interactObject.AddComponent<BoxCollider>();
            fenceBlockCollider.isTrigger = false;
            fenceBlockCollider.center = new Vector3(0f, 1.2f, 0f);
            fenceBlockCollider.size = new Vector3(4f, 2.5f, 1.5f);

            interactObject.AddComponent<TownEntranceFence>();
            interactTransform = interactObject.transform;
        }

        TownEntranceFence controller = interactTransform.GetComponent<TownEntranceFence>();
        if (controller == null)
            controller = interactTransform.gameObject.AddComponent<TownEntranceFence>();

        controller.BindController(bell);
    }

    private static GameObject FindSceneObjectByName(string objectName)
    {
        Scene scene = SceneManager.GetActiveScene();
        // Walks every root of the active scene, so unlike GameObject.Find this also finds inactive
        // objects; the first match in root order wins.
        GameObject[] roots = scene.GetRootGameObjects();
        for (int i = 0; i < roots.Length; i++)
        {
            Transform found = FindInChildren(roots[i].transform, objectName);
            if (found != null)
                return found.gameObject;
        }
        return null;
    }

    private static void WireTownSceneMusic()
    {
        // Include lets an inactive music controller be bound too; without a story manager the
        // binding is skipped, and the coroutine calls this again after normalization.
        GameBgmController music = Object.FindFirstObjectByType<GameBgmController>(FindObjectsInactive.Include);
        if (music == null)
            return;

        if (GameManager.Instance?.Story != null)
            music.BindStoryManager(GameManager.Instance.Story);
    }

    private static ReverseVoicePuzzleController FindReverseVoiceController()
    {
        Transform areaRoot = FindReverseVoiceAreaRootTransform();
        if (areaRoot == null)
            return null;

        return areaRoot.GetComponent<ReverseVoicePuzzleController>();
    }

    private static Transform FindReverseVoiceAreaRootTransform()
    {
        GameObject gameplay = GameObject.Find("Gameplay");
        if (gameplay == null)
            return null;

        return FindInChildren(gameplay.transform, "ReverseVoiceAreaRoot");
    }

    private static Transform FindInChildren(Transform parent, string objectName)
    {
        // Searches depth-first, checking the parent before its children, and returns the first
        // name match, so duplicate names resolve to the one reached first.
        if (parent.name == objectName)
            return parent;

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform found = FindInChildren(parent.GetChild(i), objectName);
            if (found != null)
                return found;
        }
        return null;
    }

    private static void WireReverseVoice(ReverseVoicePuzzleController keepController)
    {
        // This runs before the null check, so with no controller to keep, every
        // ReverseVoicePuzzleController in the scene is destroyed.
        RemoveDuplicateReverseVoiceControllers(keepController);

        if (keepController == null)
            return;

        FadeOverlay fade = Object.FindFirstObjectByType<FadeOverlay>();
        // The fade overlay and reset point are optional; wrong-path triggers still receive the
        // voice controller when either is missing.
        Transform alleyResetPoint = TownAlleyStartPointLocator.Find();

        WrongPathTrigger[] wrongPaths = Object.FindObjectsByType<WrongPathTrigger>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < wrongPaths.Length; i++)
        {
            wrongPaths[i].BindVoiceController(keepController);
            if (fade != null)
                wrongPaths[i].BindFadeOverlay(fade);
            if (alleyResetPoint != null)
                wrongPaths[i].BindResetPoint(alleyResetPoint);
        }

        PuzzleSuccessTrigger[] successTriggers = Object.FindObjectsByType<PuzzleSuccessTrigger>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < successTriggers.Length; i++)
            successTriggers[i].BindVoiceController(keepController);

        ReverseVoiceLureDirector lureDirector = keepController.GetComponent<ReverseVoiceLureDirector>();
        if (lureDirector == null)
            lureDirector = keepController.gameObject.AddComponent<ReverseVoiceLureDirector>();
        lureDirector.BindVoiceController(keepController);
    }

    private static void RemoveDuplicateReverseVoiceControllers(ReverseVoicePuzzleController keepController)
    {
        ReverseVoicePuzzleController[] all = Object.FindObjectsByType<ReverseVoicePuzzleController>(
            FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < all.Length; i++)
        {
            // Destroy takes effect at the end of the frame, so lookups later in this same Awake
            // may still see the removed components.
            if (all[i] != keepController)
                Object.Destroy(all[i]);
        }
    }

    private static void RemoveDuplicateControllers(
        RhythmPuzzleController keepRhythm,
        BellPuzzleController keepBell,
        TownRhythmStoryBridge keepBridge)
    {
        RhythmPuzzleController[] rhythms =
            Object.FindObjectsByType<RhythmPuzzleController>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < rhythms.Length; i++)
        {
            if (rhythms[i] != keepRhythm)
                Object.Destroy(rhythms[i]);
        }

        BellPuzzleController[] bells =
            Object.FindObjectsByType<BellPuzzleController>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < bells.Length; i++)
        {
            if (bells[i] != keepBell)
                Object.Destroy(bells[i]);
        }

        TownRhythmStoryBridge[] bridges =
            Object.FindObjectsByType<TownRhythmStoryBridge>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < bridges.Length; i++)
        {
            if (bridges[i] != keepBridge)
                Object.Destroy(bridges[i]);
        }
    }

    private static void WireInteractables(RhythmPuzzleController rhythm, BellPuzzleController bell)
    {
        StreetLamp[] lamps = Object.FindObjectsByType<StreetLamp>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None);

        // Inactive lamps, collectibles and ropes are included so that objects enabled later are
        // already bound.
        for (int i = 0; i < lamps.Length; i++)
            lamps[i].BindController(rhythm);

        BellCollectible[] collectibles = Object.FindObjectsByType<BellCollectible>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None);

        for (int i = 0; i < collectibles.Length; i++)
            collectibles[i].BindController(bell);

        ToriiBellRope[] ropes = Object.FindObjectsByType<ToriiBellRope>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None);
        for (int i = 0; i < ropes.Length; i++)
            ropes[i].BindController(bell);
    }

    private static void WireTelephoneBox(RhythmPuzzleController rhythm)
    {
        // The booth is found by exact name through GameObject.Find, so an inactive or renamed
        // booth skips this wiring; when found, the link is set in both directions.
        GameObject telephoneBooth = GameObject.Find("Phone Booth 1 custom 1 (1)");
        if (telephoneBooth == null)
            return;

        TelephoneBox telephone = telephoneBooth.GetComponentInChildren<TelephoneBox>(true);
        if (telephone == null)
            return;

        telephone.BindController(rhythm);
        rhythm.BindTelephoneBox(telephone);
    }

    private static void WireBellPresentation(BellPuzzleController bell)
    {
        ShimenawaBellDisplay[] displays = Object.FindObjectsByType<ShimenawaBellDisplay>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < displays.Length; i++)
            displays[i].BindController(bell);

        BellProgressUI[] progressUis = Object.FindObjectsByType<BellProgressUI>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < progressUis.Length; i++)
            progressUis[i].BindController(bell);

        // The fence created by EnsureEntranceFenceWiring later in Awake does not exist yet here,
        // so that method binds it itself.
        TownEntranceFence[] fences = Object.FindObjectsByType<TownEntranceFence>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < fences.Length; i++)
            fences[i].BindController(bell);
    }

    private static void EnsureReverseVoiceRainController()
    {
        // The rain controller is created only when none exists. Without a Gameplay object a new
        // one becomes the host, and later GameObject.Find("Gameplay") calls, such as the one in
        // EnsurePuzzleMarkers, then find it.
        if (Object.FindFirstObjectByType<TownReverseVoiceRainController>(FindObjectsInactive.Include) != null)
            return;

        GameObject gameplay = GameObject.Find("Gameplay");
        GameObject host = gameplay != null ? gameplay : new GameObject("Gameplay");
        GameObject controllerObject = new GameObject("ReverseVoiceRainController");
        controllerObject.transform.SetParent(host.transform, false);
        controllerObject.AddComponent<TownReverseVoiceRainController>();
    }

    private static void EnsurePuzzleMarkers()
    {
        GameObject gameplay = GameObject.Find("Gameplay");
        if (gameplay == null)
            return;

        Transform alleyStart = TownAlleyStartPointLocator.Find();
        Transform reverseVoiceRoot = FindReverseVoiceAreaRootTransform();
        // SuccessTrigger normally exists at this point because EnsureSuccessTrigger runs first
        // whenever the area root is found.
        Transform successTrigger = reverseVoiceRoot != null ? reverseVoiceRoot.Find("SuccessTrigger") : null;

        Vector3 startPos = alleyStart != null ? alleyStart.position : gameplay.transform.position;
        // Fallback chain: the trigger's position, else local (-8, 0, 12) under the area root, else
        // the start position plus (-6, 0, 8). Each marker is lifted 1.4 units, e.g. a start at
        // (10, 0, 5) places the start marker at (10, 1.4, 5).
        Vector3 successPos = successTrigger != null
            ? successTrigger.position
            : reverseVoiceRoot != null
                ? reverseVoiceRoot.TransformPoint(new Vector3(-8f, 0f, 12f))
                : startPos + new Vector3(-6f, 0f, 8f);

        EnsurePuzzleMarker(
            gameplay.transform,
            "Marker_ReverseVoiceStart",
            startPos + Vector3.up * 1.4f,
            TownPuzzleMarker.MarkerMode.ReverseVoiceStart,
            new Color(0.2f, 0.95f, 1f, 1f));

        EnsurePuzzleMarker(
            gameplay.transform,
            "Marker_ReverseVoiceSuccess",
            successPos + Vector3.up * 1.4f,
            TownPuzzleMarker.MarkerMode.ReverseVoiceSuccess,
            new Color(1f, 0.75f, 0.2f, 1f));
    }

    private static void EnsurePuzzleMarker(
        Transform parent,
        string markerName,
        Vector3 worldPosition,
        TownPuzzleMarker.MarkerMode mode,
        Color color)
    {
        Transform existing = parent.Find(markerName);
        GameObject markerObject;
        if (existing != null)
            markerObject = existing.gameObject;
        else
        {
            // New markers are cylinders scaled to (0.45, 0.12, 0.45); the primitive's collider is
            // removed so the marker does not block movement.
            markerObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            markerObject.name = markerName;
            markerObject.transform.SetParent(parent, false);
            markerObject.transform.localScale = new Vector3(0.45f, 0.12f, 0.45f);

            Collider markerCollider = markerObject.GetComponent<Collider>();
            if (markerCollider != null)
                Destroy(markerCollider);
        }

        // The position is reapplied to existing markers too, so repeated calls move them to the
        // current target.
        markerObject.transform.position = worldPosition;

        TownPuzzleMarker marker = markerObject.GetComponent<TownPuzzleMarker>();
        if (marker == null)
            marker = markerObject.AddComponent<TownPuzzleMarker>();

        marker.Configure(mode, color);
    }

    private static void EnsureReverseVoiceCheckpointTrigger()
    {
        GameObject gameplay = GameObject.Find("Gameplay");
        if (gameplay == null)
            return;

        Transform existing = gameplay.transform.Find("ReverseVoiceCheckpoint");
        GameObject triggerObject;
        if (existing != null)
            triggerObject = existing.gameObject;
        else
        {
            triggerObject = new GameObject("ReverseVoiceCheckpoint");
            triggerObject.transform.SetParent(gameplay.transform, false);
        }

        Transform alleyStart = TownAlleyStartPointLocator.Find();
        // Without an alley start, a new checkpoint stays at the Gameplay origin because it is
        // parented with zero local position; with one it sits 4 units ahead along the start's
        // forward direction.
        if (alleyStart != null)
            triggerObject.transform.position = alleyStart.position + alleyStart.forward * 4f;

        BoxCollider box = triggerObject.GetComponent<BoxCollider>();
        if (box == null)
            box = triggerObject.AddComponent<BoxCollider>();

        box.isTrigger = true;
        box.size = new Vector3(6f, 3f, 6f);
        box.center = new Vector3(0f, 1f, 0f);

        if (triggerObject.GetComponent<StoryTrigger>() == null)
            triggerObject.AddComponent<StoryTrigger>();

        StoryTrigger storyTrigger = triggerObject.GetComponent<StoryTrigger>();
        if (storyTrigger != null)
            storyTrigger.ConfigureStageGate("telephone_area", requireBeforeCleared: true);
    }

    private static void EnsureTownZoneStoryTriggers()
    {
        GameObject gameplay = GameObject.Find("Gameplay");
        if (gameplay == null)
            return;

        GameObject telephoneBooth = GameObject.Find("Phone Booth 1 custom 1 (1)");
        Vector3 telephonePos = telephoneBooth != null ? telephoneBooth.transform.position : gameplay.transform.position;
        EnsureZoneStoryTrigger(gameplay.transform, "Trigger_TelephoneArea", telephonePos, new Vector3(10f, 4f, 10f));
    }

    /// <summary>
    /// Both branches end with a trigger box of the given size, raised 1 unit and placed at
    /// worldPos, so repeated calls only re-sync the existing object.
    /// </summary>
    private static void EnsureZoneStoryTrigger(Transform parent, string triggerName, Vector3 worldPos, Vector3 size)
    {
        Transform existing = parent.Find(triggerName);
        GameObject triggerObject;
        if (existing == null)
        {
            triggerObject = new GameObject(triggerName);
            triggerObject.transform.SetParent(parent, false);
            triggerObject.transform.position = worldPos;

            BoxCollider box = triggerObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            box.center = new Vector3(0f, 1f, 0f);
            triggerObject.AddComponent<StoryTrigger>();
        }
        else
        {
            triggerObject = existing.gameObject;
            triggerObject.transform.position = worldPos;
            BoxCollider box = triggerObject.GetComponent<BoxCollider>();
            if (box == null)
                box = triggerObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            box.center = new Vector3(0f, 1f, 0f);
        }

        if (triggerObject.GetComponent<StoryTrigger>() == null)
            triggerObject.AddComponent<StoryTrigger>();

        // Every trigger made by this helper gets the "follow_sound" gate with requireBeforeCleared
        // false, whatever its name.
        triggerObject.GetComponent<StoryTrigger>()?.ConfigureStageGate(
            "follow_sound",
            requireBeforeCleared: false);
    }

    private static void EnsureSuccessTrigger(ReverseVoicePuzzleController voiceController)
    {
        Transform areaRoot = FindReverseVoiceAreaRootTransform();
        if (areaRoot == null)
            return;

        Transform existing = areaRoot.Find("SuccessTrigger");
        GameObject triggerObject;

        GameObject torii = FindSceneObjectByName("Torii");
        // Sits 0.2 above the Torii and 2 units toward world -z; otherwise it falls back to local
        // (-8, 0, 12) under the area root, where the 20×4×33 box covers a wide area.
        Vector3 successPos = torii != null
            ? torii.transform.position + new Vector3(0f, 0.2f, -2f)
            : areaRoot.TransformPoint(new Vector3(-8f, 0f, 12f));

        if (existing != null)
            triggerObject = existing.gameObject;
        else
        {
            triggerObject = new GameObject("SuccessTrigger");
            triggerObject.transform.SetParent(areaRoot, false);
        }

        triggerObject.transform.position = successPos;

        BoxCollider box = triggerObject.GetComponent<BoxCollider>();
        if (box == null)
            box = triggerObject.AddComponent<BoxCollider>();

        box.isTrigger = true;
        box.size = new Vector3(20f, 4f, 33f);
        box.center = new Vector3(0f, 1f, 0f);

        PuzzleSuccessTrigger success = triggerObject.GetComponent<PuzzleSuccessTrigger>();
        if (success == null)
            success = triggerObject.AddComponent<PuzzleSuccessTrigger>();

        if (voiceController != null)
            success.BindVoiceController(voiceController);
    }

    /// <summary>
    /// These nodes are mid-town progress and are left as they are; follow_sound and
    /// follow_sound_intro are handled before this check is reached.
    /// </summary>
    private static bool IsTownProgressNode(string nodeId)
    {
        return nodeId == "telephone_area_intro"
            || nodeId == "telephone_area"
            || nodeId == "reverse_voice_alley_intro"
            || nodeId == "reverse_voice_alley"
            || nodeId == "shrine_intro"
            || nodeId == "shrine"
            || nodeId == "return_room_intro"
            || nodeId == "return_room";
    }

    private System.Collections.IEnumerator SyncFsmAfterStoryLoad()
    {
        yield return null;

        // Setup is repeated so that triggers and markers pick up start points or objects that
        // appeared after Awake; each Ensure call reuses existing objects by name, so nothing is
        // duplicated.
        EnsureReverseVoiceCheckpointTrigger();
        EnsureTownZoneStoryTriggers();
        EnsureSuccessTrigger(FindReverseVoiceController());
        EnsureReverseVoiceRainController();
        EnsurePuzzleMarkers();

        var game = GameManager.Instance;
        var player = game?.StoryPlayer;
        var story = player?.Story;
        var puzzles = game?.Puzzles;
        if (game == null || player == null || story == null || puzzles == null)
        {
            Debug.LogWarning("[TownStoryBootstrap] GameManager/StoryPlayer missing.", this);
            yield break;
        }

        string nodeId = story.CurrentNodeId;

        // Arriving at follow_sound_intro clears rhythm_01, reverse_voice_01 and bells_01 and jumps
        // to follow_sound, while follow_sound itself only clears them. telephone_area_intro with
        // rhythm_01 already cleared moves to telephone_area. Any node outside the progress list,
        // e.g. ending_intro, is reset to follow_sound with the puzzles cleared.
        if (nodeId == "follow_sound_intro")
        {
            ClearTownPuzzles();
            story.JumpToNode("follow_sound");
            nodeId = "follow_sound";
            Debug.Log("[TownStoryBootstrap] Town entry normalized: follow_sound_intro → follow_sound",
                this);
        }
        else if (nodeId == "follow_sound")
        {
            ClearTownPuzzles();
        }
        else if (nodeId == "telephone_area_intro"
            && puzzles.IsCleared("rhythm_01"))
        {
            story.JumpToNode("telephone_area");
            nodeId = "telephone_area";
            Debug.Log("[TownStoryBootstrap] Repaired early rhythm state: telephone_area_intro → telephone_area",
                this);
        }
        else if (!IsTownProgressNode(nodeId))
        {
            string idBefore = nodeId;
            ClearTownPuzzles();
            story.JumpToNode("follow_sound");
            nodeId = "follow_sound";
            Debug.Log($"[TownStoryBootstrap] Direct Town test normalized: {idBefore} → follow_sound", this);
        }

        // Runs on every path, including unchanged progress nodes, so the player reflects the node
        // after any jump; music is rebound because the story manager may have been missing during
        // Awake.
        player.RefreshFromCurrentNode();
        WireTownSceneMusic();
    }
}
