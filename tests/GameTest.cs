using System;
using System.IO;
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

    protected static int Count(string audioFragment) => EngineHost.AudioLog.Count(line => line.Contains(audioFragment));

    /// <summary>The interaction prompt the gameplay UI holds (drawn when no dialogue covers it).</summary>
    protected static string Prompt => EngineHost.GetField<string>(TownUIController.Instance, "interactionPrompt");

    protected static Vector3 PlayerPosition => GameObject.FindWithTag("Player").transform.position;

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

    /// <summary>Boots the game again, as a new launch does: the data files are read anew.</summary>
    protected static void Reboot()
    {
        EngineHost.Boot("MainMenu");
        EngineHost.Run(0.1f);
    }

    /// <summary>Runs the test with a StreamingAssets data file replaced (null: missing), then restores it.</summary>
    protected static void WithDataFile(string relativePath, string content, Action test)
    {
        string path = Path.Combine(Application.streamingAssetsPath, relativePath);
        byte[] original = File.ReadAllBytes(path);
        try
        {
            if (content == null)
                File.Delete(path);
            else
                File.WriteAllText(path, content);
            test();
        }
        finally
        {
            File.WriteAllBytes(path, original);
        }
    }
}
