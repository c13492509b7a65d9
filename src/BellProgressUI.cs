using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// Collected/total bells in the top-right corner until bells_01 is cleared.
    /// </summary>
    public class BellProgressUI : MonoBehaviour
    {
        [SerializeField] private BellPuzzleController controller;

        public void BindController(BellPuzzleController bell)
        {
            controller = bell;
        }

        private void OnGUI()
        {
            if (controller.IsCleared)
                return;

            GUI.Label(new Rect(Screen.width - 120f, 20f, 100f, 30f),
                $"{controller.CollectedCount}/{controller.TotalCount}");
        }
    }
}
