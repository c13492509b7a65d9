/*
 * Checks the story rules: when StoryManager and StoryPlayer advance or hold a node, how dialogue
 * times its lines, and how texts fall back across languages and missing entries. It also covers
 * how the JSON and settings loaders react to missing or broken files and how a new game resets
 * state. Tests jump to nodes, call the story objects directly, and read the current node, the
 * count of node-change log lines and the texts on screen.
 */
using System.Linq;
using Game.Core;
using UnityEngine;
using Xunit;

public class StoryRulesTests : GameTest
{
    private static StoryPlayer Player => GameManager.Instance.StoryPlayer;

    /// <summary>
    /// Counts logged node changes, so a refused jump can be shown to have changed nothing.
    /// </summary>
    private static int NodeChanges => EngineHost.Log.Count(line => line.Contains("[Story] Node:"));

    /// <summary>
    /// Searches inactive objects too, since GameObject.Find skips them and the area roots checked
    /// below are hidden at times; First throws when the name is missing.
    /// </summary>
    private static GameObject Named(string name) =>
        Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(t => t.name == name).gameObject;

    private static void LoadTown() => Play("scene Game_TownPuzzle", "wait 0.5");

    [Fact]
    public void StoryManager_RequiredPuzzleHoldsTheNodeUnknownJumpsAreIgnoredAndTheLastNodeStays()
    {
        JumpTo("telephone_area");
        int changes = NodeChanges;
        // telephone_area needs rhythm_01, so advancing is refused, and the unknown and empty jumps
        // are ignored without a logged change.
        Assert.False(Story.TryAdvance());
        Story.JumpToNode("no_such_node");
        Story.JumpToNode(string.Empty);
        Assert.Equal("telephone_area", Node);
        Assert.Equal(changes, NodeChanges);

        GameManager.Instance.Puzzles.MarkCleared("rhythm_01");
        // Once the puzzle clears, the same node advances to reverse_voice_alley_intro.
        Assert.True(Story.TryAdvance());
        Assert.Equal("reverse_voice_alley_intro", Node);

        JumpTo("ending");
        // ending is the last node: advancing is refused and the node stays.
        Assert.False(Story.TryAdvance());
        Assert.Equal("ending", Node);
    }

    [Fact]
    public void StoryPlayer_HoldsTelephoneAreaAfterTheRhythmUntilACheckpoint()
    {
        LoadTown();
        JumpTo("telephone_area", "rhythm_01");
        // With rhythm_01 passed along, every advance source except the checkpoint is refused.
        Assert.False(Player.RequestAdvance());
        Assert.False(Player.RequestAdvanceFromTrigger());
        Assert.False(Player.RequestAdvanceFromInteraction());
        Assert.False(Player.AdvanceFromCutscene());
        Assert.Equal("telephone_area", Node);

        Assert.True(Player.RequestAdvanceFromCheckpoint());
        Assert.Equal("reverse_voice_alley_intro", Node);
    }

    [Fact]
    public void StoryPlayer_SceneGatesKeepRoomAndTownNodesApart()
    {
        Play("click BTN_Start", "wait 0.5");
        JumpTo("follow_sound_intro");
        // In the room scene, follow_sound_intro shows its text but a plain advance is refused, and
        // the town's shrine_intro shows nothing. The town half mirrors this with return_room and
        // ending_intro.
        Assert.True(Shows("문을 열자 밤공기가 스며든다."));
        Assert.False(Player.RequestAdvance());
        Assert.Equal("follow_sound_intro", Node);
        JumpTo("shrine_intro");
        Assert.Empty(EngineHost.VisibleTexts());

        LoadTown();
        JumpTo("return_room");
        Assert.True(Shows("이제 집으로 돌아가자."));
        Assert.False(Player.RequestAdvance());
        Assert.Equal("return_room", Node);
        JumpTo("ending_intro");
        Assert.Empty(EngineHost.VisibleTexts());
    }

    [Fact]
    public void StoryPlayer_CutsceneAdvancesThroughThePresentationLockSilentlyAndTheDemoEndLocksForGood()
    {
        Play("click BTN_Start", "wait 0.5");
        // The presentation lock locks input and refuses interaction, yet a cutscene advance still
        // goes through, and the new node's text is not shown.
        Player.SetPresentationLocked(true);
        Assert.True(InputLock.IsLocked);
        Assert.False(Player.RequestAdvanceFromInteraction());
        Assert.True(Player.AdvanceFromCutscene());
        EngineHost.Run(0.2f);
        Assert.Equal("wake_up_intro", Node);
        Assert.Empty(EngineHost.VisibleTexts());

        // After the demo end, lifting the presentation lock leaves input locked and every advance
        // refused.
        Player.NotifyDemoEnded();
        Player.SetPresentationLocked(false);
        Assert.True(InputLock.IsLocked);
        Assert.False(Player.AdvanceFromCutscene());
        Assert.False(Player.RequestAdvanceFromInteraction());
        Assert.Equal("wake_up_intro", Node);
    }

