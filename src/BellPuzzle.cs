using System;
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
