// Stand-in for the Unity engine's ParticleSystem with its main module. No particle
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
        MinMaxGradient m_startColor = new MinMaxGradient(Color.white);

        bool m_playing;
        float m_playStart;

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
            get { return Now - m_playStart; }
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
                }
                return m_playing;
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
            }
        }

        public void Clear(bool withChildren = true)
        {
        }

        public bool isPlaying
        {
            get { return SelfPlaying; }
        }

        public bool isStopped
        {
            get { return !SelfPlaying; }
        }

        // Alive while this system (or, with children, any system under it) is playing.
        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.SelfPlaying)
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

            public MinMaxGradient startColor
            {
                get { return m_ps.m_startColor; }
                set { m_ps.m_startColor = value; }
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
