/*
 * Hosts a BellPuzzle loaded from Puzzle/bells_01.json, passing collect and complete requests to it
 * and relaying its events to listeners. EnsurePuzzleLoaded runs from Awake, Start and each public
 * call, so a failed load is tried again later. On success the puzzle id is marked cleared in the
 * global registry, which then refuses further collecting and completing. In the Game_TownPuzzle
 * scene, collecting also waits until the story reaches the shrine phase.
 */
using System;
using UnityEngine;

/// <summary>
/// Runtime host for the bells_01 collection gate.
/// </summary>
public class BellPuzzleController : MonoBehaviour
{
    private BellPuzzle puzzle;

    public event Action OnCollectionChanged;
    public event Action OnCleared;

    public BellPuzzle Puzzle => puzzle;

    public bool IsComplete => puzzle != null && puzzle.IsComplete;

    /// <summary>
    /// Read from the global registry, not the local puzzle, so it is false whenever GameManager is
    /// missing.
    /// </summary>
    public bool IsCleared =>
        puzzle != null && GameManager.Instance != null &&
        GameManager.Instance.Puzzles.IsCleared(puzzle.PuzzleId);

    public int CollectedCount => puzzle?.Collected.Count ?? 0;

    public int TotalCount => puzzle?.TotalCount ?? 0;

    private void Awake()
    {
        EnsurePuzzleLoaded();
    }

    private void Start()
    {
        EnsurePuzzleLoaded();
    }

    private void OnDestroy()
    {
        if (puzzle == null) return;
        puzzle.OnSuccess -= HandleSuccess;
        puzzle.OnCollectionChanged -= HandleCollectionChanged;
    }

    public bool TryCollect(string bellId)
    {
        EnsurePuzzleLoaded();
        // Once the registry holds the id, further collecting is refused even if bells remain.
        if (puzzle == null || IsCleared) return false;
        if (!IsBellCollectionAllowed()) return false;
        return puzzle.TryCollect(bellId);
    }

    private static bool IsBellCollectionAllowed()
    {
        // Outside Game_TownPuzzle, collecting has no story gate.
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Game_TownPuzzle")
            return true;

        StoryManager story = GameManager.Instance?.StoryPlayer?.Story;
        // Pickups go live at `shrine`.
        return story != null && StoryNodePhase.IsPhase(story.CurrentNodeId, "shrine");
    }

    public bool IsCollected(string bellId)
    {
        EnsurePuzzleLoaded();
        return puzzle != null && puzzle.IsCollected(bellId);
    }

    /// <summary>Complete gate when player confirms.</summary>
    public bool TryComplete()
    {
        EnsurePuzzleLoaded();
        if (puzzle == null || IsCleared) return false;
        return puzzle.TryComplete();
    }

    private void EnsurePuzzleLoaded()
    {
        // The flag is set only after a successful Load; after a failed read it stays false, so the
        // next call builds a new puzzle and reads the file again.
        if (puzzleLoaded) return;

        puzzle = new BellPuzzle();
        puzzle.OnSuccess += HandleSuccess;
        puzzle.OnCollectionChanged += HandleCollectionChanged;

        BellPuzzleData data = JsonLoader.LoadJson<BellPuzzleData>("Puzzle/bells_01.json");
        if (data == null)
        {
            Debug.LogError("[BellPuzzle] Failed to load bells_01.json");
            return;
        }

        puzzle.Load(data);
        puzzleLoaded = true;
    }

    private bool puzzleLoaded;

    private void HandleSuccess()
    {
        // The id goes into the registry before OnCleared fires, so listeners already see IsCleared
        // as true.
        if (GameManager.Instance != null && puzzle != null)
            GameManager.Instance.Puzzles.MarkCleared(puzzle.PuzzleId);
        StoryCanvasController.MarkMemoCompleted(4);
        AudioCueLibrary.Instance?.PlayOneShot("puzzle_success", transform.position);
        OnCleared?.Invoke();
        Debug.Log("[BellPuzzle] Success — bells_01 cleared");
    }

    private void HandleCollectionChanged()
    {
        OnCollectionChanged?.Invoke();
    }
}
