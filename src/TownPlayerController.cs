/*
 * Reads the player's Gameplay actions each frame to turn the body, tilt the camera pivot, and move
 * the CharacterController at walk or sprint speed with gravity. Awake falls back to the child
 * Camera as the pivot, and Start looks up the actions, any of which may stay null and then read as
 * zero. Nothing moves while ControlsLocked or the global InputLock is set.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// First-person walking from the "Gameplay" map's Move, Look and Sprint actions of the
/// PlayerInput on this object.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(CharacterController))]
public class TownPlayerController : MonoBehaviour
{
    [SerializeField] private float walkSpeed = 3.7f;
    [SerializeField] private float sprintSpeed = 7f;
    [SerializeField] private float gravity = -9.81f;
    [SerializeField] private float lookSensitivity = 0.15f;
    [SerializeField] private Transform cameraPivot;

    private CharacterController characterController;
    private InputAction moveAction;
    private InputAction lookAction;
    private InputAction sprintAction;
    private float pitch;
    private float verticalSpeed;

    public bool ControlsLocked { get; private set; }

    public float LookSensitivity
    {
        get => lookSensitivity;
        set => lookSensitivity = value;
    }

    public void SetControlsLocked(bool locked)
    {
        ControlsLocked = locked;
    }

    private void Awake()
    {
        characterController = GetComponent<CharacterController>();
        if (cameraPivot == null)
        {
            Camera view = GetComponentInChildren<Camera>();
            if (view != null) cameraPivot = view.transform;
        }
    }

    private void Start()
    {
        PlayerInput playerInput = GetComponent<PlayerInput>();
        InputActionMap map = playerInput != null && playerInput.actions != null
            ? playerInput.actions.FindActionMap("Gameplay", false)
            : null;
        // Without the map all three actions stay null. Update then reads zero input but still
        // applies gravity.
        if (map == null)
        {
            Debug.LogWarning("[TownPlayerController] No PlayerInput with a Gameplay map on the player.", this);
            return;
        }

        moveAction = map.FindAction("Move", false);
        lookAction = map.FindAction("Look", false);
        sprintAction = map.FindAction("Sprint", false);
    }

    private void Update()
    {
        // Returning here also skips gravity and Move, so a locked player stays where it is, even
        // in the air.
        if (ControlsLocked || InputLock.IsLocked) return;

        // Look is a per-frame mouse delta, so it is not scaled by deltaTime.
        Vector2 look = lookAction != null ? lookAction.ReadValue<Vector2>() : Vector2.zero;
        transform.Rotate(0f, look.x * lookSensitivity, 0f);
        if (cameraPivot != null)
        {
            // Pitch is kept in its own field and clamped to ±80°. For example, a look.y of 10 at
            // sensitivity 0.15 lowers pitch by 1.5°, tilting the camera up.
            pitch = Mathf.Clamp(pitch - look.y * lookSensitivity, -80f, 80f);
            cameraPivot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        }

        Vector2 input = moveAction != null ? moveAction.ReadValue<Vector2>() : Vector2.zero;
        float speed = sprintAction != null && sprintAction.IsPressed() ? sprintSpeed : walkSpeed;
        Vector3 motion = (transform.right * input.x + transform.forward * input.y) * speed;
        // A small downward speed while grounded keeps the controller on slopes and steps.
        verticalSpeed = characterController.isGrounded ? -1f : verticalSpeed + gravity * Time.deltaTime;
        motion.y = verticalSpeed;
        characterController.Move(motion * Time.deltaTime);
    }
}