    [Fact]
    public void StoryNodePhase_MatchesAPhaseAndItsUnderscoredNodesOnly()
    {
        // A phase matches itself or a node that continues it after an underscore, so ending_intro
        // counts as ending but endingx does not; null never matches.
        Assert.True(StoryNodePhase.IsPhase("ending", "ending"));
        Assert.True(StoryNodePhase.IsPhase("ending_intro", "ending"));
        Assert.False(StoryNodePhase.IsPhase("endingx", "ending"));
        Assert.False(StoryNodePhase.IsPhase(null, "ending"));
        // Normalize strips only a trailing _intro: town_arrival_alone keeps its underscored parts,
        // and null becomes empty.
        Assert.Equal("reverse_voice_alley", StoryNodePhase.Normalize("reverse_voice_alley_intro"));
        Assert.Equal("shrine", StoryNodePhase.Normalize("shrine_intro"));
        Assert.Equal("town_arrival_alone", StoryNodePhase.Normalize("town_arrival_alone"));
        Assert.Equal(string.Empty, StoryNodePhase.Normalize(null));
    }

    [Fact]
    public void DialogueManager_FollowsNextAutoAdvancesAfterTheDelayAndStopsWhenCleared()
    {
        LoadTown();
        DialogueManager dialogue = Player.DialogueManager;
        // The first line shows after 0.5 s. By 3.5 s its next line has replaced it and the node
        // has moved to follow_sound.
        dialogue.PlayForNode("town_arrival_alone");
        EngineHost.Run(0.5f);
        Assert.True(Shows("아무도 없다. 벨 소리만 들린다."));
        EngineHost.Run(3f);
        Assert.True(Shows("소리를 따라가 보자."));
        Assert.False(Shows("아무도 없다."));
        Assert.Equal("follow_sound", Node);

        // An unknown id is logged and leaves the shown line in place.
        dialogue.PlayForNode("no_such_line");
        Assert.True(Logged("[DialogueManager] No dialogue for no_such_line"));
        Assert.True(Shows("소리를 따라가 보자."));

        JumpTo("telephone_area_intro");
        // telephone_area_intro advances on its own between 3.1 and 3.5 seconds.
        EngineHost.Run(3.1f);
        Assert.Equal("telephone_area_intro", Node);
        EngineHost.Run(0.4f);
        Assert.Equal("telephone_area", Node);

        JumpTo("shrine_intro", "rhythm_01", "reverse_voice_01");
        // Clearing the dialogue hides its text and stops the auto-advance, so shrine_intro is
        // still the node four seconds later.
        dialogue.ClearDialogue();
        Assert.Empty(EngineHost.VisibleTexts());
        EngineHost.Run(4f);
        Assert.Equal("shrine_intro", Node);
    }

    [Fact]
    public void Texts_FollowTheLanguageAndFallBackWhenAnEntryOrTranslationIsMissing()
    {
        // The entry's Korean text is empty, so the plain text field is shown instead.
        const string lines = "{ \"dialogues\": [ { \"id\": \"wake_up\", \"text\": \"Plain line\", \"ko\": \"\", \"duration\": 4 } ] }";
        WithDataFile("Story/dialogues.json", lines, () =>
        {
            Play("click BTN_Start", "wait 0.5");
            Assert.True(Shows("Plain line"));
        });

        Assert.Equal("라디오를 살펴본다", StoryPresentationCatalog.Get("prompt.radio", "x"));
        // Under Korean, a blank Korean value gives the fallback rather than another language's
        // text; under English, the English text is picked.
        Assert.Equal("fallback", StoryTextUtility.Resolve(" ", "en", "ja", "fallback"));
        LocalizationManager.SetLanguage(LocalizationManager.JapaneseLanguage);
        Assert.Equal("ラジオを調べる", StoryPresentationCatalog.Get("prompt.radio", "x"));
        // An unknown catalog key returns the given text.
        Assert.Equal("x", StoryPresentationCatalog.Get("prompt.no_such", "x"));
        LocalizationManager.SetLanguage(LocalizationManager.EnglishLanguage);
        Assert.Equal("en", StoryTextUtility.Resolve("ko", "en", "ja", "fallback"));

        // StartNewGame under English shows the English radio line.
        GameManager.Instance.StartNewGame();
        EngineHost.Run(0.5f);
        Assert.True(Shows("Static hisses from the radio."));

        // event.rhythm_cleared gives 4 and prompt.radio with Check gives 2. For an unknown key the
        // length of the fallback text decides: 30 characters give 3.3, and 200 are held at 8.
        Assert.Equal(4f, StoryPresentationCatalog.GetDuration("event.rhythm_cleared", "x"));
        Assert.Equal(2f, StoryPresentationCatalog.GetDuration("prompt.radio", "Check"));
        Assert.Equal(3.3f, StoryPresentationCatalog.GetDuration("no_such", new string('a', 30)), 3);
        Assert.Equal(8f, StoryPresentationCatalog.GetDuration("no_such", new string('a', 200)));
    }

