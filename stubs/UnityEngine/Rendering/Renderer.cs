// Stand-in for the Unity engine's Renderer, SpriteRenderer and ParticleSystemRenderer. Nothing is
// drawn; they hold their values. material answers this renderer's own material (made on first
// read, as the engine's); bounds is the world box of what is drawn (for a SpriteRenderer its
// sprite's bounds placed by the transform).
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_sharedMaterial;
        Material m_instance;
        int m_instanceOwnerId;

        public int sortingOrder { get; set; }

        // This renderer's own copy of the shared material (a default material when none is set).
        public Material material
        {
            get
            {
                if (m_instance == null || m_instanceOwnerId != GetInstanceID())
                {
                    Material source = m_sharedMaterial ?? new Material(Shader.Find("Sprites/Default"));
                    m_instance = new Material(source);
                    m_instance.name = source.name + " (Instance)";
                    m_instanceOwnerId = GetInstanceID();
                    m_sharedMaterial = m_instance;
                }
                return m_instance;
            }
            set
            {
                m_sharedMaterial = value;
                m_instance = value;
                m_instanceOwnerId = GetInstanceID();
            }
        }

        // World box of what is drawn; a plain renderer draws a point at its position.
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        // The sprite's bounds (mirrored by flipX) placed by the transform.
        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                {
                    return base.bounds;
                }
                Bounds local = sprite.bounds;
                Vector2 c = local.center;
                Vector2 h = local.extents;
                if (flipX)
                {
                    c.x = -c.x;
                }
                Transform t = transform;
                float minX = float.PositiveInfinity, minY = float.PositiveInfinity;
                float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
                for (int i = 0; i < 4; i++)
                {
                    float sx = (i & 1) == 0 ? -1f : 1f, sy = (i & 2) == 0 ? -1f : 1f;
                    Vector3 p = t.TransformPoint(new Vector3(c.x + sx * h.x, c.y + sy * h.y, 0f));
                    minX = Math.Min(minX, p.x);
                    maxX = Math.Max(maxX, p.x);
                    minY = Math.Min(minY, p.y);
                    maxY = Math.Max(maxY, p.y);
                }
                return new Bounds(new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, t.position.z), new Vector3(maxX - minX, maxY - minY, 0f));
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
