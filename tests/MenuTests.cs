/*
 * Follows the main-menu journeys: returning to the menu and starting a new game, the settings
 * panel's apply and close paths, and the saved language as it reaches the menu and the story
 * texts. Each test drives input through Play. It then checks the active scene, the story node, the
 * saved PlayerPrefs, quality and screen settings, the audio mixer and the texts on screen.
 */
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void J2_NewGameResetsProgressAndOpensTheRoomAtWakeUp()
    {
        EnterTown();
        JumpTo("return_room", "rhythm_01", "reverse_voice_01", "bells_01");
        SceneFlowManager.LoadRoomAfterTownClear();
        // From the room after the town clear, Cancel followed by the quit button lands on
        // MainMenu.
        Play("wait 1", "press Cancel", "click 종료", "wait 0.5");
        Assert.Equal("MainMenu", EngineHost.ActiveScene);

        // An empty scene name is logged and refused, leaving the menu in place.
        SceneFlowManager.Load("");
        EngineHost.Run(0.1f);
        Assert.True(Logged("[SceneFlowManager] sceneName is empty."));
        Assert.Equal("MainMenu", EngineHost.ActiveScene);

        // Start after a finished run must reset everything: the room scene, the wake_up node, the
        // return flag and the bells clear.
        Play("click BTN_Start", "wait 0.5");
        Assert.Equal(SceneFlowManager.Room, EngineHost.ActiveScene);
        Assert.Equal("wake_up", Node);
        Assert.False(SceneFlowManager.ReturnedToRoomAfterTownClear);
        Assert.False(GameManager.Instance.Puzzles.IsCleared("bells_01"));
        Assert.True(Shows("라디오에서 잡음이 흘러나온다."));

        // After the radio and the door, the memo shows only the first objective, not the later
        // town lines.
        Play("goto retro_radio", "press Interact", "goto Door_Room", "press Interact", "wait 3", "press Memo");
        Assert.True(Shows("전화벨 소리를 따라간다."));
        Assert.False(Shows("벨 소리를 따라 공중전화에 닿았다."));
        Assert.False(Shows("벨이 울린 수대로 가로등을 켠다."));
    }

    [Fact]
    public void J3_SettingsApplySavesAndAppliesAndCloseDropsUnappliedPicks()
    {
        Assert.Equal(1, PlayerPrefs.GetInt("settings.quality.level"));
        Assert.Equal(1, QualitySettings.GetQualityLevel());

        // Every setting is changed before a single Apply, and all of them are then both saved and
        // applied.
        Play("click BTN_Settings", "click BTN_QualityHigh", "click BTN_LanguageEN", "set DD_Resolution 1",
            "set TOG_Fullscreen false", "set SLD_BGM 0.8", "set SLD_SFX 0.6", "click BTN_ApplySettings");
        Assert.Equal(2, PlayerPrefs.GetInt("settings.quality.level"));
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal((1600, 900), (PlayerPrefs.GetInt("settings.resolution.width"), PlayerPrefs.GetInt("settings.resolution.height")));
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("settings.sfx.volume"));
        AudioMixer mixer = EngineHost.GetField<AudioMixer>(Object.FindFirstObjectByType<SettingsPanelController>(), "audioMixer");
        Assert.True(mixer.GetFloat("BGMVolume", out float bgmDb));
        // The mixer holds the slider as decibels, 20·log10(0.8) ≈ -1.94 dB, while the title music
        // source gets 0.8 × 0.85 = 0.68.
        Assert.Equal(20f * Mathf.Log10(0.8f), bgmDb, 3);
        Assert.Equal(0.8f * 0.85f, GameObject.Find("MainMenuBgm").GetComponent<AudioSource>().volume, 3);
        Assert.Equal(LocalizationManager.EnglishLanguage, LocalizationManager.CurrentLanguage);
        Assert.True(Shows("Resolution"));

        // Picking Low and closing without Apply leaves quality at the applied High (2) and the
        // menu in English.
        Play("click BTN_QualityLow", "click BTN_CloseSettings");
        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal(2, PlayerPrefs.GetInt("settings.quality.level"));
        Assert.True(Shows("Start"));
        Assert.False(Shows("Resolution"));

        Play("click BTN_Settings");
        // ApplyAndClose hides the panel as well.
        Object.FindFirstObjectByType<SettingsPanelController>().ApplyAndClose();
        Assert.True(Shows("Start"));
        Assert.False(Shows("Resolution"));
    }

    [Fact]
    public void J4_SavedLanguageShowsOnLoadAndSwitchingRelocalizesStoryTexts()
    {
        // Saved Japanese is picked up by the menu load.
        PlayerPrefs.SetInt("settings.language.code", LocalizationManager.JapaneseLanguage);
        Play("scene MainMenu", "click BTN_Settings");
        Assert.True(Shows("解像度"));
        Play("click BTN_CloseSettings");
        Assert.True(Shows("はじめる"));
        Assert.False(Shows("시작하기"));
        // An unknown key returns the fallback.
        Assert.Equal("keep", LocalizationManager.GetText("no.such.key", "keep"));

        EnterTown();
        Play("press Memo");
        Assert.True(Shows("電話のベルを追う。"));
        LocalizationManager.SetLanguage(LocalizationManager.EnglishLanguage);
        EngineHost.Run(0.1f);
        Assert.True(Shows("Follow the ringing phone."));
        Assert.True(Shows("Esc Close"));

        // The false argument shows Japanese without saving it, so the stored code stays English
        // and ApplySavedLanguage brings English back.
        LocalizationManager.SetLanguage(LocalizationManager.JapaneseLanguage, false);
        EngineHost.Run(0.1f);
        Assert.True(Shows("電話のベルを追う。"));
        Assert.Equal(LocalizationManager.EnglishLanguage, PlayerPrefs.GetInt("settings.language.code"));
        LocalizationManager.ApplySavedLanguage();
        EngineHost.Run(0.1f);
        Assert.True(Shows("Follow the ringing phone."));
    }
}
