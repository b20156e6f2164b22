// Stand-in for UnityEngine's Physics2D queries, RaycastHit2D, Collision2D, ContactPoint2D and the trigger/collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }

    // As delivered to OnCollision*2D: collider is the other one, otherCollider the receiver's.
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;

        // Current contacts: pair → whether it is a trigger contact.
        static readonly Dictionary<(Collider2D, Collider2D), bool> contacts = new Dictionary<(Collider2D, Collider2D), bool>();

        internal static void Reset()
        {
            gravity = new Vector2(0f, -9.81f);
            queriesHitTriggers = true;
            contacts.Clear();
        }

        internal static List<Collider2D> ActiveColliders() =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();

        static IEnumerable<Collider2D> Queryable(int layerMask) =>
            ActiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger));

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        // A zero direction tests the origin point only.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<(RaycastHit2D hit, float z)>();
            foreach (var c in Queryable(layerMask))
            {
                float t = c.RayDistance(origin, dir, out Vector2 normal);
                if (t < 0f || t > distance) continue;
                hits.Add((new RaycastHit2D
                {
                    collider = c,
                    point = origin + dir * t,
                    normal = normal,
                    distance = t,
                    fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance
                }, c.transform.position.z));
            }
            return hits.OrderBy(h => h.hit.distance).ThenBy(h => h.z).Select(h => h.hit).ToArray();
        }

        // After FixedUpdate: moves the bodies, then sends the trigger and collision messages.
        internal static void Step()
        {
            float dt = Time.deltaTime;
            if (dt > 0f)
                foreach (var rb in Object.FindObjectsOfType<Rigidbody2D>())
                    if (rb.simulated) rb.Integrate(dt);

            var cols = ActiveColliders();
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    Rigidbody2D ra = Body(a), rb = Body(b);
                    if (ra == null && rb == null || ra == rb) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !IsDynamic(ra) && !IsDynamic(rb)) continue;
                    if (!Collider2D.Overlap(a, b)) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now[key] = trigger;
                }

            var ended = contacts.Where(kv => !now.ContainsKey(kv.Key)).ToList();
            foreach (var kv in now)
            {
                bool stay = contacts.TryGetValue(kv.Key, out bool wasTrigger) && wasTrigger == kv.Value;
                Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, stay ? "Stay2D" : "Enter2D");
            }
            foreach (var kv in ended) Notify(kv.Key.Item1, kv.Key.Item2, kv.Value, "Exit2D");
            contacts.Clear();
            foreach (var kv in now) contacts[kv.Key] = kv.Value;
        }

        static Rigidbody2D Body(Collider2D c)
        {
            Rigidbody2D rb = c.attachedRigidbody;
            return rb != null && rb.simulated ? rb : null;
        }

        static bool IsDynamic(Rigidbody2D rb) => rb != null && rb.bodyType == RigidbodyType2D.Dynamic;

        static void Notify(Collider2D a, Collider2D b, bool trigger, string phase)
        {
            if (trigger)
            {
                Deliver(a, "OnTrigger" + phase, b);
                Deliver(b, "OnTrigger" + phase, a);
            }
            else
            {
                Deliver(a, "OnCollision" + phase, MakeCollision(a, b));
                Deliver(b, "OnCollision" + phase, MakeCollision(b, a));
            }
        }

        // Sent to the collider's object, and to its body's object when that is another one.
        static void Deliver(Collider2D self, string message, object arg)
        {
            if (self == null || !self.gameObject.activeInHierarchy) return;
            self.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject && rb.gameObject.activeInHierarchy)
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        static Collision2D MakeCollision(Collider2D self, Collider2D other)
        {
            // Unity takes contacts from the solver's real touching points. This stub builds a
            // single contact at the midpoint of the two bounds centres, with its normal along the
            // line between those centres.
            Vector2 point = self != null && other != null ? Vector2.Lerp(self.bounds.center, other.bounds.center, 0.5f) : Vector2.zero;
            Rigidbody2D rs = self != null ? self.attachedRigidbody : null, ro = other != null ? other.attachedRigidbody : null;
            Vector2 vs = rs != null ? rs.velocity : Vector2.zero, vo = ro != null ? ro.velocity : Vector2.zero;
            Vector2 normal = self != null && other != null ? ((Vector2)self.bounds.center - (Vector2)other.bounds.center).normalized : Vector2.zero;
            return new Collision2D
            {
                collider = other,
                otherCollider = self,
                relativeVelocity = vo - vs,
                contacts = new[] { new ContactPoint2D { point = point, normal = normal, collider = other, otherCollider = self } }
            };
        }
    }
}
