using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's start: a persistent object that owns puzzle and story state, carries the story
/// player and its helpers, and hands each loaded scene's parts to the story player.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    public PuzzleManager Puzzles { get; private set; }
    public StoryManager Story { get; private set; }
    public StoryPlayer StoryPlayer { get; private set; }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void CreateRuntimeInstance()
    {
        // Reuses a manager placed in a scene, even an inactive one, before creating a new one.
        if (Instance != null || FindFirstObjectByType<GameManager>(FindObjectsInactive.Include) != null)
        {
            return;
        }

        new GameObject("[GameManager]").AddComponent<GameManager>();
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        Puzzles = new PuzzleManager();
        Story = new StoryManager();

        // Subscribed before the story player adds its own handler, so the scene's parts are bound
        // before it reacts to the load.
        SceneManager.sceneLoaded += HandleSceneLoaded;

        // Initialized right away so the story player's Start finds its managers.
        StoryPlayer = gameObject.AddComponent<StoryPlayer>();
        StoryPlayer.Initialize(Story, Puzzles);
        gameObject.AddComponent<MemoryNoteManager>();
        gameObject.AddComponent<HintContentManager>();
        gameObject.AddComponent<GameBgmController>();
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// The main menu's start button.
    /// </summary>
    public void StartNewGame()
    {
        SceneFlowManager.ResetForNewGame();
        Puzzles = new PuzzleManager();
        // The same story manager is kept, so every listener bound to it stays bound.
        StoryPlayer.ResetForNewGame(Story, Puzzles);
        GetComponent<MemoryNoteManager>().ResetForNewGameSession();
        StoryCanvasController.ResetMemoProgressForNewGame();
        SceneFlowManager.LoadRoom();
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        StoryPlayer.BindDialogueManager(FindFirstObjectByType<DialogueManager>(FindObjectsInactive.Include));

        if (scene.name == SceneFlowManager.Town)
        {
            // The areas may already be hidden (TownStoryBootstrap hides the alley in Awake), and
            // Transform.Find, unlike GameObject.Find, sees inactive children.
            Transform gameplay = GameObject.Find("Gameplay")?.transform;
            StoryPlayer.BindTownAreas(
                gameplay?.Find("TelephoneAreaRoot")?.gameObject,
                gameplay?.Find("ReverseVoiceAreaRoot")?.gameObject,
                gameplay?.Find("ShrineAreaRoot")?.gameObject);
        }
        else if (scene.name == SceneFlowManager.Room)
        {
            StoryPlayer.BindRoomScene(
                FindFirstObjectByType<RoomPropController>(FindObjectsInactive.Include),
                null,
                FindFirstObjectByType<EndingController>(FindObjectsInactive.Include));
        }
    }
}
