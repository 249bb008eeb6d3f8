// Stand-in for the Unity engine's ParticleSystem with its main and emission modules. No particle
// is made. A played system counts as playing (and alive) for main.duration (default 1 s) of
// scaled time (unscaled with main.useUnscaledTime), then stops by itself; with main.loop set it
// plays until Stop. playOnAwake (default true) plays it when its object first becomes active.
// loop defaults to false here (the engine's default is true), so that an effect built in code
// ends unless asked to repeat.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        float m_duration = 1f;
        bool m_loop;
        bool m_playOnAwake = true;
        bool m_useUnscaledTime;
        float m_simulationSpeed = 1f;
        MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        MinMaxCurve m_startLifetime = new MinMaxCurve(5f);
        MinMaxCurve m_startSpeed = new MinMaxCurve(5f);
        MinMaxCurve m_startSize = new MinMaxCurve(1f);
        MinMaxCurve m_rateOverTime = new MinMaxCurve(10f);
        bool m_emissionEnabled = true;

        bool m_playing;
        bool m_paused;
        float m_playStart;
        float m_pausedElapsed;

        void Awake()
        {
            if (m_playOnAwake)
            {
                PlaySelf();
            }
        }

        float Now
        {
            get { return m_useUnscaledTime ? Time.unscaledTime : Time.time; }
        }

        float Elapsed
        {
            get { return m_paused ? m_pausedElapsed : (Now - m_playStart) * m_simulationSpeed; }
        }

        bool SelfPlaying
        {
            get
            {
                if (!m_playing)
                {
                    return false;
                }
                if (!m_loop && Elapsed >= m_duration)
                {
                    m_playing = false;
                    m_paused = false;
                    return false;
                }
                return !m_paused;
            }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren)
            {
                return new[] { this };
            }
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        void PlaySelf()
        {
            if (m_paused)
            {
                m_playStart = Now - m_pausedElapsed / (m_simulationSpeed > 0f ? m_simulationSpeed : 1f);
                m_paused = false;
                m_playing = true;
                return;
            }
            if (SelfPlaying)
            {
                return;
            }
            m_playing = true;
            m_playStart = Now;
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.PlaySelf();
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_playing = false;
                ps.m_paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.SelfPlaying)
                {
                    ps.m_pausedElapsed = ps.Elapsed;
                    ps.m_paused = true;
                }
            }
        }

        public void Clear(bool withChildren = true)
        {
        }

        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
        }

        public bool isPlaying
        {
            get { return SelfPlaying; }
        }

        public bool isPaused
        {
            get { return m_playing && m_paused; }
        }

        public bool isStopped
        {
            get { return !SelfPlaying && !m_paused; }
        }

        public bool isEmitting
        {
            get { return SelfPlaying && m_emissionEnabled; }
        }

        public float time
        {
            get { return m_playing ? (m_loop && m_duration > 0f ? Elapsed % m_duration : System.Math.Min(Elapsed, m_duration)) : 0f; }
        }

        public int particleCount
        {
            get { return 0; }
        }

        // Alive while this system (or, with children, any system under it) is playing or paused.
        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.SelfPlaying || ps.isPaused)
                {
                    return true;
                }
            }
            return false;
        }

        public MainModule main
        {
            get { return new MainModule(this); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_ps;

            internal MainModule(ParticleSystem ps)
            {
                m_ps = ps;
            }

            public float duration
            {
                get { return m_ps.m_duration; }
                set { m_ps.m_duration = value; }
            }

            public bool loop
            {
                get { return m_ps.m_loop; }
                set { m_ps.m_loop = value; }
            }

            public bool playOnAwake
            {
                get { return m_ps.m_playOnAwake; }
                set { m_ps.m_playOnAwake = value; }
            }

            public bool useUnscaledTime
            {
                get { return m_ps.m_useUnscaledTime; }
                set { m_ps.m_useUnscaledTime = value; }
            }

            public float simulationSpeed
            {
                get { return m_ps.m_simulationSpeed; }
                set { m_ps.m_simulationSpeed = value; }
            }

            public MinMaxGradient startColor
            {
                get { return m_ps.m_startColor; }
                set { m_ps.m_startColor = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return m_ps.m_startLifetime; }
                set { m_ps.m_startLifetime = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return m_ps.m_startSpeed; }
                set { m_ps.m_startSpeed = value; }
            }

            public MinMaxCurve startSize
            {
                get { return m_ps.m_startSize; }
                set { m_ps.m_startSize = value; }
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_ps;

            internal EmissionModule(ParticleSystem ps)
            {
                m_ps = ps;
            }

            public bool enabled
            {
                get { return m_ps.m_emissionEnabled; }
                set { m_ps.m_emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return m_ps.m_rateOverTime; }
                set { m_ps.m_rateOverTime = value; }
            }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                this.constant = constant;
                constantMin = constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                constant = max;
                constantMin = min;
                constantMax = max;
            }

            public float constant { get; set; }

            public float constantMin { get; set; }

            public float constantMax { get; set; }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
                colorMin = color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                color = max;
                colorMin = min;
                colorMax = max;
            }

            public Color color { get; set; }

            public Color colorMin { get; set; }

            public Color colorMax { get; set; }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }
    }
}
