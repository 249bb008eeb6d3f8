// Stand-in for the Unity engine's 2D colliders: Collider2D, BoxCollider2D.
// They hold their shape; bounds is the world axis-aligned box of the shape placed by the object's
// transform (position, rotation, lossyScale) and offset; empty when the collider is disabled or its
// object inactive, as the engine's. Contacts between them (OnTrigger*2D, OnCollisionEnter2D) are
// found from these bounds each fixed step by Physics2DStep.
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get { return gameObject.GetComponentInParent<Rigidbody2D>(); }
        }

        public Bounds bounds
        {
            get
            {
                if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                return ComputeWorldBounds();
            }
        }

        // The shape's world axis-aligned box. The base class has no shape: a point at the offset.
        internal virtual Bounds ComputeWorldBounds()
        {
            return new Bounds(transform.TransformPoint((Vector3)offset), Vector3.zero);
        }

        // World box of local corners placed by the transform.
        internal Bounds BoundsOfLocalRect(Vector2 center, Vector2 size)
        {
            Vector2 h = size * 0.5f;
            Transform t = transform;
            Vector3 p0 = t.TransformPoint(new Vector3(center.x - h.x, center.y - h.y, 0f));
            Vector3 p1 = t.TransformPoint(new Vector3(center.x + h.x, center.y - h.y, 0f));
            Vector3 p2 = t.TransformPoint(new Vector3(center.x + h.x, center.y + h.y, 0f));
            Vector3 p3 = t.TransformPoint(new Vector3(center.x - h.x, center.y + h.y, 0f));
            float minX = Math.Min(Math.Min(p0.x, p1.x), Math.Min(p2.x, p3.x));
            float maxX = Math.Max(Math.Max(p0.x, p1.x), Math.Max(p2.x, p3.x));
            float minY = Math.Min(Math.Min(p0.y, p1.y), Math.Min(p2.y, p3.y));
            float maxY = Math.Max(Math.Max(p0.y, p1.y), Math.Max(p2.y, p3.y));
            float z = t.position.z;
            return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, z), new Vector3(maxX - minX, maxY - minY, 0f));
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Bounds ComputeWorldBounds()
        {
            return BoundsOfLocalRect(offset, size);
        }
    }
}
