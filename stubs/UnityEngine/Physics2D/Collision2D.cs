// Stand-in for the Unity engine's Collision2D: the argument of OnCollisionEnter2D/Stay2D/Exit2D.
// Contacts are not simulated; whoever plays the engine (host or test) builds one and sends it
// with SendMessage. collider/rigidbody/gameObject/transform are the incoming object's;
// otherCollider/otherRigidbody the receiver's, as the engine's.
namespace UnityEngine
{
    public class Collision2D
    {
        Rigidbody2D m_rigidbody;
        Rigidbody2D m_otherRigidbody;
        bool m_rigidbodySet;
        bool m_otherRigidbodySet;

        public Collision2D()
        {
        }

        // Stand-in only: a collision of the incoming collider with the receiver's otherCollider.
        public Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity)
        {
            this.collider = collider;
            this.otherCollider = otherCollider;
            this.relativeVelocity = relativeVelocity;
        }

        // The incoming collider.
        public Collider2D collider { get; set; }

        // The receiver's own collider.
        public Collider2D otherCollider { get; set; }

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

        public Rigidbody2D otherRigidbody
        {
            get { return m_otherRigidbodySet ? m_otherRigidbody : (otherCollider != null ? otherCollider.attachedRigidbody : null); }
            set
            {
                m_otherRigidbody = value;
                m_otherRigidbodySet = true;
            }
        }

        // The incoming object: the rigidbody's, or else the collider's.
        public GameObject gameObject
        {
            get
            {
                Rigidbody2D rb = rigidbody;
                if (rb != null)
                {
                    return rb.gameObject;
                }
                return collider != null ? collider.gameObject : null;
            }
        }

        public Transform transform
        {
            get
            {
                GameObject go = gameObject;
                return go != null ? go.transform : null;
            }
        }
    }
}
