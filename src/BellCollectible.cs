/*
 * Runs one collectible bell whose sound and interactability follow the story phase. Awake gathers
 * the flash feedback, the sound emitter and the collider on the "BellInteract" child, and leaves
 * the bell silent and not interactable. Start asks the shared puzzle controller whether this
 * bellId is already collected. If it is, the bell is hidden at once; otherwise the bell subscribes
 * to story node changes and refreshes. Interact hands collection to the controller and, on
 * success, hides the bell for good and shows the event for the new bell count.
 */
using UnityEngine;

/// <summary>
/// 종을 회수하는 형태로 BellCollectible 구현.
/// </summary>
public class BellCollectible : MonoBehaviour, IInteractable
{
    [SerializeField] private string bellId = "bell_a";
    [SerializeField] private BellPuzzleController controller;
    [SerializeField] private SoundEmitter soundEmitter;

    private InteractableFlashFeedback flashFeedback;
    /// <summary>
    /// Set only by ApplyCollectedState and never cleared; once true, OnEnable, OnNodeChanged and
    /// Interact stop touching the bell.
    /// </summary>
    private bool collected;
    /// <summary>
    /// OnEnable runs before Start on the first enable, so this flag leaves the first bind and
    /// refresh to Start, after the already-collected check.
    /// </summary>
    private bool started;

    private Collider interactCollider;
    /// <summary>
    /// Tracks the OnNodeChanged subscription so repeated enable and disable cycles never add the
    /// handler twice or remove it when it was never added.
    /// </summary>
    private bool storyBound;

    /// <summary>
    /// Inspector 슬롯이 비어도 같은 룸 컨트롤러를 연결합니다.
    /// </summary>
    public void BindController(BellPuzzleController bellController)
    {
        controller = bellController;
    }

    private void Awake()
    {
        flashFeedback = GetComponent<InteractableFlashFeedback>();
        if (flashFeedback == null)
        {
            flashFeedback = gameObject.AddComponent<InteractableFlashFeedback>();
        }

        if (soundEmitter == null)
        {
            soundEmitter = GetComponent<SoundEmitter>();
        }

        soundEmitter?.ApplyBellPresenceProfile();

        // Only a direct child with this exact name is searched; without it, RefreshState and
        // ApplyCollectedState skip all collider gating.
        var interactTrans = transform.Find("BellInteract");
        if (interactTrans != null)
        {
            interactCollider = interactTrans.GetComponent<Collider>();
        }

        if (interactCollider != null)
        {
            // Starts disabled, so the bell cannot be picked up until RefreshState sees the shrine
            // phase.
            interactCollider.enabled = false;
        }

        if (soundEmitter != null)
        {
            soundEmitter.Stop();
        }
    }

    private void Start()
    {
        started = true;
        if (controller != null && controller.IsCollected(bellId))
        {
            ApplyCollectedState();
            return;
        }

        BindStory();
        RefreshState();
    }

    private void OnEnable()
    {
        if (!started)
        {
            return;
        }

        if (collected)
        {
            return;
        }

        BindStory();
        RefreshState();
    }

    private void OnDisable()
    {
        UnbindStory();
    }

    private void BindStory()
    {
        if (storyBound)
        {
            return;
        }

        // If GameManager or its Story is not available yet, storyBound stays false so a later
        // OnEnable can retry the subscription.
        StoryManager story = GameManager.Instance?.Story;
        if (story == null)
        {
            return;
        }

        story.OnNodeChanged += OnNodeChanged;
        storyBound = true;
    }

    private void UnbindStory()
    {
        if (!storyBound)
        {
            return;
        }

        StoryManager story = GameManager.Instance?.Story;
        if (story != null)
        {
            story.OnNodeChanged -= OnNodeChanged;
        }

        // Cleared even when the story is gone, so the next BindStory subscribes to whichever
        // StoryManager exists then.
        storyBound = false;
    }

    private void OnNodeChanged(string nodeId)
    {
        if (!collected)
        {
            RefreshState();
        }
    }

    private void RefreshState()
    {
        string nodeId = GameManager.Instance?.Story?.CurrentNodeId ?? string.Empty;

        // 종은 reverse_voice_alley/shrine 단계에서 소리를 내고, shrine 단계에서만 회수할 수 있습니다.
        if (soundEmitter != null)
        {
            if (StoryNodePhase.IsPhase(nodeId, "reverse_voice_alley")
                || StoryNodePhase.IsPhase(nodeId, "shrine"))
            {
                soundEmitter.Play();
            }
            else
            {
                soundEmitter.Stop();
            }
        }

        if (interactCollider != null)
        {
            interactCollider.enabled = StoryNodePhase.IsPhase(nodeId, "shrine");
        }
    }

    public void Interact(InteractionController interactor)
    {
        if (collected || controller == null)
        {
            return;
        }

        // A rejected collect flashes red for 0.2s and plays the fail cue; collected stays false,
        // so the player can try again.
        if (!controller.TryCollect(bellId))
        {
            flashFeedback.Flash(Color.red, 0.2f);
            PlayInteractionFail(interactor);
            return;
        }

        ApplyCollectedState();

        flashFeedback.Flash(Color.green, 0.4f);

        // 회수한 종 개수(1~3)에 맞는 안내 이벤트 표시
        int count = controller.CollectedCount;
        // The count comes from the controller after this collect, so the third bell shows
        // "event.bell_3"; counts outside 1 to 3 show no event.
        if (count >= 1 && count <= 3)
        {
            StoryCanvasController.ShowEvent($"event.bell_{count}", 0f);
        }
    }

    private void ApplyCollectedState()
    {
        collected = true;
        UnbindStory();

        if (soundEmitter != null)
        {
            soundEmitter.Stop();
        }

        if (interactCollider != null)
        {
            interactCollider.enabled = false;
        }

        InteractableVisibility.SetVisible(transform, false);
    }

    private static void PlayInteractionFail(InteractionController interactor)
    {
        // Without an interactor the fail cue plays at the world origin.
        Vector3 cuePosition = interactor != null ? interactor.transform.position : Vector3.zero;
        AudioCueLibrary.Instance?.PlayOneShot("interaction_fail", cuePosition);
    }
}
