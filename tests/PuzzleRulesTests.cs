/*
 * Checks the puzzle and story-trigger rules in the town: when the bell, rhythm and reverse-voice
 * puzzles accept input, what order they need, that each clears once, and how hints pick their
 * text. Tests load Game_TownPuzzle and jump to a story node. They call the controllers directly or
 * through scripted input, then compare clear flags, event counts, played clips and the current
 * node.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PuzzleRulesTests : GameTest
{
    private static bool Cleared(string puzzleId) => GameManager.Instance.Puzzles.IsCleared(puzzleId);

    private static T InScene<T>() where T : Object => Object.FindFirstObjectByType<T>(FindObjectsInactive.Include);

    private static void LoadTown() => Play("scene Game_TownPuzzle", "wait 0.5");

    [Fact]
    public void BellPuzzle_TakesBellsOnlyInTheShrineAndInOrderAndCompletesOnlyWithAll()
    {
        LoadTown();
        BellPuzzleController bells = InScene<BellPuzzleController>();
        // Counts the events, so the test can show that only accepted bells raise
        // OnCollectionChanged and that OnCleared fires once.
        int changes = 0, clears = 0;
        bells.OnCollectionChanged += () => changes++;
        bells.OnCleared += () => clears++;
        JumpTo("reverse_voice_alley", "rhythm_01");
        // Outside the shrine phase even the first bell is refused.
        Assert.False(bells.TryCollect("bell_1"));

        JumpTo("shrine", "reverse_voice_01");
        // In the shrine, bell_2 before bell_1 and the unknown bell_9 are refused, bell_1 is taken,
        // and taking it again is refused.
        Assert.False(bells.TryCollect("bell_2"));
        Assert.False(bells.TryCollect("bell_9"));
        Assert.True(bells.TryCollect("bell_1"));
        Assert.False(bells.TryCollect("bell_1"));
        // One of three bells is not enough to complete.
        Assert.False(bells.TryComplete());
        // The rope interaction fails with the warning clip and does not move the story on.
        Play("goto ToriiRope", "press Interact");
        Assert.True(Heard("clip interaction_fail"));
        Assert.Equal("shrine", Node);

        Assert.True(bells.TryCollect("bell_2"));
        Assert.True(bells.TryCollect("bell_3"));
        Assert.Equal(new[] { "bell_1", "bell_2", "bell_3" }, bells.Puzzle.Collected);
        // Three accepted collects give three change events; the refused ones raised none, and
        // nothing has cleared yet.
        Assert.Equal((3, 0), (changes, clears));
        Assert.True(bells.TryComplete());
        Assert.Equal(1, clears);
        Assert.True(Cleared("bells_01"));
        Assert.Equal(1, Count("clip puzzle_success"));
        // A second completion is refused and does not raise OnCleared again.
        Assert.False(bells.TryComplete());
        Assert.Equal(1, clears);
    }

    [Fact]
    public void TownEntranceFence_StaysShutWithEveryBellTakenButNotYetHung()
    {
        LoadTown();
        BellPuzzleController bells = InScene<BellPuzzleController>();
        JumpTo("shrine", "rhythm_01", "reverse_voice_01");
        foreach (string bell in new[] { "bell_1", "bell_2", "bell_3" })
            bells.TryCollect(bell);
        // All three bells are held but not yet hung, so the fence offers no prompt and refuses
        // entry.
        Play("goto SM_entrance_fence_02 (5)");
        Assert.Equal(string.Empty, Prompt);
        Play("press Interact", "wait 0.5");
        Assert.True(Heard("clip interaction_fail"));
        Assert.Equal(SceneFlowManager.Town, EngineHost.ActiveScene);
    }

    [Fact]
    public void RhythmPuzzle_WrongStepRestartsThePatternAndTheRightOneClearsOnce()
    {
        LoadTown();
        RhythmPuzzleController rhythm = InScene<RhythmPuzzleController>();
        int clears = 0;
        rhythm.OnCleared += () => clears++;
        // Before telephone_area the lamps refuse presses and the pattern plays no ring.
        Assert.False(rhythm.PressLamp(1));
        rhythm.PlayPattern();
        Play("wait 1");
        Assert.False(Heard("clip phone_ring"));

        JumpTo("telephone_area");
        // The pattern is 1, 3, 2. Trace: 1 is right; 2 is wrong and restarts; 3 is then wrong as a
        // first step; 1, 3, 2 then clears.
        Assert.True(rhythm.PressLamp(1));
        Assert.False(rhythm.PressLamp(2));
        Assert.False(rhythm.PressLamp(3));
        Assert.True(rhythm.PressLamp(1));
        Assert.True(rhythm.PressLamp(3));
        Assert.False(Cleared("rhythm_01"));
        Assert.True(rhythm.PressLamp(2));
        Assert.Equal(1, clears);
        Assert.True(Cleared("rhythm_01"));

        // After the clear, presses are refused, and neither OnCleared nor the success clip
        // repeats.
        Assert.False(rhythm.PressLamp(1));
        Assert.Equal(1, clears);
        Assert.Equal(1, Count("clip puzzle_success"));
    }

    [Fact]
    public void ReverseVoicePuzzle_AnswersOnlyInTheAlleyAfterTheRhythmAndOnlyUntilCleared()
    {
        LoadTown();
        ReverseVoicePuzzleController voice = InScene<ReverseVoicePuzzleController>();
        JumpTo("reverse_voice_alley");
        // Before rhythm_01 is cleared the puzzle is inactive: even the correct answer gives
        // Inactive, and the trigger is refused.
        Assert.Equal(ReverseVoiceResult.Inactive, voice.SubmitDirection(voice.CorrectDirection));
        Assert.False(voice.TryTrigger());

        GameManager.Instance.Puzzles.MarkCleared("rhythm_01");
        // Triggering plays the warning clip exactly once.
        int warnings = Count("clip interaction_fail");
        Assert.True(voice.TryTrigger());
        Assert.Equal(warnings + 1, Count("clip interaction_fail"));
        // The voice is expected 8 units to the right of the alley start point, printed to one
        // decimal; the answer accepted below is the opposite side, LEFT.
        Transform start = TownAlleyStartPointLocator.Find();
        Vector3 right = start.position + start.right * 8f;
        voice.ResetPuzzle();
        Assert.True(Heard($"clip shrine_voice at ({right.x:F1},{right.y:F1},{right.z:F1})"));

        // RIGHT, toward the voice, is wrong and leaves the puzzle uncleared.
        Assert.Equal(ReverseVoiceResult.WrongDirection, voice.SubmitDirection("RIGHT"));
        Assert.False(Cleared("reverse_voice_01"));
        Assert.Equal(ReverseVoiceResult.Success, voice.SubmitDirection("LEFT"));
        Assert.True(Cleared("reverse_voice_01"));
        // Once cleared, answers report AlreadyCleared and the trigger is refused.
        Assert.Equal(ReverseVoiceResult.AlreadyCleared, voice.SubmitDirection("LEFT"));
        Assert.False(voice.TryTrigger());

        // Without its data the puzzle stays inactive: a wrong path neither throws nor leaves the screen black.
        WithDataFile("Puzzle/reverse_voice_01.json", null, () =>
        {
            LoadTown();
            JumpTo("reverse_voice_alley", "rhythm_01");
            Play("goto WrongPathTrigger_07", "wait 3");
            // The load failure is logged as an error, nothing throws, and the fade overlay's alpha
            // is still 0 after the wrong-path trigger.
            Assert.Contains("[Error] [ReverseVoicePuzzleController] Failed to load reverse_voice_01.json", EngineHost.Log);
            Assert.DoesNotContain(EngineHost.Log, line => line.Contains("Exception"));
            Assert.Equal(0f, EngineHost.GetField<float>(InScene<Game.UI.FadeOverlay>(), "alpha"));
            Assert.Equal(ReverseVoiceResult.Inactive, InScene<ReverseVoicePuzzleController>().SubmitDirection("LEFT"));
        });
    }

    [Fact]
    public void StoryTriggers_FireOnlyInTheirPhaseAndTheCheckpointOnlyAfterTheNodesPuzzle()
    {
        LoadTown();
        // Triggers do nothing outside their node: the telephone-area trigger leaves
        // telephone_area_intro, and the checkpoint leaves telephone_area while rhythm_01 is
        // uncleared.
        JumpTo("telephone_area_intro");
        Play("goto Trigger_TelephoneArea");
        Assert.Equal("telephone_area_intro", Node);
        JumpTo("telephone_area");
        Play("goto ReverseVoiceCheckpoint");
        Assert.Equal("telephone_area", Node);

        // In follow_sound, walking from the start to the checkpoint also leaves the node
        // unchanged.
        JumpTo("follow_sound", "rhythm_01");
        Play("goto _LOC_PlayerStart", "goto ReverseVoiceCheckpoint");
        Assert.Equal("follow_sound", Node);
    }

    [Fact]
    public void HintContentManager_OffersTheUnlockedHintMatchingPhasePuzzleAndBellCount()
    {
        HintContentManager hints = GameManager.Instance.GetComponent<HintContentManager>();
        // Asked before the town is loaded, even a known phase gives an empty hint.
        Assert.Equal(string.Empty, hints.GetBestHint("shrine"));

        LoadTown();
        Assert.StartsWith("멀리서 전화가 울린다.", hints.GetBestHint(Node));
        JumpTo("telephone_area_intro");
        Assert.StartsWith("전화를 조사하면 벨이 울린다.", hints.GetBestHint(Node));
        // Clearing the rhythm switches the telephone hint to the alley hint.
        GameManager.Instance.Puzzles.MarkCleared("rhythm_01");
        Assert.Equal("발소리가 골목 쪽으로 이끈다. 따라가 보자.", hints.GetBestHint(Node));

        JumpTo("shrine", "reverse_voice_01");
        BellPuzzleController bells = InScene<BellPuzzleController>();
        // The shrine hint follows the bell count: none, two and all three give three different
        // texts.
        Assert.StartsWith("신사 주변에서 방울 세 개가 울린다.", hints.GetBestHint(Node));
        bells.TryCollect("bell_1");
        bells.TryCollect("bell_2");
        Assert.Equal("남은 방울을 순서대로 찾자.", hints.GetBestHint(Node));
        bells.TryCollect("bell_3");
        Assert.Equal("방울을 모두 모았다. 도리이의 밧줄에 걸자.", hints.GetBestHint(Node));
    }

    [Fact]
    public void HintContentManager_TheHighestPriorityWins()
    {
        // The three hints share one unlock node and are listed low, high, middle, so the result
        // does not come from file order: priority 5 wins.
        const string hints = "{ \"hints\": ["
            + "{ \"id\": \"low\", \"ko\": \"낮음\", \"unlockNode\": \"follow_sound\", \"priority\": 1 },"
            + "{ \"id\": \"high\", \"ko\": \"높음\", \"unlockNode\": \"follow_sound\", \"priority\": 5 },"
            + "{ \"id\": \"middle\", \"ko\": \"중간\", \"unlockNode\": \"follow_sound\", \"priority\": 3 } ] }";
        WithDataFile("Hints/hints.json", hints, () =>
        {
            Reboot();
            JumpTo("follow_sound");
            Assert.Equal("높음", GameManager.Instance.GetComponent<HintContentManager>().GetBestHint(Node));
        });
    }
}
