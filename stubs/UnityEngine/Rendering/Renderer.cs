// Stand-in for the Unity engine's Renderer, SpriteRenderer and ParticleSystemRenderer. Nothing is
// drawn; they hold their values. material answers an instance of sharedMaterial owned by this
// renderer (made on first read, as the engine's); bounds is the world box of what is drawn
// (for a SpriteRenderer its sprite's bounds placed by the transform); isVisible tells whether
// that box meets the view of an enabled orthographic camera.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_sharedMaterial;
        Material m_instance;
        int m_instanceOwnerId;

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get { return m_sharedMaterial; }
            set
            {
                m_sharedMaterial = value;
                m_instance = null;
            }
        }

        // This renderer's own copy of sharedMaterial (a default material when none is set).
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

        public bool isVisible
        {
            get
            {
                if (!enabled || gameObject == null || !gameObject.IsLive)
                {
                    return false;
                }
                Bounds b = bounds;
                foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                {
                    if (cam.enabled && cam.SeesBox(b))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public class SpriteRenderer : Renderer
    {
        Vector2 m_size = Vector2.one;
        bool m_sizeSet;

        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }

        public SpriteDrawMode drawMode { get; set; }

        // The drawn size in local units: the size set, or else the sprite's.
        public Vector2 size
        {
            get
            {
                if (m_sizeSet || sprite == null)
                {
                    return m_size;
                }
                Bounds b = sprite.bounds;
                return new Vector2(b.size.x, b.size.y);
            }
            set
            {
                m_size = value;
                m_sizeSet = true;
            }
        }

        // The sprite's bounds (mirrored by flipX/flipY) placed by the transform.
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
                if (drawMode != SpriteDrawMode.Simple && m_sizeSet)
                {
                    h = m_size * 0.5f;
                }
                if (flipX)
                {
                    c.x = -c.x;
                }
                if (flipY)
                {
                    c.y = -c.y;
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
