// Stand-in for the Unity engine's Rigidbody2D and its enums (RigidbodyType2D, ForceMode2D,
// RigidbodySleepMode2D). No forces or gravity are simulated: the body holds its values and a
// dynamic body does not move by itself; a kinematic body moves by its velocity and angularVelocity
// each fixed step (Physics2DStep). position/rotation read and write the transform.
// AddTorque/AddForceAtPosition only do value bookkeeping on velocity/angularVelocity (an impulse
// at once, a force as one fixed step's worth), on dynamic bodies.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodySleepMode2D { StartAwake = 1, StartAsleep = 2 }

    public sealed class Rigidbody2D : Component
    {
        float m_mass = 1f;
        float m_inertia = -1f;
        bool m_sleeping;
        internal int m_movedStep; // the last fixed step (Physics2DStep) this kinematic body moved in

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public float mass
        {
            get { return m_mass; }
            set { m_mass = Math.Max(value, 0.0001f); }
        }

        public bool useAutoMass { get; set; }

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public bool freezeRotation { get; set; }

        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;

        Vector2 m_velocity;

        public Vector2 velocity
        {
            get { return m_velocity; }
            set
            {
                m_velocity = value;
                if (value != Vector2.zero)
                {
                    m_sleeping = false;
                }
            }
        }

        float m_angularVelocity;

        // Degrees per second.
        public float angularVelocity
        {
            get { return m_angularVelocity; }
            set
            {
                m_angularVelocity = value;
                if (value != 0f)
                {
                    m_sleeping = false;
                }
            }
        }

        // Rotational inertia: the value set, or else one computed from the attached box colliders
        // (m(w^2+h^2)/12, in world size); a body without colliders counts as a unit square.
        public float inertia
        {
            get { return m_inertia >= 0f ? m_inertia : AutoInertia(); }
            set { m_inertia = Math.Max(value, 0f); }
        }

        // Local to the body (rotated with it, not scaled), as the engine's.
        public Vector2 centerOfMass { get; set; }

        public Vector2 worldCenterOfMass
        {
            get { return position + (Vector2)(transform.rotation * (Vector3)centerOfMass); }
        }

        // The body's world position is its transform's (x, y).
        public Vector2 position
        {
            get
            {
                Vector3 p = transform.position;
                return new Vector2(p.x, p.y);
            }
            set
            {
                Vector3 p = transform.position;
                transform.position = new Vector3(value.x, value.y, p.z);
            }
        }

        // Degrees about z: the transform's z angle.
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set
            {
                Vector3 e = transform.eulerAngles;
                transform.rotation = Quaternion.Euler(e.x, e.y, value);
            }
        }

        public void Sleep()
        {
            m_sleeping = true;
        }

        public void WakeUp()
        {
            m_sleeping = false;
        }

        public bool IsSleeping()
        {
            return m_sleeping;
        }

        bool TakesForces
        {
            get { return bodyType == RigidbodyType2D.Dynamic; }
        }

        float ModeFactor(ForceMode2D mode)
        {
            return mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime;
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!TakesForces)
            {
                return;
            }
            Vector2 dv = force * (ModeFactor(mode) / mass);
            velocity = m_velocity + dv;
            m_sleeping = false;
        }

        // torque in N·m (Force) or N·m·s (Impulse); angularVelocity changes by torque / inertia,
        // in degrees per second.
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!TakesForces || freezeRotation)
            {
                return;
            }
            float i = inertia;
            if (i <= 0f)
            {
                return;
            }
            angularVelocity = m_angularVelocity + torque * ModeFactor(mode) / i * Mathf.Rad2Deg;
            m_sleeping = false;
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            if (!TakesForces)
            {
                return;
            }
            AddForce(force, mode);
            Vector2 r = position - worldCenterOfMass;
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }

        float AutoInertia()
        {
            float sum = 0f;
            int count = 0;
            foreach (Collider2D c in GetComponents<Collider2D>())
            {
                Vector3 s = transform.lossyScale;
                if (c is BoxCollider2D box)
                {
                    float w = box.size.x * Math.Abs(s.x), h = box.size.y * Math.Abs(s.y);
                    sum += (w * w + h * h) / 12f;
                    count++;
                }
            }
            if (count == 0)
            {
                return mass / 6f;
            }
            return mass * sum / count;
        }
    }
}
