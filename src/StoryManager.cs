/*
 * Holds the loaded story nodes keyed by id plus one current node, and moves along each node's next
 * link. Every entered node raises OnNodeChanged synchronously with its id. Load must run first,
 * because TryAdvance needs a current node and uses the stored PuzzleManager for gated nodes.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// JSON-driven story chain.
/// </summary>
public class StoryManager
{
    /// <summary>
    /// Keys are case-sensitive; a later node with a duplicate id replaces the earlier one.
    /// </summary>
    readonly Dictionary<string, StoryNodeData> nodesById = new Dictionary<string, StoryNodeData>(StringComparer.Ordinal);
    PuzzleManager puzzleManager;
    StoryNodeData currentNode;

    public string CurrentNodeId => currentNode != null ? currentNode.id : string.Empty;
    public StoryNodeData CurrentNode => currentNode;
    public event Action<string> OnNodeChanged;

    public void Load(StoryFlowData data, PuzzleManager puzzles, string startNodeId = "wake_up")
    {
        puzzleManager = puzzles;
        nodesById.Clear();

        // With null data or a null node array, the map stays empty and currentNode keeps whatever
        // it held before.
        if (data?.nodes == null)
        {
            return;
        }

        foreach (StoryNodeData node in data.nodes)
        {
            if (node == null || string.IsNullOrEmpty(node.id))
            {
                continue;
            }

            nodesById[node.id] = node;
        }

        // If startNodeId is not among the loaded nodes, no node is entered and no event fires.
        EnterNode(startNodeId);
    }

    public bool TryAdvance()
    {
        // Returns false when there is no node, no next, an unknown next, or an uncleared required
        // puzzle; a null PuzzleManager counts as uncleared.
        if (currentNode == null) return false;
        if (string.IsNullOrEmpty(currentNode.next) || !nodesById.ContainsKey(currentNode.next)) return false;

        if (!string.IsNullOrEmpty(currentNode.requirePuzzle))
        {
            if (puzzleManager == null || !puzzleManager.IsCleared(currentNode.requirePuzzle)) return false;
        }

        EnterNode(currentNode.next);
        return true;
    }

    public void JumpToNode(string nodeId)
    {
        EnterNode(nodeId);
    }

    void EnterNode(string nodeId)
    {
        // Empty or unknown ids are ignored; entering the id that is already current still raises
        // OnNodeChanged.
        if (string.IsNullOrEmpty(nodeId) || !nodesById.TryGetValue(nodeId, out StoryNodeData node))
        {
            return;
        }

        currentNode = node;
        OnNodeChanged?.Invoke(currentNode.id);
    }
}
