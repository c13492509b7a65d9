using UnityEngine;

/// <summary>
/// Shows or hides an interactable without deactivating it, so its scripts keep running.
/// </summary>
public static class InteractableVisibility
{
    public static void SetVisible(Transform root, bool visible)
    {
        foreach (Renderer target in root.GetComponentsInChildren<Renderer>(true))
        {
            target.enabled = visible;
        }

        foreach (Collider target in root.GetComponentsInChildren<Collider>(true))
        {
            target.enabled = visible;
        }
    }
}
