/*
 * Holds one alpha value that the FadeOut and FadeIn enumerators move toward 1 or 0. OnGUI paints a
 * screen-sized black quad at that alpha. Callers run the enumerators themselves as coroutines.
 */
using System.Collections;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// Full-screen black drawn over the game in OnGUI. Fades run in unscaled time so a paused game
    /// still fades.
    /// </summary>
    [DisallowMultipleComponent]
    public class FadeOverlay : MonoBehaviour
    {
        private float alpha;

        public IEnumerator FadeOut(float duration)
        {
            return FadeTo(1f, duration);
        }

        public IEnumerator FadeIn(float duration)
        {
            return FadeTo(0f, duration);
        }

        private IEnumerator FadeTo(float target, float duration)
        {
            // Starts from the current alpha, so fading out from 0.5 over 2 s still takes the full
            // 2 s.
            float start = alpha;
            // A duration of 0 or less skips the loop and sets the target at once.
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.unscaledDeltaTime)
            {
                alpha = Mathf.Lerp(start, target, elapsed / duration);
                yield return null;
            }

            alpha = target;
        }

        private void OnGUI()
        {
            if (alpha <= 0f) return;

            GUI.color = new Color(0f, 0f, 0f, alpha);
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = Color.white;
        }
    }
}
