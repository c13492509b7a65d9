/// <summary>
/// Picks the text for the current language from ko/en/ja fields.
/// </summary>
public static class StoryTextUtility
{
    public static string Resolve(string ko, string en, string ja, string fallback)
    {
        string text = LocalizationManager.CurrentLanguage switch
        {
            LocalizationManager.EnglishLanguage => en,
            LocalizationManager.JapaneseLanguage => ja,
            _ => ko
        };
        return string.IsNullOrWhiteSpace(text) ? fallback : text;
    }
}
