// Stand-in for UnityEngine.Collider2D, BoxCollider2D, CircleCollider2D, PolygonCollider2D, Collision2D, ContactPoint2D
// and RaycastHit2D (Unity engine): plain shapes (box, circle, polygon as its bounds) that the physics step tests.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Each collider reduces to a world-space Shape2D (a box, a circle, or a polygon's bounds) that
    /// the physics step and the queries test. It finds its body by walking up the parents, and
    /// takes its material from itself or from that body.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public PhysicsMaterial2D sharedMaterial;

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        public Bounds bounds { get { Shape2D s = Shape(); return new Bounds(s.c, s.Extents * 2f); } }

        internal virtual Shape2D Shape() { return Shape2D.Box(transform, offset, Vector2.zero); }
        internal PhysicsMaterial2D Material() { return sharedMaterial ?? attachedRigidbody?.sharedMaterial; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Shape2D Shape() { return Shape2D.Box(transform, offset, size); }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Shape2D Shape()
        {
            Vector3 s = transform.lossyScale;
            return new Shape2D { circle = true, c = transform.TransformPoint(offset), r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)) };
        }
    }

    // Tested as the axis-aligned bounds of its points.
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        internal override Shape2D Shape()
        {
            if (points == null || points.Length == 0) return base.Shape();
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = -min;
            foreach (Vector2 p in points)
            {
                Vector2 w = transform.TransformPoint(p + offset);
                min = new Vector2(Mathf.Min(min.x, w.x), Mathf.Min(min.y, w.y));
                max = new Vector2(Mathf.Max(max.x, w.x), Mathf.Max(max.y, w.y));
            }
            return new Shape2D { c = (min + max) * 0.5f, half = (max - min) * 0.5f, ax = Vector2.right, ay = Vector2.up };
        }
    }

    public class Collision2D
    {
        internal Collider2D other;
        internal ContactPoint2D[] points;

        public Collider2D collider => other;
        public Rigidbody2D rigidbody => other.attachedRigidbody;
        // As Unity: the other body's object when the other collider has a body (which may be its parent).
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : other.gameObject;
        public Transform transform => gameObject.transform;
        /// <summary>
        /// Each collision here carries one contact point, at the Shape2D touch point. Unity can
        /// report two for a face contact.
        /// </summary>
        public ContactPoint2D[] contacts => points;
    }

    public struct ContactPoint2D
    {
        internal Vector2 p, n;
        internal Collider2D other;
        public Vector2 point => p;
        public Vector2 normal => n;
        public Collider2D collider => other;
    }

    public struct RaycastHit2D
    {
        internal Collider2D hitCollider;
        internal Vector2 p, n;
        internal float d;

        public Collider2D collider => hitCollider;
        public Vector2 point => p;
        public Vector2 normal => n;
        public float distance => d;
        public Transform transform => hitCollider != null ? hitCollider.transform : null;
        public Rigidbody2D rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) { return hit.hitCollider != null; }
    }
}
