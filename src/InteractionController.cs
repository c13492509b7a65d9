using UnityEngine;
using UnityEngine.InputSystem;
using Game.Player;

/// <summary>
/// On the player: finds the interactable in front of the main camera, shows its prompt and uses it
/// on the "Gameplay" map's Interact action.
/// </summary>
[DisallowMultipleComponent]
public class InteractionController : MonoBehaviour
{
    private const string DefaultPrompt = "[E] 조사하기";

    [SerializeField] private float maxDistance = 3f;
    [SerializeField] private TownPlayerController playerController;

    private InputAction interactAction;

    private void Awake()
    {
        if (playerController == null) playerController = GetComponent<TownPlayerController>();
    }

    private void Start()
    {
        PlayerInput playerInput = GetComponent<PlayerInput>();
        InputActionMap map = playerInput != null && playerInput.actions != null
            ? playerInput.actions.FindActionMap("Gameplay", false)
            : null;
        interactAction = map?.FindAction("Interact", false);
        if (interactAction == null)
        {
            Debug.LogWarning("[InteractionController] No Gameplay/Interact action on the player.", this);
            return;
        }

        interactAction.performed += HandleInteract;
    }

    private void OnDestroy()
    {
        if (interactAction != null) interactAction.performed -= HandleInteract;
    }

    private void Update()
    {
        IInteractable target = FindTarget();
        if (target == null)
        {
            TownUIController.SetInteractionPrompt(string.Empty);
            return;
        }

        TownUIController.SetInteractionPrompt(target is IInteractionPrompt prompt ? prompt.PromptText : DefaultPrompt);
    }

    private void HandleInteract(InputAction.CallbackContext context)
    {
        if (InputLock.IsLocked || (playerController != null && playerController.ControlsLocked)) return;

        FindTarget()?.Interact(this);
    }

    private IInteractable FindTarget()
    {
        Camera view = Camera.main;
        if (view == null) return null;

        // Triggers count: the prepared ending chair is a trigger box.
        Ray ray = new Ray(view.transform.position, view.transform.forward);
        if (!Physics.Raycast(ray, out RaycastHit hit, maxDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide))
        {
            return null;
        }

        // A bell's box is its BellInteract child, so the parents are searched too.
        return hit.collider.GetComponentInParent<IInteractable>();
    }
}
