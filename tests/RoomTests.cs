/*
 * Follows the room-scene journeys: the radio at wake-up, the door to the town, the fence back home
 * after the bells, and the chair that plays the ending. Tests check prompts, the story node,
 * played clips, the active scene and whether input is locked. One test removes the RoomCutscene
 * object to check that the ending still runs without it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RoomTests : GameTest
{
    /// <summary>The room after the town is cleared, as the entrance fence leaves it.</summary>
    private static void ReturnHome()
    {
        EnterTown();
        JumpTo("return_room", "rhythm_01", "reverse_voice_01", "bells_01");
        // Loads the room the way the fence does, without walking to it.
        SceneFlowManager.LoadRoomAfterTownClear();
        EngineHost.Run(1f);
    }

    [Fact]
    public void J5_RadioAtWakeUpAdvancesToWakeUpIntro()
    {
        Play("click BTN_Start", "wait 0.5", "goto retro_radio");
        Assert.Equal("[E] 라디오를 살펴본다", Prompt);

        // The first press advances to wake_up_intro and plays the radio clip; a second press
        // neither advances nor plays it again.
        Play("press Interact", "wait 0.5");
        Assert.Equal("wake_up_intro", Node);
        Assert.True(Heard("clip radio"));
        Assert.True(Shows("잡음 너머로… 전화벨? 밖에서 울린다."));

        Play("press Interact");
        Assert.Equal("wake_up_intro", Node);
        Assert.Single(EngineHost.AudioLog, line => line.Contains("clip radio"));
    }

    [Fact]
    public void J6_DoorAtWakeUpIntroLeadsToTownAtFollowSound()
    {
        // At wake_up the door does not open.
        Play("click BTN_Start", "wait 0.5", "goto Door_Room", "press Interact");
        Assert.Equal("wake_up", Node);
        Assert.False(Heard("door_open"));

        Play("goto retro_radio", "press Interact", "goto Door_Room");
        Assert.Equal("[E] 밖으로 나간다", Prompt);
        // Marked cleared here so the town entry below can be seen to reset it.
        GameManager.Instance.Puzzles.MarkCleared("rhythm_01");
        SceneTransitionController transition = SceneTransitionController.GetOrCreate();
        // With the transition flag forced on, the door press is refused; once it is turned off,
        // the same press starts the transition.
        EngineHost.SetField(transition, "transitioning", true);
        Play("press Interact");
        Assert.False(Heard("door_open"));
        EngineHost.SetField(transition, "transitioning", false);
        Play("press Interact", "wait 0.3");
        Assert.Equal("follow_sound_intro", Node);
        Assert.True(Heard("oneshot door_open"));
        // Exactly two textures are drawn by the GUI while the door transition runs.
        Assert.Equal(2, EngineHost.GuiDrawn.Count(entry => entry == "Texture"));

        Play("wait 3");
        Assert.Equal(SceneFlowManager.Town, EngineHost.ActiveScene);
        Assert.True(Heard("clip door_close"));
        Assert.True(Shows("아무도 없다. 벨 소리만 들린다."));
        Assert.Equal("follow_sound", Node);
        // The clear marked before the door does not survive entering the town, and the player
        // stands within 0.1 of _LOC_PlayerStart.
        Assert.False(GameManager.Instance.Puzzles.IsCleared("rhythm_01"));
        Assert.True(Vector3.Distance(GameObject.Find("_LOC_PlayerStart").transform.position, PlayerPosition) < 0.1f);
    }

    [Fact]
    public void J12_FenceAfterBellsLeadsHomeToEndingIntro()
    {
        EnterTown();
        // Before the bells are hung, the fence gives no prompt and refuses with the warning clip.
        Play("goto SM_entrance_fence_02 (5)", "press Interact");
        Assert.True(Heard("clip interaction_fail"));
        Assert.Equal(string.Empty, Prompt);
        Assert.Equal(SceneFlowManager.Town, EngineHost.ActiveScene);

        JumpTo("return_room", "rhythm_01", "reverse_voice_01", "bells_01");
        Play("goto SM_entrance_fence_02 (5)");
        Assert.Equal("[E] 집으로 들어간다", Prompt);
        Play("press Interact", "wait 1");
        Assert.Equal(SceneFlowManager.Room, EngineHost.ActiveScene);
        Assert.True(SceneFlowManager.ReturnedToRoomAfterTownClear);
        Assert.Equal("ending_intro", Node);
        // The door-close clip plays at (0, 1.6, 0), and the return-room desk exists.
        Assert.True(Heard("clip door_close at (0.0,1.6,0.0)"));
        Assert.NotNull(GameObject.Find("Desk_ReturnRoom"));
        Assert.True(Shows("방은 그대로다. 의자에 앉아 쉬자."));

        Play("goto Notebook", "press Interact");
        Assert.True(Heard("clip note_flap"));
    }

    [Fact]
    public void J13_ChairAtEndingIntroPlaysTheRoomCutsceneAndLocksInput()
    {
        ReturnHome();
        Play("goto Chair");
        Assert.Equal("[E] 의자에 앉는다", Prompt);

        // One second after sitting, the node is ending and both ending sounds have started, but
        // the demo end comes only after 15 more seconds.
        Play("press Interact", "wait 1");
        Assert.Equal("ending", Node);
        Assert.True(Heard("play ending_bgm"));
        Assert.True(Heard("play ending_cassette @RearFootstepSource"));
        Assert.False(Logged("[Demo] End"));

        Play("wait 15");
        Assert.True(Logged("[Demo] End"));
        Assert.True(Shows("그 벨 소리는 나를 깨우려던 것이었다."));
        // The footstep source is removed, and a move input leaves the player where they sat.
        Assert.Null(GameObject.Find("RearFootstepSource"));
        Vector3 seated = PlayerPosition;
        Play("move 0 1 1");
        Assert.Equal(seated, PlayerPosition);
        Assert.True(InputLock.IsLocked);
    }

    [Fact]
    public void J13_WithoutARoomCutsceneTheLegacyRevealEndsTheDemo()
    {
        ReturnHome();
        // With the cutscene object destroyed, the chair still plays the cassette, locks input and
        // ends the demo on the same timing.
        Object.Destroy(GameObject.Find("RoomCutscene"));
        Play("goto Chair", "press Interact", "wait 1");
        Assert.True(Heard("play ending_cassette @RearFootstepSource"));
        Assert.True(InputLock.IsLocked);

        Play("wait 15");
        Assert.True(Logged("[Demo] End"));
        Assert.True(Shows("그 벨 소리는 나를 깨우려던 것이었다."));
    }
}
