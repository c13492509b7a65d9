/*
 * Each frame, turns the collider off while the required puzzle id is cleared and back on
 * otherwise, so clearing the id in the registry closes the block again.
 */
using UnityEngine;

/// <summary>
/// Disables its collider while a required puzzle is cleared.
/// </summary>
public class PuzzleBlocker : MonoBehaviour
{
    [SerializeField] private string requiredPuzzleId = "rhythm_01";
    [SerializeField] private Collider blockingCollider;

    private void Awake()
    {
        if (blockingCollider == null)
            blockingCollider = GetComponent<Collider>();
    }

    private void Update()
    {
        if (blockingCollider == null) return;

        // With no GameManager, the puzzle counts as not cleared and the collider stays on.
        bool cleared = GameManager.Instance != null &&
                       GameManager.Instance.Puzzles.IsCleared(requiredPuzzleId);

        blockingCollider.enabled = !cleared;
    }
}
