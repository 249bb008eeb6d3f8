/*
 * Tracks up to two touches in fixed slots. They are fed from Unity's touch input or, in test mode,
 * from press flags and positions set through TestInput. UpdateInput must run once per frame: it
 * saves the previous touch count and updates each TouchState, whose JustPressed and JustReleased
 * compare the current press flag with the previous update's. Positions stay in screen pixels and
 * become world points through the main camera stored in Start. The IM methods read Unity's first
 * touch directly and ignore both the slots and test mode.
 */
using UnityEngine;

namespace Balancity
{
public class GameInput : MonoSingleton<GameInput>
{
    private const int MaxTouch = 2;
    /// <summary>
    /// Static so TouchState, including its static UIToWorldPos, can reach it. It is set in Start,
    /// so world conversions need Start to have run.
    /// </summary>
    private static Camera m_mainCamera = null;

    public class TouchState
    {
        private Vector2 m_uiPos;    // Position in UI coordinates (in pixels)
        private bool m_pressed;
        private bool m_lastPressed;
        private int m_touchId;

        public bool JustReleased
        { get { return (!m_pressed && m_lastPressed); } }

        public bool JustPressed
        { get { return (m_pressed && !m_lastPressed); } }

        public bool Pressed
        { get { return m_pressed; } }

        public Vector2 UIPos
        { get { return m_uiPos; } }

        /// <summary>
        /// zPos becomes the screen point's z, which ScreenToWorldPoint takes as the distance from
        /// the camera.
        /// </summary>
        public Vector2 WorldPos(float zPos = 0.0f)
        { return m_mainCamera.ScreenToWorldPoint(new Vector3(m_uiPos.x, m_uiPos.y, zPos)); }

        public static Vector3 UIToWorldPos(float x, float y, float z)
        {
            return m_mainCamera.ScreenToWorldPoint(new Vector3(x, y, z));
        }

        public int TouchId
        { get { return m_touchId; } }

        /// <summary>
        /// Moves the current press flag into m_lastPressed, so with one call per frame JustPressed
        /// and JustReleased each hold for a single frame.
        /// </summary>
        public void Update(bool pressed, Vector2 pos, int touchId)
        {
            m_lastPressed = m_pressed;
            m_pressed = pressed;
            m_uiPos = pos;
            m_touchId = touchId;
        }
    }

    private TouchState[] m_touchState;
    public int TouchCount { get { return m_touchCount; } }
    private int m_touchCount;
    public int LastTouchCount { get { return m_lastTouchCount; } }
    private int m_lastTouchCount;

    private bool m_testInputMode;

    /// <summary>
    /// Test mode inputs, written by TestInput and copied into the slots on the next
    /// UpdateFromTestMode.
    /// </summary>
    private bool[] m_testButtonPressed = new bool[MaxTouch];
    private Vector2[] m_testButtonPos = new Vector2[MaxTouch];

    public TouchState GetTouchState(int touchId)
    {
        // Returns null for any index outside 0 to 1.
        if (touchId < 0 || touchId >= MaxTouch) return null;
        return m_touchState[touchId];
    }

    private void Start()
    {
        m_mainCamera = Camera.main;
        m_touchState = new TouchState[MaxTouch];
        
        for (int i = 0; i < MaxTouch; ++i)
            m_touchState[i] = new TouchState();
        m_touchCount = m_lastTouchCount = 0;
    }

    public void UpdateInput()
    {
        m_lastTouchCount = m_touchCount;
        if (m_testInputMode){
            UpdateFromTestMode();
        }
        else{
            UpdateFromTouch();
        }
    }

    private void UpdateFromTouch()
    {
        // Input.touchCount is stored unclamped, so TouchCount can exceed the two slots; only the
        // first two touches are stored.
        m_touchCount = Input.touchCount;
        int touchCount = Mathf.Min(m_touchCount, MaxTouch);
        for (int i = 0; i < touchCount; ++i)
        {
            Touch touch = Input.GetTouch(i);
            // Ended and Canceled count as not pressed, so the slot reports JustReleased on that
            // frame.
            bool pressed = (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary);
            m_touchState[i].Update(pressed, touch.position, touch.fingerId);
        }
        // Slots without a touch this frame count as released, where they were last.
        for (int i = touchCount; i < MaxTouch; ++i)
            m_touchState[i].Update(false, m_touchState[i].UIPos, m_touchState[i].TouchId);
    }

    public bool TestModeEnabled { get { return m_testInputMode; } }
    public void SetTestInputMode(bool enabled)
    {
        m_testInputMode = enabled;
    }

    public void UpdateFromTestMode()
    {
        m_touchCount = 0;
        for (int i = 0; i < MaxTouch; ++i)
        {
            TouchState state = m_touchState[i];
            // Test touches carry the id -1.
            state.Update(m_testButtonPressed[i], m_testButtonPos[i], -1);
            // The count becomes one more than the highest slot that is pressed or changed this
            // frame. For example, slot 0 idle and slot 1 just released gives 2.
            if (state.Pressed || state.JustPressed || state.JustReleased)
            {
                m_touchCount = i + 1;
            }
        }
    }

    public void TestInput(int touchIdx, bool pressed, Vector2 screenPos)
    {
        m_testButtonPos[touchIdx] = screenPos;
        m_testButtonPressed[touchIdx] = pressed;
    }

    /// <summary>
    /// Reads Unity's first touch directly, bypassing test mode and the slots.
    /// </summary>
    public bool IMIsMainTouchReleased()
    {
        bool released = false;
        if (Input.touchCount > 0)
        {
            released = (Input.GetTouch(0).phase == TouchPhase.Ended);
        }

        return released;
    }

    public bool IMIsMainTouchJustPressed()
    {
        bool pressed = false;
        if (Input.touchCount > 0)
        {
            pressed = (Input.GetTouch(0).phase == TouchPhase.Began);
        }

        return pressed;
    }
}
}
