/*
 * Drives the game through scripted input to check the guard rules around interaction, scene and
 * cutscene transitions, hint audio, sound emitters, the main menu, localisation, audio cues and
 * saved settings. Each test loads a scene or the menu with Play and moves the story with JumpTo.
 * It then reads state through the scene's controllers or through what the engine host logged,
 * played or shows. Several tests swap a data file with WithDataFile to check how an empty, missing
 * or out-of-range value is handled.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class InteractionRulesTests : GameTest
{
    /// <summary>
    /// Includes inactive objects, so a controller on a disabled area root is still found.
    /// </summary>
    private static T InScene<T>() where T : Object => Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);

    /// <summary>
    /// Searches every Transform, inactive ones too, because GameObject.Find returns only active
    /// objects and the menu panels checked here are hidden at times; First throws if no object has
    /// the name.
    /// </summary>
    private static GameObject Named(string name) =>
        Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(t => t.name == name).gameObject;

    private static void LoadTown() => Play("scene Game_TownPuzzle", "wait 0.5");

    [Fact]
    public void InteractionController_PromptsForTheObjectInViewAndRefusesWhileLocked()
    {
        LoadTown();
        JumpTo("shrine", "rhythm_01", "reverse_voice_01");
        Play("goto Bell_01");
        Assert.Equal("[E] 조사하기", Prompt);
        // Facing the bell gives the prompt. Turning the player 180 degrees and letting a frame
        // pass must clear it, so the prompt follows the view direction and not distance alone.
        GameObject.FindWithTag("Player").transform.Rotate(0f, 180f, 0f);
        Play("wait 0.1");
        Assert.Equal(string.Empty, Prompt);

        Play("goto Bell_01");
        BellPuzzleController bells = InScene<BellPuzzleController>();
        TownPlayerController controls = InScene<TownPlayerController>();
        // The control lock is released before the presentation lock is set, so each press is
        // refused by one lock alone; neither press may collect a bell.
        controls.SetControlsLocked(true);
        Play("press Interact");
        controls.SetControlsLocked(false);
        GameManager.Instance.StoryPlayer.SetPresentationLocked(true);
        Play("press Interact");
        Assert.Equal(0, bells.CollectedCount);

        GameManager.Instance.StoryPlayer.SetPresentationLocked(false);
        // With both locks off, the same press collects the first bell.
        Play("press Interact");
        Assert.Equal(1, bells.CollectedCount);
    }

    [Fact]
    public void SceneTransition_RefusesASecondTransitionWhileOneRuns()
    {
        Play("click BTN_Start", "wait 0.5");
        SceneTransitionController transition = SceneTransitionController.GetOrCreate();
        // The first door transition starts, and a second one asked for while it runs is refused.
        Assert.True(transition.BeginTownDoorTransition(null, 1f, 0.2f));
        Assert.False(transition.BeginTownDoorTransition(null, 1f, 0.2f));
        Play("wait 2");
        Assert.Equal(SceneFlowManager.Town, EngineHost.ActiveScene);
        // Only one transition ran, so the town puzzle state was cleared exactly once; after it
        // ends, a new transition is accepted again.
        Assert.Single(EngineHost.Log, line => line.Contains("[TownStoryBootstrap] Cleared Town puzzle state"));
        Assert.True(transition.BeginTownDoorTransition(null, 1f, 0.2f));
    }

    [Fact]
    public void RoomCutscene_RefusesWithoutAStoryCanvasOrWhileRunning()
    {
        Play("click BTN_Start", "wait 0.5");
        // Object.Destroy takes effect at the end of the frame, so the host is stepped once before
        // the cutscene looks for the story canvas.
        Object.Destroy(GameObject.Find("PF_StoryCanvas"));
        EngineHost.Step();
        // Refused without a canvas, the cutscene leaves input unlocked and starts no ending music.
        Assert.False(InScene<RoomCutsceneController>().BeginEndingSequence(InScene<EndingController>()));
        Assert.False(InputLock.IsLocked);
        Assert.False(Heard("ending_bgm"));

        Play("scene Game_Room", "wait 0.5");
        RoomCutsceneController cutscene = InScene<RoomCutsceneController>();
        Assert.True(cutscene.BeginEndingSequence(InScene<EndingController>()));
        Assert.False(cutscene.BeginEndingSequence(InScene<EndingController>()));
        Play("wait 3");
        // Three seconds in, input is locked but the demo has not ended. Fifteen seconds later the
        // end is logged once and the ending music has played once, not once per start request.
        Assert.True(InputLock.IsLocked);
        Assert.False(Logged("[Demo] End"));
        Play("wait 15");
        Assert.Single(EngineHost.Log, line => line.Contains("[Demo] End"));
        Assert.Equal(1, Count("play ending_bgm"));
    }

    [Fact]
    public void StageHint_BoostsTrackedSoundsOnlyForAFoundHintAndForTheHintDuration()
    {
        LoadTown();
        StageHintController stage = InScene<StageHintController>();
        AudioSource bell = GameObject.Find("Bell_01").GetComponent<AudioSource>();
        JumpTo("reverse_voice_alley", "rhythm_01", "reverse_voice_01");
        // The bell's volume before any hint is the baseline that both halves compare against.
        float quiet = bell.volume;
        // In the alley phase the hint text shows, but the audio boost stays off and the bell keeps
        // its volume.
        Play("press Hint");
        Assert.True(Shows("목소리가 부르는 쪽은 틀린 길이다."));
        Assert.False(stage.IsAudioHintActive);
        Assert.Equal(quiet, bell.volume);

        JumpTo("shrine");
        Play("press Hint");
        // Stopping 0.4 s short of the hint duration, the bell is still louder; the remaining 0.4 s
        // ends the boost and returns it exactly to the baseline.
        EngineHost.Run(stage.HintDuration - 0.4f);
        Assert.True(bell.volume > quiet);
        EngineHost.Run(0.4f);
        Assert.False(stage.IsAudioHintActive);
        Assert.Equal(quiet, bell.volume);
    }

    [Fact]
    public void SoundEmitter_IsTrackedOnlyWhileEnabled()
    {
        LoadTown();
        JumpTo("shrine", "rhythm_01", "reverse_voice_01");
        SoundEmitter emitter = GameObject.Find("Bell_01").GetComponent<SoundEmitter>();
        Play("goto Bell_01");
        // This is the volume next to the bell. With the emitter disabled, walking back to the
        // start must leave it unchanged, so a disabled emitter is no longer updated.
        float near = emitter.Source.volume;
        emitter.enabled = false;
        Play("goto _LOC_PlayerStart");
        Assert.Equal(near, emitter.Source.volume);

        // Once re-enabled, one short wait is enough for the distance to lower it.
        emitter.enabled = true;
        Play("wait 0.1");
        Assert.True(emitter.Source.volume < near);
    }

    [Fact]
    public void MainMenu_SettingsHideEveryLanguagesButtonsAndTheGroupFollowsTheSavedLanguage()
    {
        // Each language group has its own MenuButtons child, found by path from the group. Opening
        // settings must hide all three, not only the shown language's.
        GameObject[] buttons = new[] { "Menu_EN", "Menu_KR", "Menu_JP" }.Select(g => Named(g).transform.Find("MenuButtons").gameObject).ToArray();
        Play("click BTN_Settings");
        Assert.True(Named("SettingsPanel").activeSelf);
        Assert.All(buttons, panel => Assert.False(panel.activeSelf));
        Play("click BTN_CloseSettings");
        Assert.False(Named("SettingsPanel").activeSelf);
        Assert.All(buttons, panel => Assert.True(panel.activeSelf));

        // Saving English and reapplying the saved language switches the menu text away from
        // Korean.
        LocalizationManager.SetLanguage(LocalizationManager.EnglishLanguage);
        InScene<MainMenuLanguageController>().ApplySavedLanguage();
        Assert.True(Shows("Start"));
        Assert.False(Shows("시작하기"));
    }

    [Fact]
    public void LocalizationManager_KeepsTheShownTextForAMissingOrEmptyTranslationAndClampsTheLanguage()
    {
        // A stored code of 7 reads back as Japanese and a requested -3 is saved as English, so
        // out-of-range codes are clamped to the two ends of the language range.
        PlayerPrefs.SetInt("settings.language.code", 7);
        Assert.Equal(LocalizationManager.JapaneseLanguage, LocalizationManager.CurrentLanguage);
        LocalizationManager.SetLanguage(-3);
        Assert.Equal(LocalizationManager.EnglishLanguage, PlayerPrefs.GetInt("settings.language.code"));
        // An empty key returns the given fallback.
        Assert.Equal("keep", LocalizationManager.GetText(string.Empty, "keep"));
        Play("click BTN_Settings");
        Assert.True(Shows("Resolution"));

        // The only entry has an empty English text, so GetText returns the fallback. The settings
        // panel keeps the Korean text it already shows, both for that title and for labels with no
        // entry at all.
        const string texts = "{ \"entries\": [ { \"key\": \"settings.title\", \"ko\": \"설정\", \"en\": \"\", \"ja\": \"設定\" } ] }";
        WithDataFile("Localization/ui_texts.json", texts, () =>
        {
            Reboot();
            LocalizationManager.SetLanguage(LocalizationManager.EnglishLanguage);
            Assert.Equal("keep", LocalizationManager.GetText("settings.title", "keep"));
            Play("click BTN_Settings");
            Assert.True(Shows("설정"));
            Assert.True(Shows("해상도"));
        });
    }

    [Fact]
    public void AudioCueLibrary_PlaysAnUnsetCueVolumeAtFullClampsTheProductAndSkipsUnknownCues()
    {
        // ui_click asked for at 3 times the volume is clamped to 1.
        Assert.Equal(1f, AudioCueLibrary.Instance.ComputeSfxVolume("ui_click", 3f));
        int played = EngineHost.AudioLog.Count;
        // An unknown cue id plays nothing, so the audio log does not grow.
        AudioCueLibrary.Instance.PlayUiOneShot("no_such_cue");
        Assert.Equal(played, EngineHost.AudioLog.Count);

        const string cues = "{ \"cues\": ["
            + "{ \"id\": \"title_bgm\", \"folder\": \"Audio/BGM\", \"clip\": \"title_bgm\", \"loop\": true, \"volume\": 0 },"
            + "{ \"id\": \"ui_click\", \"folder\": \"Audio/UI\", \"clip\": \"ui_click\", \"volume\": -1 } ] }";
        WithDataFile("Audio/audio_cues.json", cues, () =>
        {
            Play("scene MainMenu", "click BTN_Settings");
            Assert.Equal(2, Count("play title_bgm @MainMenuBgm vol=0.43"));
            Assert.True(Heard("oneshot ui_click vol=0.50"));
        });
    }

    [Fact]
    public void GameAudioSettings_ClampsSavedVolumesAndRetunesTheTitleMusic()
    {
        AudioSource music = GameObject.Find("MainMenuBgm").GetComponent<AudioSource>();
        // 1.7 and -0.2 are saved as 1 and 0, and the title music plays at the saved 1 times its
        // 0.85 base, giving 0.85.
        GameAudioSettings.ApplyVolumes(1.7f, -0.2f);
        Assert.Equal((1f, 0f), (PlayerPrefs.GetFloat(GameAudioSettings.BgmVolumeKey), PlayerPrefs.GetFloat(GameAudioSettings.SfxVolumeKey)));
        Assert.Equal(0.85f, music.volume, 3);

        // A negative value written straight to the prefs is clamped too once listeners are
        // notified, which silences the music.
        PlayerPrefs.SetFloat(GameAudioSettings.BgmVolumeKey, -4f);
        GameAudioSettings.NotifyChanged();
        Assert.Equal(0f, music.volume);
    }

    [Fact]
    public void SettingsPanel_FirstLaunchWritesTheMediumDefaultAndReplacesAnOlderDefaultOnce()
    {
        // A first launch has already stored default version 2. Faking an older version 1 with
        // level 2 makes the next menu load replace the level with the medium 1, once.
        Assert.Equal(2, PlayerPrefs.GetInt("settings.quality.default.version"));
        PlayerPrefs.SetInt("settings.quality.level", 2);
        PlayerPrefs.SetInt("settings.quality.default.version", 1);
        Play("scene MainMenu");
        Assert.Equal(1, PlayerPrefs.GetInt("settings.quality.level"));
        Assert.Equal(1, QualitySettings.GetQualityLevel());

        // With the version now current, a chosen level 2 survives another load.
        PlayerPrefs.SetInt("settings.quality.level", 2);
        Play("scene MainMenu");
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        // Puts the quality level back to the medium 1.
        QualitySettings.SetQualityLevel(1, true);
    }
}
