using UnityEngine;

/// <summary>
/// WakeUp 방의 문 오브젝트에 부착합니다.
/// 문 클릭 시 fade로 TownScene으로 이동합니다.
/// </summary>
[DisallowMultipleComponent]
public class RoomDoorController : MonoBehaviour
{
    [Header("Door Transition Audio")]
    [Tooltip("직접 연결하면 Cue 등록 여부와 무관하게 이 AudioClip을 문 열림 소리로 사용합니다.")]
    [SerializeField] private AudioClip doorOpenClip;
    [Tooltip("직접 Clip이 비어 있을 때 AudioCueLibrary에서 찾을 Cue ID입니다.")]
    [SerializeField] private string doorOpenCueId = "door_open";
    [Tooltip("문 열림 소리가 끝난 뒤 Town을 로드하기 전 남길 짧은 공백입니다.")]
    [SerializeField, Min(0f)] private float doorOpenToTownGap = 0.14f;
    [SerializeField, Range(0f, 1f)] private float doorOpenVolume = 1f;

    private bool exiting;
    private bool storyAdvanced;

    // 인스펙터/UnityEvent에서 호출 가능
    public void ExitToTown()
    {
        // Repeated clicks are ignored once a transition has begun.
        if (exiting) return;

        // 스토리 첫 선택 전에는 진행하지 않습니다.
        // WakeUp Intro 노드일 때만 진행합니다.
        var player = GameManager.Instance?.StoryPlayer;
        // Without a story the gate is skipped and the door always works. With one, the player must
        // be on the intro node and the advance must be accepted first; once accepted, a retry after
        // a refused transition skips the gate.
        if (player?.Story != null && !storyAdvanced)
        {
            if (player.Story.CurrentNodeId != "wake_up_intro")
                return;

            // StartExploring 허용을 단일 진입점(RequestAdvanceFromInteraction)으로 통일
            if (!player.RequestAdvanceFromInteraction())
                return;
            storyAdvanced = true;
        }

        AudioClip doorClip = ResolveDoorOpenClip(out float doorVolume);
        SceneTransitionController transition = SceneTransitionController.GetOrCreate();
        if (transition == null)
        {
            Debug.LogError($"[{nameof(RoomDoorController)}] SceneTransitionController could not be created.", this);
            return;
        }

        // exiting becomes true only when the transition actually starts, so a refused request
        // leaves the door clickable for a later retry.
        exiting = transition.BeginTownDoorTransition(doorClip, doorVolume, doorOpenToTownGap);
        if (!exiting)
            Debug.LogWarning($"[{nameof(RoomDoorController)}] A scene transition is already in progress.", this);
    }

    private AudioClip ResolveDoorOpenClip(out float volume)
    {
        // Direct-clip volume is door volume times SFX volume, e.g. 0.5 × 0.8 = 0.4. A cue clip
        // overrides this with the library's own computation.
        volume = Mathf.Clamp01(doorOpenVolume) * Mathf.Clamp01(GameAudioSettings.GetSfxVolume());
        if (doorOpenClip != null)
            return doorOpenClip;

        AudioCueLibrary library = AudioCueLibrary.Instance;
        // With no library or a blank ID, a null clip is handed to the transition.
        if (library == null || string.IsNullOrWhiteSpace(doorOpenCueId))
            return null;

        AudioClip cueClip = library.GetClip(doorOpenCueId);
        if (cueClip != null)
            volume = library.ComputeSfxVolume(doorOpenCueId, doorOpenVolume);
        return cueClip;
    }
}
