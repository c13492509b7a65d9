using UnityEngine;
using UnityEngine.Events;
using Game.Player;

/// <summary>
/// The scene's generic "[E]" object: shows its prompt and invokes onInteract, e.g. the room door
/// and the notebook.
/// </summary>
[DisallowMultipleComponent]
public class TownInteractable : MonoBehaviour, IInteractable, IInteractionPrompt
{
    [SerializeField] private string prompt = "[E] 조사하기";
    [SerializeField] private UnityEvent onInteract = new UnityEvent();

    public string PromptText => prompt;

    public void Interact(InteractionController interactor)
    {
        onInteract.Invoke();
    }
}
