/*
 * Runs a story UI canvas with three parts: a dialogue line that can hide itself after a real-time
 * delay, a four-entry memo book whose entries unlock as the story advances and swap to completed
 * variants, and a scripted ending reveal. Memo state comes from the bound story's current node
 * phase, a static session completion array and cleared puzzles. RefreshMemoStateIfChanged packs
 * these into a signature and reapplies texts and visibility only when the signature changes or a
 * caller forces it. Story node events, language changes, a throttled poll in Update and the public
 * entry points all call it. Language-specific layout tweaks are applied over cached authored
 * layouts, so switching language undoes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector references can be left empty. ResolveReferencesIfNeeded fills them by searching this
/// object's own hierarchy for children with fixed names.
/// </summary>
[DisallowMultipleComponent]
public sealed class StoryCanvasController : MonoBehaviour
{
    [Header("Dialogue UI")]
    [SerializeField] private GameObject dialogueRoot;
    /// <summary>
    /// If this is left null, it is looked up as the TMP_Text on a child named TXT_Dialogue.
    /// </summary>
    [SerializeField] private TMP_Text dialogueText;

    [Header("Memo UI")]
    [SerializeField] private GameObject memoRoot;
    /// <summary>
    /// These are re-checked by name on every resolve. An assigned object whose name is not
    /// TXT_Memo_0X is replaced by the lookup result, which may be null, so renaming these objects
    /// breaks the wiring.
    /// </summary>
    [SerializeField] private GameObject memo01;
    [SerializeField] private GameObject memo02;
    [SerializeField] private GameObject memo03;
    [SerializeField] private GameObject memo04;

    [Header("Completed Memo UI (☑ variants)")]
    [Tooltip("TXT_Memo_Suc_01. Activated instead of TXT_Memo_01 after the player reaches Puzzle 1.")]
    [SerializeField] private GameObject memoSuccess01;
    [Tooltip("TXT_Memo_Suc_02. Activated instead of TXT_Memo_02 after the rhythm puzzle is cleared.")]
    [SerializeField] private GameObject memoSuccess02;
    [Tooltip("TXT_Memo_Suc_03. Activated instead of TXT_Memo_03 after the reverse-rain puzzle is cleared.")]
    [SerializeField] private GameObject memoSuccess03;
    [Tooltip("TXT_Memo_Suc_04. Activated instead of TXT_Memo_04 after the bell puzzle is cleared.")]
    [SerializeField] private GameObject memoSuccess04;
    /// <summary>
    /// Receives the catalog text for memo.close on each localized refresh.
    /// </summary>
    [SerializeField] private GameObject memoCloseHint;

    [Header("Ending Memo UI")]
    [SerializeField] private GameObject memoEnding01;
    [SerializeField] private GameObject memoEnding02;
    [SerializeField] private GameObject memoEnding03;
    [SerializeField] private GameObject memoEnding04;

    [Header("Ending Timing")]
    [Tooltip("엔딩에서 메모 책 전체가 화면에 나타나는 시간입니다. 일반 인게임 M 메모에는 적용되지 않습니다.")]
    [SerializeField, Min(0.05f)] private float endingMemoRootFadeInDuration = 0.85f;
    /// <summary>
    /// Real-time pause after the book has faded in and before the first swap. Like every ending
    /// timing here, it uses unscaled time, so a Time.timeScale of 0 does not stall the sequence.
    /// </summary>
    [SerializeField, Min(0f)] private float endingInitialHold = 1.25f;
    [Tooltip("체크 메모(TXT_Memo_Suc_0X)가 사라지는 시간입니다.")]
    [SerializeField, Min(0.05f)] private float endingSuccessFadeOutDuration = 0.45f;
    [Tooltip("해석 텍스트(TXT_Memo_Ending0X)가 나타나는 시간입니다.")]
    [SerializeField, Min(0.05f)] private float endingTextFadeInDuration = 0.45f;
    /// <summary>
    /// Pause after each of the four swaps, including the last one before onComplete runs. With the
    /// defaults the sequence lasts about 0.85 + 1.25 + 4 × (0.45 + 0.45 + 2.15) = 14.3 seconds.
    /// </summary>
    [SerializeField, Min(0f)] private float endingEntryHold = 2.15f;

    [Header("Ending Memo Appearance")]
    [Tooltip("엔딩 연출에서만 메모 책/체크박스/텍스트의 밝기를 조절합니다. 1은 원본 밝기, 낮을수록 어두워집니다. 일반 인게임 메모에는 적용되지 않습니다.")]
    [SerializeField, Range(0.25f, 1f)] private float endingMemoBrightness = 0.72f;
    [Tooltip("엔딩 연출에서만 메모 책/체크박스/텍스트에 곱해지는 색상입니다. Alpha는 Fade 전환이 사용하므로 RGB만 조절하세요. 일반 인게임 메모에는 적용되지 않습니다.")]
    [SerializeField] private Color endingMemoTint = Color.white;

    [Header("Ending Memo English Layout")]
    [Tooltip("영문 엔딩 문장이 겹치지 않도록, 영문일 때만 각 문장의 영역과 자동 글자 크기를 압축 레이아웃으로 바꿉니다.")]
    [SerializeField] private bool useCompactEnglishEndingMemoLayout = true;
    /// <summary>
    /// These two sizes apply only to ending memo 01. Memos 02–04 use fixed sizes of 17 and 12 in
    /// the compact layout.
    /// </summary>
    [SerializeField, Range(14f, 24f)] private float englishEndingTextMaxSize = 19f;
    [SerializeField, Range(10f, 18f)] private float englishEndingTextMinSize = 13f;

    [Header("Japanese Memo Layout")]
    [Tooltip("일본어 폰트의 실제 행 높이가 커지는 것을 보정합니다. 일본어일 때만 일반/완료 메모 01~04 전체에 동일하게 적용됩니다.")]
    [SerializeField] private bool useJapaneseMemoTextAdjustment = true;
    [Tooltip("일본어일 때 TXT_Memo_01~04 / TXT_Memo_Suc_01~04의 글자 크기에서 뺄 값입니다.")]
    [SerializeField, Range(0f, 3f)] private float japaneseMemoAllFontSizeReduction = 1f;

    [Header("Japanese Ending Memo 04 Position")]
    [Tooltip("일본어 엔딩 메모 04(TXT_Memo_Ending04)만 아래로 아주 조금 이동합니다. 한국어/영어에는 적용되지 않습니다.")]
    [SerializeField] private bool useJapaneseEndingMemo04PositionAdjustment = true;
    [Tooltip("음수는 아래 이동입니다. 기본값 -12는 오른쪽 페이지에서 4번 엔딩 문장을 살짝 아래로 내립니다.")]
    [SerializeField, Range(-40f, 0f)] private float japaneseEndingMemo04VerticalOffset = -12f;

    [Header("Ending Memo Localized Font Size")]
    [Tooltip("한국어 엔딩 메모 01~04에만 적용하는 고정 폰트 축소값입니다.")]
    [SerializeField, Range(0f, 3f)] private float koreanEndingMemoFontSizeReduction = 1f;
    [Tooltip("일본어 엔딩 메모 01~04에만 적용하는 고정 폰트 축소값입니다.")]
    [SerializeField, Range(0f, 3f)] private float japaneseEndingMemoFontSizeReduction = 2f;
    [Tooltip("영문 엔딩 메모 04만 기본 영문 레이아웃보다 아래로 이동할 UI 단위입니다. 음수는 아래 이동입니다.")]
    [SerializeField, Range(-40f, 0f)] private float englishEndingMemo04VerticalOffset = -15f;

    /// <summary>
    /// Lazily filled by Active. It is cleared at runtime start and when the owning instance is
    /// destroyed.
    /// </summary>
    private static StoryCanvasController active;
    /// <summary>
    /// Static, so completion survives scene loads within one run. Slot i-1 holds memo i.
    /// GetMemoCompletionMask also writes to it, so completion inferred from the story or puzzles
    /// becomes sticky.
    /// </summary>
    private static readonly bool[] sessionMemoCompleted = new bool[4];

    /// <summary>
    /// Rewritten from the visible tier whenever a refresh passes the signature check. Values set
    /// through SetMemoUnlocked can therefore be overwritten by the next such refresh.
    /// </summary>
    private readonly bool[] memoUnlocked = new bool[4];
    /// <summary>
    /// This list and the next one are parallel: entry i of the colors is the original color of
    /// graphic i.
    /// </summary>
    private readonly List<Graphic> memoGraphics = new List<Graphic>();
    private readonly List<Color> memoGraphicOriginalColors = new List<Color>();
    /// <summary>
    /// Once set, this flag is never cleared, so graphics added under memoRoot later are not dimmed
    /// or restored.
    /// </summary>
    private bool memoGraphicColorsCached;
    private CanvasGroup memoRootCanvasGroup;
    private Coroutine hideDialogueRoutine;
    /// <summary>
    /// Non-null while the ending plays. It pauses polling and keeps the memo book dimmed when it is
    /// opened or closed.
    /// </summary>
    private Coroutine endingRoutine;
    private StoryManager boundStory;
    /// <summary>
    /// Reset to int.MinValue so the next comparison sees a change.
    /// </summary>
    private int lastMemoStateSignature = int.MinValue;
    /// <summary>
    /// Acts as a high-water mark, so memos stay visible at nodes that map to tier 0. Only
    /// ResetMemoProgressForNewGame lowers it.
    /// </summary>
    private int highestMemoTierReached;
    private float nextMemoStatePollAt;

    /// <summary>
    /// For example, a configured 3 s shows for 2.5 s, while a configured 1.2 s gives max(1, 0.7),
    /// so the line shows for 1 s.
    /// </summary>
    private const float PresentationDurationTrimSeconds = 0.5f;
    private const float MemoStatePollSeconds = 0.2f;

    /// <summary>
    /// These are catalog keys. The completed variants use the same key with a .done suffix, written
    /// out literally where they are used.
    /// </summary>
    private const string Memo01Key = "memo.01";
    private const string Memo02Key = "memo.02";
    private const string Memo03Key = "memo.03";
    private const string Memo04Key = "memo.04";
    private const string Ending01Key = "ending.01";
    private const string Ending02Key = "ending.02";
    private const string Ending03Key = "ending.03";
    private const string Ending04Key = "ending.04";

    /// <summary>
    /// Ending defaults are keyed by memo index 1–4, and Japanese defaults by TMP_Text instance ID.
    /// Each is captured the first time a text is seen, before any tweak is applied, so it records
    /// the authored layout.
    /// </summary>
    private readonly Dictionary<int, EndingMemoTextLayoutState> endingMemoLayoutDefaults = new Dictionary<int, EndingMemoTextLayoutState>();
    private readonly Dictionary<int, JapaneseMemoTextLayoutState> japaneseMemoTextDefaults = new Dictionary<int, JapaneseMemoTextLayoutState>();

    /// <summary>
    /// Snapshot used to undo the Japanese memo adjustment when another language is selected.
    /// </summary>
    private sealed class JapaneseMemoTextLayoutState
    {
        public float fontSize;
        public bool enableAutoSizing;
        public float fontSizeMin;
        public float fontSizeMax;
        public float lineSpacing;
        public Vector4 margin;
    }

    /// <summary>
    /// Holds the rect position and size as well as the text settings, because the compact English
    /// layout moves and resizes the rects.
    /// </summary>
    private sealed class EndingMemoTextLayoutState
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public float fontSize;
        public bool enableAutoSizing;
        public float fontSizeMin;
        public float fontSizeMax;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;
        public float lineSpacing;
        public Vector4 margin;
    }

    public static StoryCanvasController Active
    {
        get
        {
            if (active != null)
                return active;

            // Inactive objects are included, so this can return a controller that is currently
            // disabled.
            active = FindFirstObjectByType<StoryCanvasController>(FindObjectsInactive.Include);
            return active;
        }
    }

    /// <summary>
    /// Takes a 1-based index. Values outside 1–4 are ignored. Completion is kept only in the static
    /// array, and the active instance is refreshed at once.
    /// </summary>
    public static void MarkMemoCompleted(int index)
    {
        if (index < 1 || index > sessionMemoCompleted.Length)
            return;

        sessionMemoCompleted[index - 1] = true;
        Active?.RefreshMemoStateIfChanged(true);
    }

    /// <summary>
    /// Clears stored completion and the tier high-water mark. GetMemoCompletionMask will mark
    /// entries again if the current node or cleared puzzles still imply progress.
    /// </summary>
    public static void ResetMemoProgressForNewGame()
    {
        Array.Clear(sessionMemoCompleted, 0, sessionMemoCompleted.Length);
        if (Active != null)
        {
            Active.highestMemoTierReached = 0;
            Active.lastMemoStateSignature = int.MinValue;
            Active.RefreshMemoStateIfChanged(true);
        }
    }

    /// <summary>
    /// SubsystemRegistration runs when play starts, before the first scene loads, so static memo
    /// state from an earlier play session does not carry over.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetMemoProgressAtRuntimeStart()
    {
        Array.Clear(sessionMemoCompleted, 0, sessionMemoCompleted.Length);
        for (int i = 1; i <= sessionMemoCompleted.Length; i++)
            PlayerPrefs.DeleteKey("footprints.memo.completed." + i);
        PlayerPrefs.DeleteKey("footprints.memo.progress.schema");
        PlayerPrefs.Save();
        active = null;
    }

    private static bool IsMemoCompleted(int index)
    {
        return index >= 1 && index <= sessionMemoCompleted.Length && sessionMemoCompleted[index - 1];
    }

    /// <summary>
    /// Memo open state reads the root's own active flag. Dialogue visibility uses
    /// activeInHierarchy, so it also requires every parent to be active.
    /// </summary>
    public bool IsMemoOpen => memoRoot != null && memoRoot.activeSelf;
    public bool IsDialogueVisible => dialogueRoot != null && dialogueRoot.activeInHierarchy;
    public bool IsEndingSequencePlaying => endingRoutine != null;

    private void Awake()
    {
        // A second controller destroys its whole GameObject, not just this component.
        if (active != null && active != this)
        {
            Destroy(gameObject);
            return;
        }

        active = this;
        ResolveReferencesIfNeeded();
        // The hierarchy is normalized before the colors are cached, so success memos moved under
        // memoRoot are included in the brightness cache.
        NormalizeMemoSuccessHierarchy();
        CacheMemoGraphicColorsIfNeeded();
        RestoreMemoGraphicBrightness();
        // Also adds a CanvasGroup to memoRoot if it has none.
        RestoreMemoRootAlpha();
        ApplyFreshVisualBaseline();
        SetActive(dialogueRoot, false);
        SetActive(memoRoot, false);
    }

    /// <summary>
    /// Each enable subscribes to language changes and starts a new attempt to bind the story.
    /// </summary>
    private void OnEnable()
    {
        LocalizationManager.LanguageChanged += HandleLanguageChanged;
        StartCoroutine(BindAfterSceneStart());
    }

    private void OnDisable()
    {
        LocalizationManager.LanguageChanged -= HandleLanguageChanged;
        UnbindStory();
    }

    private void OnDestroy()
    {
        if (active == this)
            active = null;

        UnbindStory();
    }

    private void Update()
    {
        // Polling is skipped during the ending. A refresh there would reactivate success memos
        // that the ending has faded out.
        if (endingRoutine != null || Time.unscaledTime < nextMemoStatePollAt)
            return;

        nextMemoStatePollAt = Time.unscaledTime + MemoStatePollSeconds;
        RefreshMemoStateIfChanged(false);
    }

    private IEnumerator BindAfterSceneStart()
    {
        // GameManager may finish its scene setup on a later frame.
        for (int i = 0; i < 10; i++)
        {
            BindStoryIfReady();
            if (boundStory != null)
                break;

            yield return null;
        }

        RefreshMemoStateIfChanged(true);
    }

    /// <summary>
    /// Repeats Awake's visual reset, then binds and forces a refresh. Unlike a new game, it keeps
    /// highestMemoTierReached.
    /// </summary>
    public void InitializeRuntimeState()
    {
        ResolveReferencesIfNeeded();
        NormalizeMemoSuccessHierarchy();
        CacheMemoGraphicColorsIfNeeded();
        RestoreMemoGraphicBrightness();
        RestoreMemoRootAlpha();
        ApplyFreshVisualBaseline();
        HideDialogue();
        SetActive(memoRoot, false);
        BindStoryIfReady();
        lastMemoStateSignature = int.MinValue;
        RefreshMemoStateIfChanged(true);
    }

    public void SyncFromCurrentStory()
    {
        BindStoryIfReady();
        RefreshMemoStateIfChanged(true);
    }

    public void OpenMemo()
    {
        ResolveReferencesIfNeeded();
        NormalizeMemoSuccessHierarchy();
        // During the ending, the dimmed colors and the root alpha are left alone so opening the
        // book does not undo the ending look.
        if (endingRoutine == null)
        {
            RestoreMemoGraphicBrightness();
            RestoreMemoRootAlpha();
        }
        HideDialogue();
        BindStoryIfReady();
        // Refreshes before activating, so the book shows current content on its first visible
        // frame.
        RefreshMemoStateIfChanged(true);
        SetActive(memoRoot, true);
    }

    public void CloseMemo()
    {
        SetActive(memoRoot, false);
        if (endingRoutine == null)
        {
            RestoreMemoGraphicBrightness();
            RestoreMemoRootAlpha();
        }
    }

    public void ToggleMemo()
    {
        if (IsMemoOpen)
            CloseMemo();
        else
            OpenMemo();
    }

    public void ShowDialogue(string text, float duration = 0f)
    {
        ResolveReferencesIfNeeded();

        // Blank text is ignored and any current line stays on screen.
        if (string.IsNullOrWhiteSpace(text) || dialogueRoot == null || dialogueText == null)
            return;

        // Cancels any earlier auto-hide so an old timer cannot hide this new line early.
        StopHideDialogueRoutine();
        dialogueText.text = text;
        dialogueText.ForceMeshUpdate();
        SetActive(dialogueRoot, true);

        // A duration of zero or less leaves the line up until HideDialogue runs or a later call
        // replaces it.
        if (duration > 0f)
            hideDialogueRoutine = StartCoroutine(HideDialogueAfter(duration));
    }

    public void ShowHint(string text, float duration)
    {
        ShowDialogue(text, duration);
    }

    /// <summary>
    /// Shows one presentation entry. A positive fallbackDuration overrides the entry's own display time.
    /// </summary>
    public void ShowPresentationEvent(string entryId, float fallbackDuration = 0f)
    {
        // A missing or blank entry shows nothing.
        string text = StoryPresentationCatalog.Get(entryId, "");
        if (string.IsNullOrWhiteSpace(text))
            return;

        float configuredDuration = fallbackDuration > 0f
            ? fallbackDuration
            : StoryPresentationCatalog.GetDuration(entryId, text);
        // Either way, the display time is trimmed by 0.5 s and floored at 1 s.
        float outputDuration = Mathf.Max(1f, configuredDuration - PresentationDurationTrimSeconds);
        ShowDialogue(text, outputDuration);
    }

    public static void ShowEvent(string entryId, float fallbackDuration = 0f)
    {
        // Does nothing when no controller exists.
        Active?.ShowPresentationEvent(entryId, fallbackDuration);
    }

    public void HideDialogue()
    {
        StopHideDialogueRoutine();
        SetActive(dialogueRoot, false);
    }

    public void SetMemoUnlocked(int index, bool unlocked)
    {
        if (index < 1 || index > memoUnlocked.Length)
            return;

        // The localized texts are refreshed before visibility is applied, so an entry appears with
        // its current label.
        memoUnlocked[index - 1] = unlocked;
        RefreshLocalizedTexts();
        ApplyMemoVisibility();
    }

    public void PlayEndingReveal(Action onComplete = null)
    {
        // A call made while the ending is running is ignored, and its onComplete is never invoked.
        if (endingRoutine != null)
            return;

        endingRoutine = StartCoroutine(EndingRevealRoutine(onComplete));
    }

    private IEnumerator EndingRevealRoutine(Action onComplete)
    {
        ResolveReferencesIfNeeded();
        HideDialogue();

        // 엔딩에서는 네 개의 체크 메모를 동시에 표시한 뒤 하나씩 해석으로 전환한다.
        for (int i = 1; i <= 4; i++)
        {
            // Marks all four entries complete in the static array as well, so completion persists
            // for the rest of the session.
            memoUnlocked[i - 1] = true;
            sessionMemoCompleted[i - 1] = true;
        }
        RefreshLocalizedTexts();
        // StartCoroutine runs this body up to its first yield before returning, so endingRoutine
        // is still null here. As a result, ApplyMemoVisibility also resets success alpha to 1 and
        // hides the ending texts.
        ApplyMemoVisibility();
        // Dims the book before it fades in, so it never appears at full brightness.
        ApplyEndingMemoBrightness();
        SetActive(memoEnding01, false);
        SetActive(memoEnding02, false);
        SetActive(memoEnding03, false);
        SetActive(memoEnding04, false);
        yield return FadeInEndingMemoRoot();

        yield return new WaitForSecondsRealtime(endingInitialHold);

        // Activation order: two, three, four, one.
        int[] revealOrder = new int[] { 2, 3, 4, 1 };
        foreach (int index in revealOrder)
        {
            // Falls back to the regular memo when no success object is wired. A missing ending
            // object is skipped by FadeObject.
            GameObject success = GetMemoSuccessObject(index) ?? GetMemoObject(index);
            GameObject ending = GetEndingObject(index);

            // The success memo fades out and is deactivated. The ending text fades in and stays
            // active.
            yield return FadeObject(success, 1f, 0f, endingSuccessFadeOutDuration, true);
            yield return FadeObject(ending, 0f, 1f, endingTextFadeInDuration, false);
            yield return new WaitForSecondsRealtime(endingEntryHold);
        }

        // Cleared before the callback, so the callback can start another reveal and polling
        // resumes. The book stays dimmed and open, but a later forced refresh hides the ending
        // texts and shows the success memos again.
        endingRoutine = null;
        onComplete?.Invoke();
    }

    /// <summary>
    /// Adds a CanvasGroup if needed and turns off its interaction. Alpha moves linearly on unscaled
    /// time. For example, fading 1→0 over 0.45 s reaches about 0.78 after 0.1 s. A duration of zero
    /// or less skips straight to the final alpha.
    /// </summary>
    private IEnumerator FadeObject(GameObject target, float from, float to, float duration, bool deactivateAfter)
    {
        if (target == null)
            yield break;

        SetActive(target, true);
        CanvasGroup group = target.GetComponent<CanvasGroup>();
        if (group == null)
            group = target.AddComponent<CanvasGroup>();

        group.alpha = from;
        group.interactable = false;
        group.blocksRaycasts = false;

        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            group.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(elapsed / duration));
            yield return null;
        }

        // Snaps to the exact target because the last frame can overshoot. A deactivated target
        // keeps alpha 0 until RestoreRootCanvasGroupAlpha resets it.
        group.alpha = to;
        if (deactivateAfter)
            SetActive(target, false);
    }

    private void CacheMemoGraphicColorsIfNeeded()
    {
        ResolveReferencesIfNeeded();
        if (memoGraphicColorsCached || memoRoot == null)
            return;

        memoGraphics.Clear();
        memoGraphicOriginalColors.Clear();
        // Includes inactive children, so memos hidden at cache time are captured too.
        Graphic[] graphics = memoRoot.GetComponentsInChildren<Graphic>(true);
        foreach (Graphic graphic in graphics)
        {
            if (graphic == null)
                continue;

            memoGraphics.Add(graphic);
            memoGraphicOriginalColors.Add(graphic.color);
        }
        memoGraphicColorsCached = true;
    }

    private void ApplyEndingMemoBrightness()
    {
        CacheMemoGraphicColorsIfNeeded();
        // The Range attribute only limits inspector input, so the value is clamped again here.
        float brightness = Mathf.Clamp01(endingMemoBrightness);
        Color tint = endingMemoTint;
        for (int i = 0; i < memoGraphics.Count; i++)
        {
            Graphic graphic = memoGraphics[i];
            if (graphic == null)
                continue;

            Color original = memoGraphicOriginalColors[i];
            graphic.color = new Color(
                original.r * brightness * tint.r,
                original.g * brightness * tint.g,
                original.b * brightness * tint.b,
                original.a);
        }
    }

    private void RestoreMemoGraphicBrightness()
    {
        // Before the cache exists there are no originals to restore, so this does nothing.
        if (!memoGraphicColorsCached)
            return;

        for (int i = 0; i < memoGraphics.Count; i++)
        {
            Graphic graphic = memoGraphics[i];
            if (graphic != null)
                graphic.color = memoGraphicOriginalColors[i];
        }
    }

    private CanvasGroup GetMemoRootCanvasGroup()
    {
        if (memoRoot == null)
            return null;

        if (memoRootCanvasGroup == null)
            memoRootCanvasGroup = memoRoot.GetComponent<CanvasGroup>();
        if (memoRootCanvasGroup == null)
            memoRootCanvasGroup = memoRoot.AddComponent<CanvasGroup>();

        // Every call turns off interaction and raycast blocking for the memo book's group.
        memoRootCanvasGroup.interactable = false;
        memoRootCanvasGroup.blocksRaycasts = false;
        return memoRootCanvasGroup;
    }

    private void RestoreMemoRootAlpha()
    {
        CanvasGroup group = GetMemoRootCanvasGroup();
        if (group != null)
            group.alpha = 1f;
    }

    private IEnumerator FadeInEndingMemoRoot()
    {
        if (memoRoot == null)
            yield break;

        SetActive(memoRoot, true);
        CanvasGroup group = GetMemoRootCanvasGroup();
        if (group == null)
            yield break;

        group.alpha = 0f;
        float duration = Mathf.Max(0.05f, endingMemoRootFadeInDuration);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // SmoothStep eases both ends. At a quarter of the duration alpha is 0.15625, and at
            // half it is 0.5.
            group.alpha = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
            yield return null;
        }
        group.alpha = 1f;
    }

    private void BindStoryIfReady()
    {
        StoryManager story = GameManager.Instance?.Story;
        // Rebinds only when GameManager exposes a different story instance. The old subscription
        // is removed first so handlers are not doubled.
        if (story == null || story == boundStory)
            return;

        UnbindStory();
        boundStory = story;
        boundStory.OnNodeChanged += SyncFromStoryNode;
    }

    private void UnbindStory()
    {
        if (boundStory == null)
            return;

        boundStory.OnNodeChanged -= SyncFromStoryNode;
        boundStory = null;
    }

    private void SyncFromStoryNode(string nodeId)
    {
        // Reaching the telephone_area phase counts as completing memo 1.
        if (StoryNodePhase.IsPhase(nodeId, "telephone_area"))
            MarkMemoCompleted(1);

        RefreshMemoStateIfChanged(true);
    }

    private void RefreshMemoStateIfChanged(bool force = false)
    {
        BindStoryIfReady();

        // Prefers the bound story and falls back to GameManager's story. Without either, the empty
        // id maps to tier 0.
        string nodeId = boundStory?.CurrentNodeId ?? GameManager.Instance?.Story?.CurrentNodeId ?? string.Empty;
        int currentTier = GetMemoTier(nodeId);
        // A tier-0 node never lowers the high-water mark.
        if (currentTier > 0)
            highestMemoTierReached = Mathf.Max(highestMemoTierReached, currentTier);

        int visibleTier = Mathf.Max(currentTier, highestMemoTierReached);
        int completionMask = GetMemoCompletionMask(nodeId);
        // Packs the tier into bits 0–3, the completion mask into bits 4–7 and the language from
        // bit 8 up. For example, tier 3, mask 3 and language 1 give 3 | 48 | 256 = 307.
        int signature = (visibleTier & 15) | (completionMask << 4) | (LocalizationManager.CurrentLanguage << 8);
        if (!force && signature == lastMemoStateSignature)
            return;

        lastMemoStateSignature = signature;
        // Memo i is unlocked exactly when i ≤ visibleTier. For example, tier 2 unlocks memos 1 and
        // 2.
        for (int i = 1; i <= memoUnlocked.Length; i++)
            memoUnlocked[i - 1] = i <= visibleTier;

        RefreshLocalizedTexts(completionMask);
        ApplyMemoVisibility();
    }

    /// <summary>
    /// Maps a normalized phase to how many memos are visible. The last three listed phases all show
    /// four memos, and any other phase gives 0.
    /// </summary>
    private static int GetMemoTier(string nodeId)
    {
        string phase = StoryNodePhase.Normalize(nodeId);
        switch (phase)
        {
            case "follow_sound": return 1;
            case "telephone_area": return 2;
            case "reverse_voice_alley": return 3;
            case "shrine": return 4;
            case "return_room": return 4;
            case "ending": return 4;
            default: return 0;
        }
    }

    /// <summary>
    /// Bit i-1 is set for memo i. The method also writes inferred completion back into the static
    /// array. For example, at reverse_voice_alley (tier 3) with nothing stored the mask is 3, and
    /// if bells_01 is cleared it becomes 11.
    /// </summary>
    private static int GetMemoCompletionMask(string nodeId)
    {
        int mask = 0;
        for (int i = 1; i <= sessionMemoCompleted.Length; i++)
        {
            if (IsMemoCompleted(i))
                mask |= 1 << (i - 1);
        }

        // Advancing the story phase proves the preceding puzzle was completed.
        int tier = GetMemoTier(nodeId);
        if (tier >= 2)
        {
            sessionMemoCompleted[0] = true;
            mask |= 1 << 0;
        }
        if (tier >= 3)
        {
            sessionMemoCompleted[1] = true;
            mask |= 1 << 1;
        }
        if (tier >= 4)
        {
            sessionMemoCompleted[2] = true;
            mask |= 1 << 2;
        }
        // Tier 4 alone does not complete memo 4. Only these two later phases or the bells_01
        // puzzle do.
        if (StoryNodePhase.IsPhase(nodeId, "return_room") || StoryNodePhase.IsPhase(nodeId, "ending"))
        {
            sessionMemoCompleted[3] = true;
            mask |= 1 << 3;
        }

        PuzzleManager puzzles = GameManager.Instance?.Puzzles;
        if (puzzles != null)
        {
            if (puzzles.IsCleared("rhythm_01"))
            {
                sessionMemoCompleted[1] = true;
                mask |= 1 << 1;
            }
            if (puzzles.IsCleared("reverse_voice_01"))
            {
                sessionMemoCompleted[2] = true;
                mask |= 1 << 2;
            }
            if (puzzles.IsCleared("bells_01"))
            {
                sessionMemoCompleted[3] = true;
                mask |= 1 << 3;
            }
        }

        return mask;
    }

    private void HandleLanguageChanged(int _)
    {
        // Reloads the catalog before refreshing so the new language's strings are read.
        StoryPresentationCatalog.Reload();
        lastMemoStateSignature = int.MinValue;
        RefreshMemoStateIfChanged(true);
    }

    /// <summary>
    /// Computes the mask on demand, which carries its side effect of updating the static completion
    /// array.
    /// </summary>
    private void RefreshLocalizedTexts()
    {
        string nodeId = boundStory?.CurrentNodeId ?? GameManager.Instance?.Story?.CurrentNodeId ?? string.Empty;
        RefreshLocalizedTexts(GetMemoCompletionMask(nodeId));
    }

    private void RefreshLocalizedTexts(int completionMask)
    {
        // SetText ignores empty strings, so a missing key leaves the previous text in place.
        SetText(memo01, GetMemoLabel(Memo01Key));
        SetText(memo02, GetMemoLabel(Memo02Key));
        SetText(memo03, GetMemoLabel(Memo03Key));
        SetText(memo04, GetMemoLabel(Memo04Key));
        SetText(memoSuccess01, GetMemoLabel("memo.01.done"));
        SetText(memoSuccess02, GetMemoLabel("memo.02.done"));
        SetText(memoSuccess03, GetMemoLabel("memo.03.done"));
        SetText(memoSuccess04, GetMemoLabel("memo.04.done"));

        // Backward-compatible fallback for scenes that have not yet had the
        // authored success-memo GameObjects wired in the inspector.
        if (memoSuccess01 == null && (completionMask & (1 << 0)) != 0)
            SetText(memo01, GetMemoLabel("memo.01.done"));
        if (memoSuccess02 == null && (completionMask & (1 << 1)) != 0)
            SetText(memo02, GetMemoLabel("memo.02.done"));
        if (memoSuccess03 == null && (completionMask & (1 << 2)) != 0)
            SetText(memo03, GetMemoLabel("memo.03.done"));
        if (memoSuccess04 == null && (completionMask & (1 << 3)) != 0)
            SetText(memo04, GetMemoLabel("memo.04.done"));
        // The layouts are applied after all the text is set, so their ForceMeshUpdate calls
        // measure the new strings.
        SetText(memoCloseHint, StoryPresentationCatalog.Get("memo.close", ""));
        SetText(memoEnding01, StoryPresentationCatalog.Get(Ending01Key, ""));
        SetText(memoEnding02, StoryPresentationCatalog.Get(Ending02Key, ""));
        SetText(memoEnding03, StoryPresentationCatalog.Get(Ending03Key, ""));
        SetText(memoEnding04, StoryPresentationCatalog.Get(Ending04Key, ""));
        ApplyEndingMemoLanguageLayout();
        ApplyJapaneseMemoLanguageLayout();
    }

    private void ApplyJapaneseMemoLanguageLayout()
    {
        // For any other language, or when the flag is off, the cached defaults are restored.
        bool japanese = useJapaneseMemoTextAdjustment && LocalizationManager.CurrentLanguage == LocalizationManager.JapaneseLanguage;
        for (int index = 1; index <= 4; index++)
        {
            ApplyJapaneseMemoTextAdjustment(GetRegularMemoText(index), japanese);
            ApplyJapaneseMemoTextAdjustment(GetSuccessMemoText(index), japanese);
        }
    }

    private TMP_Text GetRegularMemoText(int index)
    {
        GameObject target = GetMemoObject(index);
        if (target == null)
            return null;
        TMP_Text text = target.GetComponent<TMP_Text>();
        // Uses a TMP_Text on the object itself, otherwise the first one found among its children,
        // including inactive ones.
        return text != null ? text : target.GetComponentInChildren<TMP_Text>(true);
    }

    private TMP_Text GetSuccessMemoText(int index)
    {
        GameObject target = GetMemoSuccessObject(index);
        if (target == null)
            return null;
        TMP_Text text = target.GetComponent<TMP_Text>();
        return text != null ? text : target.GetComponentInChildren<TMP_Text>(true);
    }

    private void ApplyJapaneseMemoTextAdjustment(TMP_Text text, bool useJapaneseLayout)
    {
        if (text == null)
            return;

        // The defaults are cached before anything is changed, so the first snapshot is the
        // authored layout.
        CacheJapaneseMemoLayoutIfNeeded(text);
        if (!japaneseMemoTextDefaults.TryGetValue(text.GetInstanceID(), out JapaneseMemoTextLayoutState state))
            return;

        if (!useJapaneseLayout)
        {
            RestoreJapaneseMemoTextLayout(text, state);
            return;
        }

        text.enableAutoSizing = false;
        // Subtracts from the cached size, not the current one, so repeated refreshes do not shrink
        // the text further.
        text.fontSize = Mathf.Max(1f, state.fontSize - japaneseMemoAllFontSizeReduction);
        text.fontSizeMin = state.fontSizeMin;
        text.fontSizeMax = state.fontSizeMax;
        text.lineSpacing = state.lineSpacing;
        text.margin = state.margin;
        text.ForceMeshUpdate();
    }

    private void CacheJapaneseMemoLayoutIfNeeded(TMP_Text text)
    {
        if (text == null)
            return;

        // Keyed by instance ID, so a text is snapshotted only once for the life of this
        // controller.
        int key = text.GetInstanceID();
        if (japaneseMemoTextDefaults.ContainsKey(key))
            return;

        japaneseMemoTextDefaults[key] = new JapaneseMemoTextLayoutState
        {
            fontSize = text.fontSize,
            enableAutoSizing = text.enableAutoSizing,
            fontSizeMin = text.fontSizeMin,
            fontSizeMax = text.fontSizeMax,
            lineSpacing = text.lineSpacing,
            margin = text.margin
        };
    }

    private static void RestoreJapaneseMemoTextLayout(TMP_Text text, JapaneseMemoTextLayoutState state)
    {
        if (text == null || state == null)
            return;

        text.fontSize = state.fontSize;
        text.enableAutoSizing = state.enableAutoSizing;
        text.fontSizeMin = state.fontSizeMin;
        text.fontSizeMax = state.fontSizeMax;
        text.lineSpacing = state.lineSpacing;
        text.margin = state.margin;
        text.ForceMeshUpdate();
    }

    private void ApplyEndingMemoLanguageLayout()
    {
        // The compact layout is used only for English with the flag on. Every other case restores
        // the authored layout and then applies the per-language size and offset.
        bool compactEnglish = useCompactEnglishEndingMemoLayout && LocalizationManager.CurrentLanguage == LocalizationManager.EnglishLanguage;

        for (int index = 1; index <= 4; index++)
        {
            TMP_Text text = GetEndingText(index);
            if (text == null)
                continue;

            CacheEndingMemoLayoutIfNeeded(index, text);

            if (!compactEnglish)
            {
                // Restoring first keeps the font reduction and the Japanese offset from
                // compounding across refreshes. For example, a cached 30 becomes 28 for Japanese
                // on every call, not 26 on the next one.
                RestoreEndingMemoLayout(index, text);
                ApplyLocalizedEndingMemoFontSize(text);
                if (index == 4 && useJapaneseEndingMemo04PositionAdjustment && LocalizationManager.CurrentLanguage == LocalizationManager.JapaneseLanguage)
                {
                    text.rectTransform.anchoredPosition += new Vector2(0f, japaneseEndingMemo04VerticalOffset);
                    text.ForceMeshUpdate();
                }
                continue;
            }

            // Memo 01 sits alone on the left page and 02–04 stack on the right, each with a fixed
            // rect.
            switch (index)
            {
                case 1:
                    ConfigureEndingMemoText(text,
                        new Vector2(-360f, 20f),
                        new Vector2(420f, 230f),
                        englishEndingTextMaxSize,
                        englishEndingTextMinSize,
                        TextAlignmentOptions.Center);
                    break;

                case 2:
                    ConfigureEndingMemoText(text,
                        new Vector2(350f, 150f),
                        new Vector2(405f, 120f),
                        17f,
                        12f,
                        TextAlignmentOptions.TopLeft);
                    break;

                case 3:
                    ConfigureEndingMemoText(text,
                        new Vector2(350f, -2f),
                        new Vector2(405f, 160f),
                        17f,
                        12f,
                        TextAlignmentOptions.TopLeft);
                    break;

                case 4:
                    ConfigureEndingMemoText(text,
                        new Vector2(350f, -163f + englishEndingMemo04VerticalOffset),
                        new Vector2(405f, 118f),
                        17f,
                        12f,
                        TextAlignmentOptions.TopLeft);
                    break;
            }
        }
    }


    private void ApplyLocalizedEndingMemoFontSize(TMP_Text text)
    {
        if (text == null)
            return;

        // English and any other language get no reduction, so the restored layout is left as is.
        float reduction = LocalizationManager.CurrentLanguage switch
        {
            LocalizationManager.KoreanLanguage => koreanEndingMemoFontSizeReduction,
            LocalizationManager.JapaneseLanguage => japaneseEndingMemoFontSizeReduction,
            _ => 0f
        };
        if (reduction <= 0f)
            return;

        text.enableAutoSizing = false;
        text.fontSize = Mathf.Max(1f, text.fontSize - reduction);
        text.ForceMeshUpdate();
    }

    private TMP_Text GetEndingText(int index)
    {
        GameObject ending = GetEndingObject(index);
        if (ending == null)
            return null;

        TMP_Text text = ending.GetComponent<TMP_Text>();
        return text != null ? text : ending.GetComponentInChildren<TMP_Text>(true);
    }

    private void CacheEndingMemoLayoutIfNeeded(int index, TMP_Text text)
    {
        // Keyed by memo index, so if the object at that index is replaced, the first object's
        // defaults are still used.
        if (text == null || endingMemoLayoutDefaults.ContainsKey(index))
            return;

        RectTransform rect = text.rectTransform;
        endingMemoLayoutDefaults[index] = new EndingMemoTextLayoutState
        {
            anchoredPosition = rect.anchoredPosition,
            sizeDelta = rect.sizeDelta,
            fontSize = text.fontSize,
            enableAutoSizing = text.enableAutoSizing,
            fontSizeMin = text.fontSizeMin,
            fontSizeMax = text.fontSizeMax,
            alignment = text.alignment,
            overflowMode = text.overflowMode,
            lineSpacing = text.lineSpacing,
            margin = text.margin
        };
    }

    private void RestoreEndingMemoLayout(int index, TMP_Text text)
    {
        if (text == null || !endingMemoLayoutDefaults.TryGetValue(index, out EndingMemoTextLayoutState state))
            return;

        RectTransform rect = text.rectTransform;
        rect.anchoredPosition = state.anchoredPosition;
        rect.sizeDelta = state.sizeDelta;
        text.fontSize = state.fontSize;
        text.enableAutoSizing = state.enableAutoSizing;
        text.fontSizeMin = state.fontSizeMin;
        text.fontSizeMax = state.fontSizeMax;
        text.alignment = state.alignment;
        text.overflowMode = state.overflowMode;
        text.lineSpacing = state.lineSpacing;
        text.margin = state.margin;
        text.ForceMeshUpdate();
    }

    private static void ConfigureEndingMemoText(
        TMP_Text text,
        Vector2 anchoredPosition,
        Vector2 sizeDelta,
        float fontSizeMax,
        float fontSizeMin,
        TextAlignmentOptions alignment)
    {
        RectTransform rect = text.rectTransform;
        rect.anchoredPosition = anchoredPosition;
        rect.sizeDelta = sizeDelta;

        // Compact English layout: 01 takes the left page, while 02–04 share
        // the right page. Autosizing keeps longer sentences inside their
        // region instead of overlapping the neighboring sentence.
        text.enableAutoSizing = true;
        // Keeps min no larger than max. For example, min 18 with max 14 becomes 14.
        text.fontSizeMin = Mathf.Min(fontSizeMin, fontSizeMax);
        text.fontSizeMax = fontSizeMax;
        text.alignment = alignment;
        text.enableWordWrapping = true;
        text.overflowMode = TextOverflowModes.Overflow;
        // Negative spacing tightens the lines so sentences fit their region.
        text.lineSpacing = -4f;
        text.margin = Vector4.zero;
        text.ForceMeshUpdate();
    }

    private static string GetMemoLabel(string key)
    {
        // Catalog strings that start with box or check marks are shown without them.
        return StripLeadingCheckSymbols(StoryPresentationCatalog.Get(key, ""));
    }

    private static string StripLeadingCheckSymbols(string value)
    {
        // Null and empty strings are returned unchanged.
        if (string.IsNullOrEmpty(value))
            return value;

        int index = 0;
        while (index < value.Length)
        {
            char ch = value[index];
            // Leading whitespace is removed as well. For example, "☑  Find it" becomes "Find it",
            // and a string made only of these characters becomes empty.
            if (ch == '□' || ch == '☐' || ch == '☑' || ch == '✓' || ch == '✔' || char.IsWhiteSpace(ch))
                index++;
            else
                break;
        }

        if (index <= 0)
            return value;

        return value.Substring(index);
    }

    private void ApplyFreshVisualBaseline()
    {
        // The first clue is already readable when the player enters the game.
        // Later clues remain hidden until the story unlocks them.
        SetActive(memo01, true);
        SetActive(memoSuccess01, false);
        SetActive(memo02, false);
        SetActive(memoSuccess02, false);
        SetActive(memo03, false);
        SetActive(memoSuccess03, false);
        SetActive(memo04, false);
        SetActive(memoSuccess04, false);
        SetActive(memoEnding01, false);
        SetActive(memoEnding02, false);
        SetActive(memoEnding03, false);
        SetActive(memoEnding04, false);
    }

    private void ApplyMemoVisibility()
    {
        ApplyMemoPairVisibility(1, memoUnlocked[0], IsMemoCompleted(1));
        ApplyMemoPairVisibility(2, memoUnlocked[1], IsMemoCompleted(2));
        ApplyMemoPairVisibility(3, memoUnlocked[2], IsMemoCompleted(3));
        ApplyMemoPairVisibility(4, memoUnlocked[3], IsMemoCompleted(4));
        // The ending texts are hidden here only outside the ending, so a refresh during the reveal
        // leaves them alone.
        if (endingRoutine == null)
        {
            SetActive(memoEnding01, false);
            SetActive(memoEnding02, false);
            SetActive(memoEnding03, false);
            SetActive(memoEnding04, false);
        }
    }

    private void ApplyMemoPairVisibility(int index, bool unlocked, bool completed)
    {
        GameObject regular = GetMemoObject(index);
        GameObject success = GetMemoSuccessObject(index);

        // With a success object, at most one of the pair is active. Both are hidden while the
        // entry is locked.
        if (success != null)
        {
            bool showSuccess = unlocked && completed;
            SetActive(regular, unlocked && !completed);
            SetActive(success, showSuccess);
            // Resets alpha because an earlier ending fade can leave the success memo at 0.
            if (showSuccess && endingRoutine == null)
                RestoreRootCanvasGroupAlpha(success);
            return;
        }

        // Fallback: without a success object, show the completed label on the
        // regular memo object.
        SetActive(regular, unlocked);
        // The done label overwrites the regular memo's text. The next RefreshLocalizedTexts writes
        // the plain label back first.
        if (unlocked && completed)
        {
            SetText(regular, GetMemoLabel("memo.0" + index + ".done"));
            if (endingRoutine == null)
                RestoreRootCanvasGroupAlpha(regular);
        }
    }

    /// <summary>
    /// Leaves objects without a CanvasGroup unchanged and does not add one.
    /// </summary>
    private static void RestoreRootCanvasGroupAlpha(GameObject target)
    {
        if (target == null)
            return;

        CanvasGroup group = target.GetComponent<CanvasGroup>();
        if (group == null)
            return;

        group.alpha = 1f;
        group.interactable = false;
        group.blocksRaycasts = false;
    }

    /// <summary>
    /// Indices outside 1–4 return null, and callers treat null as nothing to show. The same holds
    /// for the two lookups below.
    /// </summary>
    private GameObject GetMemoObject(int index)
    {
        switch (index)
        {
            case 1: return memo01;
            case 2: return memo02;
            case 3: return memo03;
            case 4: return memo04;
            default: return null;
        }
    }

    private GameObject GetMemoSuccessObject(int index)
    {
        switch (index)
        {
            case 1: return memoSuccess01;
            case 2: return memoSuccess02;
            case 3: return memoSuccess03;
            case 4: return memoSuccess04;
            default: return null;
        }
    }

    private GameObject GetEndingObject(int index)
    {
        switch (index)
        {
            case 1: return memoEnding01;
            case 2: return memoEnding02;
            case 3: return memoEnding03;
            case 4: return memoEnding04;
            default: return null;
        }
    }

    private IEnumerator HideDialogueAfter(float duration)
    {
        // Waits in real time. The handle is cleared before hiding so a later
        // StopHideDialogueRoutine does not stop a finished routine.
        yield return new WaitForSecondsRealtime(duration);
        hideDialogueRoutine = null;
        SetActive(dialogueRoot, false);
    }

    private void StopHideDialogueRoutine()
    {
        if (hideDialogueRoutine == null)
            return;

        StopCoroutine(hideDialogueRoutine);
        hideDialogueRoutine = null;
    }

    private void NormalizeMemoSuccessHierarchy()
    {
        if (memoRoot == null)
            return;

        NormalizeMemoSuccessEntry(memo01, memoSuccess01);
        NormalizeMemoSuccessEntry(memo02, memoSuccess02);
        NormalizeMemoSuccessEntry(memo03, memoSuccess03);
        NormalizeMemoSuccessEntry(memo04, memoSuccess04);
    }

    /// <summary>
    /// Moves a success memo that is not directly under memoRoot there, with local values kept. It
    /// then copies the regular memo's rect settings so the success memo overlays it exactly.
    /// </summary>
    private void NormalizeMemoSuccessEntry(GameObject normal, GameObject success)
    {
        if (normal == null || success == null || memoRoot == null)
            return;

        Transform parent = memoRoot.transform;
        // Already parented correctly, so its rect is left as authored.
        if (success.transform.parent == parent)
            return;

        RectTransform normalRect = normal.GetComponent<RectTransform>();
        RectTransform successRect = success.GetComponent<RectTransform>();

        success.transform.SetParent(parent, false);
        if (normalRect != null && successRect != null)
        {
            successRect.anchorMin = normalRect.anchorMin;
            successRect.anchorMax = normalRect.anchorMax;
            successRect.pivot = normalRect.pivot;
            successRect.anchoredPosition = normalRect.anchoredPosition;
            successRect.sizeDelta = normalRect.sizeDelta;
            successRect.localScale = normalRect.localScale;
            successRect.localRotation = normalRect.localRotation;
        }
    }

    private void ResolveReferencesIfNeeded()
    {
        memoRoot = ResolveNamedReference(memoRoot, "MemoRoot");
        // The dialogue references are looked up only when null. Memo references are checked by
        // name every time.
        if (dialogueRoot == null)
            dialogueRoot = FindNamedChild("DialogueRoot");

        if (dialogueText == null)
        {
            GameObject textObject = FindNamedChild("TXT_Dialogue");
            if (textObject != null)
                dialogueText = textObject.GetComponent<TMP_Text>();
        }

        memo01 = ResolveNamedReference(memo01, "TXT_Memo_01");
        memo02 = ResolveNamedReference(memo02, "TXT_Memo_02");
        memo03 = ResolveNamedReference(memo03, "TXT_Memo_03");
        memo04 = ResolveNamedReference(memo04, "TXT_Memo_04");
        memoSuccess01 = ResolveNamedReference(memoSuccess01, "TXT_Memo_Suc_01");
        memoSuccess02 = ResolveNamedReference(memoSuccess02, "TXT_Memo_Suc_02");
        memoSuccess03 = ResolveNamedReference(memoSuccess03, "TXT_Memo_Suc_03");
        memoSuccess04 = ResolveNamedReference(memoSuccess04, "TXT_Memo_Suc_04");
        memoEnding01 = ResolveNamedReference(memoEnding01, "TXT_Memo_Ending01");
        memoEnding02 = ResolveNamedReference(memoEnding02, "TXT_Memo_Ending02");
        memoEnding03 = ResolveNamedReference(memoEnding03, "TXT_Memo_Ending03");
        memoEnding04 = ResolveNamedReference(memoEnding04, "TXT_Memo_Ending04");
        memoCloseHint = ResolveNamedReference(memoCloseHint, "TXT_MemoCloseHint");
    }

    /// <summary>
    /// A wired object with a different name is replaced by the lookup result, which can be null.
    /// </summary>
    private GameObject ResolveNamedReference(GameObject current, string expectedName)
    {
        if (current != null && current.name == expectedName)
            return current;

        return FindNamedChild(expectedName);
    }

    private GameObject FindNamedChild(string objectName)
    {
        // Searches the whole hierarchy, including inactive objects and this object itself, and
        // returns the first match in traversal order.
        Transform[] transforms = GetComponentsInChildren<Transform>(true);
        foreach (Transform child in transforms)
        {
            if (child != null && child.name == objectName)
                return child.gameObject;
        }

        return null;
    }

    private static void SetText(GameObject target, string value)
    {
        // Null or empty values leave the existing text untouched.
        if (target == null || string.IsNullOrEmpty(value))
            return;

        TMP_Text text = target.GetComponent<TMP_Text>();
        if (text == null)
            text = target.GetComponentInChildren<TMP_Text>(true);
        if (text == null)
            return;

        text.text = value;
        text.ForceMeshUpdate();
    }

    private static void SetActive(GameObject target, bool activeValue)
    {
        // Compares activeSelf, so a call is skipped when the object's own flag already matches,
        // even if a parent is inactive.
        if (target != null && target.activeSelf != activeValue)
            target.SetActive(activeValue);
    }
}
