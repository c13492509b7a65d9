/*
 * Translates TextMeshPro texts in every loaded scene from the ko/en/ja entries in
 * Localization/ui_texts.json. A single persistent manager is made before the first scene loads, or
 * reused if one is already placed. A text gets a key from a button ancestor's name or from its own
 * name. It is rewritten on Start, one frame after each scene load, and on every language change.
 * The language comes from an unsaved preview value if one is set, otherwise from PlayerPrefs. Each
 * change raises LanguageChanged once the texts have been updated.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 일시정지/설정 UI의 TextMeshPro 텍스트를 JSON 외부 파일 기반으로 변경
/// - Localization/ui_texts.json 파일의 ko/en/ja 항목 기반 번역
/// </summary>
[DefaultExecutionOrder(-1000)]
public sealed class LocalizationManager : MonoBehaviour
{
    /// <summary>
    /// These values are what PlayerPrefs stores, and they bound every clamp, so English (0) and
    /// Japanese (2) must stay the lowest and highest.
    /// </summary>
    public const int EnglishLanguage = 0;
    public const int KoreanLanguage = 1;
    public const int JapaneseLanguage = 2;
    /// <summary>
    /// Raised after the scene texts are rewritten, with the effective language, which may be an
    /// unsaved preview.
    /// </summary>
    public static event System.Action<int> LanguageChanged;

    private const string LanguageKey = "settings.language.code";
    private const string UiTextPath = "Localization/ui_texts.json";
    private static LocalizationManager instance;
    /// <summary>A language shown without being saved; -1 when the stored language applies.</summary>
    private static int unsavedLanguage = -1;
    private bool dataLoaded;
    /// <summary>
    /// Ordinal keys; when the file repeats a key, the later entry replaces the earlier one.
    /// </summary>
    private readonly Dictionary<string, UiLocalizedEntry> entriesByKey = new Dictionary<string, UiLocalizedEntry>(System.StringComparer.Ordinal);
    /// <summary>
    /// Keyed by TMP_Text instance ID. It keeps each text's layout as first seen, so the English
    /// medium-quality shrink is undone exactly and never compounds on repeated applies.
    /// </summary>
    private readonly Dictionary<int, TextLayoutState> textLayoutStates = new Dictionary<int, TextLayoutState>();

    /// <summary>
    /// Matched only against the text object's own name. Several object names share one key, such as
    /// TXT_Low and TXT_QualityLow.
    /// </summary>
    private static readonly Dictionary<string, string> TextObjectKeys = new Dictionary<string, string>(System.StringComparer.Ordinal)
    {
        { "TXT_PauseTitle", "pause.title" },
        { "TXT_Continue", "pause.continue" },
        { "TXT_GameDescription", "pause.about" },
        { "TXT_Settings", "pause.settings" },
        { "TXT_Quit", "pause.quit" },
        { "TXT_CloseHint", "pause.closeHint" },
        { "TXT_SettingsTitle", "settings.title" },
        { "TXT_DisplayHeader", "settings.display" },
        { "TXT_AudioHeader", "settings.audio" },
        { "TXT_GraphicsHeader", "settings.graphics" },
        { "TXT_Resolution", "settings.resolution" },
        { "TXT_Fullscreen", "settings.fullscreen" },
        { "TXT_BGM", "settings.bgm" },
        { "TXT_SFX", "settings.sfx" },
        { "TXT_Quality", "settings.quality" },
        { "TXT_QualityLow", "settings.quality.low" },
        { "TXT_QualityMedium", "settings.quality.medium" },
        { "TXT_QualityHigh", "settings.quality.high" },
        { "TXT_Low", "settings.quality.low" },
        { "TXT_Medium", "settings.quality.medium" },
        { "TXT_High", "settings.quality.high" },
        { "TXT_CloseSettings", "common.close" },
        { "TXT_ApplySettings", "common.apply" },
        { "TXT_Close", "common.close" },
        { "TXT_Apply", "common.apply" },
        { "TXT_Language", "settings.language" },
        { "TXT_AboutTitle", "about.title" },
        { "TXT_AboutBody", "about.body" }
    };

    /// <summary>
    /// Matched against the object and every ancestor, and checked before TextObjectKeys, so a label
    /// inside one of these buttons takes the button's key.
    /// </summary>
    private static readonly Dictionary<string, string> ButtonObjectKeys = new Dictionary<string, string>(System.StringComparer.Ordinal)
    {
        { "BTN_Continue", "pause.continue" },
        { "BTN_GameDescription", "pause.about" },
        { "BTN_Settings", "pause.settings" },
        { "BTN_Quit", "pause.quit" },
        { "BTN_QualityLow", "settings.quality.low" },
        { "BTN_QualityMedium", "settings.quality.medium" },
        { "BTN_QualityHigh", "settings.quality.high" },
        { "BTN_LanguageEN", "settings.language.english" },
        { "BTN_LanguageKR", "settings.language.korean" },
        { "BTN_LanguageJP", "settings.language.japanese" },
        { "BTN_CloseSettings", "common.close" },
        { "BTN_ApplySettings", "common.apply" },
        { "BTN_CloseAbout", "common.close" }
    };

    public static int CurrentLanguage
    {
        // A missing preference gives Korean, and a stored value outside the range is clamped; a
        // stored 7, for example, reads as 2, Japanese.
        get { return unsavedLanguage >= 0 ? unsavedLanguage : Mathf.Clamp(PlayerPrefs.GetInt(LanguageKey, KoreanLanguage), EnglishLanguage, JapaneseLanguage); }
    }

    /// <summary>
    /// BeforeSceneLoad makes the manager exist, and subscribe to sceneLoaded, before the first
    /// scene's objects wake.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void CreateRuntimeInstance()
    {
        EnsureInstance();
    }

    private static LocalizationManager EnsureInstance()
    {
        if (instance != null)
        {
            return instance;
        }

        // Inactive objects are searched too, so a manager placed in a scene is reused instead of
        // duplicated.
        instance = FindFirstObjectByType<LocalizationManager>(FindObjectsInactive.Include);
        if (instance != null)
        {
            return instance;
        }

        var go = new GameObject("[LocalizationManager]");
        Object.DontDestroyOnLoad(go);
        // AddComponent runs Awake right away, which registers this instance and loads the JSON
        // before the method returns.
        instance = go.AddComponent<LocalizationManager>();
        return instance;
    }

    private void Awake()
    {
        // The whole GameObject of a duplicate is destroyed, along with any other components on it.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        LoadUiTextData();
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    private void Start()
    {
        ApplyUiTextToLoadedScene();
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Waits one frame so the new scene's objects have started before their texts are
        // rewritten.
        StartCoroutine(ApplyAfterSceneStart());
    }

    private System.Collections.IEnumerator ApplyAfterSceneStart()
    {
        yield return null;
        ApplyUiTextToLoadedScene();
    }

    public static void SetLanguage(int language, bool save = true)
    {
        var manager = EnsureInstance();
        int clamped = Mathf.Clamp(language, EnglishLanguage, JapaneseLanguage);
        // With save false the language shows but is not stored; ApplySavedLanguage returns to the
        // stored one.
        unsavedLanguage = save ? -1 : clamped;
        // Saving also clears any preview, and PlayerPrefs.Save writes the choice to disk right
        // away.
        if (save)
        {
            PlayerPrefs.SetInt(LanguageKey, clamped);
            PlayerPrefs.Save();
        }

        manager.ApplyCurrentLanguage();
    }

    public static void ApplySavedLanguage()
    {
        // Drops the preview so CurrentLanguage reads PlayerPrefs again, then re-applies it and
        // raises the event.
        unsavedLanguage = -1;
        EnsureInstance().ApplyCurrentLanguage();
    }

    public static string GetText(string key, string fallback = "")
    {
        if (string.IsNullOrEmpty(key))
        {
            return fallback;
        }

        var manager = EnsureInstance();
        // If the last load failed, every call retries the file read and logs again on failure.
        if (!manager.dataLoaded)
        {
            manager.LoadUiTextData();
        }

        if (!manager.entriesByKey.TryGetValue(key, out var entry) || entry == null)
        {
            return fallback;
        }

        // Any value other than 0 or 2 falls through to Korean.
        string localized = CurrentLanguage switch
        {
            EnglishLanguage => entry.en,
            JapaneseLanguage => entry.ja,
            _ => entry.ko
        };
        // An empty translation returns the fallback; the scene pass passes the current text, so a
        // missing translation leaves a label unchanged.
        return string.IsNullOrEmpty(localized) ? fallback : localized;
    }

    private void ApplyCurrentLanguage()
    {
        if (!dataLoaded)
        {
            LoadUiTextData();
        }

        ApplyUiTextToLoadedScene();
        LanguageChanged?.Invoke(CurrentLanguage);
    }

    private void LoadUiTextData()
    {
        // Cleared first, so a failed reload leaves no old entries behind and GetText returns
        // fallbacks.
        entriesByKey.Clear();
        var data = JsonLoader.LoadJson<UiLocalizationData>(UiTextPath);
        if (data == null || data.entries == null)
        {
            Debug.LogError($"[LocalizationManager] UI 언어 파일을 불러오지 못했습니다: {UiTextPath}", this);
            dataLoaded = false;
            return;
        }

        foreach (var entry in data.entries)
        {
            // Entries that are null or have a blank key are skipped.
            if (entry == null || string.IsNullOrWhiteSpace(entry.key))
            {
                continue;
            }

            entriesByKey[entry.key] = entry;
        }

        dataLoaded = true;
    }

    private void ApplyUiTextToLoadedScene()
    {
        if (!dataLoaded)
        {
            return;
        }

        // Inactive texts are included, so hidden panels are already translated when they open.
        var texts = FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var text in texts)
        {
            // Anything under a Menu_KR, Menu_JP or Menu_EN object is skipped, even when its name
            // matches a key.
            if (text == null || IsInsideMainMenuLanguageGroup(text.transform)) continue;
            if (!TryGetLocalizationKey(text.transform, out string key)) continue;

            string localized = GetText(key, text.text);
            // Assigns only on change, avoiding a write of an identical string.
            if (!string.Equals(text.text, localized, System.StringComparison.Ordinal))
            {
                text.text = localized;
            }

            ApplyLanguageSpecificLayout(text, key);
        }
    }

    private void ApplyLanguageSpecificLayout(TMP_Text text, string key)
    {
        // The baseline is captured the first time a text is seen, in whatever state it has then,
        // and is never refreshed later.
        int textId = text.GetInstanceID();
        if (!textLayoutStates.TryGetValue(textId, out TextLayoutState baseline))
        {
            baseline = new TextLayoutState
            {
                fontSize = text.fontSize,
                enableAutoSizing = text.enableAutoSizing,
                enableWordWrapping = text.enableWordWrapping,
                overflowMode = text.overflowMode,
                characterSpacing = text.characterSpacing
            };
            textLayoutStates[textId] = baseline;
        }

        // Only English with the medium-quality key is changed. A baseline size of 30 becomes 30 ×
        // 0.72 = 21.6, with spacing reduced by 0.5 and no wrapping or auto-sizing.
        bool englishMediumQuality = CurrentLanguage == EnglishLanguage
            && key == "settings.quality.medium";

        if (englishMediumQuality)
        {
            text.enableAutoSizing = false;
            text.enableWordWrapping = false;
            text.fontSize = baseline.fontSize * 0.72f;
            text.characterSpacing = baseline.characterSpacing - 0.5f;
            text.overflowMode = TextOverflowModes.Overflow;
            return;
        }

        // Every other case restores the baseline, which undoes the shrink after switching away
        // from English.
        text.enableAutoSizing = baseline.enableAutoSizing;
        text.enableWordWrapping = baseline.enableWordWrapping;
        text.fontSize = baseline.fontSize;
        text.characterSpacing = baseline.characterSpacing;
        text.overflowMode = baseline.overflowMode;
    }


    private static bool IsInsideMainMenuLanguageGroup(Transform target)
    {
        Transform current = target;
        while (current != null)
        {
            if (current.name == "Menu_KR" || current.name == "Menu_JP" || current.name == "Menu_EN")
            {
                return true;
            }
            current = current.parent;
        }
        return false;
    }

    private static bool TryGetLocalizationKey(Transform target, out string key)
    {
        key = null;
        Transform current = target;
        while (current != null)
        {
            // The nearest ancestor match wins; a text named TXT_Close under BTN_Continue gets
            // "pause.continue".
            if (ButtonObjectKeys.TryGetValue(current.name, out key))
            {
                return true;
            }
            current = current.parent;
        }

        // Unlike buttons, text names are checked only on the target itself, not on its parents.
        return TextObjectKeys.TryGetValue(target.name, out key);
    }

    private sealed class TextLayoutState
    {
        public float fontSize;
        public bool enableAutoSizing;
        public bool enableWordWrapping;
        public TextOverflowModes overflowMode;
        public float characterSpacing;
    }
}
