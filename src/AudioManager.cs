using UnityEngine;

/// <summary>
/// Has no members; the audio work is done in the other components.
/// </summary>
public class AudioManager : MonoBehaviour
{}
