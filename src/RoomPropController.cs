using UnityEngine;

/// <summary>
/// 엔딩 방 소품 연출.
/// return_room/ending 노드에서만 책상을 보이고, 그 외에는 숨긴다.
/// </summary>
public class RoomPropController : MonoBehaviour
{
    [SerializeField] Vector3 deskWorldPosition = Vector3.zero;
    [SerializeField] GameObject returnRoomDesk;
    [SerializeField] float floorY;

    /// <summary>스토리 노드에 따라 엔딩 방 소품 가시성 갱신.</summary>
    public void SetVisibleForNode(string nodeId)
    {
        if (returnRoomDesk == null) { return; }

        // Matches the bare phase id or any id starting with it plus an underscore, so
        // "return_room_x" and "ending" both show the desk.
        bool show = StoryNodePhase.IsPhase(nodeId, "return_room")
                    || StoryNodePhase.IsPhase(nodeId, "ending");

        returnRoomDesk.SetActive(show);

        if (!show) { return; }
        SnapDeskToFloor();
    }

    /// <summary>
    /// 프리팹 원점이 바닥이 아닌 경우가 있어,
    /// 시각 바운딩 최하단이 floorY에 맞도록 월드 좌표를 보정한다.
    /// </summary>
    void SnapDeskToFloor()
    {
        PropVisual propVisual = returnRoomDesk.GetComponentInChildren<PropVisual>();
        if (propVisual == null)
        {
            // Without a PropVisual there are no visual bounds, so the desk uses the configured
            // position as is.
            returnRoomDesk.transform.position = deskWorldPosition;
            return;
        }

        Bounds bounds = propVisual.GetVisualBounds();
        var pos = deskWorldPosition;
        // Shifts the target position by the gap between the visual bottom and the transform
        // origin. Example: floorY 0, origin 1, bounds min 0.4 gives y = 0 - (0.4 - 1) = 0.6.
        pos.y = floorY - (bounds.min.y - returnRoomDesk.transform.position.y);
        returnRoomDesk.transform.position = pos;
    }
}
