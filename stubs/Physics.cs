// Stand-in for the Unity engine (not the engine): colliders as world boxes, raycasts and trigger enters; no response.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds => new Bounds(WorldCenter, WorldSize);

        internal virtual Vector3 WorldCenter => transform.position;
        internal virtual Vector3 WorldSize => Vector3.zero;
        internal bool Live => this && enabled && gameObject.activeInHierarchy;

        // Box scaled by lossyScale around the transform; rotation is ignored.
        internal Vector3 BoxSize(Vector3 size)
        {
            Vector3 s = Vector3.Scale(size, transform.lossyScale);
            return new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 WorldCenter => transform.TransformPoint(center);
        internal override Vector3 WorldSize => BoxSize(size);
    }

    // Flat ground at y = 0: Move never lets the controller's bottom go below it, and isGrounded is
    // true when the last Move ended with the bottom on it.
    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }

        internal override Vector3 WorldCenter => transform.TransformPoint(center);
        internal override Vector3 WorldSize => BoxSize(new Vector3(radius * 2f, height, radius * 2f));

        public void Move(Vector3 motion)
        {
            if (!enabled) return;
            Vector3 start = transform.position;
            Vector3 end = start + motion;
            float bottom = end.y + (WorldCenter.y - start.y) - WorldSize.y * 0.5f;
            isGrounded = bottom <= 0f;
            if (isGrounded) end.y -= bottom;
            transform.position = end;
            velocity = Time.deltaTime > 0f ? (end - start) / Time.deltaTime : Vector3.zero;
        }
    }

    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        static HashSet<(Collider, Collider)> inside = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // Nearest enabled collider box the ray enters (a ray starting inside a box does not hit it).
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = maxDistance;
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                Vector3 min = c.WorldCenter - c.WorldSize * 0.5f, max = c.WorldCenter + c.WorldSize * 0.5f;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float o = Axis(origin, i), di = Axis(d, i), lo = Axis(min, i), hi = Axis(max, i);
                    if (di == 0f)
                    {
                        if (o < lo || o > hi) far = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (lo - o) / di, t2 = (hi - o) / di;
                    near = System.Math.Max(near, System.Math.Min(t1, t2));
                    far = System.Math.Min(far, System.Math.Max(t1, t2));
                }
                if (near >= 0f && near <= far && near <= best)
                {
                    best = near;
                    hitInfo = new RaycastHit { collider = c, point = origin + d * near, distance = near };
                }
            }
            return hitInfo.collider != null;
        }

        // Once a frame: a CharacterController newly overlapping an enabled trigger box sends
        // OnTriggerEnter(controller) to the trigger object's behaviours.
        internal static void UpdateTriggers()
        {
            Collider[] all = Object.FindObjectsByType<Collider>(FindObjectsSortMode.None);
            var now = new HashSet<(Collider, Collider)>();
            foreach (CharacterController cc in all.OfType<CharacterController>().Where(c => c.enabled))
            {
                foreach (Collider trigger in all.Where(c => c.enabled && c.isTrigger && c.gameObject != cc.gameObject))
                {
                    if (!Overlaps(cc, trigger)) continue;
                    now.Add((cc, trigger));
                    if (inside.Contains((cc, trigger))) continue;
                    // Only the trigger's behaviours are told here, and no OnTriggerExit or
                    // OnTriggerStay is ever sent, unlike Unity, which also sends OnTriggerEnter to
                    // the entering object's side and sends exit and stay messages too.
                    foreach (MonoBehaviour b in trigger.GetComponents<MonoBehaviour>())
                        if (cc.Live && trigger.Live) b.Send("OnTriggerEnter", cc);
                }
            }
            inside = now;
        }

        static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        static bool Overlaps(Collider a, Collider b)
        {
            Vector3 d = a.WorldCenter - b.WorldCenter, s = (a.WorldSize + b.WorldSize) * 0.5f;
            return System.Math.Abs(d.x) <= s.x && System.Math.Abs(d.y) <= s.y && System.Math.Abs(d.z) <= s.z;
        }

        internal static void Clear() => inside.Clear();
    }
}
