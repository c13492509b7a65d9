/*
 * Drives the final sequence when the story reaches the "ending" node. If the scene has a room
 * cutscene, it hands control to it. Otherwise it runs its own coroutine, which plays a rear
 * footstep, waits for a canvas reveal or a fixed real-time delay, and then reports the demo's end
 * to the story player. The room cutscene calls back through the public footstep and finish
 * methods, and only one ending coroutine is tracked at a time.
 */
using System.Collections;
using UnityEngine;

public class EndingController : MonoBehaviour
{
    [SerializeField]
    private CassettePlayer cassettePlayer;

    [SerializeField]
    private StoryPlayer storyPlayer;

    [SerializeField]
    private float fallbackWaitBeforeEnd = 3.0f;

    private Coroutine endingRoutine;

    /// <summary>
    /// Resolves the story player in this order: the serialized reference, then a component on this
    /// GameObject, then the one held by GameManager.
    /// </summary>
    private void Awake()
    {
        if (storyPlayer == null)
        {
            storyPlayer = GetComponent<StoryPlayer>();
        }

        if (storyPlayer == null && GameManager.Instance != null)
        {
            storyPlayer = GameManager.Instance.StoryPlayer;
        }
    }

    public void ResetForNewGameSession()
    {
        if (endingRoutine != null)
        {
            StopCoroutine(endingRoutine);
            endingRoutine = null;
        }

        cassettePlayer?.StopRearFootstep();
    }

    public void HandleNode(string nodeId)
    {
        // Any node change cancels a running legacy sequence, so leaving the ending node
        // mid-sequence stops it before the demo-end notification is sent.
        if (endingRoutine != null)
        {
            StopCoroutine(endingRoutine);
            endingRoutine = null;
        }

        if (nodeId != "ending")
        {
            return;
        }

        RoomCutsceneController roomCutscene = FindFirstObjectByType<RoomCutsceneController>(FindObjectsInactive.Include);
        if (roomCutscene != null)
        {
            // If a room cutscene exists but refuses to start, the method returns here and does not
            // fall back to the legacy sequence.
            if (!roomCutscene.BeginEndingSequence(this))
            {
                Debug.LogWarning("[EndingController] Room ending cutscene did not start because it is already active or a target is missing. Legacy memo fallback was intentionally skipped.", this);
            }

            return;
        }

        endingRoutine = StartCoroutine(LegacyEndingSequence());
    }

    public void PlayFinalFootstep()
    {
        cassettePlayer?.PlayRearFootstep();
    }

    public void StopFinalFootstep()
    {
        cassettePlayer?.StopRearFootstep();
    }

    public void NotifyFinishedFromRoomCutscene()
    {
        cassettePlayer?.StopRearFootstep();
        Debug.Log("[Demo] End");
        storyPlayer?.NotifyDemoEnded();
    }

    private IEnumerator LegacyEndingSequence()
    {
        storyPlayer?.SetPresentationLocked(true);
        cassettePlayer?.PlayRearFootstep();

        StoryCanvasController canvas = StoryCanvasController.Active;
        if (canvas != null)
        {
            bool done = false;
            canvas.PlayEndingReveal(() => done = true);
            while (!done)
            {
                yield return null;
            }
        }
        else
        {
            // Real-time wait, so the delay still elapses when Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(fallbackWaitBeforeEnd);
        }

        cassettePlayer?.StopRearFootstep();
        Debug.Log("[Demo] End");
        storyPlayer?.NotifyDemoEnded();
        endingRoutine = null;
    }
}
