using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Finds the alley's reset point. Walks every root of the active scene, so inactive objects are
/// found too, unlike GameObject.Find.
/// </summary>
public static class TownAlleyStartPointLocator
{
    public static Transform Find()
    {
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            Transform found = FindInChildren(root.transform, "AlleyStartPoint");
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    private static Transform FindInChildren(Transform parent, string objectName)
    {
        if (parent.name == objectName)
        {
            return parent;
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform found = FindInChildren(parent.GetChild(i), objectName);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
