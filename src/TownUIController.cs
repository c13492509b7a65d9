/*
 * Runs the town scene's player-facing UI. It binds memo, hint and cancel input actions, toggles a
 * memo view and a pause menu, and keeps player controls, time scale and the cursor in line with
 * them. Input callbacks flip the memoOpen and pauseOpen flags, hand the visuals to a
 * StoryCanvasController, then call ApplyControlLock so the player controller follows those flags
 * and the global InputLock. The pause menu is the pauseRoot canvas object when one is set;
 * otherwise OnGUI draws it, along with a crosshair dot and the interaction prompt. A static
 * Instance lets other code push prompt text, and scene loads re-find the canvas and hint
 * controller.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public class TownUIController : MonoBehaviour
{
    /// <summary>
    /// Claimed by the first instance in Awake or OnEnable; a later duplicate disables itself, and
    /// OnDisable clears this only when it points at the disabling instance.
    /// </summary>
    public static TownUIController Instance { get; private set; }

    [Header("Input")]
    [SerializeField] private PlayerInput playerInput;
    [Tooltip("PlayerInput을 사용하지 않을 경우에만 직접 넣습니다.")]
    [SerializeField] private InputActionAsset fallbackActions;
    [SerializeField] private string actionMapName = "Gameplay";
    /// <summary>
    /// These defaults are overwritten in Start by ApplyPlayerSettings, before ResolveActions looks
    /// the actions up by name.
    /// </summary>
    [SerializeField] private string memoActionName = "Memo";
    [SerializeField] private string hintActionName = "Hint";
    [SerializeField] private string cancelActionName = "Cancel";

    [Header("Player")]
    [SerializeField] private TownPlayerController playerController;

    [Header("Display")]
    [SerializeField] private Font uiFont;

    [Header("Canvas Pause UI")]
    [Tooltip("UI_GameplayCanvas 아래의 PauseRoot를 연결합니다.")]
    [SerializeField] private GameObject pauseRoot;

    [Header("Current Memo")]
    [TextArea(4, 12)]
    [SerializeField] private string memoText = "아직 기록된 메모가 없습니다.";

    [Header("Current Hint")]
    [TextArea(2, 6)]
    [SerializeField] private string hintText = "";
    /// <summary>
    /// Used as the hint duration when the stage hint controller reports no positive duration, and
    /// by ShowHint when called with a non-positive duration.
    /// </summary>
    [Min(0.1f)]
    [SerializeField] private float hintDuration = 5f;

    [Header("Hints")]
    [SerializeField] private StageHintController stageHintController;
    [Tooltip("퍼즐 연출/위치가 확정되기 전까지 H 힌트 텍스트는 표시하지 않습니다. H의 오디오/집중 연출은 유지됩니다.")]
    [SerializeField] private bool showStoryCanvasHintText = false;

    [Header("Story Canvas UI")]
    [Tooltip("PF_StoryCanvas에 붙인 StoryCanvasController입니다. 비어 있으면 씬에서 자동으로 찾습니다.")]
    [SerializeField] private StoryCanvasController storyCanvas;

    [SerializeField] private bool showCrosshair = true;
    [SerializeField] private bool showPauseMenu = true;
    [Tooltip("종료 버튼 클릭 시 이동할 씬 이름입니다.")]
    [SerializeField] private string mainMenuSceneName = "MainMenu";
    [Tooltip("Pause를 열었을 때 게임 시간을 멈춥니다.")]
    [SerializeField] private bool pauseTimeScale = true;

    /// <summary>
    /// Null until ResolveActions runs in Start. OnEnable runs before Start, so its first
    /// SubscribeActions call binds nothing, and ResolveActions subscribes afterwards.
    /// </summary>
    private InputAction memoAction;
    private InputAction hintAction;
    private InputAction cancelAction;
    private bool memoOpen;
    private bool pauseOpen;
    private bool settingsOpen;
    private bool guideOpen;
    /// <summary>
    /// Volume on a 0–100 scale, loaded from player settings and then replaced by the music
    /// controller's value whenever one is found.
    /// </summary>
    private int ostVolumePercent;
    private float hintTimeRemaining;
    private string interactionPrompt = string.Empty;
    /// <summary>
    /// Reset to a single page by SetMemoText; memoPageIndex indexes into it for the page label.
    /// </summary>
    private string[] memoPages = Array.Empty<string>();
    private int memoPageIndex;

    private GUIStyle labelStyle;
    private GUIStyle titleStyle;
    private GUIStyle centeredStyle;
    private GUIStyle buttonStyle;
    private GUIStyle boxStyle;
    /// <summary>
    /// Static, so every instance and scene shares one texture, built on first use.
    /// </summary>
    private static Texture2D crosshairDotTexture;
    /// <summary>
    /// Handle to the cursor-lock coroutine, kept so a pause opened mid-routine can stop it before
    /// it re-locks the cursor.
    /// </summary>
    private Coroutine gameplayCursorLockRoutine;

    private void Awake()
    {
        // A duplicate only disables itself, so the existing Instance keeps handling input.
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("[TownUIController] UI Controller가 둘 이상입니다. 새 인스턴스를 비활성화합니다.", this);
            enabled = false;
            return;
        }

        Instance = this;

        // Missing references are filled from the scene. Only the canvas search includes inactive
        // objects.
        if (playerInput == null) playerInput = FindFirstObjectByType<PlayerInput>();
        if (playerController == null) playerController = FindFirstObjectByType<TownPlayerController>();
        if (stageHintController == null) stageHintController = FindFirstObjectByType<StageHintController>();
        if (storyCanvas == null) storyCanvas = FindFirstObjectByType<StoryCanvasController>(FindObjectsInactive.Include);
        DisableLegacyHintUi();
    }

    private void Start()
    {
        // Settings must load before ResolveActions so that the resolved action names are the ones
        // looked up.
        ApplyPlayerSettings();
        ResolveActions();
        storyCanvas?.InitializeRuntimeState();
        // Stops the hint controller's own keyboard handling, so the hint key is handled only
        // through HandleHint.
        stageHintController?.SetLegacyKeyboardInputDisabled(true);
        showStoryCanvasHintText = true;
        DisableLegacyHintUi();

        // Outside the town scene the memo is forced shut at startup.
        if (!IsTownScene())
        {
            CloseMemoWithoutLock();
        }

        // Starts unpaused with the cursor hidden and locked for gameplay.
        SetPauseCanvasVisible(false);
        if (pauseTimeScale) Time.timeScale = 1f;
        SetPauseCursor(false);
        // A live music controller's volume takes precedence over the saved setting.
        SyncOstVolumeFromController();
    }

    private void ApplyPlayerSettings()
    {
        ostVolumePercent = PlayerSettingsLoader.Load().ostVolume;

        var names = PlayerSettingsLoader.GetActionNames();
        // Each name is resolved from the loaded settings, with the current field value passed as
        // the second argument.
        memoActionName = PlayerSettingsLoader.ResolveActionName(names.memo, memoActionName);
        hintActionName = PlayerSettingsLoader.ResolveActionName(names.hint, hintActionName);
        cancelActionName = PlayerSettingsLoader.ResolveActionName(names.cancel, cancelActionName);
    }

    private void SyncOstVolumeFromController()
    {
        GameBgmController sceneMusic = ResolveTownSceneMusic();
        if (sceneMusic != null)
        {
            ostVolumePercent = sceneMusic.VolumePercent;
        }
    }

    private void OnEnable()
    {
        if (Instance == null) Instance = this;

        SceneManager.sceneLoaded += HandleSceneLoaded;
        // On re-enable this restores the handlers removed in OnDisable; SubscribeActions skips
        // null actions.
        SubscribeActions();
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
        // Leaving the component disabled undoes everything a pause may hold: the pending cursor
        // routine, the control lock, the frozen time scale and the locked cursor.
        CancelPendingGameplayCursorLock();
        UnsubscribeActions();
        if (playerController != null) playerController.SetControlsLocked(false);
        if (pauseTimeScale) Time.timeScale = 1f;
        SetPauseCursor(true);

        if (Instance == this) Instance = null;
    }

    private void DisableLegacyHintUi()
    {
        // Includes inactive objects, so hint UIs that turn on later are also switched off.
        HintUI[] legacyHints = FindObjectsByType<HintUI>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (HintUI legacyHint in legacyHints)
        {
            if (legacyHint == null) continue;

            legacyHint.SetLegacyOnGuiVisible(false);
            legacyHint.enabled = false;
        }
    }

    private void Update()
    {
    }

    private void ResolveActions()
    {
        // The PlayerInput's asset is preferred; fallbackActions is read only when no PlayerInput
        // was assigned or found.
        InputActionAsset actions = playerInput != null ? playerInput.actions : fallbackActions;
        if (actions == null)
        {
            Debug.LogError("[TownUIController] PlayerInput 또는 Fallback Actions에 FootprintsInput.inputactions를 연결하세요.", this);
            return;
        }

        // Passing false makes a missing map or action come back as null instead of throwing, so
        // the checks below can log it.
        InputActionMap map = actions.FindActionMap(actionMapName, false);
        if (map == null)
        {
            Debug.LogError($"[TownUIController] Action Map '{actionMapName}'을 찾지 못했습니다.", this);
            return;
        }

        memoAction = map.FindAction(memoActionName, false);
        hintAction = map.FindAction(hintActionName, false);
        cancelAction = map.FindAction(cancelActionName, false);

        // All three actions are required; if any is missing, the map is neither enabled nor
        // subscribed here.
        if (memoAction == null || hintAction == null || cancelAction == null)
        {
            Debug.LogError("[TownUIController] Memo, Hint, Cancel Action 이름을 확인하세요.", this);
            return;
        }

        // The map is enabled only if it isn't already, which leaves a map PlayerInput has enabled
        // untouched.
        if (!map.enabled) map.Enable();
        SubscribeActions();
    }

    private void SubscribeActions()
    {
        if (memoAction != null)
        {
            // Removing before adding keeps exactly one handler per action, even though both
            // OnEnable and ResolveActions call this.
            memoAction.performed -= HandleMemo;
            memoAction.performed += HandleMemo;
        }

        if (hintAction != null)
        {
            hintAction.performed -= HandleHint;
            hintAction.performed += HandleHint;
        }

        if (cancelAction != null)
        {
            cancelAction.performed -= HandleCancel;
            cancelAction.performed += HandleCancel;
        }
    }

    private void UnsubscribeActions()
    {
        if (memoAction != null) memoAction.performed -= HandleMemo;
        if (hintAction != null) hintAction.performed -= HandleHint;
        if (cancelAction != null) cancelAction.performed -= HandleCancel;
    }

    private void HandleMemo(InputAction.CallbackContext context)
    {
        if (!context.performed) return;

        // Outside the town scene the memo key can only close the memo, never open it.
        if (!IsTownScene())
        {
            CloseMemoWithoutLock();
            return;
        }

        // Ignored while paused or while the global InputLock holds, so the memo can't open on top
        // of either.
        if (pauseOpen || InputLock.IsLocked) return;

        memoOpen = !memoOpen;
        if (memoOpen)
        {
            storyCanvas?.OpenMemo();
        }
        else
        {
            storyCanvas?.CloseMemo();
        }
        ApplyControlLock();
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Only the active singleton reacts, so a disabled duplicate does nothing on scene loads.
        if (Instance != this)
        {
            return;
        }

        ResolveStageHintController();
        // The canvas is always searched again because the previous one may belong to the unloaded
        // scene, while the hint controller is re-found only when its reference is null.
        storyCanvas = FindFirstObjectByType<StoryCanvasController>(FindObjectsInactive.Include);
        storyCanvas?.InitializeRuntimeState();
        DisableLegacyHintUi();
        if (!IsTownScene())
        {
            CloseMemoWithoutLock();
        }
    }

    private static bool IsTownScene()
    {
        // Compares the active scene's name to a fixed string; memo opening and hints are gated on
        // this.
        return SceneManager.GetActiveScene().name == "Game_TownPuzzle";
    }

    private void CloseMemoWithoutLock()
    {
        memoOpen = false;
        storyCanvas?.CloseMemo();

        // Unlike ApplyControlLock, this ignores InputLock and unlocks controls whenever pause
        // isn't open.
        if (playerController != null && !pauseOpen)
        {
            playerController.SetControlsLocked(false);
        }
    }

    private void ResolveStageHintController()
    {
        if (stageHintController == null)
        {
            stageHintController = FindFirstObjectByType<StageHintController>(FindObjectsInactive.Include);
        }
    }

    private void HandleHint(InputAction.CallbackContext context)
    {
        // Hints only show in the town scene with no memo or pause open.
        if (!context.performed || !IsTownScene() || memoOpen || pauseOpen) return;

        ResolveStageHintController();
        if (storyCanvas == null)
        {
            storyCanvas = FindFirstObjectByType<StoryCanvasController>(FindObjectsInactive.Include);
        }
        // Example: the controller reports HintDuration 0, so duration stays at hintDuration (5 by
        // default); a reported 8 would replace it.
        float duration = hintDuration;
        hintText = string.Empty;

        if (stageHintController != null)
        {
            // The controller is asked to show a hint for the current node first, and its
            // ActiveHintText is used if not blank.
            stageHintController.TryShowHintForCurrentNode();
            hintText = stageHintController.ActiveHintText;
            if (stageHintController.HintDuration > 0f) duration = stageHintController.HintDuration;
        }

        // A blank controller hint, or no controller at all, falls back to the static per-node
        // hint.
        if (string.IsNullOrWhiteSpace(hintText))
        {
            hintText = StageHintController.GetFallbackHintForCurrentNode();
        }

        // If both sources are blank, nothing is sent to the canvas.
        if (string.IsNullOrWhiteSpace(hintText)) return;

        storyCanvas?.ShowHint(hintText, duration);
    }

    private void HandleCancel(InputAction.CallbackContext context)
    {
        if (!context.performed) return;

        // Cancel works in priority order: close the memo, then leave settings or guide for the
        // main pause page, then toggle pause. Example: Esc with settings open shows the main pause
        // page, and a second Esc resumes.
        if (memoOpen)
        {
            memoOpen = false;
            storyCanvas?.CloseMemo();
            ApplyControlLock();
            return;
        }

        // With the pause menu turned off, cancel can only close the memo.
        if (!showPauseMenu) return;

        if (settingsOpen || guideOpen)
        {
            settingsOpen = false;
            guideOpen = false;
            return;
        }

        if (pauseOpen) ResumeGame();
        else OpenPause();
    }

    public void OpenPause()
    {
        // Opening again while already paused does nothing, so the sound and state changes don't
        // repeat.
        if (pauseOpen || !showPauseMenu) return;

        PlayPauseOpenSound();
        // Cancelled first so a resume routine still running can't re-lock the cursor after the
        // menu opens.
        CancelPendingGameplayCursorLock();

        storyCanvas?.HideDialogue();
        pauseOpen = true;
        settingsOpen = false;
        guideOpen = false;
        SetPauseCanvasVisible(true);
        // Freezing time must come before ApplyControlLock and the cursor release, so the menu
        // opens with the game stopped and the player locked.
        if (pauseTimeScale) Time.timeScale = 0f;
        ApplyControlLock();
        SetPauseCursor(true);
    }

    public void ResumeGame()
    {
        // Does nothing when not paused, so a stray call plays no click.
        if (!pauseOpen) return;

        PlayUiClick();

        pauseOpen = false;
        settingsOpen = false;
        guideOpen = false;
        SetPauseCanvasVisible(false);
        if (pauseTimeScale) Time.timeScale = 1f;
        ApplyControlLock();
        // The cursor is locked through a coroutine over the next frames instead of at once.
        QueueGameplayCursorLock();
    }

    public void ReturnToMainMenu()
    {
        // All UI state is reset before the scene changes, leaving the cursor free for the menu
        // scene.
        CancelPendingGameplayCursorLock();
        storyCanvas?.CloseMemo();
        storyCanvas?.HideDialogue();
        pauseOpen = false;
        memoOpen = false;
        settingsOpen = false;
        guideOpen = false;
        SetPauseCanvasVisible(false);
        if (pauseTimeScale) Time.timeScale = 1f;
        if (playerController != null) playerController.SetControlsLocked(false);
        SetPauseCursor(true);
        ClearGameplayOverlays();

        // With a blank scene name the state is still reset, but the current scene stays loaded.
        if (string.IsNullOrWhiteSpace(mainMenuSceneName))
        {
            Debug.LogError("[TownUIController] Main Menu Scene Name이 비어 있습니다.", this);
            return;
        }

        SceneManager.LoadScene(mainMenuSceneName);
    }

    private void QueueGameplayCursorLock()
    {
        // Any earlier routine is stopped first, so at most one runs at a time.
        CancelPendingGameplayCursorLock();
        gameplayCursorLockRoutine = StartCoroutine(ApplyGameplayCursorAfterPauseFrame());
    }

    private void CancelPendingGameplayCursorLock()
    {
        if (gameplayCursorLockRoutine == null)
        {
            return;
        }

        StopCoroutine(gameplayCursorLockRoutine);
        gameplayCursorLockRoutine = null;
    }

    /// <summary>
    /// Locks the cursor now, again on the next frame, and again at the end of that frame, then
    /// clears the handle so a later cancel finds nothing to stop.
    /// </summary>
    private IEnumerator ApplyGameplayCursorAfterPauseFrame()
    {
        SetPauseCursor(false);
        yield return null;
        SetPauseCursor(false);
        yield return new WaitForEndOfFrame();
        SetPauseCursor(false);
        gameplayCursorLockRoutine = null;
    }

    private static void FocusGameViewInEditor()
    {
    }

    private void SetPauseCanvasVisible(bool visible)
    {
        if (pauseRoot == null) return;

        // SetActive is called only when the state actually changes.
        if (pauseRoot.activeSelf != visible)
        {
            pauseRoot.SetActive(visible);
        }
    }

    private void SetPauseCursor(bool pauseVisible)
    {
        // True shows a free cursor for menus; false hides it and locks it to the window for
        // gameplay.
        Cursor.visible = pauseVisible;
        Cursor.lockState = pauseVisible ? CursorLockMode.None : CursorLockMode.Locked;
    }

    private void ClearGameplayOverlays()
    {
        hintTimeRemaining = 0f;
        hintText = string.Empty;

        // Each link in the chain may be missing; any null skips the dialogue clear.
        DialogueManager dialogueManager = GameManager.Instance?.StoryPlayer?.DialogueManager;
        if (dialogueManager == null) return;

        dialogueManager.ClearDialogue();
    }

    private GameBgmController ResolveTownSceneMusic()
    {
        // The music singleton is preferred, then a scene search that includes inactive objects;
        // the result can still be null.
        if (GameBgmController.Instance != null) return GameBgmController.Instance;
        return FindFirstObjectByType<GameBgmController>(FindObjectsInactive.Include);
    }

    private void ApplyControlLock()
    {
        if (playerController == null) return;

        // A held InputLock keeps the player locked even with memo and pause both closed.
        if (InputLock.IsLocked)
        {
            playerController.SetControlsLocked(true);
            return;
        }

        // Otherwise controls are locked exactly while the memo or pause is open.
        playerController.SetControlsLocked(memoOpen || pauseOpen);
    }

    public void SetMemoText(string text)
    {
        // Blank text falls back to the default memo message, and paging restarts at a single page
        // at index 0.
        memoText = string.IsNullOrWhiteSpace(text) ? "아직 기록된 메모가 없습니다." : text;
        memoPages = new[] { memoText };
        memoPageIndex = 0;
    }

    public void OpenMemoPages(string[] pages, int startIndex = 0)
    {
        if (!IsTownScene())
        {
            CloseMemoWithoutLock();
            return;
        }

        if (pages != null && pages.Length > 0)
        {
            // The start index is clamped into range: with 3 pages, 7 becomes 2 and -1 becomes 0. A
            // null page keeps the previous memoText.
            memoText = pages[Mathf.Clamp(startIndex, 0, pages.Length - 1)] ?? memoText;
        }

        memoOpen = true;
        storyCanvas?.OpenMemo();
        ApplyControlLock();
    }

    private void ApplyMemoPageText()
    {
    }

    public void SetHintText(string text)
    {
        // Blank text is replaced by a fixed no-hint message, so ShowHint never sends an empty
        // string from here.
        hintText = string.IsNullOrWhiteSpace(text) ? "힌트가 없습니다." : text;
    }

    public void ShowHint(float duration = -1f)
    {
        // Any non-positive duration, including the default -1, uses hintDuration.
        storyCanvas?.ShowHint(hintText, duration > 0f ? duration : hintDuration);
    }

    public static void SetInteractionPrompt(string text)
    {
        // With no active instance the prompt is dropped.
        if (Instance != null)
        {
            Instance.interactionPrompt = LocalizeInteractionPrompt(text);
        }
    }

    private static string LocalizeInteractionPrompt(string rawPrompt)
    {
        // Blank input becomes an empty prompt, which hides it in DrawInteractionPrompt.
        if (string.IsNullOrWhiteSpace(rawPrompt))
        {
            return string.Empty;
        }

        string prompt = rawPrompt.Trim();
        const string interactPrefix = "[E]";
        // Only prompts starting with the exact "[E]" (ordinal match) are looked up; all others
        // come back trimmed and unchanged.
        if (!prompt.StartsWith(interactPrefix, StringComparison.Ordinal))
        {
            return prompt;
        }

        // The text after the prefix is trimmed and must match one of the fixed phrases exactly;
        // e.g. "  [E]   X " yields the body "X".
        string body = prompt.Substring(interactPrefix.Length).Trim();
        string presentedId = body switch
        {
            "라디오를 살펴본다" => "prompt.radio",
            "밖으로 나간다" => "prompt.go_outside",
            "조사하기" => "prompt.inspect",
            "메모를 읽는다" => "prompt.read_memo",
            "의자에 앉는다" => "prompt.sit_chair",
            "방울을 줍는다" => "prompt.collect_bell",
            "방울을 건다" => "prompt.offer_bells",
            "집으로 들어간다" => "prompt.enter_house",
            "가로등을 작동시킨다" => "prompt.activate_lamp",
            _ => string.Empty
        };

        // Bodies with no mapped id are returned as the trimmed original.
        if (string.IsNullOrEmpty(presentedId))
        {
            return prompt;
        }

        // The catalog is given the body as its second argument, and the result is rejoined to the
        // prefix with one space.
        string localized = StoryPresentationCatalog.Get(presentedId, body);
        return $"{interactPrefix} {localized}";
    }

    private void EnsureStyles()
    {
        // All five styles are built together, so checking labelStyle alone covers them. This has
        // to run inside OnGUI, where GUI.skin is available.
        if (labelStyle != null) return;

        // The serialized font is optional; without it the current skin's font is used.
        Font font = uiFont != null ? uiFont : GUI.skin.font;

        labelStyle = new GUIStyle(GUI.skin.label)
        {
            font = font,
            fontSize = 22,
            wordWrap = true,
            normal = { textColor = Color.white }
        };

        titleStyle = new GUIStyle(labelStyle)
        {
            fontSize = 30,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleCenter
        };

        centeredStyle = new GUIStyle(labelStyle)
        {
            alignment = TextAnchor.MiddleCenter
        };

        buttonStyle = new GUIStyle(GUI.skin.button)
        {
            font = font,
            fontSize = 20,
            fixedHeight = 42
        };

        boxStyle = new GUIStyle(GUI.skin.box)
        {
            font = font,
            padding = new RectOffset(28, 28, 24, 24)
        };
    }

    private void OnGUI()
    {
        EnsureStyles();

        DrawCrosshair();
        DrawInteractionPrompt();

        // The IMGUI pause menu is drawn only when no pauseRoot canvas is assigned.
        if (pauseOpen && pauseRoot == null) DrawPauseMenu();
    }

    private void DrawCrosshair()
    {
        if (!showCrosshair || memoOpen || pauseOpen || IsEndingCreditsVisible()) return;

        // A 7×7 dot centered on screen; at 1920×1080 its corner is at (956.5, 536.5).
        GUI.DrawTexture(
            new Rect((Screen.width - 7) * 0.5f, (Screen.height - 7) * 0.5f, 7f, 7f),
            GetCrosshairDotTexture());
    }

    private static bool IsEndingCreditsVisible()
    {
        // Searches by name on every OnGUI call. GameObject.Find only returns active objects, and
        // activeInHierarchy also checks its parents.
        GameObject credits = GameObject.Find("__EndingCreditsCanvas");
        return credits != null && credits.activeInHierarchy;
    }

    private static Texture2D GetCrosshairDotTexture()
    {
        if (crosshairDotTexture != null)
        {
            return crosshairDotTexture;
        }

        const int size = 32;
        crosshairDotTexture = new Texture2D(size, size, TextureFormat.RGBA32, false)
        {
            name = "__TownUiCrosshairDot",
            hideFlags = HideFlags.HideAndDontSave,
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp
        };

        // center is 15.5. With alpha = (15.5 − 1.8 − d) / 1.2 clamped to 0–1, pixels are opaque up
        // to distance 12.5 and fade to clear by 13.7, giving a soft-edged disc.
        float center = (size - 1) * 0.5f;
        Vector2 centerPoint = new Vector2(center, center);
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(new Vector2(x, y), centerPoint);
                float alpha = Mathf.Clamp01((center - 1.8f - distance) / 1.2f);
                crosshairDotTexture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        // The texture is made non-readable once uploaded, so it is built only once and then
        // reused.
        crosshairDotTexture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        return crosshairDotTexture;
    }

    private void DrawInteractionPrompt()
    {
        // Hidden while the memo, pause or a dialogue is showing, so it doesn't overlap them.
        if (memoOpen || pauseOpen || string.IsNullOrEmpty(interactionPrompt)) return;
        if (storyCanvas != null && storyCanvas.IsDialogueVisible) return;

        // A full-width strip 32 pixels tall, placed 64 pixels above the screen bottom.
        GUI.Label(
            new Rect(0, Screen.height - 64f, Screen.width, 32f),
            interactionPrompt,
            centeredStyle);
    }

    private void DrawHint()
    {
        if (hintTimeRemaining <= 0f || memoOpen || pauseOpen) return;

        GUIContent hintContent = new GUIContent(hintText);
        float hintWidth = 664f;
        // The box grows with wrapped text at 664 px width: height is max(118, 80 + text height),
        // so 30 px of text gives 118 and 60 px gives 140.
        float hintHeight = centeredStyle.CalcHeight(hintContent, hintWidth);
        float hintBoxHeight = Mathf.Max(118f, 58f + hintHeight + 22f);
        Rect rect = new Rect((Screen.width - 720f) * 0.5f, Screen.height * 0.64f, 720f, hintBoxHeight);

        GUI.color = new Color(0f, 0f, 0f, 0.76f);
        GUI.Box(rect, GUIContent.none, boxStyle);
        GUI.color = Color.white;

        GUI.Label(new Rect(rect.x + 24f, rect.y + 15f, rect.width - 48f, 34f), "HINT", titleStyle);
        GUI.Label(new Rect(rect.x + 28f, rect.y + 58f, hintWidth, hintHeight), hintContent, centeredStyle);
    }

    private void DrawMemoPanel()
    {
        Rect rect = new Rect((Screen.width - 820f) * 0.5f, (Screen.height - 520f) * 0.5f, 820f, 520f);

        GUI.color = new Color(0.05f, 0.04f, 0.03f, 0.94f);
        GUI.Box(rect, GUIContent.none, boxStyle);
        GUI.color = Color.white;

        GUI.Label(new Rect(rect.x + 28f, rect.y + 26f, rect.width - 56f, 42f), "MEMO", titleStyle);
        GUI.Label(new Rect(rect.x + 52f, rect.y + 104f, rect.width - 104f, rect.height - 174f), memoText, labelStyle);

        // The page counter appears only when there is more than one page.
        string pageInfo = memoPages != null && memoPages.Length > 1
            ? $"페이지 {memoPageIndex + 1}/{memoPages.Length}  ·  [Tab] 다음 페이지  ·  [Esc] 닫기"
            : "[Tab] 또는 [Esc] 닫기";

        GUI.Label(new Rect(rect.x + 20f, rect.yMax - 56f, rect.width - 40f, 28f), pageInfo, centeredStyle);
    }

    private void DrawPauseMenu()
    {
        Rect rect = new Rect((Screen.width - 560f) * 0.5f, (Screen.height - 480f) * 0.5f, 560f, 480f);

        GUI.color = new Color(0f, 0f, 0f, 0.90f);
        GUI.Box(rect, GUIContent.none, boxStyle);
        GUI.color = Color.white;

        // The settings and guide pages replace the main page inside the same box.
        if (settingsOpen)
        {
            DrawSettings(rect);
            return;
        }

        if (guideOpen)
        {
            DrawGuide(rect);
            return;
        }

        GUI.Label(new Rect(rect.x + 20f, rect.y + 30f, rect.width - 40f, 50f), "PAUSE", titleStyle);

        // The four buttons are 42 pixels tall, stacked 58 pixels apart, starting 112 pixels below
        // the box top.
        float buttonX = rect.x + 100f;
        float buttonWidth = rect.width - 200f;
        float y = rect.y + 112f;

        if (GUI.Button(new Rect(buttonX, y, buttonWidth, 42f), "계속하기", buttonStyle))
        {
            ResumeGame();
        }

        y += 58f;
        if (GUI.Button(new Rect(buttonX, y, buttonWidth, 42f), "게임 설정", buttonStyle))
        {
            PlayUiClick();
            SyncOstVolumeFromController();
            settingsOpen = true;
        }

        y += 58f;
        if (GUI.Button(new Rect(buttonX, y, buttonWidth, 42f), "게임 설명", buttonStyle))
        {
            PlayUiClick();
            guideOpen = true;
        }

        y += 58f;
        if (GUI.Button(new Rect(buttonX, y, buttonWidth, 42f), "종료", buttonStyle))
        {
            PlayUiClick();
            ReturnToMainMenu();
        }

        GUI.Label(new Rect(rect.x + 20f, rect.yMax - 50f, rect.width - 40f, 26f), "[Esc] 닫기", centeredStyle);
    }

    private void DrawSettings(Rect rect)
    {
        GUI.Label(new Rect(rect.x + 20f, rect.y + 30f, rect.width - 40f, 50f), "게임 설정", titleStyle);

        // Without a player controller the slider shows 0.15, and its changes go nowhere.
        float sens = playerController != null ? playerController.LookSensitivity : 0.15f;
        GUI.Label(new Rect(rect.x + 64f, rect.y + 130f, rect.width - 128f, 28f), $"마우스 감도  {sens:F2}", labelStyle);
        // The slider is limited to 0.03–0.60, and its value is written back to the player on every
        // OnGUI call.
        float newSens = GUI.HorizontalSlider(new Rect(rect.x + 64f, rect.y + 170f, rect.width - 128f, 24f), sens, 0.03f, 0.60f);
        if (playerController != null) playerController.LookSensitivity = newSens;

        GameBgmController sceneMusic = ResolveTownSceneMusic();

        float newOstPercent = GUI.HorizontalSlider(
            new Rect(rect.x + 64f, rect.y + 250f, rect.width - 128f, 24f),
            ostVolumePercent,
            0f,
            100f);
        // The value is rounded to a whole percent and sent to the music controller on every draw,
        // so the change is heard while dragging.
        ostVolumePercent = Mathf.RoundToInt(newOstPercent);
        GUI.Label(new Rect(rect.x + 64f, rect.y + 210f, rect.width - 128f, 28f), $"배경음  {ostVolumePercent}", labelStyle);

        if (sceneMusic != null)
        {
            sceneMusic.SetVolumePercent(ostVolumePercent);
        }

        if (GUI.Button(new Rect(rect.x + 120f, rect.yMax - 92f, rect.width - 240f, 42f), "뒤로", buttonStyle))
        {
            settingsOpen = false;
        }
    }

    private void DrawGuide(Rect rect)
    {
        GUI.Label(new Rect(rect.x + 20f, rect.y + 30f, rect.width - 40f, 50f), "게임 설명", titleStyle);
        // A fixed key list; it doesn't read the bound actions.
        GUI.Label(
            new Rect(rect.x + 90f, rect.y + 112f, rect.width - 180f, 210f),
            "WASD  이동\n마우스  시점 회전\nE  조사 / 상호작용\nM  현재 메모\nH  현재 힌트(5초)\nEsc  메뉴 열기 / 닫기",
            labelStyle);

        if (GUI.Button(new Rect(rect.x + 120f, rect.yMax - 92f, rect.width - 240f, 42f), "뒤로", buttonStyle))
        {
            guideOpen = false;
        }
    }

    private static void PlayPauseOpenSound()
    {
        // No sound plays when no AudioCueLibrary instance exists.
        AudioCueLibrary.Instance?.PlayUiOneShot("ui_pause_2", 0.1f, 0.5f);
    }

    private static void PlayUiClick()
    {
        AudioCueLibrary.Instance?.PlayUiOneShot("ui_click", 0f, 1.5f);
    }
}
