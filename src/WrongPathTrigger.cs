using System.Collections;
using UnityEngine;

/// <summary>
/// 오답 구간 진입 시 플레이어를 시작 지점으로 되돌림. Trigger Collider 필요.
/// 안내는 방출원 객체 동상 근처의 길 찾는 소리로 대신한다.
/// </summary>
[RequireComponent(typeof(Collider))]
public class WrongPathTrigger : MonoBehaviour
{
    public Transform resetPoint;
    public ReverseVoicePuzzleController voiceController;
    public float warningDuration = 2f;

    private bool _busy;

    public void BindResetPoint(Transform point)
    {
        // Null is ignored so a reference set in the Inspector is kept.
        if (point != null) resetPoint = point;
    }

    public void BindVoiceController(ReverseVoicePuzzleController controller)
    {
        if (controller != null) voiceController = controller;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        // _busy blocks a second warning while one is pending.
        if (_busy || voiceController == null) return;

        if (voiceController.TryTrigger())
            StartCoroutine(WarnAndReset(other.transform));
    }

    private IEnumerator WarnAndReset(Transform player)
    {
        _busy = true;
        yield return new WaitForSeconds(warningDuration);

        if (resetPoint != null)
            player.position = resetPoint.position;

        // The puzzle resets even when no reset point is set.
        voiceController.ResetPuzzle();
        _busy = false;
    }
}
