// Stand-in for UnityEngine.Rigidbody2D, RigidbodyType2D, PhysicsMaterial2D and HingeJoint2D (Unity engine): plain bodies the fixed step integrates.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Bodies keep velocity and accumulated force in plain fields. The fixed step calls Integrate
    /// to get each new pose and writes it to the Transform. HingeJoint2D then holds a connected
    /// dynamic body at a fixed distance from the joint's object.
    /// </summary>
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public sealed class Rigidbody2D : Component
    {
        RigidbodyType2D type;
        [NonSerialized] Vector2 linear;
        [NonSerialized] float spin;
        [NonSerialized] Vector2 force;
        [NonSerialized] float torque;

        public float mass = 1f;
        public float gravityScale = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public PhysicsMaterial2D sharedMaterial;

        public RigidbodyType2D bodyType
        {
            get { return type; }
            set { type = value; if (value == RigidbodyType2D.Static) { linear = Vector2.zero; spin = 0f; } }
        }
        public bool isKinematic
        {
            get { return type == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }
        public Vector2 velocity { get { return linear; } set { if (type != RigidbodyType2D.Static) linear = value; } }
        public float angularVelocity { get { return spin; } set { if (type != RigidbodyType2D.Static) spin = value; } }
        public Vector2 position
        {
            get { return transform.position; }
            // Writes the Transform at once, unlike Unity, which moves the body and updates the
            // Transform after the next simulation step.
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { Vector3 e = transform.eulerAngles; transform.rotation = Quaternion.Euler(e.x, e.y, value); }
        }

        public void AddForce(Vector2 f) { if (type == RigidbodyType2D.Dynamic) force += f; }
        public void AddTorque(float t) { if (type == RigidbodyType2D.Dynamic) torque += t; }

        internal bool IsDynamic => type == RigidbodyType2D.Dynamic;
        internal bool Moves => type != RigidbodyType2D.Static;

        // Velocity from gravity, forces and drag; returns the new world position and rotation (applied by the caller, parents first).
        internal void Integrate(float dt, out Vector2 newPosition, out float newRotation)
        {
            if (type == RigidbodyType2D.Dynamic)
            {
                linear += (Physics2D.gravity * gravityScale + force / Mathf.Max(mass, 1e-4f)) * dt;
                spin += torque / Inertia() * Mathf.Rad2Deg * dt;
                linear *= 1f / (1f + drag * dt);
                spin *= 1f / (1f + angularDrag * dt);
            }
            force = Vector2.zero; torque = 0f;
            newPosition = position;
            newRotation = rotation;
            if (type == RigidbodyType2D.Static) return;
            newPosition += linear * dt;
            newRotation += spin * dt;
        }

        /// <summary>
        /// Inertia is taken about the centre of the first Collider2D only, ignoring its offset and
        /// any other colliders, which Unity includes.
        /// </summary>
        float Inertia()
        {
            float m = Mathf.Max(mass, 1e-4f), i = m * 0.1f;
            Collider2D c = GetComponent<Collider2D>();
            if (c is CircleCollider2D circle) { float r = circle.Shape().r; i = 0.5f * m * r * r; }
            else if (c != null) { Vector2 h = c.Shape().half; i = m * (h.x * h.x + h.y * h.y) / 3f; }
            return Mathf.Max(i, 1e-4f);
        }
    }

    public class PhysicsMaterial2D : Object
    {
        public float friction = 0.4f;
        public float bounciness;
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
    }

    // The joint's anchor is its object's position; the connected body keeps its distance to it and swings around it.
    public sealed class HingeJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        [NonSerialized] Rigidbody2D bound;
        [NonSerialized] float length, angle0, rotation0;

        internal void Solve()
        {
            Rigidbody2D body = connectedBody;
            if (body == null || !body.IsDynamic) return;
            Vector2 anchor = transform.position;
            Vector2 r = body.position - anchor;
            if (!ReferenceEquals(bound, body))
            {
                bound = body; length = r.magnitude; angle0 = Mathf.Atan2(r.y, r.x) * Mathf.Rad2Deg; rotation0 = body.rotation;
                return;
            }
            if (length < 1e-4f || r.magnitude < 1e-6f) { body.position = anchor; body.velocity = Vector2.zero; return; }
            Vector2 dir = r / r.magnitude;
            body.position = anchor + dir * length;
            Vector2 v = body.velocity - dir * Vector2.Dot(body.velocity, dir);
            body.velocity = v;
            body.rotation = rotation0 + Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - angle0;
            body.angularVelocity = (dir.x * v.y - dir.y * v.x) / length * Mathf.Rad2Deg;
        }
    }
}
