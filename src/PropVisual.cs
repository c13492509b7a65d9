using UnityEngine;

/// <summary>
/// Marks a prop's visual part; its renderers' bounds place the prop on the floor.
/// </summary>
[DisallowMultipleComponent]
public class PropVisual : MonoBehaviour
{
    public Bounds GetVisualBounds()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0) return new Bounds(transform.position, Vector3.zero);

        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }

        return bounds;
    }
}
