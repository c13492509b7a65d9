using UnityEngine;

namespace Game.World
{
    /// <summary>
    /// The bells hung on the shimenawa: child i is shown once i + 1 bells are collected.
    /// </summary>
    public class ShimenawaBellDisplay : MonoBehaviour
    {
        [SerializeField] private BellPuzzleController controller;

        public void BindController(BellPuzzleController bell)
        {
            if (controller != null)
                controller.OnCollectionChanged -= Refresh;

            controller = bell;
            controller.OnCollectionChanged += Refresh;
            Refresh();
        }

        private void OnDestroy()
        {
            if (controller != null)
                controller.OnCollectionChanged -= Refresh;
        }

        private void Refresh()
        {
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.SetActive(i < controller.CollectedCount);
        }
    }
}
