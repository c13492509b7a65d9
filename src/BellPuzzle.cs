using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data shapes for the bells_01 collection gate JSON.
/// </summary>
[Serializable]
public class BellDefinition
{
    public string id;
    public string displayName;
    public string pairedShrineMesh;
}

/// <summary>
/// Field names must match the keys in bells_01.json for JsonUtility-style deserialization.
/// </summary>
[Serializable]
public class BellPuzzleData
{
    public string id;
    public BellDefinition[] bells;
}

/// <summary>
/// The bells_01 rules: bells are collected one by one in the data's order, and the gate
/// completes once every bell is collected.
/// </summary>
public class BellPuzzle
{
    private readonly List<string> collected = new List<string>();
    private BellPuzzleData data;

    public event Action OnSuccess;
    public event Action OnCollectionChanged;

    public string PuzzleId => data?.id;

    public IReadOnlyList<string> Collected => collected;

    public int TotalCount => data?.bells?.Length ?? 0;

    public bool IsComplete => TotalCount > 0 && collected.Count == TotalCount;

    public void Load(BellPuzzleData puzzleData)
    {
        data = puzzleData;
        collected.Clear();
    }

    /// <summary>
    /// Only the next bell in order is taken, which also refuses unknown and repeated ids.
    /// </summary>
    public bool TryCollect(string bellId)
    {
        if (collected.Count >= TotalCount || data.bells[collected.Count].id != bellId)
            return false;

        collected.Add(bellId);
        OnCollectionChanged?.Invoke();
        return true;
    }

    public bool IsCollected(string bellId)
    {
        return collected.Contains(bellId);
    }

    public bool TryComplete()
    {
        if (!IsComplete)
            return false;

        OnSuccess?.Invoke();
        return true;
    }
}
