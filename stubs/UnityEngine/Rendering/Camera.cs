// Stand-in for the Unity engine's Camera. Nothing is rendered. The point conversions are the
// engine's projection from the camera's transform (position and rotation; it looks along its
// local +z), orthographicSize (half the view height in world units) and the screen size
// (Screen.width/height, or the target texture's); the viewport is the whole screen.
// Cameras are orthographic unless set otherwise (the game is 2D); a perspective camera has the
// engine's default 60 degree field of view. Camera.main is the first enabled, active camera
// tagged "MainCamera".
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

        public bool orthographic { get; set; } = true;

        public float orthographicSize { get; set; } = 5f;

        public RenderTexture targetTexture { get; set; }

        float TargetWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        float TargetHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        // The viewport in pixels: the whole screen (or target texture).
        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, TargetWidth, TargetHeight); }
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
            return z * (float)Math.Tan(60.0 * 0.5 * Math.PI / 180.0);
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
    }
}
