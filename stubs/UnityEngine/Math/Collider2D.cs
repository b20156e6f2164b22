// Stand-in for UnityEngine's 2D colliders (Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D) as world-space shapes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Shapes here are plain geometry rebuilt from the transform each time they are queried, with
    /// no physics engine behind them, so Unity's contact offset, edge radius and continuous
    /// collision play no part in overlap or ray tests.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        // Unity: the Rigidbody2D on this object or the nearest parent.
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        // The shape as a world-space polygon (a circle is approximated for overlap tests).
        internal virtual Vector2[] WorldPolygon() => new Vector2[0];

        internal Vector2 WorldPoint(Vector2 local) => transform.TransformPoint(local + offset);

        public Bounds bounds
        {
            get
            {
                Vector2[] poly = WorldPolygon();
                float z = transform.position.z;
                if (poly.Length == 0) return new Bounds(new Vector3(transform.position.x, transform.position.y, z), Vector3.zero);
                Vector2 lo = poly[0], hi = poly[0];
                foreach (var p in poly) { lo = Vector2.Min(lo, p); hi = Vector2.Max(hi, p); }
                var b = new Bounds();
                b.SetMinMax(new Vector3(lo.x, lo.y, z), new Vector3(hi.x, hi.y, z));
                return b;
            }
        }

        public virtual bool OverlapPoint(Vector2 point) => Inside(WorldPolygon(), point);

        // Even-odd point-in-polygon test (edges count as inside).
        internal static bool Inside(Vector2[] poly, Vector2 p)
        {
            int n = poly.Length;
            if (n < 3) return false;
            bool inside = false;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                Vector2 a = poly[i], b = poly[j];
                if (OnSegment(a, b, p)) return true;
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
            if (Math.Abs(cross) > 1e-5f * Math.Max(1f, (b - a).magnitude)) return false;
            return p.x >= Math.Min(a.x, b.x) - 1e-5f && p.x <= Math.Max(a.x, b.x) + 1e-5f
                && p.y >= Math.Min(a.y, b.y) - 1e-5f && p.y <= Math.Max(a.y, b.y) + 1e-5f;
        }

        // Distance along a ray (unit direction) to the shape's edge, or -1; 0 when the origin is inside.
        internal virtual float RayDistance(Vector2 origin, Vector2 dir, out Vector2 normal)
        {
            Vector2[] poly = WorldPolygon();
            normal = -dir;
            if (Inside(poly, origin)) return 0f;
            float best = -1f;
            if (dir == Vector2.zero) return best;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 a = poly[j], e = poly[i] - a;
                float den = dir.x * e.y - dir.y * e.x;
                if (Math.Abs(den) < 1e-12f) continue;
                Vector2 d = a - origin;
                float t = (d.x * e.y - d.y * e.x) / den;
                float u = (d.x * dir.y - d.y * dir.x) / den;
                if (t >= 0f && u >= 0f && u <= 1f && (best < 0f || t < best))
                {
                    best = t;
                    normal = new Vector2(e.y, -e.x).normalized;
                    if (Vector2.Dot(normal, dir) > 0f) normal = -normal;
                }
            }
            return best;
        }

        // Shapes overlap when an edge crosses or one contains a vertex of the other.
        internal static bool Overlap(Collider2D a, Collider2D b)
        {
            if (!a.bounds.Intersects(b.bounds)) return false;
            Vector2[] pa = a.WorldPolygon(), pb = b.WorldPolygon();
            foreach (var p in pa) if (b.OverlapPoint(p)) return true;
            foreach (var p in pb) if (a.OverlapPoint(p)) return true;
            for (int i = 0, j = pa.Length - 1; i < pa.Length; j = i++)
                for (int k = 0, l = pb.Length - 1; k < pb.Length; l = k++)
                    if (SegmentsCross(pa[j], pa[i], pb[l], pb[k])) return true;
            return false;
        }

        static bool SegmentsCross(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
        {
            float d1 = Cross(q2 - q1, p1 - q1), d2 = Cross(q2 - q1, p2 - q1);
            float d3 = Cross(p2 - p1, q1 - p1), d4 = Cross(p2 - p1, q2 - p1);
            return (d1 > 0f) != (d2 > 0f) && (d3 > 0f) != (d4 > 0f);
        }

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2[] WorldPolygon()
        {
            Vector2 h = size * 0.5f;
            return new[]
            {
                WorldPoint(new Vector2(-h.x, -h.y)), WorldPoint(new Vector2(h.x, -h.y)),
                WorldPoint(new Vector2(h.x, h.y)), WorldPoint(new Vector2(-h.x, h.y))
            };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        Vector2 Center => WorldPoint(Vector2.zero);

        float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }

        internal override Vector2[] WorldPolygon()
        {
            const int n = 24;
            var poly = new Vector2[n];
            Vector2 c = Center;
            float r = WorldRadius;
            for (int i = 0; i < n; i++)
            {
                float a = i * 2f * Mathf.PI / n;
                poly[i] = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            }
            return poly;
        }

        public override bool OverlapPoint(Vector2 point) => (point - Center).sqrMagnitude <= WorldRadius * WorldRadius;

        internal override float RayDistance(Vector2 origin, Vector2 dir, out Vector2 normal)
        {
            Vector2 c = Center, m = origin - c;
            float r = WorldRadius;
            normal = -dir;
            if (m.sqrMagnitude <= r * r) return 0f;
            float b = Vector2.Dot(m, dir), disc = b * b - (m.sqrMagnitude - r * r);
            if (dir == Vector2.zero || disc < 0f) return -1f;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f) return -1f;
            normal = (origin + dir * t - c).normalized;
            return t;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        // Unity's default shape when no sprite is there to trace: a pentagon.
        public Vector2[] points =
        {
            new Vector2(0f, 0.5f), new Vector2(-0.4755f, 0.1545f), new Vector2(-0.2939f, -0.4045f),
            new Vector2(0.2939f, -0.4045f), new Vector2(0.4755f, 0.1545f)
        };

        internal override Vector2[] WorldPolygon() => Array.ConvertAll(points ?? new Vector2[0], WorldPoint);
    }
}
