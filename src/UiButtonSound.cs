/// <summary>
/// Plays the ui_click cue through the shared cue library, doing nothing when no library instance
/// exists.
/// </summary>
public static class UiButtonSound
{
    public static void Play()
    {
        AudioCueLibrary.Instance?.PlayUiOneShot("ui_click");
    }
}
