/*
 * Provides two room interactables that depend on story progress. The chair subscribes to the story
 * manager's node-change event once that manager exists. It keeps its collider enabled only after
 * the return from a cleared town while the node is "ending_intro", and under the same conditions
 * it asks the story player to advance. The notebook gathers page texts from the memory note
 * manager and hands them to the town UI.
 */
using UnityEngine;
using Game.Audio;
using Game.Core;
using Game.Player;
using Game.Puzzle;
using Game.UI;
using Game.World;

/// <summary>
/// 마을 여정을 마치고 방으로 돌아온 뒤, 엔딩 도입 노드에서만 상호작용 가능한 의자.
/// </summary>
[DisallowMultipleComponent]
public class EndingChairStoryInteractable : MonoBehaviour, IInteractable, IInteractionPrompt
{
    [SerializeField] private string prompt = "[E] 의자에 앉는다";

    /// <summary>
    /// The inspector prompt is passed with its leading "[E] " removed because "[E] " is prepended
    /// to whatever Get returns; e.g. "[E] Sit" is passed as "Sit".
    /// </summary>
    public string PromptText => "[E] " + StoryPresentationCatalog.Get("prompt.sit",
        StripKey(prompt, "[E] "));

    private Collider ownCollider;
    private StoryManager story;
    private bool bound;

    private void Awake()
    {
        ownCollider = GetComponent<Collider>();
        // GameManager may not exist yet during Awake, so binding is retried in OnEnable and Start;
        // once one attempt succeeds the bound flag turns the later calls into no-ops.
        BindStoryWhenReady();
    }

    private void Start()
    {
        BindStoryWhenReady();
        RefreshAvailability();
    }

    private void OnEnable()
    {
        BindStoryWhenReady();
        RefreshAvailability();
    }

    private void OnDisable()
    {
        // Clearing both fields lets the next OnEnable fetch the current story manager and
        // subscribe again without a duplicate handler.
        if (bound && story != null)
            story.OnNodeChanged -= HandleNodeChanged;
        bound = false;
        story = null;
    }

    private void BindStoryWhenReady()
    {
        if (bound)
            return;

        story = GameManager.Instance?.Story;
        if (story == null)
            return;

        story.OnNodeChanged += HandleNodeChanged;
        bound = true;
    }

    private void HandleNodeChanged(string _)
    {
        RefreshAvailability();
    }

    private void RefreshAvailability()
    {
        if (ownCollider == null)
            ownCollider = GetComponent<Collider>();
        if (ownCollider == null)
            return;

        // Reads the node through GameManager rather than the cached story, so it works before
        // binding succeeds; with no manager the id is empty and the collider stays disabled.
        string node = GameManager.Instance?.Story?.CurrentNodeId ?? string.Empty;
        ownCollider.enabled = SceneFlowManager.ReturnedToRoomAfterTownClear
            && node == "ending_intro";
    }

    public void Interact(InteractionController interactor)
    {
        if (!SceneFlowManager.ReturnedToRoomAfterTownClear)
            return;

        StoryPlayer player = GameManager.Instance?.StoryPlayer;
        if (player?.Story == null
            || player.Story.CurrentNodeId != "ending_intro")
        {
            return;
        }

        player.RequestAdvanceFromInteraction();
    }

    private static string StripKey(string value, string prefix)
    {
        if (string.IsNullOrEmpty(value) || !value.StartsWith(prefix))
            return value;
        return value.Substring(prefix.Length);
    }
}

/// <summary>
/// 房间中的笔记本：未完成时显示初始提示页，完成后显示已解锁的记忆纸页。
/// </summary>
[DisallowMultipleComponent]
public class NotebookInteractable : MonoBehaviour
{
    [SerializeField] private string initialNoteId = "room_initial_prompt";
    [SerializeField] private string[] completionNoteIds = { "room_memo_01", "room_memo_02", "room_memo_03" };
    [SerializeField] private string completionPuzzleId = "bells_01";

    private MemoryNoteManager memoryNotes;

    private void Awake()
    {
        // Looks for the manager on the GameManager object first, then searches the scene; if both
        // fail, only the placeholder page is ever shown.
        if (GameManager.Instance != null)
            memoryNotes = GameManager.Instance.GetComponent<MemoryNoteManager>();
        if (memoryNotes == null)
            memoryNotes = FindFirstObjectByType<MemoryNoteManager>();
    }

    public void OpenNotebook()
    {
        AudioCueLibrary.Instance?.PlayOneShot("note_flap", transform.position);
        System.Collections.Generic.List<string> pages = new System.Collections.Generic.List<string>();

        if (IsNotebookFilled())
        {
            if (memoryNotes != null && completionNoteIds != null)
            {
                // Pages follow array order, and blank ids, locked notes and notes without a raw
                // page are skipped; e.g. with only room_memo_02 unlocked the list holds one page.
                for (int i = 0; i < completionNoteIds.Length; i++)
                {
                    string noteId = completionNoteIds[i];
                    if (string.IsNullOrEmpty(noteId)
                        || !memoryNotes.IsUnlocked(noteId)
                        || !memoryNotes.TryGetRawPage(noteId, out string memoryPage))
                    {
                        continue;
                    }

                    pages.Add(memoryPage);
                }
            }
        }
        else
        {
            if (memoryNotes != null
                && !string.IsNullOrEmpty(initialNoteId)
                && memoryNotes.TryGetRawPage(initialNoteId, out string initialPage))
            {
                pages.Add(initialPage);
            }
        }

        if (pages.Count == 0)
            pages.Add("아직 읽을 메모가 없습니다.");

        if (TownUIController.Instance != null)
            TownUIController.Instance.OpenMemoPages(pages.ToArray(), 0);
        else
            Debug.LogWarning("[NotebookInteractable] TownUIController.Instance is null.", this);
    }

    private bool IsNotebookFilled()
    {
        // Returning to the room counts as filled even when the puzzle manager is missing or
        // bells_01 is not marked cleared.
        if (SceneFlowManager.ReturnedToRoomAfterTownClear)
            return true;

        PuzzleManager puzzles = GameManager.Instance?.Puzzles;
        return puzzles != null && puzzles.IsCleared(completionPuzzleId);
    }
}
