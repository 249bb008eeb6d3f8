// Stand-in for the Unity engine's Camera. Nothing is rendered. The point conversions are the
// engine's projection from the camera's transform (position and rotation; it looks along its
// local +z), orthographicSize (half the view height in world units) and the screen size
// (Screen.width/height, or the target texture's), within rect (the viewport, normalized).
// Cameras are orthographic unless set otherwise (the game is 2D); a perspective camera uses
// fieldOfView. Camera.main is the first enabled, active camera tagged "MainCamera".
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float m_aspect = -1f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // The camera rendering now: none, since nothing renders.
        public static Camera current
        {
            get { return null; }
        }

        public bool orthographic { get; set; } = true;

        public float orthographicSize { get; set; } = 5f;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public Color backgroundColor { get; set; } = new Color(0.192157f, 0.3019608f, 0.4745098f, 0f);

        // The viewport within the screen, normalized.
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public RenderTexture targetTexture { get; set; }

        float TargetWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        float TargetHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        // The viewport in pixels.
        public Rect pixelRect
        {
            get
            {
                Rect r = rect;
                float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin);
                float x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
                return new Rect(x0 * TargetWidth, y0 * TargetHeight, (x1 - x0) * TargetWidth, (y1 - y0) * TargetHeight);
            }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        // Width over height of the viewport, unless set.
        public float aspect
        {
            get
            {
                if (m_aspect > 0f)
                {
                    return m_aspect;
                }
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set { m_aspect = value; }
        }

        public void ResetAspect()
        {
            m_aspect = -1f;
        }

        // Draws nothing.
        public void Render()
        {
        }

        // Half the view's height at distance z in front of the camera.
        float HalfHeight(float z)
        {
            if (orthographic)
            {
                return orthographicSize;
            }
            return z * (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight(local.z);
            float hw = hh * aspect;
            if (hh == 0f || hw == 0f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            return new Vector3(local.x / (2f * hw) + 0.5f, local.y / (2f * hh) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hh = HalfHeight(position.z);
            float hw = hh * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            float vx = p.width != 0f ? (position.x - p.x) / p.width : 0f;
            float vy = p.height != 0f ? (position.y - p.y) / p.height : 0f;
            return new Vector3(vx, vy, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        // Whether a world box meets this camera's view (orthographic: its turned view rectangle's
        // outline; perspective: always).
        internal bool SeesBox(Bounds b)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            if (!orthographic)
            {
                return true;
            }
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity;
            float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = ViewportToWorldPoint(new Vector3(i & 1, (i >> 1) & 1, 0f));
                minX = Math.Min(minX, p.x);
                maxX = Math.Max(maxX, p.x);
                minY = Math.Min(minY, p.y);
                maxY = Math.Max(maxY, p.y);
            }
            return b.min.x <= maxX && b.max.x >= minX && b.min.y <= maxY && b.max.y >= minY;
        }
    }
}
