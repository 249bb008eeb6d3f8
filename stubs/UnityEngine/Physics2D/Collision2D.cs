// Stand-in for the Unity engine's Collision2D: the argument of OnCollisionEnter2D, built by the
// fixed step's contacts (Physics2DStep). collider/rigidbody are the incoming object's, as the
// engine's; relativeVelocity is the incoming body's velocity less the receiver's.
namespace UnityEngine
{
    public class Collision2D
    {
        Rigidbody2D m_rigidbody;
        bool m_rigidbodySet;

        public Collision2D()
        {
        }

        // Stand-in only: a collision of the incoming collider with the receiver's otherCollider
        // (not kept: nothing reads it).
        public Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
        }

        // The incoming collider.
        public Collider2D collider { get; set; }

        public Vector2 relativeVelocity { get; set; }

        // The incoming body: the one set, or else the incoming collider's attached rigidbody.
        public Rigidbody2D rigidbody
        {
            get { return m_rigidbodySet ? m_rigidbody : (collider != null ? collider.attachedRigidbody : null); }
            set
            {
                m_rigidbody = value;
                m_rigidbodySet = true;
            }
        }
    }
}
