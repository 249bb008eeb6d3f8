// Stand-in for the Unity engine's RaycastHit2D: the result of a Physics2D ray or box cast.
// Converts to bool: true when something was hit.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }

        // Where the cast touched the collider.
        public Vector2 point { get; set; }

        public Vector2 normal { get; set; }

        public float distance { get; set; }

        // distance as a fraction of the cast's length (0 for an unbounded cast).
        public float fraction { get; set; }

        // For a box cast, the box's centre at the hit; for a ray, the point.
        public Vector2 centroid { get; set; }

        public Rigidbody2D rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }

        public Transform transform
        {
            get
            {
                Rigidbody2D rb = rigidbody;
                if (rb != null)
                {
                    return rb.transform;
                }
                return collider != null ? collider.transform : null;
            }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }
}
