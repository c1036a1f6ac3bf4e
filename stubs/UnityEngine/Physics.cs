// Stand-in for Unity's physics (not Unity's code): colliders as axis-aligned boxes, queries, trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        internal virtual Vector3 Center => Vector3.zero;
        internal virtual Vector3 Extents => Vector3.zero;

        public Bounds bounds
        {
            get
            {
                Quaternion r = transform.rotation;
                Vector3 e = Extents;
                static Vector3 Abs(Vector3 v) => new Vector3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
                Vector3 size = Abs(r * new Vector3(e.x, 0, 0)) + Abs(r * new Vector3(0, e.y, 0)) + Abs(r * new Vector3(0, 0, e.z));
                return new Bounds(transform.TransformPoint(Center), size * 2f);
            }
        }

        internal bool Live => enabled && !destroyed && go.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 Center => center;
        internal override Vector3 Extents => size * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3 Center => center;
        internal override Vector3 Extents => Vector3.one * radius;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        internal override Vector3 Center => center;
        internal override Vector3 Extents => new Vector3(radius, MathF.Max(radius, height * 0.5f), radius);
    }

    public class CharacterController : CapsuleCollider
    {
        public bool isGrounded { get; private set; }

        // Moves, then pushes out of every solid collider along its shallowest axis; grounded when pushed up.
        public void Move(Vector3 motion)
        {
            if (!enabled) return;
            transform.position = transform.position + motion;
            isGrounded = false;
            foreach (Collider c in Physics.Colliders())
            {
                if (c.isTrigger || c.go == go) continue;
                Bounds a = bounds, b = c.bounds;
                if (!a.Intersects(b)) continue;
                Vector3 push = Vector3.zero;
                float best = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
                    float d = up < down ? up : -down;
                    if (MathF.Abs(d) >= best) continue;
                    best = MathF.Abs(d);
                    push = new Vector3(i == 0 ? d : 0, i == 1 ? d : 0, i == 2 ? d : 0);
                }
                transform.position = transform.position + push;
                if (push.y > 0f) isGrounded = true;
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    // Sent with OnCollisionEnter, which needs rigid-body collisions that the stand-in does not simulate.
    public class Collision
    {
        /// <summary>
        /// Nothing ever assigns this, so it is always null here. Unity gives the other object in
        /// the contact.
        /// </summary>
        public GameObject gameObject { get; }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        internal static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        internal static IEnumerable<Collider> Colliders() => Host.All<Collider>(false).Where(c => c.enabled);

        /// <summary>
        /// UseGlobal keeps triggers here without reading any global setting. Unity decides it by
        /// Physics.queriesHitTriggers, which is true by default.
        /// </summary>
        static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction q) =>
            Colliders().Where(c => (layerMask & (1 << c.go.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int n = 0;
            foreach (Collider c in Query(layerMask, queryTriggerInteraction))
            {
                Bounds b = c.bounds;
                var nearest = new Vector3(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y), Mathf.Clamp(position.z, b.min.z, b.max.z));
                if ((nearest - position).sqrMagnitude <= radius * radius && n < results.Length) results[n++] = c;
            }
            return n;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int n = 0;
            foreach (Collider c in Query(layerMask, queryTriggerInteraction))
            {
                Bounds b = c.bounds;
                b.extents += Vector3.one * radius;
                // A collider that the sphere already overlaps at the origin counts as a hit here,
                // which Unity's SphereCast skips. The hit carries only the collider, with no point
                // or distance.
                if (Cast(b, origin, direction.normalized, maxDistance) && n < results.Length)
                    results[n++] = new RaycastHit { collider = c };
            }
            return n;
        }

        /// <summary>
        /// A ray that starts inside a box is a hit here, because the slab test begins at distance
        /// 0. Unity's Raycast does not detect colliders that contain its origin.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Query(layerMask, queryTriggerInteraction).Any(c => Cast(c.bounds, origin, direction.normalized, maxDistance));

        // The stand-in's queries read the transforms directly, so there is nothing to push.
        public static void SyncTransforms() { }

        // Whether the ray from o along d meets the box within max.
        static bool Cast(Bounds b, Vector3 o, Vector3 d, float max)
        {
            float near = 0f, far = max;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < b.min[i] || o[i] > b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
                if (near > far) return false;
            }
            return true;
        }

        // Trigger messages as in Unity: a trigger on one side, a CharacterController or Rigidbody on one side;
        // no OnTriggerExit when a side is disabled or destroyed.
        internal static void Contacts()
        {
            List<Collider> all = Colliders().ToList();
            var current = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (a.go != b.go && (a.isTrigger || b.isTrigger) && (Body(a) || Body(b)) && a.bounds.Intersects(b.bounds))
                        current.Add((a, b));
                }
            foreach (var (a, b) in contacts.Except(current).ToList())
                if (a.Live && b.Live) { Tell(a, "OnTriggerExit", b); Tell(b, "OnTriggerExit", a); }
            foreach (var (a, b) in current.Except(contacts).ToList())
            {
                Tell(a, "OnTriggerEnter", b);
                Tell(b, "OnTriggerEnter", a);
            }
            contacts.Clear();
            contacts.UnionWith(current);
        }

        static bool Body(Collider c) => c is CharacterController || c.GetComponentInParent<Rigidbody>() != null;

        static void Tell(Collider c, string message, Collider other)
        {
            foreach (Behaviour b in c.go.components.OfType<Behaviour>().ToList())
                if (b.awoken) Host.Send(b, message, other);
        }
    }
}
