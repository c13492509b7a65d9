/*
 * Applies story FSM node changes to the current scene. On each OnNodeChanged it toggles the town
 * area objects by phase and silences the footstep emitter. It then plays or clears dialogue
 * depending on whether the node is allowed in the active scene, syncs the story canvas, and
 * forwards the id to the ending controller and the room props. Advance requests pass gates for
 * demo end, presentation lock, the telephone checkpoint and per-scene allowed next nodes before
 * reaching StoryManager.TryAdvance. A sceneLoaded hook resyncs after room loads and queues the
 * town door sound and arrival dialogue.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Bridges authored story FSM to scene cues and HUD.
/// </summary>
public class StoryPlayer : MonoBehaviour
{
    [SerializeField]
    GameObject telephoneArea;
    [SerializeField]
    GameObject reverseVoiceArea;
    [SerializeField]
    GameObject shrineArea;
    [SerializeField]
    DialogueManager dialogueManager;
    [SerializeField]
    SoundEmitter footstepSource;

    [SerializeField]
    EndingController endingController;

    [SerializeField]
    RoomPropController roomProps;

    StoryManager storyManager;
    PuzzleManager puzzleManager;
    /// <summary>
    /// Set by NotifyDemoEnded and cleared only by ResetForNewGame; it blocks every kind of advance,
    /// including cutscene advances.
    /// </summary>
    bool demoEnded;
    bool presentationLocked;
    /// <summary>
    /// True only while RequestAdvanceFromCheckpoint runs, which lets it pass the telephone
    /// checkpoint block.
    /// </summary>
    bool allowCheckpointAdvance;
    /// <summary>
    /// One-shot flag set by ResetForNewGame and consumed by the next Game_Room load.
    /// </summary>
    bool refreshOnNextRoomLoad;
    /// <summary>
    /// Set by AdvanceFromCutscene and consumed by the very next HandleNodeChanged.
    /// </summary>
    bool suppressNextDialogue;
    Coroutine townArrivalDialogueRoutine;
    Coroutine townDoorCloseRoutine;
    /// <summary>
    /// Keeps the town arrival dialogue from being queued twice. Only ResetForNewGame or a coroutine
    /// that finds itself outside the town scene clears it.
    /// </summary>
    bool townArrivalDialogueQueuedOrPlayed;

    public StoryManager Story => storyManager;

    public bool IsInputLocked => demoEnded || presentationLocked;

    public DialogueManager DialogueManager => dialogueManager;

    public void BindDialogueManager(DialogueManager manager)
    {
        if (manager != null)
        {
            dialogueManager = manager;
        }
    }

    public void BindTownAreas(GameObject telephone, GameObject reverseVoice, GameObject shrine)
    {
        // Clearing the footstep emitter here means UpdateFootstepSource does nothing until
        // BindRoomScene supplies one again.
        footstepSource = null;

        // Null arguments keep the previous references, so a partial rebind leaves the other areas
        // as they were.
        if (telephone != null) telephoneArea = telephone;
        if (reverseVoice != null) reverseVoiceArea = reverseVoice;
        if (shrine != null) shrineArea = shrine;
    }

    public void BindRoomScene(RoomPropController props, SoundEmitter footstep, EndingController ending)
    {
        if (props != null)
        {
            roomProps = props;
        }

        if (footstep != null)
        {
            footstepSource = footstep;
        }

        if (ending != null)
        {
            endingController = ending;
        }
    }

    /// <summary>
    /// 타운 씬 복귀 등: 현재 FSM 노드 기준으로 영역·대사·발소리를 다시 맞춘다.
    /// </summary>
    public void RefreshFromCurrentNode()
    {
        if (storyManager == null || string.IsNullOrEmpty(storyManager.CurrentNodeId))
        {
            return;
        }

        // Replays the full node handling, including dialogue, without moving the FSM.
        HandleNodeChanged(storyManager.CurrentNodeId);
    }

    public void Initialize(StoryManager manager, PuzzleManager puzzles)
    {
        storyManager = manager;
        puzzleManager = puzzles;
    }

    public void ResetForNewGame(StoryManager manager, PuzzleManager puzzles)
    {
        if (storyManager != null)
        {
            // The old manager is unsubscribed before it is replaced, so it stops driving this
            // player.
            storyManager.OnNodeChanged -= HandleNodeChanged;
        }

        storyManager = manager;
        puzzleManager = puzzles;
        demoEnded = false;
        presentationLocked = false;
        allowCheckpointAdvance = false;
        suppressNextDialogue = false;
        refreshOnNextRoomLoad = true;
        townArrivalDialogueQueuedOrPlayed = false;
        dialogueManager?.ClearDialogue();

        if (townArrivalDialogueRoutine != null)
        {
            StopCoroutine(townArrivalDialogueRoutine);
            townArrivalDialogueRoutine = null;
        }

        if (townDoorCloseRoutine != null)
        {
            StopCoroutine(townDoorCloseRoutine);
            townDoorCloseRoutine = null;
        }

        // With either manager missing, the flags and routines are reset but nothing is loaded or
        // subscribed.
        if (storyManager == null || puzzleManager == null)
        {
            return;
        }

        // 중복 구독을 막기 위해 먼저 해제한 뒤 다시 구독한다.
        storyManager.OnNodeChanged -= HandleNodeChanged;
        storyManager.OnNodeChanged += HandleNodeChanged;
        // The subscription must come before Load, because Load enters "wake_up" and raises
        // OnNodeChanged synchronously.
        StoryFlowData data = JsonLoader.LoadJson<StoryFlowData>("Story/story_flow.json");
        if (data != null)
        {
            storyManager.Load(data, puzzleManager, "wake_up");
        }

        NotifyHintContentReady();
    }

    void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (refreshOnNextRoomLoad && scene.name == "Game_Room")
        {
            // The refresh is cleared before it starts, so it runs once per reset and is deferred
            // one frame.
            refreshOnNextRoomLoad = false;
            StartCoroutine(RefreshAfterRoomLoad());
        }

        if (scene.name == "Game_TownPuzzle")
        {
            if (SceneFlowManager.ConsumeTownDoorCloseRequest())
            {
                if (townDoorCloseRoutine != null)
                {
                    // Only one door-close routine runs at a time; a newer request replaces a
                    // pending one.
                    StopCoroutine(townDoorCloseRoutine);
                }

                townDoorCloseRoutine = StartCoroutine(PlayTownDoorCloseAfterSceneStart());
            }

            // The arrival dialogue is queued only at follow_sound_intro; repeated town loads are
            // ignored by the queued flag.
            if (storyManager != null && storyManager.CurrentNodeId == "follow_sound_intro")
            {
                QueueTownArrivalDialogue(0.3f);
            }
        }
    }

    IEnumerator RefreshAfterRoomLoad()
    {
        // Wait one frame so Room scene objects (DialogueManager, machines) are fully awake.
        yield return null;
        RefreshFromCurrentNode();
    }

    IEnumerator PlayTownDoorCloseAfterSceneStart()
    {
        // 씬 활성화 직후가 아니라 한 프레임 뒤에 재생한다.
        yield return null;
        if (SceneManager.GetActiveScene().name != "Game_TownPuzzle")
        {
            townDoorCloseRoutine = null;
            yield break;
        }

        AudioCueLibrary cues = AudioCueLibrary.Instance;
        // Polls up to five more frames for the audio library before giving up.
        for (int attempts = 0; cues == null && attempts < 5; attempts++)
        {
            yield return null;
            cues = AudioCueLibrary.Instance;
        }

        if (cues == null)
        {
            Debug.LogWarning("[StoryPlayer] Town arrival door-close skipped: AudioCueLibrary missing.", this);
            townDoorCloseRoutine = null;
            yield break;
        }

        // The position falls back from the main camera, to the Player-tagged object, to the world
        // origin.
        Vector3 pos = Camera.main != null
            ? Camera.main.transform.position
            : GameObject.FindGameObjectWithTag("Player") != null
                ? GameObject.FindGameObjectWithTag("Player").transform.position
                : Vector3.zero;

        cues.PlayOneShot("door_close", pos);
        townDoorCloseRoutine = null;
    }

    void Awake()
    {
        if (dialogueManager == null)
        {
            dialogueManager = GetComponent<DialogueManager>();
        }

        if (endingController == null)
        {
            endingController = GetComponent<EndingController>();
        }

        // Subscribed here and removed in OnDestroy, so scene loads reach this object for its whole
        // lifetime.
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    void Start()
    {
        if (storyManager == null || puzzleManager == null)
        {
            Debug.LogError("[StoryPlayer] StoryPlayer not initialized.", this);
            return;
        }

        storyManager.OnNodeChanged -= HandleNodeChanged;
        storyManager.OnNodeChanged += HandleNodeChanged;

        // If the FSM already has a node, for example from ResetForNewGame, that node is replayed
        // instead of reloading the flow.
        if (!string.IsNullOrEmpty(storyManager.CurrentNodeId))
        {
            HandleNodeChanged(storyManager.CurrentNodeId);
            NotifyHintContentReady();
            return;
        }

        StoryFlowData data = JsonLoader.LoadJson<StoryFlowData>("Story/story_flow.json");
        if (data == null)
        {
            return;
        }

        storyManager.Load(data, puzzleManager, "wake_up");
        NotifyHintContentReady();
    }

    void NotifyHintContentReady()
    {
        // Only a HintContentManager on this same GameObject is notified.
        var hints = GetComponent<HintContentManager>();
        hints?.EnsureStorySubscription();
    }

    void OnDestroy()
    {
        if (storyManager != null)
        {
            storyManager.OnNodeChanged -= HandleNodeChanged;
        }

        SceneManager.sceneLoaded -= HandleSceneLoaded;

        if (townArrivalDialogueRoutine != null)
        {
            StopCoroutine(townArrivalDialogueRoutine);
            townArrivalDialogueRoutine = null;
        }

        if (townDoorCloseRoutine != null)
        {
            StopCoroutine(townDoorCloseRoutine);
            townDoorCloseRoutine = null;
        }
    }

    public bool RequestAdvance()
    {
        // All three request entry points share the same gated TryAdvance.
        return TryAdvance();
    }

    public bool RequestAdvanceFromTrigger()
    {
        return TryAdvance();
    }

    public bool RequestAdvanceFromInteraction()
    {
        return TryAdvance();
    }

    /// <summary>
    /// 컷신에서 다음 노드로 보낸다. 연출 잠금과 무관하게 진행하며, 다음 노드의 대사는 재생하지 않는다.
    /// </summary>
    public bool AdvanceFromCutscene()
    {
        if (demoEnded || storyManager == null)
        {
            return false;
        }

        // Unlike TryAdvance, this path ignores presentationLocked but keeps the checkpoint and
        // scene gates.
        if (ShouldBlockTelephoneCheckpointAdvance() || !CanAdvanceInCurrentScene())
        {
            return false;
        }

        // The flag must be set before TryAdvance, because the node change handler runs inside that
        // call. If no node is entered, the flag is cleared so it cannot swallow a later node's
        // dialogue.
        suppressNextDialogue = true;
        bool moved = storyManager.TryAdvance();
        if (!moved)
        {
            suppressNextDialogue = false;
        }

        return moved;
    }

    public bool RequestAdvanceFromCheckpoint()
    {
        allowCheckpointAdvance = true;
        try
        {
            return TryAdvance();
        }
        finally
        {
            // The finally block restores the flag even if advancing throws.
            allowCheckpointAdvance = false;
        }
    }

    public bool TryAdvance()
    {
        if (demoEnded || presentationLocked || storyManager == null)
        {
            return false;
        }

        if (ShouldBlockTelephoneCheckpointAdvance())
        {
            return false;
        }

        if (!CanAdvanceInCurrentScene())
        {
            return false;
        }

        // A true result means StoryManager entered the next node and HandleNodeChanged has already
        // run.
        return storyManager.TryAdvance();
    }

    /// <summary>
    /// 연출 대화를 건너뛸 때 타운 시작 대사가 이중 재생되지 않도록 한다.
    /// </summary>
    public void PlayTownArrivalDialogueAfterDelay(float delay)
    {
        QueueTownArrivalDialogue(delay);
    }

    void QueueTownArrivalDialogue(float delay)
    {
        if (townArrivalDialogueQueuedOrPlayed)
        {
            return;
        }

        // The flag is set as soon as the dialogue is queued, so a second call during the delay is
        // ignored.
        townArrivalDialogueQueuedOrPlayed = true;
        if (townArrivalDialogueRoutine != null)
        {
            StopCoroutine(townArrivalDialogueRoutine);
        }

        townArrivalDialogueRoutine = StartCoroutine(PlayDialogueAfterSceneVisible("town_arrival_alone", delay));
    }

    IEnumerator PlayDialogueAfterSceneVisible(string dialogueId, float delay)
    {
        // 씬 진입 시 기기·문·소품 OnEnable이 먼저 끝난다. 첫 프레임부터 시작하지 말고 한 틱 비운 뒤 HUD를 연다.
        yield return null;

        if (delay > 0f)
        {
            // Realtime waiting ignores Time.timeScale, so a paused game still counts down.
            yield return new WaitForSecondsRealtime(delay);
        }

        // 같은 프레임 로드 완료가 겹칠 때 마을 아닌 씬에서 첫 대사가 켜지지 않게 한다.
        if (SceneManager.GetActiveScene().name != "Game_TownPuzzle")
        {
            // Clearing the flag here lets a later town load queue the dialogue again.
            townArrivalDialogueQueuedOrPlayed = false;
            townArrivalDialogueRoutine = null;
            yield break;
        }

        if (dialogueManager == null)
        {
            // Searches again for up to five frames, including inactive objects.
            for (int attempts = 0; attempts < 5 && dialogueManager == null; attempts++)
            {
                yield return null;
                dialogueManager = FindFirstObjectByType<DialogueManager>(FindObjectsInactive.Include);
            }
        }

        // The queued flag stays set on this path, so the dialogue is not retried.
        if (dialogueManager == null)
        {
            Debug.LogWarning("[StoryPlayer] Town arrival dialogue skipped: DialogueManager missing.", this);
            townArrivalDialogueRoutine = null;
            yield break;
        }

        dialogueManager.PlayForNode(dialogueId);
        townArrivalDialogueRoutine = null;
    }

    public void SetPresentationLocked(bool locked)
    {
        presentationLocked = locked;
    }

    public void NotifyDemoEnded()
    {
        demoEnded = true;
        // Ending the demo also locks presentation; since demoEnded stays true, a later
        // SetPresentationLocked(false) does not re-enable advancing.
        presentationLocked = true;
    }

    /// <summary>
    /// N 입력으로만 전진하는 마을 노드는 더 이상 없다. 항상 false.
    /// </summary>
    public static bool IsTownIntroAdvanceViaNOnly(string nodeId)
    {
        return false;
    }
    
    void HandleNodeChanged(string nodeId)
    {
        Debug.Log($"[Story] Node: {nodeId}");

        UpdateTelephoneArea(nodeId);
        UpdateReverseVoiceArea(nodeId);
        UpdateShrineArea(nodeId);
        UpdateFootstepSource(nodeId);

        if (dialogueManager == null)
        {
            Debug.LogWarning("[Story] DialogueManager missing. StoryCanvas dialogue will not display.", this);
        }

        // The flag is read and cleared first, so a suppression covers exactly one node change.
        bool suppressDialogue = suppressNextDialogue;
        suppressNextDialogue = false;

        if (!suppressDialogue && CanShowDialogueForCurrentScene(nodeId))
        {
            dialogueManager?.PlayForNode(nodeId);
        }
        else
        {
            dialogueManager?.ClearDialogue();
        }

        // Refresh story canvas content after the dialogue for this node has been set.
        StoryCanvasController.Active?.SyncFromCurrentStory();

        // The ending controller and room props receive every node, whatever the active scene.
        endingController?.HandleNode(nodeId);
        roomProps?.SetVisibleForNode(nodeId);
    }

    bool CanAdvanceInCurrentScene()
    {
        string sceneName = SceneManager.GetActiveScene().name;
        // The gate checks the next node, not the current one. For example, in Game_Room before the
        // town clear, moving from wake_up_intro to follow_sound_intro is allowed, but a next of
        // telephone_area_intro is refused. An empty next returns true and leaves the refusal to
        // StoryManager.
        string next = storyManager.CurrentNode?.next ?? string.Empty;
        if (string.IsNullOrEmpty(next))
        {
            return true;
        }

        if (sceneName == "Game_Room")
        {
            return IsRoomNodeAllowed(next);
        }

        if (sceneName == "Game_TownPuzzle")
        {
            return IsTownNodeAllowed(next);
        }

        return true;
    }

    bool ShouldBlockTelephoneCheckpointAdvance()
    {
        if (allowCheckpointAdvance || storyManager == null || puzzleManager == null)
        {
            return false;
        }

        if (SceneManager.GetActiveScene().name != "Game_TownPuzzle")
        {
            return false;
        }

        // Once the rhythm puzzle is cleared in telephone_area, only a checkpoint may advance the story.
        if (!StoryNodePhase.IsPhase(storyManager.CurrentNodeId, "telephone_area"))
        {
            return false;
        }

        // In telephone_area in town, advancing is blocked once rhythm_01 is cleared; only the
        // checkpoint path sets allowCheckpointAdvance and gets through.
        return puzzleManager.IsCleared("rhythm_01");
    }

    static bool CanShowDialogueForCurrentScene(string nodeId)
    {
        string sceneName = SceneManager.GetActiveScene().name;

        if (sceneName == "Game_Room")
        {
            return IsRoomNodeAllowed(nodeId);
        }

        if (sceneName == "Game_TownPuzzle")
        {
            return IsTownNodeAllowed(nodeId);
        }

        return true;
    }

    static bool IsRoomNodeAllowed(string nodeId)
    {
        if (SceneFlowManager.ReturnedToRoomAfterTownClear)
        {
            // After the town clear, only these two exact ids are allowed, not their phase
            // variants.
            return nodeId == "ending_intro" || nodeId == "ending";
        }

        return nodeId == "wake_up"
               || nodeId == "wake_up_intro"
               || nodeId == "follow_sound_intro";
    }

    static bool IsTownNodeAllowed(string nodeId)
    {
        // The wake_up and ending phases are excluded outright; any id outside the listed phases
        // also returns false.
        if (StoryNodePhase.IsPhase(nodeId, "wake_up"))
        {
            return false;
        }

        if (StoryNodePhase.IsPhase(nodeId, "ending"))
        {
            return false;
        }

        return StoryNodePhase.IsPhase(nodeId, "follow_sound")
               || StoryNodePhase.IsPhase(nodeId, "telephone_area")
               || StoryNodePhase.IsPhase(nodeId, "reverse_voice_alley")
               || StoryNodePhase.IsPhase(nodeId, "shrine")
               || StoryNodePhase.IsPhase(nodeId, "return_room");
    }

    void UpdateFootstepSource(string nodeId)
    {
        if (footstepSource == null)
        {
            return;
        }

        // Every node change stops and hides the emitter, whatever the node id.
        footstepSource.Stop();
        footstepSource.gameObject.SetActive(false);
    }

    void UpdateTelephoneArea(string nodeId)
    {
        if (telephoneArea != null)
        {
            // Each area object is active only while the node is in its own phase.
            telephoneArea.SetActive(StoryNodePhase.IsPhase(nodeId, "telephone_area"));
        }
    }

    void UpdateReverseVoiceArea(string nodeId)
    {
        if (reverseVoiceArea != null)
        {
            reverseVoiceArea.SetActive(StoryNodePhase.IsPhase(nodeId, "reverse_voice_alley"));
        }
    }

    void UpdateShrineArea(string nodeId)
    {
        if (shrineArea != null)
        {
            shrineArea.SetActive(StoryNodePhase.IsPhase(nodeId, "shrine"));
        }
    }
}
