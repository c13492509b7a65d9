/*
 * Loads the Room and Town scenes and keeps two static flags that scenes read after a load. Each
 * Load method sets both flags for its route before loading. PrepareTownLoadFromRoomDoor only
 * raises the door-close request, and ConsumeTownDoorCloseRequest reads it and clears it. Only the
 * first caller after a door load sees true.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Room과 Town 장면 전환 책임을 한곳에서 처리
/// </summary>
public static class SceneFlowManager
{
    public const string Room = "Game_Room";
    public const string Town = "Game_TownPuzzle";

    /// <summary>
    /// True only after LoadRoomAfterTownClear, until another Load method or ResetForNewGame clears
    /// it.
    /// </summary>
    public static bool ReturnedToRoomAfterTownClear { get; private set; }
    private static bool pendingTownDoorClose;

    public static void ResetForNewGame()
    {
        ReturnedToRoomAfterTownClear = false;
        pendingTownDoorClose = false;
    }

    public static void Load(string sceneName)
    {
        if (string.IsNullOrWhiteSpace(sceneName))
        {
            Debug.LogError("[SceneFlowManager] sceneName is empty.");
            return;
        }

        SceneManager.LoadScene(sceneName);
    }

    public static void LoadRoom()
    {
        ReturnedToRoomAfterTownClear = false;
        pendingTownDoorClose = false;
        Load(Room);
    }

    public static void LoadRoomAfterTownClear()
    {
        ReturnedToRoomAfterTownClear = true;
        pendingTownDoorClose = false;
        Load(Room);
    }

    public static void LoadTown()
    {
        ReturnedToRoomAfterTownClear = false;
        pendingTownDoorClose = false;
        Load(Town);
    }

    /// <summary>
    /// Sets the request without loading, for callers that load Town themselves; calling LoadTown
    /// afterwards would clear it.
    /// </summary>
    public static void PrepareTownLoadFromRoomDoor()
    {
        ReturnedToRoomAfterTownClear = false;
        pendingTownDoorClose = true;
    }

    public static void LoadTownFromRoomDoor()
    {
        PrepareTownLoadFromRoomDoor();
        Load(Town);
    }

    public static bool ConsumeTownDoorCloseRequest()
    {
        // Read and clear in one step, so a second call returns false until the request is prepared
        // again.
        bool result = pendingTownDoorClose;
        pendingTownDoorClose = false;
        return result;
    }
}
