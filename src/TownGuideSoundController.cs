/*
 * Finds the booth by name at Start and hangs a new SoundEmitter under it with the phone cue. Each
 * Update then checks whether the current node is in the follow_sound phase, and starts or stops
 * that loop only when the answer changes. A missing booth disables the component.
 */
using UnityEngine;

namespace Game.Audio
{
    /// <summary>
    /// During follow_sound the phone rings in a loop at the phone booth for the player to follow;
    /// in any other phase it is silent.
    /// </summary>
    [DisallowMultipleComponent]
    public class TownGuideSoundController : MonoBehaviour
    {
        private const string BoothName = "Phone Booth 1 custom 1 (1)";
        private const string GuideCueId = "phone_ring";

        private SoundEmitter guide;
        /// <summary>
        /// The state last applied. It starts false, so nothing is called until follow_sound first
        /// begins.
        /// </summary>
        private bool playing;

        private void Start()
        {
            GameObject booth = GameObject.Find(BoothName);
            if (booth == null)
            {
                Debug.LogWarning($"[TownGuideSoundController] {BoothName} not found — guide sound skipped.");
                // This stops Update, which would otherwise use the null emitter.
                enabled = false;
                return;
            }

            GameObject guideObject = new GameObject("GuideSound");
            guideObject.transform.SetParent(booth.transform, false);
            guide = guideObject.AddComponent<SoundEmitter>();
            guide.SetCue(GuideCueId);
        }

        private void Update()
        {
            bool shouldPlay = StoryNodePhase.IsPhase(GameManager.Instance?.Story?.CurrentNodeId, "follow_sound");
            if (shouldPlay == playing)
                return;

            playing = shouldPlay;
            if (playing)
                guide.Play();
            else
                guide.Stop();
        }
    }
}
