using UnityEngine;

namespace Game.World
{
    /// <summary>
    /// Advances the story when the player walks in during its stage. A checkpoint stage waits
    /// until the current node's required puzzle is cleared.
    /// </summary>
    public class StoryTrigger : MonoBehaviour
    {
        [SerializeField] private string stageNodeId;
        [SerializeField] private bool requireBeforeCleared;

        public void ConfigureStageGate(string nodeId, bool requireBeforeCleared)
        {
            stageNodeId = nodeId;
            this.requireBeforeCleared = requireBeforeCleared;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
                return;

            StoryPlayer player = GameManager.Instance?.StoryPlayer;
            StoryManager story = player?.Story;
            if (story == null || !StoryNodePhase.IsPhase(story.CurrentNodeId, stageNodeId))
                return;

            if (!requireBeforeCleared)
            {
                player.RequestAdvanceFromTrigger();
                return;
            }

            if (GameManager.Instance.Puzzles.IsCleared(story.CurrentNode.requirePuzzle))
                player.RequestAdvanceFromCheckpoint();
        }
    }
}
