// Stand-in for the Unity engine (not the engine): UnityEngine.Object, finds, destroy and object enums.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }
    public enum HideFlags { HideAndDontSave }
    public enum PrimitiveType { Cylinder }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;

        public static void Destroy(Object obj)
        {
            if (obj) EngineHost.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Any child object moves its whole root here, unlike Unity, which only accepts root
            // objects (or components on them) and otherwise warns and does nothing.
            if (go) go.transform.root.gameObject.sceneData = SceneManagement.Scene.DontDestroyOnLoadData;
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => Found<T>(inactive).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => Found<T>(inactive).ToArray();

        // Components (and GameObjects) of every loaded object, creation order.
        static IEnumerable<T> Found<T>(FindObjectsInactive inactive) where T : Object
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (!go || (inactive == FindObjectsInactive.Exclude && !go.activeInHierarchy)) continue;
                if (go is T self) yield return self;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is T t && c) yield return t;
                }
            }
        }
    }
}
