// Engine stand-in: colliders are their world bounds; ray casts hit those boxes; overlapping boxes send OnCollisionEnter/Exit.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        static Collider() { Engine.LateFrameHooks.Add(Physics.CollisionPass); Engine.ResetHooks.Add(Physics.contacts.Clear); }

        public bool enabled { get; set; } = true;

        internal virtual Bounds? LocalBounds { get { return Renderer.LocalMeshBounds(gameObject); } }
        internal bool Live { get { return enabled && !destroyed && gameObject.inScene && gameObject.activeInHierarchy; } }

        public Bounds bounds
        {
            get
            {
                Bounds? local = LocalBounds;
                // Every collider, including a rotated BoxCollider and a MeshCollider, is treated
                // here as the axis-aligned box around its world bounds. Unity instead tests the
                // oriented box or the mesh's own triangles.
                return local.HasValue ? Renderer.WorldBounds(transform, local.Value) : new Bounds(transform.position, Vector3.zero);
            }
        }

        /// <summary>The nearest Rigidbody on this object or a parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent) { var rb = t.GetComponent<Rigidbody>(); if (rb != null) return rb; }
                return null;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!Live || !bounds.IntersectRay(ray, out float distance) || distance > maxDistance) return false;
            hitInfo.collider = this;
            hitInfo.distance = distance;
            hitInfo.point = ray.GetPoint(distance);
            return true;
        }
    }

    public sealed class MeshCollider : Collider { }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds? LocalBounds { get { return new Bounds(center, size); } }
    }

    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        /// <summary>
        /// freezeRotation and constraints are separate properties here, unlike Unity, where setting
        /// freezeRotation also sets or clears the rotation flags in constraints.
        /// </summary>
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
    }

    /// <summary>What a collision message tells about the other side: its collider and the body it belongs to.</summary>
    public class Collision
    {
        readonly GameObject body;
        internal Collision(Collider collider, Rigidbody rigidbody)
        {
            this.collider = collider;
            this.rigidbody = rigidbody;
            body = ReferenceEquals(rigidbody, null) ? collider.gameObject : rigidbody.gameObject;
        }
        public Collider collider { get; private set; }
        public Rigidbody rigidbody { get; private set; }
        public Transform transform { get { return body.transform; } }
        public GameObject gameObject { get { return body; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

        /// <summary>The nearest hit among the enabled colliders of active objects in the scene.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (var c in LiveColliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out RaycastHit hit, maxDistance) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            return found;
        }

        static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (var go in Engine.AllGameObjects) foreach (var c in go.GetComponents<Collider>()) if (c.Live) list.Add(c);
            return list;
        }

        // Touching pairs, one per pair of bodies (a Rigidbody with its child colliders, or a lone collider), keyed in id order.
        internal static readonly Dictionary<(Object, Object), Contact> contacts = new Dictionary<(Object, Object), Contact>();

        internal sealed class Contact
        {
            public Collider a, b;
            public Rigidbody ra, rb;   // kept from the start, so an exit still names the body after its Rigidbody is removed
        }

        static Object Body(Collider c) { return (Object)c.attachedRigidbody ?? c; }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 lo = a.min, hi = a.max, blo = b.min, bhi = b.max;
            return lo.x < bhi.x && hi.x > blo.x && lo.y < bhi.y && hi.y > blo.y && lo.z < bhi.z && hi.z > blo.z;
        }

        /// <summary>Late frame hook: enter for pairs that began to overlap, exit for pairs that stopped (or whose collider went away).</summary>
        internal static void CollisionPass()
        {
            var live = LiveColliders();
            var bounds = live.Select(c => c.bounds).ToArray();
            var now = new Dictionary<(Object, Object), Contact>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    // Any Rigidbody, kinematic or not, makes a pair collide here, unlike Unity,
                    // which sends no collision messages when neither side is a non-kinematic body.
                    if (ra == null && rb == null || ra != null && ra == rb || !Overlap(bounds[i], bounds[j])) continue;
                    Object ka = Body(a), kb = Body(b);
                    if (ka.instanceId > kb.instanceId) { (ka, kb) = (kb, ka); (a, b) = (b, a); (ra, rb) = (rb, ra); }
                    if (!now.ContainsKey((ka, kb))) now[(ka, kb)] = new Contact { a = a, b = b, ra = ra, rb = rb };
                }
            var ended = contacts.Where(p => !now.ContainsKey(p.Key)).ToList();
            var began = now.Where(p => !contacts.ContainsKey(p.Key)).ToList();
            contacts.Clear();
            foreach (var p in now) contacts[p.Key] = p.Value;
            foreach (var p in ended) Notify(p.Value, "OnCollisionExit");
            // Only enter and exit are sent, while Unity also sends OnCollisionStay on each physics
            // step as long as a pair keeps touching.
            foreach (var p in began) Notify(p.Value, "OnCollisionEnter");
        }

        static void Notify(Contact c, string message)
        {
            if (!c.a || !c.b) return;
            Send(c.a, c.ra, new Collision(c.b, c.rb), message);
            Send(c.b, c.rb, new Collision(c.a, c.ra), message);
        }

        // To the collider's object and its body's object; disabled scripts get it too, as in Unity.
        static void Send(Collider self, Rigidbody body, Collision collision, string message)
        {
            var targets = new List<GameObject> { self.gameObject };
            if (!ReferenceEquals(body, null) && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (var go in targets)
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                    if (!mb.destroyed && !go.destroyed) Messages.Call(mb, message, collision);
        }
    }
}
