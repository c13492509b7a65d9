using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game as the example host does (its scene builders, MainMenu first) and gives the
/// player's commands; each test starts from a fresh boot.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        EngineHost.EchoLog = false;
        Scenes.RegisterAll();
        EngineHost.Boot("MainMenu");
        EngineHost.Run(0.1f);
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    /// <summary>Runs example-host commands, one a line, as a player types them.</summary>
    protected static void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Execute(command);
            EngineHost.Run(0.1f);
        }
    }

    protected static StoryManager Story => GameManager.Instance.Story;

    protected static string Node => Story.CurrentNodeId;

    protected static bool Logged(string fragment) => EngineHost.Log.Any(line => line.Contains(fragment));

    protected static bool Heard(string fragment) => EngineHost.AudioLog.Any(line => line.Contains(fragment));

    protected static bool Shows(string text) => EngineHost.VisibleTexts().Any(t => t.Contains(text));

    protected static bool Drawn(string entry) => EngineHost.GuiDrawn.Any(d => d.Contains(entry));

    /// <summary>New game from the main menu's start button, then the town entered from the room door.</summary>
    protected static void EnterTown()
    {
        Play("click BTN_Start", "wait 0.5", "goto retro_radio", "press Interact", "goto Door_Room", "press Interact", "wait 3");
    }

    /// <summary>The story moved to a node with the puzzles before it cleared, as a playthrough leaves it.</summary>
    protected static void JumpTo(string nodeId, params string[] clearedPuzzles)
    {
        foreach (string puzzle in clearedPuzzles)
            GameManager.Instance.Puzzles.MarkCleared(puzzle);
        Story.JumpToNode(nodeId);
        EngineHost.Run(0.2f);
    }
}
