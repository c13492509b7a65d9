/*
 * Drives the town through scripted input and checks, after each step, the story node, the audio
 * cues heard, the text shown and the GUI drawn. There is one test per stage from the phone ring to
 * the shrine bells, plus tests for the memo, hints and pause. Each test starts from EnterTown or
 * JumpTo, which takes a node name and sometimes puzzle ids, and then chains Play commands. Their
 * effects build up, so later checks depend on earlier steps in the same test. Counts grow over the
 * whole test, which is why one check compares against a count taken before an action.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TownTests : GameTest
{
    /// <summary>
    /// Reads the colour of the named bell's first material; the bell test expects red after an
    /// out-of-order pick and green after a correct one.
    /// </summary>
    private static Color BellColor(string bell) => GameObject.Find(bell).GetComponent<MeshRenderer>().materials[0].color;

    [Fact]
    public void J7_TheRingAtTheBoothLeadsIntoTheTelephoneArea()
    {
        EnterTown();
        Assert.True(Heard("play phone_ring @GuideSound"));
        // The guide sound must sit exactly on the booth object, so moving either one in the scene
        // breaks this equality.
        Assert.Equal(GameObject.Find("Phone Booth 1 custom 1 (1)").transform.position, GameObject.Find("GuideSound").transform.position);

        // Two seconds of sprinting forward must reach the booth; arriving switches to the intro
        // node and stops the ring at the guide.
        Play("hold Sprint", "move 0 1 2", "release Sprint");
        Assert.Equal("telephone_area_intro", Node);
        Assert.True(Heard("stop phone_ring @GuideSound"));
        Assert.True(Shows("공중전화다. 벨이 멎었다."));

        // The intro node moves on by itself once about four seconds have passed.
        Play("wait 4");
        Assert.Equal("telephone_area", Node);
    }

    [Fact]
    public void J8_TheLampsAnswerThePhonePatternAndClearRhythm()
    {
        EnterTown();
        JumpTo("telephone_area");
        Play("goto Telephone", "press Interact", "wait 5");
        // Five seconds after the interaction, six phone_ring clips have played.
        Assert.Equal(6, Count("clip phone_ring"));

        // Order 01, 02, 03 is a wrong answer: it plays two fail clips and leaves rhythm_01
        // uncleared.
        Play("goto StreetLamp_01", "press Interact", "goto StreetLamp_02", "press Interact", "goto StreetLamp_03", "press Interact");
        Assert.Equal(2, Count("clip interaction_fail"));
        Assert.False(GameManager.Instance.Puzzles.IsCleared("rhythm_01"));

        // Order 01, 03, 02 clears rhythm_01; the one-second wait lets the success effects finish
        // before the checks.
        Play("goto StreetLamp_01", "press Interact", "goto StreetLamp_03", "press Interact", "goto StreetLamp_02", "press Interact", "wait 1");
        Assert.True(GameManager.Instance.Puzzles.IsCleared("rhythm_01"));
        Assert.True(Heard("clip puzzle_success"));
        Assert.Equal("telephone_area", Node);
        Assert.False(GameObject.Find("BoothBody").GetComponent<MeshRenderer>().enabled);
        Assert.True(Heard("play footstep_loop @RhythmClearGuide"));
        Assert.True(Shows("전화가 멎었다. 어딘가에서 발소리가 들린다."));
        // RequestAdvance returns false and the node stays put, so clearing the rhythm does not
        // advance the story.
        Assert.False(GameManager.Instance.StoryPlayer.RequestAdvance());
        Assert.Equal("telephone_area", Node);

        Play("press Memo");
        Assert.True(Shows("가로등이 전화에 답했다."));
    }

    [Fact]
    public void J9_TheCheckpointOpensTheRainyAlley()
    {
        EnterTown();
        JumpTo("telephone_area");
        // Before rhythm_01 is cleared, reaching the checkpoint leaves the node unchanged.
        Play("goto ReverseVoiceCheckpoint");
        Assert.Equal("telephone_area", Node);

        GameManager.Instance.Puzzles.MarkCleared("rhythm_01");
        // Going to Telephone first means the checkpoint is entered again after MarkCleared,
        // instead of relying on the earlier visit.
        Play("goto Telephone", "goto ReverseVoiceCheckpoint", "wait 0.5");
        Assert.Equal("reverse_voice_alley_intro", Node);
        Assert.NotNull(GameObject.Find("ReverseVoiceAreaRoot"));
        Assert.NotNull(GameObject.Find("FX_ReverseRain"));
        Assert.True(Heard("play rain_reverse_main"));
        Assert.True(Heard("play shrine_voice @LureSound"));
        Assert.True(Shows("골목에 비가 내리기 시작한다."));

        Play("wait 4");
        Assert.Equal("reverse_voice_alley", Node);
        // Walking in the alley plays the rain footstep variant.
        Play("move 0 1 0.5");
        Assert.True(Heard("play footstep_rain_2"));
    }

    [Fact]
    public void J10_AWrongPathResetsAndTheSuccessTriggerClearsTheAlley()
    {
        EnterTown();
        JumpTo("reverse_voice_alley", "rhythm_01");
        // Taken before the wrong path so the reset's one extra shrine_voice clip can be counted.
        int voices = Count("clip shrine_voice");
        Play("goto WrongPathTrigger_07");
        Vector3 wrongPath = PlayerPosition;
        Assert.True(Heard("clip interaction_fail"));

        // Timeline after the wrong path: the player is held in place until 1.5 s, two Texture
        // draws are present at 2.2 s (1.5 + 0.7), and at 3.2 s the player is back at
        // AlleyStartPoint.
        Play("wait 1.5");
        Assert.True(Vector3.Distance(wrongPath, PlayerPosition) < 0.1f);
        Play("wait 0.7");
        Assert.Equal(2, EngineHost.GuiDrawn.Count(entry => entry == "Texture"));
        Play("wait 1");
        Assert.True(Vector3.Distance(GameObject.Find("AlleyStartPoint").transform.position, PlayerPosition) < 0.1f);
        Assert.Equal(voices + 1, Count("clip shrine_voice"));

        // The success trigger clears reverse_voice_01 within half a second and opens the shrine
        // intro, which becomes shrine after four seconds.
        Play("goto SuccessTrigger", "wait 0.5");
        Assert.True(GameManager.Instance.Puzzles.IsCleared("reverse_voice_01"));
        Assert.True(Heard("clip puzzle_success"));
        Assert.Equal("shrine_intro", Node);
        Play("wait 4");
        Assert.Equal("shrine", Node);
    }

    [Fact]
    public void J11_BellsTakenInOrderAndHungClearTheShrine()
    {
        EnterTown();
        JumpTo("reverse_voice_alley", "rhythm_01");
        Assert.True(Heard("play bell_presence @Bell_01"));
        // In the alley, Bell_01 gives no prompt and stays visible when interacted with.
        Play("goto Bell_01", "press Interact");
        Assert.Equal(string.Empty, Prompt);
        Assert.True(GameObject.Find("Bell_01").GetComponent<MeshRenderer>().enabled);

        // Bell_02 first is out of order: it turns red, plays the fail clip and the counter stays
        // at 0/3.
        JumpTo("shrine", "reverse_voice_01");
        Play("goto Bell_02", "press Interact");
        Assert.Equal(Color.red, BellColor("Bell_02"));
        Assert.True(Heard("clip interaction_fail"));
        Assert.True(Drawn("Label: 0/3"));

        // The correct first bell turns green and hides. Its presence sound stops, the counter
        // reads 1/3, and only the first rope bell appears.
        Play("goto Bell_01", "press Interact");
        Assert.Equal(Color.green, BellColor("Bell_01"));
        Assert.False(GameObject.Find("Bell_01").GetComponent<MeshRenderer>().enabled);
        Assert.True(Heard("stop bell_presence @Bell_01"));
        Assert.True(Shows("첫 번째 방울."));
        Assert.True(Drawn("Label: 1/3"));
        Assert.NotNull(GameObject.Find("ShimenawaBell_01"));
        Assert.Null(GameObject.Find("ShimenawaBell_02"));

        // All three bells and then the rope clear bells_01. The 3/3 label is not drawn at that
        // point, because the node has already become the return room intro.
        Play("goto Bell_02", "press Interact", "goto Bell_03", "press Interact", "goto ToriiRope", "press Interact", "wait 0.5");
        Assert.True(GameManager.Instance.Puzzles.IsCleared("bells_01"));
        Assert.True(Heard("clip puzzle_success"));
        Assert.False(Drawn("Label: 3/3"));
        Assert.Equal("return_room_intro", Node);
        Play("wait 4", "press Memo");
        Assert.Equal("return_room", Node);
        Assert.True(Shows("방울 세 개를 걸었다. 이제 집으로."));
    }

    [Fact]
    public void J14_MemoOpensOnlyInTownWithClearedCluesCheckedAndLocksControls()
    {
        // Right after the start the memo does not open; it opens only after the radio, the door
        // and three seconds of waiting.
        Play("click BTN_Start", "wait 0.5", "press Memo");
        Assert.False(StoryCanvasController.Active.IsMemoOpen);

        Play("goto retro_radio", "press Interact", "goto Door_Room", "press Interact", "wait 3", "press Memo");
        Assert.True(Shows("전화벨 소리를 따라간다."));
        Assert.False(Shows("벨이 울린 수대로 가로등을 켠다."));
        // While the memo is open, movement input leaves the player exactly where they were.
        Vector3 before = PlayerPosition;
        Play("move 0 1 0.5");
        Assert.Equal(before, PlayerPosition);

        // Cancel closes the memo without opening the pause menu.
        Play("press Cancel");
        Assert.False(Shows("전화벨 소리를 따라간다."));
        Assert.False(Drawn("Label: PAUSE"));

        // At the telephone area, the memo lists the reached clue and the current lamp task.
        JumpTo("telephone_area");
        Play("press Memo");
        Assert.True(Shows("벨 소리를 따라 공중전화에 닿았다."));
        Assert.True(Shows("벨이 울린 수대로 가로등을 켠다."));
        Play("press Cancel");

        // Once rhythm_01 is cleared, the task line is replaced by the cleared clue.
        GameManager.Instance.Puzzles.MarkCleared("rhythm_01");
        Play("press Memo");
        Assert.True(Shows("가로등이 전화에 답했다."));
        Assert.False(Shows("벨이 울린 수대로 가로등을 켠다."));
    }

    [Fact]
    public void J15_HintShowsThePhaseHintAndSharpensTheGuideSound()
    {
        EnterTown();
        AudioSource guide = GameObject.Find("GuideSound").GetComponent<AudioSource>();
        // Stored so the test can check that the hint raises the volume and, five seconds later,
        // restores it to three decimals.
        float quiet = guide.volume;
        Play("press Hint");
        Assert.True(Shows("멀리서 전화가 울린다. 소리가 커지는 쪽으로 가 보자."));
        Assert.True(guide.volume > quiet);

        Play("wait 5");
        Assert.False(Shows("멀리서 전화가 울린다."));
        Assert.Equal(quiet, guide.volume, 3);

        // The shrine hint changes after the first bell is collected.
        JumpTo("shrine", "rhythm_01", "reverse_voice_01");
        Play("press Hint");
        Assert.True(Shows("신사 주변에서 방울 세 개가 울린다. 순서가 틀리면 주워지지 않는다."));
        Play("wait 5", "goto Bell_01", "press Interact", "wait 3", "press Hint");
        Assert.True(Shows("남은 방울을 순서대로 찾자."));

        // JumpTo here passes no puzzle ids.
        JumpTo("reverse_voice_alley");
        Play("wait 5", "press Hint");
        Assert.True(Shows("목소리가 부르는 쪽은 틀린 길이다."));
    }

    [Fact]
    public void J16_PauseStopsTimeAndOffersSettingsGuideAndQuit()
    {
        EnterTown();
        // Pause shows its label, plays its cue, sets timeScale to 0, frees the cursor and blocks
        // movement.
        Play("press Cancel");
        Assert.True(Drawn("Label: PAUSE"));
        Assert.True(Heard("play ui_pause_2"));
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Vector3 before = PlayerPosition;
        Play("move 0 1 0.5");
        Assert.Equal(before, PlayerPosition);

        // Slider 0 sets look sensitivity to 0.3 and slider 1 sets BGM to 40 percent. The BGM
        // source volume must equal ComputeBgmVolume for ingame_bgm at 0.4, which is 40 percent as
        // a fraction.
        Play("click 게임 설정", "slider 0 0.3", "slider 1 40", "wait 0.2");
        Assert.Equal(0.3f, GameObject.FindWithTag("Player").GetComponent<TownPlayerController>().LookSensitivity, 3);
        Assert.Equal(40, GameBgmController.Instance.VolumePercent);
        Assert.Equal(AudioCueLibrary.Instance.ComputeBgmVolume("ingame_bgm", 0.4f), GameBgmController.Instance.GetComponent<AudioSource>().volume, 3);

        // The guide screen is reached through back and then the guide button, and it lists the
        // memo key.
        Play("click 뒤로", "click 게임 설명");
        Assert.True(Drawn("M  현재 메모"));
        // Continue closes the pause, restores timeScale to 1 and locks the cursor again.
        Play("click 뒤로", "click 계속하기", "wait 0.2");
        Assert.False(Drawn("Label: PAUSE"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // Quitting from the pause menu loads MainMenu, stops the BGM and sets timeScale back to 1
        // even though it was 0.
        Play("press Cancel", "click 종료", "wait 0.5");
        Assert.Equal("MainMenu", EngineHost.ActiveScene);
        Assert.True(Heard("stop ingame_bgm"));
        Assert.Equal(1f, Time.timeScale);
    }
}
