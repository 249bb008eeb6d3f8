// Stand-in for the Unity engine's RaycastHit2D: the result of a Physics2D ray or box cast.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }

        // Where the cast touched the collider.
        public Vector2 point { get; set; }

        public float distance { get; set; }

        // For a box cast, the box's centre at the hit; for a ray, the point.
        public Vector2 centroid { get; set; }

        public Rigidbody2D rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }
    }
}
