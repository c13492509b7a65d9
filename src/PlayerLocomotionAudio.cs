/*
 * Plays footstep cues from a child AudioSource while the player moves on the ground in
 * Game_TownPuzzle. Each Update checks the scene, the input locks, an open memo and the grounded
 * horizontal speed, and any failed check ends movement. While the player is moving, the first step
 * plays at once and a change of cue plays immediately. Otherwise a countdown replays the cue every
 * interval, where the interval is stride divided by speed, clamped to the configured range.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Footsteps for Game_TownPuzzle. Step interval scales with speed relative to a fixed stride distance
/// (same floor velocity uses the same step interval; jog/run faster).
/// Run uses a sprint InputAction on playerInput.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(TownPlayerController))]
public class PlayerLocomotionAudio : MonoBehaviour
{
    [SerializeField] private TownPlayerController playerController;
    [SerializeField] private PlayerInput playerInput;
    [SerializeField] private Transform footstepAnchor;
    [SerializeField] private string sprintActionName = "Sprint";
    [SerializeField, Min(0.3f)] private float walkStrideMeters = 1.85f;
    [SerializeField, Min(0.3f)] private float runStrideMeters = 5.8f;
    [SerializeField, Min(0.05f)] private float minStepInterval = 0.12f;
    [SerializeField, Min(0.1f)] private float maxStepInterval = 1f;

    private const string WalkCueId = "footstep_walk";

    // Used while the story is in the reverse_voice_alley phase.
    private const string RainWalkCueId = "footstep_rain_2";

    private const string RunCueId = "footstep_run";

    CharacterController characterController;
    InputAction sprintAction;
    AudioSource stepSource;
    string activeCueId = string.Empty;
    float stepTimer;
    bool wasMoving;

    void Awake()
    {
        // Unassigned fields fall back to sibling components. The CharacterController is always
        // looked up here, and if it is missing, IsGroundedMoving returns false and no steps play.
        if (playerController == null)
            playerController = GetComponent<TownPlayerController>();

        characterController = GetComponent<CharacterController>();
        if (playerInput == null)
            playerInput = GetComponent<PlayerInput>();

        EnsureStepSource();
    }

    void Start()
    {
        // The sprint action is looked up once. Without a PlayerInput, an actions asset, the
        // Gameplay map or the named action, IsSprinting returns false.
        ResolveSprintAction();
    }

    void Update()
    {
        if (!IsActiveInTown())
        {
            EndMovement();
            return;
        }

        if (InputLock.IsLocked || playerController == null || playerController.ControlsLocked)
        {
            EndMovement();
            return;
        }

        if (TownUIController.Instance != null && IsMemoOpen())
        {
            EndMovement();
            return;
        }

        if (!IsGroundedMoving(out var horizontalSpeed))
        {
            EndMovement();
            return;
        }

        bool sprinting = IsSprinting();
        string cueId = sprinting ? RunCueId : ResolveWalkCueId();
        float interval = ResolveStepInterval(sprinting, horizontalSpeed);

        // Movement just began, so the step plays now instead of after a full interval.
        if (!wasMoving)
        {
            PlayStep(cueId);
            stepTimer = interval;
            wasMoving = true;
            return;
        }

        // Switching cue while moving, for example on starting to sprint, restarts the cadence with
        // the new cue.
        if (activeCueId != cueId)
        {
            PlayStep(cueId);
            stepTimer = interval;
            return;
        }

        // The interval computed this frame is only used when the timer resets, so a speed change
        // takes effect from the next step.
        stepTimer -= Time.deltaTime;
        if (stepTimer > 0f)
            return;

        stepTimer = interval;
        PlayStep(cueId);
    }

    public void CancelFootsteps()
    {
        StopStepSource();
        stepTimer = 0f;
        wasMoving = false;
        activeCueId = string.Empty;
    }

    float ResolveStepInterval(bool sprinting, float horizontalSpeed)
    {
        float stride = sprinting ? runStrideMeters : walkStrideMeters;
        // Walking at 3.7 m/s gives 1.85 / 3.7 = 0.5 s per step, and sprinting at 11.6 m/s gives
        // 5.8 / 11.6 = 0.5 s. The 0.15 floor keeps the divisor above zero.
        float interval = stride / Mathf.Max(horizontalSpeed, 0.15f);
        return Mathf.Clamp(interval, minStepInterval, maxStepInterval);
    }

    static bool IsActiveInTown()
    {
        return SceneManager.GetActiveScene().name == "Game_TownPuzzle";
    }

    static bool IsMemoOpen()
    {
        return StoryCanvasController.Active != null && StoryCanvasController.Active.IsMemoOpen;
    }

    bool IsGroundedMoving(out float horizontalSpeed)
    {
        horizontalSpeed = 0f;
        if (characterController == null || !characterController.isGrounded)
            return false;

        var velocity = characterController.velocity;
        horizontalSpeed = new Vector3(velocity.x, 0f, velocity.z).magnitude;
        // Vertical velocity is ignored, and a speed of 0.15 or less counts as standing still.
        return horizontalSpeed > 0.15f;
    }

    bool IsSprinting()
    {
        return sprintAction != null && sprintAction.IsPressed();
    }

    void EndMovement()
    {
        // Already idle: only the timer and the cue id are cleared, and the source is not stopped.
        if (!wasMoving)
        {
            stepTimer = 0f;
            activeCueId = string.Empty;
            return;
        }

        StopStepSource();
        stepTimer = 0f;
        wasMoving = false;
        activeCueId = string.Empty;
    }

    void EnsureStepSource()
    {
        if (stepSource != null)
            return;

        if (footstepAnchor == null)
        {
            // An existing FootstepAnchor and StepSource child are reused, so running this setup
            // again does not create duplicates.
            var existing = transform.Find("FootstepAnchor");
            if (existing == null)
            {
                existing = new GameObject("FootstepAnchor").transform;
                existing.SetParent(transform, false);
                existing.localPosition = new Vector3(0f, 0.05f, 0f);
            }

            footstepAnchor = existing;
        }

        var sourceHolder = footstepAnchor.Find("StepSource");
        if (sourceHolder == null)
        {
            sourceHolder = new GameObject("StepSource").transform;
            sourceHolder.SetParent(footstepAnchor, false);
        }

        stepSource = sourceHolder.GetComponent<AudioSource>();
        if (stepSource == null)
            stepSource = sourceHolder.gameObject.AddComponent<AudioSource>();

        stepSource.playOnAwake = false;
        stepSource.loop = false;
        stepSource.rolloffMode = AudioRolloffMode.Logarithmic;
        // Logarithmic rolloff starts at 1 m, and attenuation ends at 18 m.
        stepSource.minDistance = 1f;
        stepSource.maxDistance = 18f;
    }

    void StopStepSource()
    {
        if (stepSource != null)
            stepSource.Stop();
    }

    void PlayStep(string cueId)
    {
        var library = AudioCueLibrary.Instance;
        if (library == null || stepSource == null)
            return;

        // activeCueId changes only after a clip was found and started. If the clip is missing,
        // Update sees a cue mismatch and calls PlayStep again on the next frame.
        StopStepSource();
        library.ApplyCueToSource(stepSource, cueId, false);
        if (stepSource.clip == null)
            return;

        stepSource.Play();
        activeCueId = cueId;
    }

    string ResolveWalkCueId()
    {
        // Rain footsteps are used while the current story node belongs to the reverse_voice_alley
        // phase.
        if (StoryNodePhase.IsPhase(GameManager.Instance?.Story?.CurrentNodeId ?? string.Empty, "reverse_voice_alley"))
            return RainWalkCueId;
        return WalkCueId;
    }

    void ResolveSprintAction()
    {
        var asset = playerInput != null ? playerInput.actions : null;
        if (asset == null)
            return;

        var gameplay = asset.FindActionMap("Gameplay", throwIfNotFound: false);
        sprintAction = gameplay?.FindAction(sprintActionName, throwIfNotFound: false);
    }
}
