/*
 * Runs only in the Game_Room scene, one frame after Start, to attach story interactions to objects
 * placed in the scene and to resync the story player. It finds the radio by exact name and gives
 * it a RoomRadioStoryInteractable. It then adds EndingChairStoryInteractable to each active,
 * enabled trigger BoxCollider that no other interactable claims, and falls back to the first
 * object whose name contains "chair". After a return from a cleared town, it also jumps the FSM to
 * the configured ending node, refreshes the story player and BGM, and plays a door-close cue.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Connects the room scene to the already-installed story FSM.
/// Scene serialization is fragile for new MonoBehaviour references, so we resolve the
/// manually placed furniture and machine from scene object names at runtime.
/// </summary>
[DefaultExecutionOrder(-200)]
[DisallowMultipleComponent]
public class RoomStoryBootstrap : MonoBehaviour
{
    /// <summary>
    /// Node forced on return after the town clear; compared with StoryManager.CurrentNodeId by
    /// plain string equality.
    /// </summary>
    [SerializeField] string afterTownClearNodeId = "ending_intro";

    void Start()
    {
        // In any other scene nothing is installed or refreshed.
        if (SceneManager.GetActiveScene().name != "Game_Room")
        {
            return;
        }

        StartCoroutine(SyncAfterLoad());
    }

    IEnumerator SyncAfterLoad()
    {
        // The negative execution order makes this Start run early, so waiting one frame lets the
        // rest of the loaded scene finish Start before the lookups and the story refresh.
        yield return null;

        EnsureRoomInteractionTargets();

        // Ordinary room visit: only the current node's areas and dialogue are re-applied, with no
        // jump.
        if (!SceneFlowManager.ReturnedToRoomAfterTownClear)
        {
            GameManager.Instance?.StoryPlayer?.RefreshFromCurrentNode();
            yield break;
        }

        StoryManager storyManager = GameManager.Instance?.Story;
        if (storyManager == null)
        {
            Debug.LogWarning("[RoomStoryBootstrap] GameManager/Story missing.", this);
            yield break;
        }

        // JumpToNode does nothing when the id is absent from the loaded nodes, so a mistyped
        // serialized id leaves the current node in place.
        if (storyManager.CurrentNodeId != afterTownClearNodeId)
        {
            storyManager.JumpToNode(afterTownClearNodeId);
            Debug.Log($"[RoomStoryBootstrap] FSM → {afterTownClearNodeId}");
        }

        GameManager.Instance?.StoryPlayer?.RefreshFromCurrentNode();
        GameBgmController.Instance?.Refresh();
        if (SceneFlowManager.ReturnedToRoomAfterTownClear)
        {
            PlayReturnDoorClose();
        }
    }

    static void PlayReturnDoorClose()
    {
        // The cue plays at the TownPlayerController position when one exists, otherwise at the
        // world origin.
        TownPlayerController player = FindFirstObjectByType<TownPlayerController>();
        Vector3 pos = player != null ? player.transform.position : Vector3.zero;
        AudioCueLibrary.Instance?.PlayOneShot("door_close", pos);
    }

    void EnsureRoomInteractionTargets()
    {
        GameObject radio = FindByExactName("retro_radio");
        if (radio != null)
        {
            EnsureUsableCollider(radio);
            if (radio.GetComponent<RoomRadioStoryInteractable>() == null)
            {
                radio.AddComponent<RoomRadioStoryInteractable>();
            }
        }
        else
        {
            Debug.LogWarning("[RoomStoryBootstrap] retro_radio not found. Radio story interaction was not installed.", this);
        }

        // The chair search runs only when no prepared trigger received a new component in this
        // pass.
        if (InstallEndingFurnitureInteractables() <= 0)
        {
            // Case-insensitive substring match taken depth-first from each scene root, so a name
            // like "OfficeChair_02" qualifies.
            GameObject chair = FindFirstNameContaining("chair");
            if (chair != null)
            {
                EnsureUsableCollider(chair);
                if (chair.GetComponent<EndingChairStoryInteractable>() == null)
                {
                    chair.AddComponent<EndingChairStoryInteractable>();
                }
            }
            else
            {
                Debug.LogWarning("[RoomStoryBootstrap] No prepared ending furniture trigger was found. Make sure the chair/table Box Collider has Is Trigger enabled.", this);
            }
        }
    }

    int InstallEndingFurnitureInteractables()
    {
        int installed = 0;
        // With the default inactive-object setting, only colliders on active objects are returned.
        BoxCollider[] colliders = FindObjectsByType<BoxCollider>(FindObjectsSortMode.None);
        for (int i = 0; i < colliders.Length; i++)
        {
            BoxCollider collider = colliders[i];
            if (!IsPreparedEndingFurnitureTrigger(collider))
            {
                continue;
            }

            GameObject furnitureObject = collider.gameObject;
            if (furnitureObject.GetComponent<EndingChairStoryInteractable>() != null)
            {
                continue;
            }

            furnitureObject.AddComponent<EndingChairStoryInteractable>();
            installed++;
        }

        if (installed > 0)
        {
            Debug.Log($"[RoomStoryBootstrap] Installed ending interaction on {installed} prepared furniture target(s).", this);
        }

        return installed;
    }

    static bool IsPreparedEndingFurnitureTrigger(BoxCollider collider)
    {
        // Only enabled trigger BoxColliders qualify; solid or disabled colliders are ignored.
        if (collider == null || !collider.isTrigger || !collider.enabled)
        {
            return false;
        }

        GameObject target = collider.gameObject;
        if (target.GetComponent<RoomRadioStoryInteractable>() != null
            || target.GetComponent<RoomDoorController>() != null
            || target.GetComponent<TownInteractable>() != null
            || target.GetComponent<NotebookInteractable>() != null
            || target.GetComponent<EndingChairStoryInteractable>() != null)
        {
            return false;
        }

        // Any other behaviour that implements IInteractable also excludes the object, so the
        // ending component is never stacked on an existing interaction.
        MonoBehaviour[] behaviours = target.GetComponents<MonoBehaviour>();
        for (int i = 0; i < behaviours.Length; i++)
        {
            if (behaviours[i] != null && behaviours[i] is IInteractable)
            {
                return false;
            }
        }

        return true;
    }

    static void EnsureUsableCollider(GameObject target)
    {
        // An existing collider of any type is kept as is; a trigger box is generated only for
        // objects that have none.
        if (target == null || target.GetComponent<Collider>() != null)
        {
            return;
        }

        // Child renderers count even when inactive, and their world bounds are merged into one
        // box.
        Renderer[] renderers = target.GetComponentsInChildren<Renderer>(true);
        if (renderers == null || renderers.Length == 0)
        {
            return;
        }

        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }

        BoxCollider collider = target.AddComponent<BoxCollider>();
        collider.isTrigger = true;

        // World bounds are converted to local space: the center through InverseTransformPoint and
        // the size by dividing each axis by lossyScale. For example, a 2 m wide bound on an object
        // scaled 4 gives a local width of 0.5.
        Vector3 localCenter = target.transform.InverseTransformPoint(bounds.center);
        Vector3 scale = target.transform.lossyScale;
        collider.center = localCenter;
        collider.size = new Vector3(
            SafeDivide(bounds.size.x, scale.x),
            SafeDivide(bounds.size.y, scale.y),
            SafeDivide(bounds.size.z, scale.z));
    }

    static float SafeDivide(float value, float divisor)
    {
        // A scale under 0.0001 in magnitude leaves the value undivided, and a negative scale is
        // used by its absolute value so the size stays positive.
        return Mathf.Abs(divisor) < 0.0001f ? value : value / Mathf.Abs(divisor);
    }

    static GameObject FindByExactName(string objectName)
    {
        // Only the active scene is searched, and the first match in hierarchy order wins.
        GameObject[] roots = SceneManager.GetActiveScene().GetRootGameObjects();
        for (int i = 0; i < roots.Length; i++)
        {
            Transform found = FindInChildren(roots[i].transform, candidate => candidate.name == objectName);
            if (found != null)
            {
                return found.gameObject;
            }
        }
        return null;
    }

    static GameObject FindFirstNameContaining(string fragment)
    {
        GameObject[] roots = SceneManager.GetActiveScene().GetRootGameObjects();
        for (int i = 0; i < roots.Length; i++)
        {
            Transform found = FindInChildren(roots[i].transform,
                candidate => candidate.name.IndexOf(fragment, System.StringComparison.OrdinalIgnoreCase) >= 0);
            if (found != null)
            {
                return found.gameObject;
            }
        }
        return null;
    }

    static Transform FindInChildren(Transform root, System.Predicate<Transform> match)
    {
        // Pre-order search: the root is tested before any of its children.
        if (match(root))
        {
            return root;
        }

        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindInChildren(root.GetChild(i), match);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
}
