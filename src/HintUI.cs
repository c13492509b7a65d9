using UnityEngine;

/// <summary>
/// The old IMGUI hint overlay. Hints are shown on the story canvas now, so TownUIController turns
/// every HintUI off and it draws nothing.
/// </summary>
public class HintUI : MonoBehaviour
{
    private bool legacyOnGuiVisible = true;

    public void SetLegacyOnGuiVisible(bool visible)
    {
        legacyOnGuiVisible = visible;
    }
}
