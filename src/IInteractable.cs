/// <summary>
/// Something the player can use with the interact action while looking at it.
/// </summary>
public interface IInteractable
{
    void Interact(InteractionController interactor);
}
