using UnityEngine;

/// <summary>
/// 카세트 재생 시 플레이어 등 뒤쪽에 풋스텝 사운드 발생기를 생성하고,
/// 요청 시 사운드를 중단하고 생성물을 삭제합니다.
/// </summary>
public class CassettePlayer : MonoBehaviour
{
    [SerializeField] private string cueId = "ending_cassette";
    [SerializeField] private string playCueId = "cassette_play";
    [SerializeField] private float rearDistance = 1.5f;

    [SerializeField] private Transform player; // 인스펙터에 직접 할당하거나 Player 태그로 찾음
    private GameObject rearSourceObject;

    private void Awake()
    {
        // 인스펙터에서 할당되지 않은 경우 Player 태그/이름으로 탐색
        if (player == null)
        {
            GameObject p = GameObject.FindWithTag("Player");
            // The tag lookup is preferred; the name lookup finds an untagged active object called
            // Player.
            if (p == null) p = GameObject.Find("Player");
            if (p != null) player = p.transform;
        }
    }

    /// <summary>
    /// 플레이어 뒤쪽 rearDistance 위치에 RearFootstepSource를 생성하고 cueId 사운드를 출력.
    /// </summary>
    public void PlayRearFootstep()
    {
        if (player == null) return;

        var library = AudioCueLibrary.Instance;
        // Without a library or cue, nothing plays, including the start cue.
        if (library == null || string.IsNullOrEmpty(cueId)) return;

        if (!string.IsNullOrEmpty(playCueId))
        {
            // The start cue plays even if the footstep clip turns out to be missing below.
            library.PlayOneShot(playCueId, player.position);
        }

        if (library.GetClip(cueId) == null)
        {
            Debug.LogWarning($"[CassettePlayer] Missing clip for cue: {cueId}");
            return;
        }

        // 기존 발생기 방어 (중복 생성 방지)
        if (rearSourceObject != null)
        {
            // Any earlier source is destroyed so repeated plays never stack footsteps.
            Destroy(rearSourceObject);
        }

        rearSourceObject = new GameObject("RearFootstepSource");
        Vector3 forwardDir = player.forward;
        forwardDir.y = 0f;
        // Looking straight up or down leaves almost no flat forward vector, so world forward is
        // used instead.
        if (forwardDir.sqrMagnitude < 0.01f) forwardDir = Vector3.forward;
        forwardDir.Normalize();

        // 플레이어 등 뒤쪽
        rearSourceObject.transform.position = player.position - (forwardDir * rearDistance);

        // Full volume within 1 unit, fading logarithmically to 15 units.
        AudioSource source = rearSourceObject.AddComponent<AudioSource>();
        source.minDistance = 1.0f;
        source.maxDistance = 15f;
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.playOnAwake = false;

        // The last argument is passed as true; the source then carries the cue until stopped.
        library.ApplyCueToSource(source, cueId, true);
    }

    /// <summary>
    /// 사운드 중단 및 발생기 즉시 파괴.
    /// </summary>
    public void StopRearFootstep()
    {
        if (rearSourceObject == null) return;

        Destroy(rearSourceObject);
        rearSourceObject = null;
    }
}
