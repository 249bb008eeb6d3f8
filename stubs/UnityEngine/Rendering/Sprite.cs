// Stand-in for the Unity engine's Sprite: an area of a texture with a pivot and a pixels-per-unit
// scale. Nothing is drawn; bounds (local, in world units) follows from rect, pivot and
// pixelsPerUnit as the engine's.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        // The area of the texture, in pixels.
        public Rect rect { get; private set; }

        public Rect textureRect
        {
            get { return rect; }
        }

        // In pixels from the rect's bottom-left corner.
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; } = 100f;

        // Local bounds in world units, the pivot at the origin.
        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
                Vector2 center = new Vector2((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit);
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        // pivot is relative to rect: (0, 0) its bottom-left corner, (1, 1) its top-right.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
            s.name = texture != null ? texture.name : "";
            return s;
        }
    }
}
