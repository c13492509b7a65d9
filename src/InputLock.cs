/// <summary>
/// Global gameplay input lock: a view of the story player's ending and presentation lock.
/// </summary>
public static class InputLock
{
    public static bool IsLocked => GameManager.Instance?.StoryPlayer?.IsInputLocked ?? false;
}
