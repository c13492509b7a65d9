/*
 * A Unity settings panel that keeps resolution, fullscreen, two mixer volumes, a three-step
 * quality preset and a language choice in PlayerPrefs. Start builds the resolution dropdown,
 * upgrades the stored quality default, pushes saved values to the engine and then mirrors them
 * into the controls. The quality and language handlers only change in-memory selections;
 * ApplySettings reads every control, applies it to Screen, QualitySettings and the mixer, and
 * saves all keys. Closing or reloading discards unapplied edits by reading PlayerPrefs back into
 * the controls, which works only after BuildOptions has set optionsReady.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class SettingsPanelController : MonoBehaviour
{
    private const string ResolutionWidthKey = "settings.resolution.width";
    private const string ResolutionHeightKey = "settings.resolution.height";
    private const string FullscreenKey = "settings.fullscreen";
    private const string BgmVolumeKey = "settings.bgm.volume";
    private const string SfxVolumeKey = "settings.sfx.volume";
    private const string QualityLevelKey = "settings.quality.level";
    private const string LanguageKey = "settings.language.code";
    /// <summary>
    /// Marker for the quality default: while the stored value is below QualityDefaultVersion, Start
    /// overwrites the saved quality with Medium once and then writes this version.
    /// </summary>
    private const string QualityDefaultVersionKey = "settings.quality.default.version";
    private const int QualityDefaultVersion = 2;
    /// <summary>
    /// Preset numbers stored under QualityLevelKey; ApplyQualityPreset maps them onto the project's
    /// quality levels rather than using them as level indices.
    /// </summary>
    private const int LowPreset = 0;
    private const int MediumPreset = 1;
    private const int HighPreset = 2;
    /// <summary>
    /// Language codes stored under LanguageKey; English and Japanese are also the clamp bounds, so
    /// their order matters.
    /// </summary>
    private const int EnglishLanguage = 0;
    private const int KoreanLanguage = 1;
    private const int JapaneseLanguage = 2;
    private const int DefaultResolutionIndex = 2; // 1920x1080 on the fixed list below.

    /// <summary>
    /// Only these sizes are offered and applied; dropdown indices equal indices here, and any saved
    /// size not on the list falls back to DefaultResolutionIndex.
    /// </summary>
    private static readonly Vector2Int[] SupportedResolutions =
    {
        new Vector2Int(1280, 720),
        new Vector2Int(1600, 900),
        new Vector2Int(1920, 1080)
    };

    [Header("Panel Navigation")]
    [SerializeField] private ModalPanelNavigator panelNavigator;

    [Header("UI References")]
    [SerializeField] private TMP_Dropdown resolutionDropdown;
    [SerializeField] private Toggle fullscreenToggle;
    [SerializeField] private Slider bgmSlider;
    [SerializeField] private Slider sfxSlider;

    [Header("Quality Text Buttons")]
    [SerializeField] private TMP_Text qualityLowText;
    [SerializeField] private TMP_Text qualityMediumText;
    [SerializeField] private TMP_Text qualityHighText;
    /// <summary>
    /// Scale given to the selected label; Min(1) keeps the selected label from shrinking below the
    /// others.
    /// </summary>
    [SerializeField, Min(1)] private float selectedQualityScale = 1.12f;
    [SerializeField] private Color qualityNormalColor = new Color(0.72f, 0.71f, 0.67f, 1f);
    [SerializeField] private Color qualitySelectedColor = new Color(0.94f, 0.93f, 0.88f, 1f);

    [Header("Language Text Buttons")]
    [SerializeField] private TMP_Text languageEnglishText;
    [SerializeField] private TMP_Text languageKoreanText;
    [SerializeField] private TMP_Text languageJapaneseText;
    [SerializeField, Min(1)] private float selectedLanguageScale = 1.12f;
    [SerializeField] private Color languageNormalColor = new Color(0.72f, 0.71f, 0.67f, 1f);
    [SerializeField] private Color languageSelectedColor = new Color(0.94f, 0.93f, 0.88f, 1f);

    [Header("Audio Mixer")]
    [SerializeField] private AudioMixer audioMixer;
    /// <summary>
    /// Exposed mixer parameter names; SetFloat targets these, so they must match the mixer asset.
    /// </summary>
    [SerializeField] private string bgmVolumeParameter = "BGMVolume";
    [SerializeField] private string sfxVolumeParameter = "SFXVolume";

    /// <summary>
    /// Copy of SupportedResolutions filled by BuildResolutionOptions; it stays empty when no
    /// dropdown is assigned, and ApplyUiSettings then uses the current screen resolution.
    /// </summary>
    private readonly List<Vector2Int> resolutions = new List<Vector2Int>();
    /// <summary>
    /// Set once by BuildOptions, even without a dropdown; LoadSavedSettingsIntoUi does nothing
    /// until it is true.
    /// </summary>
    private bool optionsReady;
    /// <summary>
    /// Pending selections shown by the text buttons; Start replaces these initial values with the
    /// saved ones.
    /// </summary>
    private int selectedQualityPreset = MediumPreset;
    private int selectedLanguage = KoreanLanguage;

    /// <summary>
    /// BuildOptions runs first so LoadSavedSettingsIntoUi is not skipped, and the default upgrade
    /// runs before ApplySavedSettings so a reset Medium preset is what gets applied.
    /// </summary>
    private void Start()
    {
        BuildOptions();
        EnsureQualityDefaultIsInitialized();
        ApplySavedSettings();
        LoadSavedSettingsIntoUi();
    }

    /// <summary>
    /// Rereads saved values so edits abandoned on an earlier visit do not reappear.
    /// </summary>
    public void OpenSettings()
    {
        UiButtonSound.Play();
        BuildOptions();
        LoadSavedSettingsIntoUi();
        panelNavigator?.ShowSettings();
    }

    /// <summary>
    /// Saves and applies the current controls, then asks a MainMenuLanguageController, if one
    /// exists in the scene, to reapply the language just saved.
    /// </summary>
    public void ApplySettings()
    {
        UiButtonSound.Play();

        if (!optionsReady)
        {
            BuildOptions();
        }

        ApplyUiSettings();

        if (FindFirstObjectByType<MainMenuLanguageController>() is MainMenuLanguageController languageController)
        {
            languageController.ApplySavedLanguage();
        }
    }

    public void ReloadSavedSettingsIntoUi()
    {
        if (!optionsReady)
        {
            BuildOptions();
        }

        // Quit 확인창에서 설정으로 돌아올 때 현재 UI를 저장하지 않고 적용된 설정으로 되돌린다.
        LoadSavedSettingsIntoUi();
    }

    /// <summary>
    /// The button sound plays once, inside ApplySettings.
    /// </summary>
    public void ApplyAndClose()
    {
        ApplySettings();
        panelNavigator?.ShowBasePanels();
    }

    /// <summary>
    /// Reloading the saved values here is what throws away unapplied edits before returning to the
    /// base panels.
    /// </summary>
    public void CloseSettings()
    {
        UiButtonSound.Play();

        if (!optionsReady)
        {
            BuildOptions();
        }

        LoadSavedSettingsIntoUi();
        panelNavigator?.ShowBasePanels();
    }

    public void CloseWithoutApply()
    {
        CloseSettings();
    }

    public void SelectLowQuality()
    {
        UiButtonSound.Play();
        SelectQualityPreset(LowPreset);
    }

    public void SelectMediumQuality()
    {
        UiButtonSound.Play();
        SelectQualityPreset(MediumPreset);
    }

    public void SelectHighQuality()
    {
        UiButtonSound.Play();
        SelectQualityPreset(HighPreset);
    }

    public void SelectEnglishLanguage()
    {
        UiButtonSound.Play();
        SelectLanguage(EnglishLanguage);
    }

    public void SelectKoreanLanguage()
    {
        UiButtonSound.Play();
        SelectLanguage(KoreanLanguage);
    }

    public void SelectJapaneseLanguage()
    {
        UiButtonSound.Play();
        SelectLanguage(JapaneseLanguage);
    }

    /// <summary>
    /// Unlike the select handlers, this saves and applies at once, also writing the default version
    /// so Start will not reset it again, and plays no sound.
    /// </summary>
    public void ResetQualityToMedium()
    {
        selectedQualityPreset = MediumPreset;
        PlayerPrefs.SetInt(QualityLevelKey, MediumPreset);
        PlayerPrefs.SetInt(QualityDefaultVersionKey, QualityDefaultVersion);
        PlayerPrefs.Save();
        ApplyQualityPreset(selectedQualityPreset);
        RefreshQualityVisuals();
    }

    /// <summary>
    /// Volumes default to 0.5 when unset. Resolution is applied only when both width and height
    /// were saved; fullscreen then defaults to the current screen state. For example a saved
    /// 2560×1440 is not on the list, so index -1 becomes 2 and 1920×1080 is set.
    /// </summary>
    public void ApplySavedSettings()
    {
        float bgm = PlayerPrefs.GetFloat(BgmVolumeKey, 0.5f);
        float sfx = PlayerPrefs.GetFloat(SfxVolumeKey, 0.5f);

        selectedQualityPreset = GetSavedQualityPreset();
        selectedLanguage = GetSavedLanguage();
        ApplyQualityPreset(selectedQualityPreset);
        ApplyMixerVolumes(bgm, sfx);
        GameAudioSettings.NotifyChanged();

        if (PlayerPrefs.HasKey(ResolutionWidthKey) && PlayerPrefs.HasKey(ResolutionHeightKey))
        {
            int width = PlayerPrefs.GetInt(ResolutionWidthKey);
            int height = PlayerPrefs.GetInt(ResolutionHeightKey);
            bool fullscreen = PlayerPrefs.GetInt(FullscreenKey, Screen.fullScreen ? 1 : 0) == 1;
            int index = FindSupportedResolutionIndex(width, height);
            if (index < 0)
            {
                index = DefaultResolutionIndex;
            }

            Vector2Int target = SupportedResolutions[index];
            Screen.SetResolution(target.x, target.y, fullscreen);
        }
    }

    private void EnsureQualityDefaultIsInitialized()
    {
        // A stored version of 0 (the key is missing) or 1 leads to a Medium reset; 2 or more
        // returns with nothing changed.
        if (PlayerPrefs.GetInt(QualityDefaultVersionKey, 0) >= QualityDefaultVersion)
        {
            return;
        }

        PlayerPrefs.SetInt(QualityLevelKey, MediumPreset);
        PlayerPrefs.SetInt(QualityDefaultVersionKey, QualityDefaultVersion);
        PlayerPrefs.Save();
    }

    private void BuildOptions()
    {
        if (optionsReady)
        {
            return;
        }

        BuildResolutionOptions();
        optionsReady = true;
    }

    /// <summary>
    /// Labels are added in list order, so dropdown value i always refers to resolutions[i].
    /// </summary>
    private void BuildResolutionOptions()
    {
        if (resolutionDropdown == null)
        {
            return;
        }

        resolutions.Clear();
        resolutionDropdown.ClearOptions();

        List<string> labels = new List<string>();
        foreach (Vector2Int resolution in SupportedResolutions)
        {
            resolutions.Add(resolution);
            labels.Add($"{resolution.x} × {resolution.y}");
        }

        resolutionDropdown.AddOptions(labels);
    }

    private void LoadSavedSettingsIntoUi()
    {
        if (!optionsReady)
        {
            return;
        }

        // With nothing saved these fall back to the monitor resolution; a size off the list, such
        // as 2560×1440, selects the default entry below.
        int savedWidth = PlayerPrefs.GetInt(ResolutionWidthKey, Screen.currentResolution.width);
        int savedHeight = PlayerPrefs.GetInt(ResolutionHeightKey, Screen.currentResolution.height);
        bool savedFullscreen = PlayerPrefs.GetInt(FullscreenKey, Screen.fullScreen ? 1 : 0) == 1;
        float savedBgm = PlayerPrefs.GetFloat(BgmVolumeKey, 0.5f);
        float savedSfx = PlayerPrefs.GetFloat(SfxVolumeKey, 0.5f);

        selectedQualityPreset = GetSavedQualityPreset();
        selectedLanguage = GetSavedLanguage();

        if (resolutionDropdown != null && resolutions.Count > 0)
        {
            int resolutionIndex = FindSupportedResolutionIndex(savedWidth, savedHeight);
            if (resolutionIndex < 0)
            {
                resolutionIndex = DefaultResolutionIndex;
            }

            resolutionDropdown.SetValueWithoutNotify(resolutionIndex);
            resolutionDropdown.RefreshShownValue();
        }

        if (fullscreenToggle != null)
        {
            fullscreenToggle.SetIsOnWithoutNotify(savedFullscreen);
        }

        if (bgmSlider != null)
        {
            bgmSlider.SetValueWithoutNotify(savedBgm);
        }

        if (sfxSlider != null)
        {
            sfxSlider.SetValueWithoutNotify(savedSfx);
        }

        RefreshQualityVisuals();
        RefreshLanguageVisuals();
    }

    /// <summary>
    /// Reads the controls rather than PlayerPrefs, so this is the only path that turns UI edits
    /// into saved settings.
    /// </summary>
    private void ApplyUiSettings()
    {
        // Max(0, ...) keeps the upper bound valid when the list is empty; the index is then unused
        // because the next expression falls back to the screen resolution.
        int resolutionIndex = resolutionDropdown != null
            ? Mathf.Clamp(resolutionDropdown.value, 0, Mathf.Max(0, resolutions.Count - 1))
            : 0;

        Vector2Int resolution = resolutions.Count > 0
            ? resolutions[resolutionIndex]
            : new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);

        // A missing toggle counts as fullscreen on; missing sliders count as 0.5.
        bool fullscreen = fullscreenToggle == null || fullscreenToggle.isOn;
        float bgm = bgmSlider != null ? Mathf.Clamp01(bgmSlider.value) : 0.5f;
        float sfx = sfxSlider != null ? Mathf.Clamp01(sfxSlider.value) : 0.5f;

        Screen.SetResolution(resolution.x, resolution.y, fullscreen);
        ApplyQualityPreset(selectedQualityPreset);
        ApplyMixerVolumes(bgm, sfx);

        PlayerPrefs.SetInt(ResolutionWidthKey, resolution.x);
        PlayerPrefs.SetInt(ResolutionHeightKey, resolution.y);
        PlayerPrefs.SetInt(FullscreenKey, fullscreen ? 1 : 0);
        PlayerPrefs.SetFloat(BgmVolumeKey, bgm);
        PlayerPrefs.SetFloat(SfxVolumeKey, sfx);
        PlayerPrefs.SetInt(QualityLevelKey, selectedQualityPreset);
        PlayerPrefs.SetInt(LanguageKey, selectedLanguage);
        // Writing the version here stops a later Start from replacing the preset the player chose
        // with Medium.
        PlayerPrefs.SetInt(QualityDefaultVersionKey, QualityDefaultVersion);
        PlayerPrefs.Save();
        GameAudioSettings.NotifyChanged();
        // Notifies listeners only after every key is saved, so readers of PlayerPrefs see the new
        // values.
        LocalizationManager.ApplySavedLanguage();
    }

    private void SelectQualityPreset(int preset)
    {
        // Clamping keeps the stored value within 0 to 2 so the visuals always highlight one label.
        selectedQualityPreset = Mathf.Clamp(preset, LowPreset, HighPreset);
        RefreshQualityVisuals();
    }

    private void SelectLanguage(int language)
    {
        selectedLanguage = Mathf.Clamp(language, EnglishLanguage, JapaneseLanguage);
        RefreshLanguageVisuals();
    }

    private int GetSavedQualityPreset()
    {
        return Mathf.Clamp(PlayerPrefs.GetInt(QualityLevelKey, MediumPreset), LowPreset, HighPreset);
    }

    private int GetSavedLanguage()
    {
        return Mathf.Clamp(PlayerPrefs.GetInt(LanguageKey, KoreanLanguage), EnglishLanguage, JapaneseLanguage);
    }

    private static int FindSupportedResolutionIndex(int width, int height)
    {
        for (int i = 0; i < SupportedResolutions.Length; i++)
        {
            if (SupportedResolutions[i].x == width && SupportedResolutions[i].y == height)
            {
                return i;
            }
        }

        return -1;
    }

    private void ApplyQualityPreset(int preset)
    {
        if (QualitySettings.names == null || QualitySettings.names.Length == 0)
        {
            return;
        }

        // Integer division picks the middle level: 6 levels give 2, 3 give 1, and with 1 level
        // every preset maps to 0.
        int mediumIndex = (QualitySettings.names.Length - 1) / 2;
        int targetIndex = preset switch
        {
            LowPreset => 0,
            HighPreset => QualitySettings.names.Length - 1,
            _ => mediumIndex
        };

        // Passing true also applies the level's expensive changes, such as anti-aliasing.
        QualitySettings.SetQualityLevel(Mathf.Clamp(targetIndex, 0, QualitySettings.names.Length - 1), true);
    }

    private void RefreshQualityVisuals()
    {
        ApplyTextStyle(qualityLowText, selectedQualityPreset == LowPreset, selectedQualityScale, qualityNormalColor, qualitySelectedColor);
        ApplyTextStyle(qualityMediumText, selectedQualityPreset == MediumPreset, selectedQualityScale, qualityNormalColor, qualitySelectedColor);
        ApplyTextStyle(qualityHighText, selectedQualityPreset == HighPreset, selectedQualityScale, qualityNormalColor, qualitySelectedColor);
    }

    private void RefreshLanguageVisuals()
    {
        ApplyTextStyle(languageEnglishText, selectedLanguage == EnglishLanguage, selectedLanguageScale, languageNormalColor, languageSelectedColor);
        ApplyTextStyle(languageKoreanText, selectedLanguage == KoreanLanguage, selectedLanguageScale, languageNormalColor, languageSelectedColor);
        ApplyTextStyle(languageJapaneseText, selectedLanguage == JapaneseLanguage, selectedLanguageScale, languageNormalColor, languageSelectedColor);
    }

    private static void ApplyTextStyle(TMP_Text text, bool selected, float selectedScale, Color normalColor, Color selectedColor)
    {
        if (text == null)
        {
            return;
        }

        text.color = selected ? selectedColor : normalColor;
        // Unselected labels are reset to scale 1 so only one label per group looks enlarged.
        text.rectTransform.localScale = selected ? Vector3.one * selectedScale : Vector3.one;
    }

    private void ApplyMixerVolumes(float bgm, float sfx)
    {
        if (audioMixer == null)
        {
            return;
        }

        audioMixer.SetFloat(bgmVolumeParameter, LinearToDecibels(bgm));
        audioMixer.SetFloat(sfxVolumeParameter, LinearToDecibels(sfx));
    }

    /// <summary>
    /// 20·log10 of the linear value: 1 gives 0 dB, 0.5 about -6.02 dB, and 0 is floored at 0.0001,
    /// giving -80 dB instead of negative infinity.
    /// </summary>
    private static float LinearToDecibels(float volume)
    {
        return Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20f;
    }
}