    [Fact]
    public void JsonLoader_MissingOrBrokenFileGivesNullAndTheCallerLogs()
    {
        WithDataFile("Notes/notes.json", null, () =>
        {
            Reboot();
            // A missing file gives null, and the caller logs the failure.
            Assert.Null(JsonLoader.LoadJson<NotesData>("Notes/notes.json"));
            Assert.True(Logged("Failed to load notes.json"));
        });

        // A truncated file also gives null. With no dialogue nothing is shown, yet the radio still
        // advances the story.
        WithDataFile("Story/dialogues.json", "{ \"dialogues\": [", () =>
        {
            Play("click BTN_Start", "wait 0.5");
            Assert.Null(JsonLoader.LoadJson<DialoguesData>("Story/dialogues.json"));
            Assert.True(Logged("[DialogueManager] Failed to load Story/dialogues.json"));
            Assert.Empty(EngineHost.VisibleTexts());
            Play("goto retro_radio", "press Interact");
            Assert.Equal("wake_up_intro", Node);
        });
    }

    [Fact]
    public void PlayerSettingsLoader_KeepsDefaultsForAbsentKeysAndAMissingFile()
    {
        // Keys absent from the file keep their defaults, and a blank hintActionName keeps Hint, so
        // the hint key still works.
        WithDataFile("Settings/player_settings.json", "{ \"ostVolume\": 40, \"hintActionName\": \" \" }", () =>
        {
            PlayerSettingsData settings = PlayerSettingsLoader.Load();
            Assert.Equal((40, 1f, "Memo"), (settings.ostVolume, settings.sceneBrightness, settings.memoActionName));
            LoadTown();
            Play("press Hint");
            Assert.True(Shows("멀리서 전화가 울린다."));
        });

        WithDataFile("Settings/player_settings.json", null, () =>
        {
            // With no file every value is the default, and the reason is logged.
            Assert.Equal(100, PlayerSettingsLoader.Load().ostVolume);
            Assert.Equal(("Memo", "Hint", "Cancel"), PlayerSettingsLoader.GetActionNames());
            Assert.True(Logged("[PlayerSettingsLoader] Could not read Settings/player_settings.json; using defaults."));
        });
    }

    [Fact]
    public void StartNewGame_LiftsTheDemoEndForgetsNotesAndADoorCloseStillPending()
    {
        Play("click BTN_Start", "wait 0.5");
        JumpTo("return_room_intro");
        MemoryNoteManager notes = GameManager.Instance.GetComponent<MemoryNoteManager>();
        // return_room_intro has unlocked room_memo_03. The demo end and a pending town load from
        // the room door are set before the new game.
        Assert.True(notes.IsUnlocked("room_memo_03"));
        Player.NotifyDemoEnded();
        SceneFlowManager.PrepareTownLoadFromRoomDoor();

        // The new game lifts the input lock and forgets the note, and the next town load plays no
        // door-close clip.
        GameManager.Instance.StartNewGame();
        EngineHost.Run(0.5f);
        Assert.Equal("wake_up", Node);
        Assert.False(InputLock.IsLocked);
        Assert.False(notes.IsUnlocked("room_memo_03"));
        Play("goto retro_radio", "press Interact");
        Assert.Equal("wake_up_intro", Node);

        LoadTown();
        Assert.False(Heard("door_close"));
    }

    [Fact]
    public void GameManager_HandsEachLoadedScenesAreasAndDialogueToTheStoryPlayer()
    {
        // The town is loaded twice, and afterwards only the current phase's area root is active
        // and its dialogue shows.
        LoadTown();
        LoadTown();
        JumpTo("reverse_voice_alley", "rhythm_01");
        Assert.True(Named("ReverseVoiceAreaRoot").activeSelf);
        Assert.False(Named("TelephoneAreaRoot").activeSelf);
        Assert.True(Shows("누군가 부른다. 말이 거꾸로 들린다."));
        JumpTo("shrine", "reverse_voice_01");
        Assert.True(Named("ShrineAreaRoot").activeSelf);
        Assert.False(Named("ReverseVoiceAreaRoot").activeSelf);

        // In the room, Desk_ReturnRoom is active for return_room and hidden again for
        // wake_up_intro.
        Play("scene Game_Room", "wait 0.5");
        JumpTo("return_room");
        Assert.True(Named("Desk_ReturnRoom").activeSelf);
        JumpTo("wake_up_intro");
        Assert.False(Named("Desk_ReturnRoom").activeSelf);
    }
}
