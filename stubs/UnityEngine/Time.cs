// Stand-in for the Unity engine's Time: follows from EngineLoop.Frame.
namespace UnityEngine
{
    public static class Time
    {
        static float s_deltaTime;
        static float s_frameDeltaTime;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float deltaTime
        {
            get { return s_deltaTime; }
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // realtimeSinceStartup only moves by the dt passed in here; Unity reads the real
            // clock.
            realtimeSinceStartup += dt;
            s_frameDeltaTime = dt * timeScale;
            s_deltaTime = s_frameDeltaTime;
            time += s_deltaTime;
        }

        internal static void BeginFixedStep()
        {
            s_deltaTime = fixedDeltaTime;
        }

        internal static void EndFixedStep()
        {
            s_deltaTime = s_frameDeltaTime;
        }

        internal static void Reset()
        {
            time = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            s_deltaTime = s_frameDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
