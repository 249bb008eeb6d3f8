// Stand-in for the Unity engine's AudioSource and AudioClip (namespace UnityEngine). Nothing is
// heard: a source holds its settings, and a clip its settable length.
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
        float m_volume = 1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp01(value); }
        }

        // Nothing is heard and nothing reads whether a source is playing.
        public void Play()
        {
        }

        public void Stop()
        {
        }
    }
}
