using UnityEngine;

namespace Game.Puzzle
{
    /// <summary>
    /// Plays the wrong-path lures while the reverse-voice gameplay is active and the puzzle is not
    /// cleared, and stops them otherwise.
    /// </summary>
    [DisallowMultipleComponent]
    public class ReverseVoiceLureDirector : MonoBehaviour
    {
        [SerializeField] private ReverseVoicePuzzleController voiceController;

        private bool luresPlaying;

        public void BindVoiceController(ReverseVoicePuzzleController controller)
        {
            voiceController = controller;
        }

        private void Update()
        {
            bool shouldPlay = ReverseVoiceGameplayGate.IsReverseVoiceGameplayActive() && !voiceController.IsCleared;
            if (shouldPlay != luresPlaying)
                SetLuresPlaying(shouldPlay);
        }

        // The director sits on the area root, so hiding the area silences the lures too.
        private void OnDisable()
        {
            if (luresPlaying)
                SetLuresPlaying(false);
        }

        private void SetLuresPlaying(bool play)
        {
            luresPlaying = play;
            ReverseVoiceLureEmitter[] lures = FindObjectsByType<ReverseVoiceLureEmitter>(FindObjectsSortMode.None);
            for (int i = 0; i < lures.Length; i++)
            {
                if (play)
                    lures[i].Play();
                else
                    lures[i].Stop();
            }
        }
    }
}
