// Stand-in for the Unity engine's Input, Touch, KeyCode and Screen. They answer what the host or
// a test set through the stand-in-only setters (SetTouches, PressKey, SetMouseButton).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3 }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> s_touches = new List<Touch>();
        static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        static int s_keyFrame = -1;
        static readonly bool[] s_mouseHeld = new bool[3];
        static readonly bool[] s_mouseDown = new bool[3];
        static int s_mouseFrame = -1;

        public static int touchCount
        {
            get { return s_touches.Count; }
        }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_mouseDown[button] && s_mouseFrame == Time.frameCount;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keyFrame == Time.frameCount && s_keysDown.Contains(key);
        }

        // Stand-in only: the touches of the coming frames.
        public static void SetTouches(params Touch[] touches)
        {
            s_touches.Clear();
            s_touches.AddRange(touches);
        }

        // Stand-in only: a key pressed during the next frame (frameCount + 1).
        public static void PressKey(KeyCode key)
        {
            s_keysDown.Clear();
            s_keysDown.Add(key);
            s_keyFrame = Time.frameCount + 1;
        }

        // Stand-in only: mouse button state from the next frame on.
        public static void SetMouseButton(int button, bool pressed)
        {
            s_mouseDown[button] = pressed && !s_mouseHeld[button];
            s_mouseHeld[button] = pressed;
            s_mouseFrame = Time.frameCount + 1;
        }

        internal static void Reset()
        {
            s_touches.Clear();
            s_keysDown.Clear();
            s_keyFrame = -1;
            s_mouseFrame = -1;
            for (int i = 0; i < 3; i++)
            {
                s_mouseHeld[i] = s_mouseDown[i] = false;
            }
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 320f;
    }
}
