/*
 * Holds hint text loaded from hints.json, keyed by id, and tracks which hints have been unlocked
 * as the story moves between nodes. It subscribes to the story manager's node-change event and
 * retries for up to 30 frames after Start, since GameManager or its story can still be null at
 * first. On each node change it unlocks every hint whose unlockNode is empty or matches the
 * current phase. GetBestHint then filters the unlocked hints by the current phase and puzzle state
 * and returns the localized text of the highest-priority match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads hints.json and exposes hint text by id.
/// This manager only owns hint content; UI surfaces decide how/when to display it.
/// </summary>
public class HintContentManager : MonoBehaviour
{
    /// <summary>
    /// Duplicate ids in the file collapse to the last entry loaded.
    /// </summary>
    private readonly Dictionary<string, HintEntry> hintsById = new Dictionary<string, HintEntry>();
    /// <summary>
    /// Ids are only ever added here, so unlocks persist across later node changes for the
    /// component's lifetime.
    /// </summary>
    private readonly HashSet<string> unlockedIds = new HashSet<string>();
    private BellPuzzleController bellController;
    private bool hintsLoaded;
    private bool storySubscribed;

    private void Awake()
    {
        LoadHintsIfNeeded();
    }

    private void Start()
    {
        EnsureStorySubscription();
        StartCoroutine(RetryStorySubscriptionUntilReady());
    }

    private void OnDestroy()
    {
        if (storySubscribed)
        {
            if (GameManager.Instance?.Story != null)
            {
                GameManager.Instance.Story.OnNodeChanged -= HandleNodeChanged;
            }
        }

        storySubscribed = false;
    }

    private IEnumerator RetryStorySubscriptionUntilReady()
    {
        for (int i = 0; i < 30; i++)
        {
            EnsureStorySubscription();
            // Stops early once subscribed and a current node exists; otherwise it retries each
            // frame and gives up silently after 30 attempts.
            if (storySubscribed && !string.IsNullOrEmpty(GameManager.Instance?.Story?.CurrentNodeId))
            {
                yield break;
            }

            yield return null;
        }
    }

    private void LoadHintsIfNeeded()
    {
        if (hintsLoaded)
        {
            return;
        }

        HintsData data = JsonLoader.LoadJson<HintsData>("Hints/hints.json");
        // On failure hintsLoaded stays false, so every later call retries the load and logs the
        // error again.
        if (data == null || data.hints == null)
        {
            Debug.LogError("[HintContentManager] Failed to load hints.json", this);
            return;
        }

        foreach (HintEntry hint in data.hints)
        {
            if (hint != null && !string.IsNullOrEmpty(hint.id))
            {
                hintsById[hint.id] = hint;
            }
        }

        hintsLoaded = true;
    }

    public void EnsureStorySubscription()
    {
        LoadHintsIfNeeded();

        if (storySubscribed)
        {
            return;
        }

        StoryManager story = GameManager.Instance?.Story;
        if (story == null)
        {
            return;
        }

        story.OnNodeChanged += HandleNodeChanged;
        storySubscribed = true;
        // Replays the current node right away, so hints for the phase already in progress unlock
        // without waiting for the next change.
        HandleNodeChanged(story.CurrentNodeId);
    }

    private void HandleNodeChanged(string nodeId)
    {
        LoadHintsIfNeeded();
        if (string.IsNullOrEmpty(nodeId))
        {
            return;
        }

        string normalizedNode = StoryNodePhase.Normalize(nodeId);
        foreach (HintEntry hint in hintsById.Values)
        {
            if (hint == null || string.IsNullOrEmpty(hint.id))
            {
                continue;
            }

            if (string.IsNullOrEmpty(hint.unlockNode)
                || StoryNodePhase.IsPhase(normalizedNode, hint.unlockNode))
            {
                unlockedIds.Add(hint.id);
            }
        }
    }

    public string GetHint(string hintId)
    {
        LoadHintsIfNeeded();
        if (string.IsNullOrEmpty(hintId) || !hintsById.TryGetValue(hintId, out HintEntry hint))
        {
            return string.Empty;
        }

        return ResolveText(hint);
    }

    /// <summary>
    /// Returns the unlocked hint for a story phase whose puzzle conditions match. Highest priority wins.
    /// </summary>
    public string GetBestHint(string nodeId)
    {
        LoadHintsIfNeeded();
        string normalizedNode = StoryNodePhase.Normalize(nodeId);
        if (string.IsNullOrEmpty(normalizedNode))
        {
            return string.Empty;
        }

        HintEntry best = null;
        int bestPriority = int.MinValue;
        foreach (HintEntry hint in hintsById.Values)
        {
            if (hint == null || string.IsNullOrEmpty(hint.id) || !unlockedIds.Contains(hint.id))
            {
                continue;
            }

            if (!string.IsNullOrEmpty(hint.unlockNode)
                && !StoryNodePhase.IsPhase(normalizedNode, hint.unlockNode))
            {
                continue;
            }

            if (!MatchesPuzzleConditions(hint))
            {
                continue;
            }

            // With >=, a later-enumerated hint of equal priority replaces the earlier one; the
            // null check lets the first match win even at int.MinValue.
            if (best == null || hint.priority >= bestPriority)
            {
                best = hint;
                bestPriority = hint.priority;
            }
        }

        return best != null ? ResolveText(best) : string.Empty;
    }

    private static string ResolveText(HintEntry hint)
    {
        return StoryTextUtility.Resolve(hint.ko, hint.en, hint.ja, hint.content);
    }

    private bool MatchesPuzzleConditions(HintEntry hint)
    {
        PuzzleManager puzzles = GameManager.Instance?.Puzzles;

        if (!string.IsNullOrEmpty(hint.requiresPuzzleCleared))
        {
            // A required-cleared puzzle fails the check when no PuzzleManager is available,
            // whereas a required-uncleared puzzle below passes in that case.
            if (puzzles == null || !puzzles.IsCleared(hint.requiresPuzzleCleared))
            {
                return false;
            }
        }

        if (!string.IsNullOrEmpty(hint.requiresPuzzleUncleared))
        {
            if (puzzles != null && puzzles.IsCleared(hint.requiresPuzzleUncleared))
            {
                return false;
            }
        }

        if (!string.IsNullOrEmpty(hint.bellPuzzleId))
        {
            // Bell bounds apply only when bellPuzzleId is set, and a negative bound disables that
            // side; for example, min 2 and max -1 accept two or more collected bells.
            int bells = ResolveBellCount();
            if (hint.minBellCount >= 0 && bells < hint.minBellCount)
            {
                return false;
            }

            if (hint.maxBellCount >= 0 && bells > hint.maxBellCount)
            {
                return false;
            }
        }

        return true;
    }

    private int ResolveBellCount()
    {
        if (bellController == null)
        {
            // The lookup includes inactive objects and is cached after the first successful find;
            // if none is found, the count is treated as 0.
            bellController = FindFirstObjectByType<BellPuzzleController>(FindObjectsInactive.Include);
        }

        return bellController != null ? bellController.CollectedCount : 0;
    }

}
