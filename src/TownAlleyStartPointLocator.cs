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
            foreach (Transform candidate in root.GetComponentsInChildren<Transform>(true))
            {
                if (candidate.name == "AlleyStartPoint")
                {
                    return candidate;
                }
            }
        }

        return null;
    }
}
