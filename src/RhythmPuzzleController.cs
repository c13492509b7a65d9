using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// rhythm_01: the telephone plays a pattern of lamp numbers and the player repeats it on the
/// street lamps. Takes input only in the telephone_area phase, until the puzzle is cleared.
/// </summary>
[DisallowMultipleComponent]
public class RhythmPuzzleController : MonoBehaviour
{
    private const string RingCueId = "phone_ring";

    [SerializeField] private TelephoneBox telephoneBox;
    [SerializeField] private float ringInterval = 0.4f;
    [SerializeField] private float stepInterval = 1.2f;

    private RhythmPuzzleData data;
    private int nextStep;
    private Coroutine patternRoutine;

    public event Action OnCleared;

    private void Awake()
    {
        data = JsonLoader.LoadJson<RhythmPuzzleData>("Puzzle/rhythm_01.json");
        if (data == null)
            Debug.LogError("[RhythmPuzzleController] Failed to load rhythm_01.json");
    }

    public void BindTelephoneBox(TelephoneBox box)
    {
        telephoneBox = box;
    }

    public void PlayPattern()
    {
        if (!IsActive() || patternRoutine != null)
            return;

        patternRoutine = StartCoroutine(PlayPatternRoutine());
    }

    /// <summary>
    /// False when the press is refused: outside the phase, or a wrong lamp, which starts the
    /// pattern over.
    /// </summary>
    public bool PressLamp(int lampNumber)
    {
        if (!IsActive())
            return false;

        if (data.pattern[nextStep] != lampNumber)
        {
            nextStep = 0;
            return false;
        }

        nextStep++;
        if (nextStep == data.pattern.Length)
            Clear();
        return true;
    }

    private bool IsActive()
    {
        GameManager game = GameManager.Instance;
        return data != null && game != null
            && StoryNodePhase.IsPhase(game.Story.CurrentNodeId, "telephone_area")
            && !game.Puzzles.IsCleared(data.id);
    }

    /// <summary>
    /// Each step rings at the booth as many times as its lamp number, with a longer pause between
    /// steps, so the pattern can be told apart by ear.
    /// </summary>
    private IEnumerator PlayPatternRoutine()
    {
        for (int step = 0; step < data.pattern.Length; step++)
        {
            for (int ring = 0; ring < data.pattern[step]; ring++)
            {
                AudioCueLibrary.Instance?.PlayOneShot(RingCueId, telephoneBox.transform.position);
                yield return new WaitForSeconds(ringInterval);
            }

            yield return new WaitForSeconds(stepInterval);
        }

        patternRoutine = null;
    }

    private void Clear()
    {
        GameManager.Instance.Puzzles.MarkCleared(data.id);
        StoryCanvasController.MarkMemoCompleted(2);
        AudioCueLibrary.Instance?.PlayOneShot("puzzle_success", transform.position);
        OnCleared?.Invoke();
        Debug.Log("[RhythmPuzzleController] rhythm_01 cleared");
    }
}
