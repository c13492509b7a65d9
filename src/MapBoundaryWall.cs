using UnityEngine;

/// <summary>
/// 맵 바깥으로 나가지 못하도록 막는 보이지 않는 경계 벽입니다.
/// BoxCollider + Collider(Is Trigger OFF) 조합으로 플레이어와 AI 모두 차단.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(BoxCollider))]
public class MapBoundaryWall : MonoBehaviour
{
    /// <summary>
    /// Runs when the component is added or reset in the editor, so the wall starts out solid rather
    /// than a trigger.
    /// </summary>
    void Reset()
    {
        var box = GetComponent<BoxCollider>();
        if (box == null) return;
        box.isTrigger = false;
    }
}
