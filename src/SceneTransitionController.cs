using System.Collections;
using UnityEngine;
using Game.UI;

/// <summary>
/// The one persistent scene transition: the door sound, a fade to black, the town load and a fade
/// back in.
/// </summary>
[DisallowMultipleComponent]
public class SceneTransitionController : MonoBehaviour
{
    private static SceneTransitionController instance;

    [SerializeField, Min(0f)] private float fadeDuration = 0.5f;

    private AudioSource audioSource;
    private FadeOverlay fadeOverlay;
    private bool transitioning;

    public static SceneTransitionController GetOrCreate()
    {
        if (instance == null)
        {
            GameObject holder = new GameObject("[SceneTransition]");
            DontDestroyOnLoad(holder);
            instance = holder.AddComponent<SceneTransitionController>();
        }

        return instance;
    }

    private void Awake()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 0f;
        fadeOverlay = gameObject.AddComponent<FadeOverlay>();
    }

    public bool BeginTownDoorTransition(AudioClip clip, float volume, float gap)
    {
        if (transitioning) return false;

        transitioning = true;
        StartCoroutine(TownDoorTransition(clip, volume, gap));
        return true;
    }

    private IEnumerator TownDoorTransition(AudioClip clip, float volume, float gap)
    {
        float wait = gap;
        if (clip != null)
        {
            audioSource.PlayOneShot(clip, volume);
            wait += clip.length;
        }

        yield return fadeOverlay.FadeOut(fadeDuration);
        yield return new WaitForSecondsRealtime(wait);

        SceneFlowManager.LoadTownFromRoomDoor();
        // The load happens at the end of this frame, so the fade in starts on the next one.
        yield return null;
        yield return fadeOverlay.FadeIn(fadeDuration);
        transitioning = false;
    }
}
