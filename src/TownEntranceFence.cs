using UnityEngine;
using Game.Player;

namespace Game.World
{
    /// <summary>
    /// The way home through the entrance fence, open once bells_01 is cleared.
    /// </summary>
    public class TownEntranceFence : MonoBehaviour, IInteractable, IInteractionPrompt
    {
        [SerializeField] private BellPuzzleController controller;

        // No prompt while the fence is closed.
        public string PromptText => controller.IsCleared ? "[E] 집으로 들어간다" : string.Empty;

        public void BindController(BellPuzzleController bell)
        {
            controller = bell;
        }

        public void Interact(InteractionController interactor)
        {
            if (!controller.IsCleared)
            {
                AudioCueLibrary.Instance?.PlayOneShot("interaction_fail", transform.position);
                return;
            }

            SceneFlowManager.LoadRoomAfterTownClear();
        }
    }
}
