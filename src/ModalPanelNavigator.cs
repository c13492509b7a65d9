using UnityEngine;

/// <summary>
/// Main menu panels: the settings panel shows alone, with the base panels hidden behind it.
/// </summary>
[DisallowMultipleComponent]
public class ModalPanelNavigator : MonoBehaviour
{
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private GameObject[] basePanels;

    public void ShowSettings()
    {
        SetSettingsVisible(true);
    }

    public void ShowBasePanels()
    {
        SetSettingsVisible(false);
    }

    private void SetSettingsVisible(bool visible)
    {
        settingsPanel.SetActive(visible);
        foreach (GameObject panel in basePanels)
        {
            panel.SetActive(!visible);
        }
    }
}
