/*
 * Builds the wrong-path trigger set under a zone root at fixed local positions. RebuildTriggers
 * drives the sequence. It pulls the alley start and zone container under the root from anywhere in
 * the active scene, pins the start's local transform, keeps a single zone container and empties
 * it. It then creates one trigger per Placeholders entry, each with a box collider, a
 * WrongPathTrigger bound to the start point and controller, and a lure sound child. Finally it
 * destroys any WrongPathTrigger outside the root. Name lookups walk the hierarchy depth first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 설계도의 오답 경로 → 하얀 시험방 통로: 골목 입구 기준으로 배치되는 오답 트리거들.
/// </summary>
public static class WrongPathZoneLayout
{
    private const string ZonesChildName = "WrongPathZones";
    private const string AlleyStartName = "AlleyStartPoint";
    private const string DefaultLureCueId = "shrine_voice";

    /// <summary>
    /// Positions are local to the zone container, which RebuildTriggers resets to identity, so they
    /// act as offsets in the zone root's own space.
    /// </summary>
    public static readonly (string name, Vector3 pos)[] Placeholders =
    {
        ("WrongPathTrigger_01", new Vector3(29.53f, -0.16f, 13.39f)),
        ("WrongPathTrigger_02", new Vector3(4.53f, -0.16f, -8.61f)),
        ("WrongPathTrigger_03", new Vector3(-30.47f, -0.16f, 7.39f)),
        ("WrongPathTrigger_04", new Vector3(-3.47f, -0.16f, 40.39f)),
        ("WrongPathTrigger_05", new Vector3(14.53f, -0.16f, 36.39f)),
        ("WrongPathTrigger_06", new Vector3(37.53f, -0.16f, 13.39f)),
        ("WrongPathTrigger_07", new Vector3(4.53f, -0.16f, -0.61f)),
        ("WrongPathTrigger_08", new Vector3(-38.47f, -0.16f, 7.39f)),
        ("WrongPathTrigger_09", new Vector3(4.53f,  -0.16f, 40.39f)),
    };

    private const float ColliderSize = 6f;
    private const float ColliderHeight = 3f;

    /// <summary>골목 시작(AlleyStartPoint)을 WrongPathZones 기준 로컬 원점·Z+3으로 고정.</summary>
    public static void ApplyAlleyStartLayout(Transform zoneRoot)
    {
        // Nothing changes unless an object named AlleyStartPoint exists below the root, and the
        // root itself counts if it has that name.
        if (zoneRoot == null) return;
        var start = FindInChildren(zoneRoot, AlleyStartName);
        if (start == null) return;

        start.localRotation = Quaternion.identity;
        start.localScale = Vector3.one;
        start.localPosition = new Vector3(0f, 0f, 3f);
    }

    public static void RebuildTriggers(Transform zoneRoot, ReverseVoicePuzzleController controller, Transform startPoint,
        string lureCueId = DefaultLureCueId)
    {
        if (zoneRoot == null) return;

        // Reparenting runs first so that the layout and consolidation steps also find start and
        // zone objects that sat elsewhere in the scene.
        ReparentContentToZone(zoneRoot);
        ApplyAlleyStartLayout(zoneRoot);

        var zonesParent = ConsolidateWrongPathZones(zoneRoot);
        // The container is reset to identity so that each Placeholders position lands unchanged in
        // the zone root's local space.
        zonesParent.localPosition = Vector3.zero;
        zonesParent.localRotation = Quaternion.identity;
        zonesParent.localScale = Vector3.one;

        // Iterates backwards over the old children; in play mode Object.Destroy takes effect at
        // the end of the frame, so the old triggers still exist while the new ones are added.
        for (var i = zonesParent.childCount - 1; i >= 0; i--)
            DestroyObject(zonesParent.GetChild(i).gameObject);

        foreach (var (name, pos) in Placeholders)
            CreateTrigger(zonesParent, name, pos, controller, startPoint, lureCueId);

        // Runs last, so triggers just created under the root are kept, while copies elsewhere in
        // the scene are destroyed.
        CleanupOrphanTriggers(zoneRoot);
    }

    /// <summary>AlleyStartPoint·WrongPathZones를 WrongPathZoneRoot 아래로 고정 (루트에 중복 생성 방지).</summary>
    public static void ReparentContentToZone(Transform zoneRoot)
    {
        var start = FindInScene(AlleyStartName);
        if (start != null && start.transform.parent != zoneRoot)
            start.transform.SetParent(zoneRoot, false);

        var zones = FindInScene(ZonesChildName);
        if (zones != null && zones.transform.parent != zoneRoot)
            zones.transform.SetParent(zoneRoot, false);
    }

    /// <summary>
    /// Gathers every object named WrongPathZones under the root in depth-first order, keeps the
    /// first and destroys the rest; if there is none, it creates an empty container directly under
    /// the root.
    /// </summary>
    private static Transform ConsolidateWrongPathZones(Transform zoneRoot)
    {
        var found = new List<Transform>();
        CollectNamedChildren(zoneRoot, ZonesChildName, found);

        Transform keeper = null;
        for (var i = 0; i < found.Count; i++)
        {
            if (keeper == null)
            {
                keeper = found[i];
                continue;
            }

            DestroyObject(found[i].gameObject);
        }

        if (keeper != null)
            return keeper;

        var go = new GameObject(ZonesChildName);
        go.transform.SetParent(zoneRoot, false);
        return go.transform;
    }

    private static void CollectNamedChildren(Transform parent, string objectName, List<Transform> results)
    {
        if (parent.name == objectName)
            results.Add(parent);

        for (var i = 0; i < parent.childCount; i++)
            CollectNamedChildren(parent.GetChild(i), objectName, results);
    }

    private static void CreateTrigger(Transform zonesParent, string name, Vector3 localPosition,
        ReverseVoicePuzzleController controller, Transform startPoint, string lureCueId)
    {
        var go = new GameObject(name);
        go.transform.SetParent(zonesParent, false);
        go.transform.localPosition = localPosition;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        var col = go.AddComponent<BoxCollider>();
        col.isTrigger = true;
        // The box is 6 wide, 6 deep and 3 tall; with its center raised by 1, it spans local
        // heights from -0.5 to 2.5.
        col.size = new Vector3(ColliderSize, ColliderHeight, ColliderSize);
        col.center = new Vector3(0f, 1f, 0f);

        var trigger = go.AddComponent<WrongPathTrigger>();
        // A null start point leaves resetPoint unset, so this trigger will not move the player.
        trigger.BindResetPoint(startPoint);
        // Without a controller the new trigger ignores the player until one is bound later.
        if (controller != null)
            trigger.BindVoiceController(controller);

        EnsureLureSound(go.transform, lureCueId);
    }

    private static void EnsureLureSound(Transform triggerRoot, string lureCueId)
    {
        // Reuses an existing LureSound child and its components and adds only what is missing, so
        // repeated calls do not stack duplicates.
        var lure = triggerRoot.Find("LureSound");
        if (lure == null)
        {
            var go = new GameObject("LureSound");
            go.transform.SetParent(triggerRoot, false);
            go.transform.localPosition = new Vector3(0f, 0.75f, 0f);
            lure = go.transform;
        }

        if (lure.GetComponent<AudioSource>() == null)
            lure.gameObject.AddComponent<AudioSource>();

        var emitter = lure.GetComponent<ReverseVoiceLureEmitter>();
        if (emitter == null)
            emitter = lure.gameObject.AddComponent<ReverseVoiceLureEmitter>();

        // A null or empty cue id leaves the emitter with whatever configuration it already had.
        if (!string.IsNullOrEmpty(lureCueId))
            emitter.Configure(lureCueId, 2f, 36f);
    }

    /// <summary>씬에 이미 설정된 유인 소리 큐 ID를 찾고, 없으면 기본값을 사용.</summary>
    public static string FindExistingLureCueId()
    {
        // Inactive objects are included, and with FindObjectsSortMode.None the order is
        // unspecified, so if emitters carry different cue ids, which one is returned is not fixed.
        var emitters = Object.FindObjectsByType<ReverseVoiceLureEmitter>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var emitter in emitters)
        {
            if (emitter != null && !string.IsNullOrEmpty(emitter.CueId))
                return emitter.CueId;
        }

        return DefaultLureCueId;
    }

    /// <summary>WrongPathZones와 무관한 일반 복제 오답 트리거 제거.</summary>
    private static void CleanupOrphanTriggers(Transform zoneRoot)
    {
        // Inactive triggers are included, so disabled copies outside the zone root are removed as
        // well.
        var all = Object.FindObjectsByType<WrongPathTrigger>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var trigger in all)
        {
            if (trigger == null) continue;
            if (IsDescendantOf(trigger.transform, zoneRoot)) continue;
            DestroyObject(trigger.gameObject);
        }
    }

    /// <summary>
    /// A node counts as its own descendant, so a trigger placed on the root itself is kept.
    /// </summary>
    private static bool IsDescendantOf(Transform node, Transform ancestor)
    {
        while (node != null)
        {
            if (node == ancestor) return true;
            node = node.parent;
        }

        return false;
    }

    private static GameObject FindInScene(string objectName)
    {
        // Searches only the active scene's root objects and returns the first match in depth-first
        // order.
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            var t = FindInChildren(root.transform, objectName);
            if (t != null) return t.gameObject;
        }

        return null;
    }

    private static Transform FindInChildren(Transform parent, string objectName)
    {
        if (parent.name == objectName) return parent;

        for (var i = 0; i < parent.childCount; i++)
        {
            var found = FindInChildren(parent.GetChild(i), objectName);
            if (found != null) return found;
        }

        return null;
    }

    private static void DestroyObject(UnityEngine.Object target)
    {
        // Unity's overloaded equality treats destroyed objects as null, so already-destroyed
        // targets are skipped here too.
        if (target == null) return;
        Object.Destroy(target);
    }
}
