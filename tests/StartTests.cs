/*
 * Checks boot: the managers exist, MainMenu is active at wake_up, and the title music plays at the
 * level the cue library computes from 0.85.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void J1_BootCreatesManagersBeforeTheMenuAndPlaysTitleMusic()
    {
        Assert.NotNull(GameManager.Instance);
        Assert.NotNull(Object.FindFirstObjectByType<LocalizationManager>());
        Assert.Equal("MainMenu", EngineHost.ActiveScene);
        Assert.Equal("wake_up", Node);
        float volume = AudioCueLibrary.Instance.ComputeBgmVolume("title_bgm", 0.85f);
        Assert.True(Heard($"play title_bgm @MainMenuBgm vol={volume:F2}"));
    }
}
