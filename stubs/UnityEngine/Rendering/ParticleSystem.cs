// Stand-in for the Unity engine's ParticleSystem. No particle is made. A played system counts as
// playing (and alive) for 1 s of scaled time, then stops by itself (it does not loop, so that an
// effect built in code ends). It plays when its object first becomes active (play on awake).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmitting = 1 }

    public sealed class ParticleSystem : Component
    {
        const float Duration = 1f;

        bool m_playing;
        float m_playStart;

        void Awake()
        {
            PlaySelf();
        }

        float Elapsed
        {
            get { return Time.time - m_playStart; }
        }

        bool SelfPlaying
        {
            get
            {
                if (!m_playing)
                {
                    return false;
                }
                if (Elapsed >= Duration)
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
            m_playStart = Time.time;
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

        public bool isPlaying
        {
            get { return SelfPlaying; }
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
    }
}
