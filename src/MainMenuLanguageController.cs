using UnityEngine;

/// <summary>
/// The main menu has one prepared child group per language; only the current language's group
/// shows.
/// </summary>
[DisallowMultipleComponent]
public class MainMenuLanguageController : MonoBehaviour
{
    // Indexed by LocalizationManager.CurrentLanguage: 0 English, 1 Korean, 2 Japanese.
    private static readonly string[] GroupNames = { "Menu_EN", "Menu_KR", "Menu_JP" };

    private void Start()
    {
        ApplySavedLanguage();
    }

    public void ApplySavedLanguage()
    {
        int language = LocalizationManager.CurrentLanguage;
        for (int i = 0; i < GroupNames.Length; i++)
        {
            Transform group = transform.Find(GroupNames[i]);
            if (group != null) group.gameObject.SetActive(i == language);
        }
    }
}
