/// <summary>
/// What ReverseVoicePuzzleController.SubmitDirection made of a direction.
/// </summary>
public enum ReverseVoiceResult
{
    Success,
    Inactive,
    AlreadyCleared,
    WrongDirection
}
