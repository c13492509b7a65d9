using UnityEngine;

/// <summary>
/// Has no members; the code shown here does its audio work in the other components.
/// </summary>
public class AudioManager : MonoBehaviour
{}
