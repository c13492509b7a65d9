namespace Game.Player
{
    /// <summary>
    /// The prompt an interactable shows while the player looks at it; empty shows none.
    /// </summary>
    public interface IInteractionPrompt
    {
        string PromptText { get; }
    }
}
