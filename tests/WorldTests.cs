/*
 * Checks the town's audio, sky, trigger layout and helper components against fixed numbers. Most
 * tests load the town, step the engine with EngineHost.Run and read component state directly. Some
 * tests build objects by hand and read or set private fields through EngineHost or reflection.
 * Renaming night, dawn, showDebugMarkers or OnAudioFilterRead therefore breaks those tests.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class WorldTests : GameTest
{
    /// <summary>New game, then the town loaded directly (the bootstrap normalizes the story to follow_sound).</summary>
    private static void LoadTown()
    {
        Play("click BTN_Start", "wait 0.5", "scene Game_TownPuzzle", "wait 0.5");
    }

    [Fact]
    public void J17_CueVolumesFollowTheSettingsAndUnknownCuesWarn()
    {
        // With volumes 0.8 and 0.6, the BGM start is logged at 0.80 and the radio clip at 0.60, so
        // the first value reaches music and the second reaches clips.
        GameAudioSettings.ApplyVolumes(0.8f, 0.6f);
        Play("click BTN_Start", "wait 0.5");
        Assert.True(Heard("play ingame_bgm @[GameManager] vol=0.80"));
        Play("goto retro_radio", "press Interact");
        Assert.True(Heard("clip radio at (-3.0,1.5,4.0) vol=0.60"));

        Play("press Cancel");
        Assert.True(Heard("play ui_pause_2 @AudioCueLibrary vol=0.30"));
        // The pause cue's source must be 0.1 seconds into its clip.
        Assert.Equal(0.1f, AudioCueLibrary.Instance.GetComponent<AudioSource>().time, 3);

        // An unknown cue id logs a missing-clip message rather than throwing, since the test
        // carries on.
        AudioCueLibrary.Instance.PlayOneShot("no_such_cue", Vector3.zero);
        Assert.True(Logged("[AudioCueLibrary] Missing clip for cue: no_such_cue"));
    }

    [Fact]
    public void J17_FootstepsFollowSpeedAndTrackerClarityDrivesVolumeAndLowPass()
    {
        LoadTown();
        Assert.Equal("follow_sound", Node);
        // Walking for 1.2 s gives three footstep_walk plays; sprinting for 1 s gives two
        // footstep_run plays.
        Play("move 0 1 1.2");
        Assert.Equal(3, Count("play footstep_walk"));
        Play("hold Sprint", "move 0 1 1", "release Sprint");
        Assert.Equal(2, Count("play footstep_run"));

        // A probe with the bell_presence cue at the player's position gets volume 0.7 × 0.5 = 0.35
        // and an open 22000 Hz low-pass. Moved 25 units away, it gets 0.25 × 0.5 = 0.125 and an
        // 800 Hz cutoff. The low-pass filter is read here but never added by the test.
        GameObject probe = new GameObject("Probe");
        probe.AddComponent<AudioSource>();
        probe.AddComponent<AudioOcclusionController>();
        probe.AddComponent<SoundEmitter>().SetCue("bell_presence");
        probe.transform.position = PlayerPosition;
        EngineHost.Run(0.1f);
        Assert.Equal(0.7f * 0.5f, probe.GetComponent<AudioSource>().volume, 3);
        Assert.Equal(22000f, probe.GetComponent<AudioLowPassFilter>().cutoffFrequency, 0);

        probe.transform.position = PlayerPosition + new Vector3(25f, 0f, 0f);
        EngineHost.Run(0.1f);
        Assert.Equal(0.25f * 0.5f, probe.GetComponent<AudioSource>().volume, 3);
        Assert.Equal(800f, probe.GetComponent<AudioLowPassFilter>().cutoffFrequency, 0);
    }

    [Fact]
    public void J17_CutsceneGainClipsTheBuffer()
    {
        CutsceneAudioGain gain = new GameObject("CutsceneAudio").AddComponent<CutsceneAudioGain>();
        gain.Gain = 3f;
        float[] buffer = { 0.1f, 0.4f, -0.5f };
        // The filter method is non-public, so it is invoked by reflection with one channel. With
        // gain 3, 0.1 becomes 0.3, while 1.2 and -1.5 are clipped to 1 and -1.
        typeof(CutsceneAudioGain).GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(gain, new object[] { buffer, 1 });
        Assert.Equal(new[] { 0.3f, 1f, -1f }, buffer.Select(v => (float)System.Math.Round(v, 4)));
    }

    [Fact]
    public void J18_SkyStartsAtDawnAndFadesToNightAndSunset()
    {
        LoadTown();
        // The town starts with the dawn skybox, its ambient colour and no night sky object.
        Assert.Equal("Skybox_Dawn", RenderSettings.skybox.name);
        Assert.Equal(new Color(0.55f, 0.55f, 0.65f), RenderSettings.ambientLight);
        Assert.Null(GameObject.Find("Sky_Night"));

        // One second into the night transition, both sky objects exist, the skybox is still dawn
        // and ambient intensity lies between the two ends. At three seconds the night values apply
        // and Sky_Dawn is gone.
        EnvironmentSkyController.TransitionToNight();
        EngineHost.Run(1f);
        Assert.NotNull(GameObject.Find("Sky_Dawn"));
        Assert.NotNull(GameObject.Find("Sky_Night"));
        Assert.Equal("Skybox_Dawn", RenderSettings.skybox.name);
        Assert.InRange(RenderSettings.ambientIntensity, 0.31f, 0.99f);

        EngineHost.Run(2f);
        Assert.Equal("Skybox_Night", RenderSettings.skybox.name);
        Assert.Equal(new Color(0.1f, 0.12f, 0.25f), RenderSettings.ambientLight);
        Assert.Equal(0.3f, RenderSettings.ambientIntensity, 3);
        Assert.Null(GameObject.Find("Sky_Dawn"));
        Assert.Equal(0.3f, GameObject.Find("Sky_Night").GetComponentInChildren<Light>().intensity, 3);

        EnvironmentSkyController.TransitionToSunset();
        EngineHost.Run(3f);
        Assert.Equal("Skybox_Sunset", RenderSettings.skybox.name);
        Assert.Null(GameObject.Find("Sky_Night"));

        // ResetToDawn applies at once, without stepping the engine.
        EnvironmentSkyController.ResetToDawn();
        Assert.Equal("Skybox_Dawn", RenderSettings.skybox.name);
        Assert.NotNull(GameObject.Find("Sky_Dawn"));
        Assert.Null(GameObject.Find("Sky_Sunset"));

        // Starting sunset partway through the night transition must still end with only the sunset
        // sky.
        EnvironmentSkyController.TransitionToNight();
        EngineHost.Run(1f);
        EnvironmentSkyController.TransitionToSunset();
        EngineHost.Run(3f);
        Assert.Equal("Skybox_Sunset", RenderSettings.skybox.name);
        Assert.Null(GameObject.Find("Sky_Dawn"));
        Assert.Null(GameObject.Find("Sky_Night"));

        EnvironmentSkyController sky = EnvironmentSkyController.Instance;
        // Tinting the night light and then resetting partway through a transition must not carry
        // the tint into the dawn profile, whose light stays white.
        EngineHost.GetField<EnvironmentSkyController.EnvironmentProfile>(sky, "night").directionalLight.color = new Color(0f, 0f, 1f);
        EnvironmentSkyController.ResetToDawn();
        EnvironmentSkyController.TransitionToNight();
        EngineHost.Run(1f);
        EnvironmentSkyController.ResetToDawn();
        EngineHost.Run(3f);
        Assert.Equal("Skybox_Dawn", RenderSettings.skybox.name);
        Assert.Equal(Color.white, EngineHost.GetField<EnvironmentSkyController.EnvironmentProfile>(sky, "dawn").directionalLight.color);
    }

    [Fact]
    public void J19_RebuildLaysNineLureTriggersAndRemovesStrayOnes()
    {
        LoadTown();
        Transform area = GameObject.Find("Gameplay").transform.Find("ReverseVoiceAreaRoot");
        ReverseVoicePuzzleController voice = area.GetComponent<ReverseVoicePuzzleController>();
        Transform start = area.Find("AlleyStartPoint");
        // The stray trigger sits outside the area, yet after the rebuild the whole scene must hold
        // exactly nine triggers, so the rebuild removes it.
        GameObject stray = new GameObject("WrongPathTrigger_Copy");
        stray.AddComponent<BoxCollider>().isTrigger = true;
        stray.AddComponent<WrongPathTrigger>();

        WrongPathZoneLayout.RebuildTriggers(area, voice, start);
        EngineHost.Run(0.1f);

        Transform zones = area.Find("WrongPathZones");
        WrongPathTrigger[] triggers = zones.GetComponentsInChildren<WrongPathTrigger>(true);
        Assert.Equal(9, triggers.Length);
        Assert.All(triggers, trigger =>
        {
            Assert.Same(voice, trigger.voiceController);
            Assert.Same(start, trigger.resetPoint);
            Assert.Equal("shrine_voice", trigger.transform.Find("LureSound").GetComponent<ReverseVoiceLureEmitter>().CueId);
        });
        Assert.Equal(9, Object.FindObjectsByType<WrongPathTrigger>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length);
        // The rebuild also moves AlleyStartPoint to local (0, 0, 3).
        Assert.Equal(new Vector3(0f, 0f, 3f), start.localPosition);
    }

    [Fact]
    public void J20_PuzzleBlockerAndDebugMarkersFollowPuzzleState()
    {
        LoadTown();
        // The blocker's collider stays on until rhythm_01 is cleared. Markers stay hidden unless
        // showDebugMarkers is set, and then they follow the node: the start marker shows at the
        // telephone area and the success marker in the alley.
        GameObject blocker = new GameObject("PuzzleBlocker");
        BoxCollider barrier = blocker.AddComponent<BoxCollider>();
        blocker.AddComponent<PuzzleBlocker>();
        TownPuzzleMarker startMarker = GameObject.Find("Marker_ReverseVoiceStart").GetComponent<TownPuzzleMarker>();
        TownPuzzleMarker successMarker = GameObject.Find("Marker_ReverseVoiceSuccess").GetComponent<TownPuzzleMarker>();
        EngineHost.Run(0.1f);
        Assert.True(barrier.enabled);
        Assert.False(startMarker.GetComponent<Renderer>().enabled);

        EngineHost.SetField(startMarker, "showDebugMarkers", true);
        EngineHost.SetField(successMarker, "showDebugMarkers", true);
        JumpTo("telephone_area", "rhythm_01");
        Assert.False(barrier.enabled);
        Assert.True(startMarker.GetComponent<Renderer>().enabled);
        Assert.False(successMarker.GetComponent<Renderer>().enabled);

        JumpTo("reverse_voice_alley");
        Assert.False(startMarker.GetComponent<Renderer>().enabled);
        Assert.True(successMarker.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void J20_SandboxBootstrapStartsAtTheShrine()
    {
        LoadTown();
        // Adding the sandbox bootstrap jumps to the shrine with both earlier puzzles cleared and
        // the shrine area present.
        new GameObject("PuzzleSandbox").AddComponent<PuzzleSandboxBootstrap>();
        EngineHost.Run(0.1f);
        Assert.Equal("shrine", Node);
        Assert.True(GameManager.Instance.Puzzles.IsCleared("rhythm_01"));
        Assert.True(GameManager.Instance.Puzzles.IsCleared("reverse_voice_01"));
        Assert.NotNull(GameObject.Find("ShrineAreaRoot"));
    }

    [Fact]
    public void J20_SubtitleShowsOnTheStoryCanvasAndTheDebugLabelStaysOff()
    {
        Play("click BTN_Start", "wait 5");
        SubtitleUI subtitle = new GameObject("Subtitle").AddComponent<SubtitleUI>();
        // The subtitle text appears on the story canvas and Clear removes it.
        subtitle.SetText("…");
        Assert.True(Shows("…"));
        subtitle.Clear();
        Assert.False(Shows("…"));

        // The debug label component is disabled as soon as it is added.
        Assert.False(new GameObject("StoryDebug").AddComponent<StoryDebugLabel>().enabled);
    }

    [Fact]
    public void J20_CassetteRearFootstepsPlayBehindThePlayerUntilStopped()
    {
        Play("click BTN_Start", "wait 0.5");
        Transform player = GameObject.FindWithTag("Player").transform;
        CassettePlayer cassette = Object.FindFirstObjectByType<CassettePlayer>();
        // The rear footstep source is placed 1.5 units behind the player along its forward axis.
        // After StopRearFootstep and one engine step, the source object no longer exists.
        cassette.PlayRearFootstep();
        Assert.True(Heard("clip cassette_play"));
        Assert.True(Heard("play ending_cassette @RearFootstepSource"));
        Assert.Equal(player.position - player.forward * 1.5f, GameObject.Find("RearFootstepSource").transform.position);

        cassette.StopRearFootstep();
        EngineHost.Run(0.1f);
        Assert.Null(GameObject.Find("RearFootstepSource"));
    }
}
