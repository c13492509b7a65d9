using UnityEngine;

/// <summary>
/// 씬이 시작될 때 플레이어를 타운 기준의 _LOC_PlayerStart로 보낸다.
///
/// 이 위치를 최종 조정하고 싶으면 Inspector에서 spawnPoint를 직접 지정하거나,
/// 씬 안의 다른 시작 위치 이름을 autoFindObjectName에 넣으면 된다.
/// </summary>
[DisallowMultipleComponent]
public class TownPlayerSpawn : MonoBehaviour
{
    [SerializeField] private string autoFindObjectName = "_LOC_PlayerStart";
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private bool copyRotation = true;
    [SerializeField] private float verticalOffset = 0.05f;

    private void Awake()
    {
        // An Inspector-assigned spawnPoint always takes priority, and the name lookup runs only
        // when none is set.
        if (spawnPoint == null && !string.IsNullOrWhiteSpace(autoFindObjectName))
        {
            GameObject namedTarget = GameObject.Find(autoFindObjectName);
            if (namedTarget != null)
            {
                spawnPoint = namedTarget.transform;
            }
        }

        // With no spawn point found, the player is left where it is.
        if (spawnPoint == null)
        {
            return;
        }

        // Disabling the CharacterController before moving the transform keeps it from overriding
        // the new position with its own cached one.
        CharacterController controller = GetComponent<CharacterController>();
        if (controller != null)
        {
            controller.enabled = false;
        }

        Vector3 targetPosition = spawnPoint.position;
        // The small lift, 0.05 by default, keeps the player from starting inside the floor.
        targetPosition.y += verticalOffset;
        transform.SetPositionAndRotation(targetPosition, copyRotation ? spawnPoint.rotation : transform.rotation);

        if (controller != null)
        {
            controller.enabled = true;
        }
    }
}
