using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Briefly tints the object's renderers, e.g. red for a refused bell and green for a taken one.
/// </summary>
[DisallowMultipleComponent]
public class InteractableFlashFeedback : MonoBehaviour
{
    private readonly List<Material> tinted = new List<Material>();
    private readonly List<Color> originalColors = new List<Color>();
    private Coroutine flashRoutine;

    public void Flash(Color color, float seconds)
    {
        // A new flash first restores the colours of the one it cuts short.
        if (flashRoutine != null) StopCoroutine(flashRoutine);
        Restore();
        flashRoutine = StartCoroutine(FlashRoutine(color, seconds));
    }

    private IEnumerator FlashRoutine(Color color, float seconds)
    {
        foreach (Renderer target in GetComponentsInChildren<Renderer>())
        {
            foreach (Material material in target.materials)
            {
                tinted.Add(material);
                originalColors.Add(material.color);
                material.color = color;
            }
        }

        yield return new WaitForSeconds(seconds);
        Restore();
        flashRoutine = null;
    }

    private void Restore()
    {
        for (int i = 0; i < tinted.Count; i++)
        {
            tinted[i].color = originalColors[i];
        }

        tinted.Clear();
        originalColors.Clear();
    }
}
