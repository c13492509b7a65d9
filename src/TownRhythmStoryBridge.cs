/*
 * Runs a follow-up sequence once the rhythm puzzle raises OnCleared: it moves the story to
 * telephone_area if needed, hides the phone booth, starts a footstep guide sound and then shows
 * the clear dialogue. Awake fills missing references through name and hierarchy lookups and
 * silences the guide. Start, or an outside call to BindRhythmController, subscribes to OnCleared.
 * The guide emitter comes from the inspector, is found under known objects or is created at
 * runtime, and keeps playing until the story leaves the telephone_area phase. At that point it is
 * stopped and the node-change subscription is removed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// [Clear 지점] Telephone Booth 퍼즐 성공 후 전용 시퀀스 처리.
///
/// 정책:
/// - 퍼즐 성공 후 phone_three 전화음/강제재생 전화음을 다시 재생하지 않는다.
/// - 전화음 대신 checkpoint guide 발소리만 재생한다.
/// - 가이드가 먼저 들린 뒤 독백을 표시한다.
/// </summary>
[DisallowMultipleComponent]
public class TownRhythmStoryBridge : MonoBehaviour
{
    /// <summary>
    /// Both delays are waited in realtime, so they still elapse while Time.timeScale is 0.
    /// </summary>
    [Header("Puzzle 1 Clear Sequence")]
    [Tooltip("퍼즐 성공 뒤 전화부스를 숨기기 전의 짧은 여유입니다. 전화음을 다시 재생하지 않습니다.")]
    [SerializeField, Min(0f)] private float boothHideDelay = 0.12f;
    [Tooltip("발소리 가이드가 먼저 들린 뒤 독백을 표시하기까지의 시간입니다.")]
    [SerializeField, Min(0f)] private float footstepLeadInBeforeDialogue = 0.45f;
    /// <summary>
    /// Assigned only when the guide emitter's AudioSource has no clip yet.
    /// </summary>
    private const string FootstepCueId = "footstep_loop";

    [SerializeField] private RhythmPuzzleController rhythmController;
    [SerializeField] private Transform phoneBoothRoot;
    [SerializeField] private TelephoneBox telephoneBox;

    [SerializeField] private SoundEmitter checkpointGuideEmitter;

    /// <summary>
    /// Set by the first clear signal so the sequence runs once; Start resets it.
    /// </summary>
    private bool handled;
    /// <summary>
    /// Tracks whether OnStoryNodeChanged is subscribed, so that subscribing and unsubscribing each
    /// happen only once.
    /// </summary>
    private bool guideBound;

    /// <summary>
    /// Removing the handler before adding it keeps exactly one subscription, even when the same
    /// controller is bound repeatedly; a different, previously bound controller is unsubscribed
    /// first. A null argument leaves the current binding unchanged.
    /// </summary>
    public void BindRhythmController(RhythmPuzzleController controller)
    {
        if (controller == null) return;
        if (rhythmController != null)
        {
            rhythmController.OnCleared -= HandleRhythmCleared;
        }
        rhythmController = controller;
        rhythmController.OnCleared -= HandleRhythmCleared;
        rhythmController.OnCleared += HandleRhythmCleared;
    }

    private void Awake()
    {
        if (phoneBoothRoot == null)
        {
            // Matches an exact scene object name; if no object has it, phoneBoothRoot stays null
            // and the hide step is skipped.
            var booth = GameObject.Find("Phone Booth 1 custom 1 (1)");
            if (booth != null) phoneBoothRoot = booth.transform;
        }

        if (telephoneBox == null && phoneBoothRoot != null)
        {
            telephoneBox = phoneBoothRoot.GetComponentInChildren<TelephoneBox>(true);
        }

        if (rhythmController == null)
        {
            rhythmController = GetComponent<RhythmPuzzleController>();
        }

        // An emitter assigned in the inspector starts stopped and inactive, so it is heard only
        // after the puzzle is cleared.
        if (checkpointGuideEmitter != null)
        {
            checkpointGuideEmitter.Stop();
            checkpointGuideEmitter.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        handled = false;
        if (rhythmController == null)
        {
            rhythmController = GetComponent<RhythmPuzzleController>();
        }
        if (rhythmController != null)
        {
            BindRhythmController(rhythmController);
        }
    }

    private void OnDestroy()
    {
        if (rhythmController != null)
        {
            rhythmController.OnCleared -= HandleRhythmCleared;
        }
        UnsubscribeNodeChanged();
    }

    // ---------------------------------------------------------------------
    // Puzzle 1 연출
    // ---------------------------------------------------------------------

    private void HandleRhythmCleared()
    {
        // Ignores further OnCleared signals, which would otherwise start overlapping sequences.
        if (handled) return;
        handled = true;
        StartCoroutine(HandleRhythmClearedSequence());
    }

    /// <summary>
    /// 스토리 노드가 이미 다른 노드로 진행된 상태라도, 퍼즐 성공 신호가 들어오면
    /// 상태만 telephone_area 로 되돌린다.
    /// 전화음/SFX는 여기서 다시 재생하지 않는다.
    /// </summary>
    private IEnumerator HandleRhythmClearedSequence()
    {
        // ── 1) 스토리 상태를 phone_three 직후(telephone_area)로 보정 ──
        var story = GameManager.Instance?.Story;
        // Compares the exact node id, so any other node, including one in the same phase, is also
        // jumped back.
        if (story != null && story.CurrentNodeId != "telephone_area")
        {
            string before = story.CurrentNodeId;
            story.JumpToNode("telephone_area");
            Debug.Log($"[{nameof(TownRhythmStoryBridge)}] Rhythm clear state repaired: {before} → telephone_area", this);
        }

        // ── 2) booth 숨김 대기 ──
        yield return new WaitForSecondsRealtime(boothHideDelay);

        // ── 3) 전화부스 숨기기 ──
        if (phoneBoothRoot != null)
        {
            InteractableVisibility.SetVisible(phoneBoothRoot, false);
        }

        // ── 4) 발소리 가이드 시작 ──
        ActivateCheckpointGuide();

        // ── 5) 발소리 선행 후 독백 ──
        yield return new WaitForSecondsRealtime(footstepLeadInBeforeDialogue);
        StoryCanvasController.ShowEvent("event.rhythm_cleared", 0f);

        Debug.Log($"[{nameof(TownRhythmStoryBridge)}] rhythm_01 cleared → booth hidden, checkpoint footsteps started, dialogue shown");
    }

    // ---------------------------------------------------------------------
    // 퍼즐 1 클리어 후 발소리 가이드 (AudioCueLibrary footstep_loop)
    // ---------------------------------------------------------------------

    private void ActivateCheckpointGuide()
    {
        if (checkpointGuideEmitter == null)
        {
            checkpointGuideEmitter = FindOrCreateGuideEmitter();
        }
        if (checkpointGuideEmitter == null)
        {
            Debug.LogWarning($"[{nameof(TownRhythmStoryBridge)}] RhythmClearGuide not found and could not be created.");
            return;
        }

        EnsureGuideCueBound(checkpointGuideEmitter);
        checkpointGuideEmitter.gameObject.SetActive(true);
        checkpointGuideEmitter.Play();
        // Subscribed after Play, so a node change made in step 1 is not seen; only later changes
        // can stop the guide.
        SubscribeNodeChanged();
    }

    /// <summary>
    /// Gameplay/RhythmClearGuide 가 아직 없으면 런타임 생성한다.
    /// </summary>
    private SoundEmitter FindOrCreateGuideEmitter()
    {
        // Search order: an existing Gameplay/RhythmClearGuide, then CheckpointGuide under the
        // alley start point, and only then a new object.
        var gameplay = GameObject.Find("Gameplay");
        if (gameplay != null)
        {
            var existing = gameplay.transform.Find("RhythmClearGuide");
            if (existing != null)
            {
                var sound = existing.GetComponent<SoundEmitter>();
                if (sound != null) return sound;
            }
        }

        var alleyStart = TownAlleyStartPointLocator.Find();
        if (alleyStart != null)
        {
            var checkpoint = alleyStart.Find("CheckpointGuide");
            if (checkpoint != null)
            {
                var sound = checkpoint.GetComponent<SoundEmitter>();
                if (sound != null) return sound;
            }
        }

        // The new object goes under Gameplay if it exists, otherwise under this object, and moves
        // to the alley start point when one is known. It is created inactive, so the added
        // components do not run Awake until ActivateCheckpointGuide activates it.
        Transform parent = gameplay != null ? gameplay.transform : transform;
        var go = new GameObject("RhythmClearGuide");
        go.transform.SetParent(parent, false);
        if (alleyStart != null) go.transform.position = alleyStart.position;
        go.SetActive(false);

        go.AddComponent<AudioSource>();
        go.AddComponent<AudioOcclusionController>();
        var emitter = go.AddComponent<SoundEmitter>();
        emitter.ApplyCheckpointGuideProfile();
        EnsureGuideCueBound(emitter);
        return emitter;
    }

    private void EnsureGuideCueBound(SoundEmitter emitter)
    {
        if (emitter == null) return;
        emitter.ApplyCheckpointGuideProfile();
        var source = emitter.Source;
        // An existing clip is kept; the footstep cue is set only when there is no source or it has
        // no clip.
        if (source != null && source.clip != null) return;

        emitter.SetCue(FootstepCueId);
    }

    private void SubscribeNodeChanged()
    {
        if (guideBound) return;
        var story = GameManager.Instance?.Story;
        if (story == null) return;
        story.OnNodeChanged += OnStoryNodeChanged;
        guideBound = true;
    }

    private void UnsubscribeNodeChanged()
    {
        if (!guideBound) return;
        var story = GameManager.Instance?.Story;
        if (story != null) story.OnNodeChanged -= OnStoryNodeChanged;
        guideBound = false;
    }

    private void OnStoryNodeChanged(string nowNodeId)
    {
        // Nodes still in the telephone_area phase keep the guide playing. The first node outside
        // that phase stops and hides the guide and unsubscribes, so the guide stays off until
        // ActivateCheckpointGuide runs again.
        if (StoryNodePhase.IsPhase(nowNodeId, "telephone_area")) return;
        if (checkpointGuideEmitter != null)
        {
            checkpointGuideEmitter.Stop();
            checkpointGuideEmitter.gameObject.SetActive(false);
        }
        UnsubscribeNodeChanged();
    }
}
