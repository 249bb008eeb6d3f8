// Stand-in for the Unity engine's AudioSource and AudioClip (namespace UnityEngine). Nothing is
// heard: a played source counts as playing until its clip's length has passed at its pitch (in
// unscaled time, as audio is not slowed by Time.timeScale), then stops, unless it loops. A null
// clip plays nothing. A source with playOnAwake and a clip starts playing when it is enabled.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float m_length;

        AudioClip()
        {
        }

        // Stand-in-only: makes a clip of length seconds.
        public static AudioClip StandInCreate(string name, float length)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.length = length;
            return clip;
        }

        // Seconds; settable in the stand-in.
        public float length
        {
            get { return m_length; }
            set { m_length = Math.Max(0f, value); }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        bool m_playing;
        bool m_paused;
        float m_time;
        float m_volume = 1f;
        float m_pitch = 1f;
        int m_playFrame = -1;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public bool isPlaying
        {
            get { return m_playing && !m_paused; }
        }

        // Playback position in seconds.
        public float time
        {
            get { return m_time; }
            set { m_time = Math.Max(0f, value); }
        }

        public void Play()
        {
            m_paused = false;
            m_time = 0f;
            m_playing = clip != null;
            m_playFrame = Time.frameCount;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
            m_time = 0f;
        }

        public void Pause()
        {
            if (m_playing)
            {
                m_paused = true;
            }
        }

        public void UnPause()
        {
            m_paused = false;
        }

        void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }

        void Update()
        {
            if (!m_playing || m_paused || m_playFrame == Time.frameCount)
            {
                return;
            }
            if (clip == null)
            {
                Stop();
                return;
            }
            float length = clip.length;
            m_time += Time.unscaledDeltaTime * Math.Abs(m_pitch);
            if (m_time >= length)
            {
                if (loop && length > 0f)
                {
                    m_time %= length;
                }
                else if (!loop)
                {
                    m_playing = false;
                    m_time = 0f;
                }
            }
        }
    }
}
