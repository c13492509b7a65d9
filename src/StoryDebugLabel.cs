using UnityEngine;

/// <summary>
/// 더는 쓰이지 않는 스토리/엔딩 디버그 오버레이. 씬에 붙어 있어도 선언만 유지해 역/직렬화 참조를 끊지 않는다.
/// </summary>
public class StoryDebugLabel : MonoBehaviour
{
    /// <summary>
    /// Turns itself off at once, so the component stays serialized but never updates.
    /// </summary>
    void Awake() => enabled = false;
}
