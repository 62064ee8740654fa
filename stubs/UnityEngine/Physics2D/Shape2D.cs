// Part of the 2D physics stand-in (Unity engine): the world shape of a collider (circle, or box with its rotation) and its tests.
using System;

namespace UnityEngine
{
    internal struct Shape2D
    {
        public bool circle;
        public Vector2 c, half, ax, ay;
        public float r;

        public static Shape2D Box(Transform t, Vector2 offset, Vector2 size)
        {
            Vector3 s = t.lossyScale;
            float a = t.eulerAngles.z * Mathf.Deg2Rad;
            return new Shape2D
            {
                c = t.TransformPoint(offset),
                half = new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) * 0.5f,
                ax = new Vector2(Mathf.Cos(a), Mathf.Sin(a)),
                ay = new Vector2(-Mathf.Sin(a), Mathf.Cos(a))
            };
        }

        public Vector2 Extents => circle ? new Vector2(r, r) : Abs(ax) * half.x + Abs(ay) * half.y;
        static Vector2 Abs(Vector2 v) { return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y)); }
        float Project(Vector2 n) { return circle ? r : half.x * Mathf.Abs(Vector2.Dot(ax, n)) + half.y * Mathf.Abs(Vector2.Dot(ay, n)); }
        Vector2 Local(Vector2 w) { Vector2 d = w - c; return new Vector2(Vector2.Dot(d, ax), Vector2.Dot(d, ay)); }
        Vector2 World(Vector2 l) { return c + ax * l.x + ay * l.y; }
        public Shape2D Inflated(float by) { Shape2D s = this; s.r += by; s.half += new Vector2(by, by); return s; }

        public bool Contains(Vector2 p)
        {
            if (circle) return (p - c).sqrMagnitude <= r * r;
            Vector2 l = Local(p);
            return Mathf.Abs(l.x) <= half.x && Mathf.Abs(l.y) <= half.y;
        }

        // Overlap of a and b: normal points from a toward b, depth > 0 when they overlap; point lies on the touching boundary.
        public static bool Touch(Shape2D a, Shape2D b, float skin, out Vector2 normal, out float depth, out Vector2 point)
        {
            if (a.circle && b.circle)
            {
                Vector2 d = b.c - a.c;
                float dist = d.magnitude;
                normal = dist > 1e-6f ? d / dist : Vector2.up;
                depth = a.r + b.r - dist;
                point = a.c + normal * a.r;
            }
            else if (a.circle || b.circle)
            {
                Shape2D circ = a.circle ? a : b, box = a.circle ? b : a;
                CircleBox(circ, box, out normal, out depth, out point);
                if (a.circle) normal = -normal;
            }
            else
            {
                Vector2 d = b.c - a.c;
                normal = Vector2.up; depth = float.MaxValue;
                foreach (Vector2 n in new[] { a.ax, a.ay, b.ax, b.ay })
                {
                    float dist = Vector2.Dot(d, n), o = a.Project(n) + b.Project(n) - Mathf.Abs(dist);
                    if (o < depth) { depth = o; normal = dist < 0f ? -n : n; }
                }
                Vector2 ea = a.Extents, eb = b.Extents;
                Vector2 lo = new Vector2(Mathf.Max(a.c.x - ea.x, b.c.x - eb.x), Mathf.Max(a.c.y - ea.y, b.c.y - eb.y));
                Vector2 hi = new Vector2(Mathf.Min(a.c.x + ea.x, b.c.x + eb.x), Mathf.Min(a.c.y + ea.y, b.c.y + eb.y));
                point = (lo + hi) * 0.5f;
            }
            return depth >= -skin;
        }

        // normal from the box toward the circle
        static void CircleBox(Shape2D circ, Shape2D box, out Vector2 normal, out float depth, out Vector2 point)
        {
            Vector2 l = box.Local(circ.c);
            Vector2 q = new Vector2(Mathf.Clamp(l.x, -box.half.x, box.half.x), Mathf.Clamp(l.y, -box.half.y, box.half.y));
            Vector2 n;
            if (q.x != l.x || q.y != l.y)
            {
                Vector2 diff = l - q;
                float dist = diff.magnitude;
                n = diff / dist;
                depth = circ.r - dist;
            }
            else
            {
                float dx = box.half.x - Mathf.Abs(l.x), dy = box.half.y - Mathf.Abs(l.y);
                if (dx < dy) { n = new Vector2(l.x < 0f ? -1f : 1f, 0f); q.x = n.x * box.half.x; depth = circ.r + dx; }
                else { n = new Vector2(0f, l.y < 0f ? -1f : 1f); q.y = n.y * box.half.y; depth = circ.r + dy; }
            }
            normal = box.ax * n.x + box.ay * n.y;
            point = box.World(q);
        }

        // Distance along a unit direction to where the ray enters the shape; 0 when it starts inside.
        public bool Ray(Vector2 o, Vector2 dir, float max, out float t, out Vector2 normal)
        {
            t = 0f; normal = -dir;
            if (Contains(o)) return true;
            if (circle)
            {
                Vector2 m = o - c;
                float b = Vector2.Dot(m, dir), disc = b * b - (m.sqrMagnitude - r * r);
                if (b > 0f || disc < 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                normal = (o + dir * t - c).normalized;
                return t <= max;
            }
            Vector2 lo = Local(o), ld = new Vector2(Vector2.Dot(dir, ax), Vector2.Dot(dir, ay));
            float tmin = 0f, tmax = max;
            Vector2 ln = Vector2.zero;
            for (int i = 0; i < 2; i++)
            {
                float p = i == 0 ? lo.x : lo.y, d = i == 0 ? ld.x : ld.y, h = i == 0 ? half.x : half.y;
                if (Mathf.Abs(d) < 1e-8f) { if (Mathf.Abs(p) > h) return false; continue; }
                float t1 = (-h - p) / d, t2 = (h - p) / d;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; ln = i == 0 ? new Vector2(d > 0f ? -1f : 1f, 0f) : new Vector2(0f, d > 0f ? -1f : 1f); }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            normal = ax * ln.x + ay * ln.y;
            return true;
        }
    }
}
