// Stand-in for UnityEngine.Physics2D (Unity engine): the queries, and the plain fixed step that moves bodies,
// pushes dynamic bodies out of solid colliders and sends the trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Each fixed step integrates every body, applies the hinge joints and tests every pair of
    /// active colliders once. It then pushes apart overlapping solid pairs with a linear impulse.
    /// Last, it compares the pairs touching now with those of the previous step to send the Enter,
    /// Stay and Exit messages.
    /// </summary>
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        const float Skin = 0.01f;
        class Contact { public Collider2D a, b; public bool trigger; public Vector2 normal, point; }
        static Dictionary<(int, int, bool), Contact> contacts = new Dictionary<(int, int, bool), Contact>();

#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void Hook() { Engine.FixedStep += dt => Simulate(dt); }
#pragma warning restore CA2255

        static bool InMask(Collider2D c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }

        static List<Collider2D> Colliders()
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (GameObject go in Engine.Objects)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components) if (c is Collider2D col && col.enabled && !col.destroyed) list.Add(col);
            return list;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, 0f, direction, distance, layerMask);
        }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return Cast(origin, radius, direction, distance, layerMask);
        }

        // The nearest collider the ray meets (shapes inflated by radius for a circle cast); triggers count, as do colliders it starts in.
        static RaycastHit2D Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D { d = float.MaxValue };
            Vector2 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return new RaycastHit2D();
            foreach (Collider2D c in Colliders())
            {
                if (!InMask(c, layerMask)) continue;
                if (c.Shape().Inflated(radius).Ray(origin, dir, distance, out float t, out Vector2 n) && t < best.d)
                    best = new RaycastHit2D { hitCollider = c, d = t, n = n, p = origin + dir * t - n * radius };
            }
            return best.hitCollider != null ? best : new RaycastHit2D();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Shape2D probe = new Shape2D { circle = true, c = point, r = radius };
            return Colliders().Where(c => InMask(c, layerMask) && Shape2D.Touch(probe, c.Shape(), 0f, out _, out _, out _)).ToArray();
        }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return Colliders().Where(c => InMask(c, layerMask) && c.Shape().Contains(point)).ToArray();
        }

        // As of the last fixed step.
        public static bool IsTouching(Collider2D collider1, Collider2D collider2)
        {
            return contacts.Values.Any(k => (k.a == collider1 && k.b == collider2) || (k.a == collider2 && k.b == collider1));
        }
        public static bool IsTouchingLayers(Collider2D collider, int layerMask = AllLayers)
        {
            return contacts.Values.Any(k => (k.a == collider && InMask(k.b, layerMask)) || (k.b == collider && InMask(k.a, layerMask)));
        }

        public static bool Simulate(float step)
        {
            List<Rigidbody2D> bodies = new List<Rigidbody2D>();
            List<HingeJoint2D> hinges = new List<HingeJoint2D>();
            foreach (GameObject go in Engine.Objects)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                    {
                        if (c.destroyed) continue;
                        if (c is Rigidbody2D rb) bodies.Add(rb);
                        else if (c is HingeJoint2D h && h.enabled) hinges.Add(h);
                    }

            // A body's pose is its own: move parents first, so that a child body is not carried along by a parent body.
            bodies = bodies.OrderBy(b => Depth(b.transform)).ToList();
            var poses = bodies.Select(b => { b.Integrate(step, out Vector2 p, out float r); return (p, r); }).ToList();
            for (int i = 0; i < bodies.Count; i++)
            {
                if (!bodies[i].Moves) continue;
                bodies[i].position = poses[i].p;
                if (bodies[i].angularVelocity != 0f) bodies[i].rotation = poses[i].r;
            }
            HashSet<(Rigidbody2D, Rigidbody2D)> joined = new HashSet<(Rigidbody2D, Rigidbody2D)>();
            foreach (HingeJoint2D h in hinges)
            {
                h.Solve();
                Rigidbody2D own = h.GetComponentInParent<Rigidbody2D>();
                if (own != null && h.connectedBody != null) { joined.Add((own, h.connectedBody)); joined.Add((h.connectedBody, own)); }
            }

            List<Collider2D> cols = Colliders();
            Rigidbody2D[] owners = cols.Select(c => c.attachedRigidbody).ToArray();
            Shape2D[] shapes = cols.Select(c => c.Shape()).ToArray();
            Dictionary<(int, int, bool), Contact> now = new Dictionary<(int, int, bool), Contact>();
            // Each pair is resolved once per step, in list order, without Unity's solver
            // iterations. A body pushed out of one collider can therefore still overlap another
            // until a later step.
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Rigidbody2D ra = owners[i], rb = owners[j];
                    if (ReferenceEquals(ra, rb)) continue;
                    bool trigger = cols[i].isTrigger || cols[j].isTrigger;
                    if (trigger ? !(Moves(ra) || Moves(rb)) : !(Dynamic(ra) || Dynamic(rb))) continue;
                    if (ra != null && rb != null && joined.Contains((ra, rb))) continue;
                    if (!Shape2D.Touch(shapes[i], shapes[j], Skin, out Vector2 n, out float depth, out Vector2 point)) continue;
                    if (trigger && depth < 0f) continue;
                    Contact k = new Contact { a = cols[i], b = cols[j], trigger = trigger, normal = n, point = point };
                    if (!trigger && depth > 0f)
                    {
                        Resolve(ra, rb, n, depth, cols[i].Material(), cols[j].Material());
                        for (int m = 0; m < cols.Count; m++)
                            if (owners[m] != null && (ReferenceEquals(owners[m], ra) || ReferenceEquals(owners[m], rb))) shapes[m] = cols[m].Shape();
                    }
                    int ia = cols[i].GetInstanceID(), ib = cols[j].GetInstanceID();
                    now[(Math.Min(ia, ib), Math.Max(ia, ib), trigger)] = k;
                }

            Dictionary<(int, int, bool), Contact> before = contacts;
            contacts = now;
            foreach (KeyValuePair<(int, int, bool), Contact> e in before)
                if (!now.ContainsKey(e.Key)) Send(e.Value, "Exit");
            foreach (KeyValuePair<(int, int, bool), Contact> e in now.ToArray())
                Send(e.Value, before.ContainsKey(e.Key) ? "Stay" : "Enter");
            return true;
        }

        static int Depth(Transform t) { int d = 0; for (; t.parent != null; t = t.parent) d++; return d; }
        static bool Moves(Rigidbody2D rb) { return rb != null && rb.Moves; }
        static bool Dynamic(Rigidbody2D rb) { return rb != null && rb.IsDynamic; }
        static Vector2 Velocity(Rigidbody2D rb) { return rb != null ? rb.velocity : Vector2.zero; }
        static float InverseMass(Rigidbody2D rb) { return Dynamic(rb) ? 1f / Mathf.Max(rb.mass, 1e-4f) : 0f; }

        // Push-out along the normal (a toward b), then an impulse that removes (or with bounciness reflects) the approach, with friction.
        static void Resolve(Rigidbody2D a, Rigidbody2D b, Vector2 n, float depth, PhysicsMaterial2D ma, PhysicsMaterial2D mb)
        {
            float ia = InverseMass(a), ib = InverseMass(b), sum = ia + ib;
            if (sum <= 0f) return;
            if (ia > 0f) a.position -= n * (depth * ia / sum);
            if (ib > 0f) b.position += n * (depth * ib / sum);
            Vector2 rel = Velocity(b) - Velocity(a);
            float vn = Vector2.Dot(rel, n);
            if (vn >= 0f) return;
            float bounce = -vn < 1f ? 0f : Mathf.Max(ma != null ? ma.bounciness : 0f, mb != null ? mb.bounciness : 0f);
            float friction = Mathf.Sqrt((ma != null ? ma.friction : 0.4f) * (mb != null ? mb.friction : 0.4f));
            float j = -(1f + bounce) * vn / sum;
            Vector2 tangent = rel - n * vn;
            float vt = tangent.magnitude, jt = 0f;
            if (vt > 1e-6f) { tangent /= vt; jt = Mathf.Min(vt / sum, friction * j); }
            // The impulse acts only on linear velocity, so contacts and friction never start a
            // body spinning, unlike Unity.
            Vector2 impulse = n * j - tangent * jt;
            if (ia > 0f) a.velocity -= impulse * ia;
            if (ib > 0f) b.velocity += impulse * ib;
        }

        // To every behaviour of the collider's object and of its body's object, disabled ones too.
        static void Send(Contact k, string phase)
        {
            if (k.trigger)
            {
                Deliver(k.a, "OnTrigger" + phase + "2D", k.b);
                Deliver(k.b, "OnTrigger" + phase + "2D", k.a);
                return;
            }
            Deliver(k.a, "OnCollision" + phase + "2D", Collision(k.b, -k.normal, k.point));
            Deliver(k.b, "OnCollision" + phase + "2D", Collision(k.a, k.normal, k.point));
        }

        static Collision2D Collision(Collider2D other, Vector2 normal, Vector2 point)
        {
            ContactPoint2D cp = new ContactPoint2D { p = point, n = normal, other = other };
            return new Collision2D { other = other, points = new[] { cp } };
        }

        static void Deliver(Collider2D c, string message, object arg)
        {
            if (c.destroyed || c.gameObject.destroyed) return;
            List<GameObject> targets = new List<GameObject> { c.gameObject };
            Rigidbody2D rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) targets.Add(rb.gameObject);
            foreach (GameObject go in targets)
                foreach (Component comp in go.components.ToArray())
                    if (comp is MonoBehaviour mb && !mb.destroyed) Engine.Invoke(mb, message, arg, true);
        }
    }
}
