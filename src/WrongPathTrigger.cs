/*
 * Sends a player who enters this trigger volume back to a reset point. Entry asks the voice
 * controller to fire, and only if TryTrigger returns true does a coroutine wait, fade out, move
 * the player, reset the puzzle and fade back in. The _busy flag, shared by the callback and the
 * coroutine, blocks a second reset while one is running.
 */
using System.Collections;
using UnityEngine;
using Game.UI;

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
    public FadeOverlay fadeOverlay;

    private bool _busy;

    public void BindResetPoint(Transform point)
    {
        if (point != null) resetPoint = point;
    }

    public void BindFadeOverlay(FadeOverlay overlay)
    {
        if (overlay != null) fadeOverlay = overlay;
    }

    public void BindVoiceController(ReverseVoicePuzzleController controller)
    {
        if (controller != null) voiceController = controller;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        // A missing voice controller disables the trigger entirely, since the coroutine needs it
        // for ResetPuzzle.
        if (_busy || voiceController == null) return;

        if (voiceController.TryTrigger())
            StartCoroutine(WarnAndReset(other.transform));
    }

    private IEnumerator WarnAndReset(Transform player)
    {
        _busy = true;
        yield return new WaitForSeconds(warningDuration);

        if (fadeOverlay != null) yield return fadeOverlay.FadeOut(0.4f);
        // With no reset point bound, the player stays where they are, but the puzzle is still
        // reset.
        if (resetPoint != null)
            player.position = resetPoint.position;

        voiceController.ResetPuzzle();
        if (fadeOverlay != null) yield return fadeOverlay.FadeIn(0.4f);
        _busy = false;
    }
}
