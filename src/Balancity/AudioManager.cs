/*
 * Persistent singleton that spawns pooled-from-prefab audio sources as its children: one looping
 * music source and any number of effect sources. Music and effects go to separate mixer groups,
 * whose exposed volumes the enable flags switch between 0 and -80 dB and save to PlayerProfile.
 * Non-looping effects destroy themselves after their clip length, while looping ones stay in the
 * active list until ClearActiveClips. Music can be faded out or have its pitch eased each frame
 * through a SmoothInterpolator.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using System.Collections;
using Welsarex;

namespace Balancity
{
    public class AudioManager : MonoSingleton<AudioManager>
    {
        /// <summary>
        /// The prefab needs an AudioSource component; without one, SpawnAudioSource returns null.
        /// </summary>
        public GameObject m_audioSourcePrefab;
        public AudioMixer m_audioMixer;
        public AudioMixerGroup m_musicMixerGroup;
        public AudioMixerGroup m_soundFxMixerGroup;

        AudioSource m_currentMusic;
        /// <summary>
        /// Effect sources only; music sources are never added here.
        /// </summary>
        List<AudioSource> m_activeAudios;

        bool m_musicEnabled = true;
        bool m_soundEnabled = true;

        SmoothInterpolator m_pitchInterpolator;


        /// <summary>
        /// The pitch always eases from 1 to targetSpeed, whatever the current pitch; Update applies
        /// it while the interpolator is valid.
        /// </summary>
        public void SlowDownMusic(float targetSpeed, float transitionTime)
        {
            m_pitchInterpolator.Start(1, targetSpeed, transitionTime);
        }


        public void Update()
        {            
            if(m_currentMusic != null && m_pitchInterpolator.IsValid())
            {
                m_currentMusic.pitch = m_pitchInterpolator.Update(Time.deltaTime);
            }
        }

        /// <summary>
        /// Unparents first because DontDestroyOnLoad only works on root GameObjects.
        /// </summary>
        protected override void SingletonAwake()
        {
            transform.parent = null;
            DontDestroyOnLoad(gameObject);

            m_pitchInterpolator = new SmoothInterpolator();

            m_activeAudios = new List<AudioSource>();
        }

        /// <summary>
        /// Applies the saved preferences through the setters so the mixer matches them; this also
        /// writes the same values back to PlayerProfile.
        /// </summary>
        void Start()
        {

            MusicEnabled = PlayerProfile.MusicEnabled;
            SoundFxEnabled = PlayerProfile.SoundFxEnabled;
        }

        public bool MusicEnabled
        {
            get
            {
                return m_musicEnabled;
            }
            set
            {
                m_musicEnabled = value;
                // 0 dB is full volume and -80 dB is effectively silent; the name must match a
                // parameter exposed on the mixer.
                m_audioMixer.SetFloat("MusicVolume", value ? 0 : -80);
                PlayerProfile.MusicEnabled = value;
            }
        }

        public bool SoundFxEnabled
        {
            get
            {
                return m_soundEnabled;
            }
            set
            {
                m_soundEnabled = value;
                m_audioMixer.SetFloat("SoundFxVolume", value ? 0 : -80);
                PlayerProfile.SoundFxEnabled = value;
            }
        }

        public void FadeOutMusic(float fadeOutTime)
        {
            if (m_currentMusic != null)
            {
                StartCoroutine(FadeOutMusicCoroutine(m_currentMusic, fadeOutTime));
            }

        }

        /// <summary>
        /// Volume falls linearly in unscaled time, so the fade continues while Time.timeScale is 0:
        /// a 2 s fade reaches 0.75 after 0.5 s. A time of zero or less destroys the source at once.
        /// The loop stops early if the source is destroyed elsewhere.
        /// </summary>
        IEnumerator FadeOutMusicCoroutine(AudioSource music, float fadeOutTime)
        {
            if (fadeOutTime > 0.0f)
            {
                var fadeOutProgress = fadeOutTime;
                while (music != null && fadeOutProgress > 0)
                {               
                    fadeOutProgress -= Time.unscaledDeltaTime;
                    music.volume = fadeOutProgress / fadeOutTime;
                    yield return null;
                }
            }

            if (music != null)
            {
                Destroy(music.gameObject);
            }
        }

        /// <summary>
        /// The new source is spawned before the old one is removed, so a null clip leaves the
        /// current music playing. Any running pitch interpolation is stopped.
        /// </summary>
        public AudioSource PlayMusic(AudioClip music)
        {
            var src = SpawnAudioSource(music, true);
            if (src == null)
            {
                return null;
            }

            if (m_currentMusic != null)
            {
                m_currentMusic.Stop();
                Destroy(m_currentMusic.gameObject);
            }
            m_pitchInterpolator.Stop();
            src.spatialBlend = 0;
            src.loop = true;
            src.outputAudioMixerGroup = m_musicMixerGroup;
            src.Play();
            m_currentMusic = src;
            return m_currentMusic;
        }

        /// <summary>
        /// Ignored for 2D clips, since they use spatialBlend 0.
        /// </summary>
        static Vector3 defaultPos = new Vector3(0, 0, 0);

        public AudioSource PlayClip2d(AudioClip clip, bool loop = false)
        {
            return PlayClip(clip, loop, false, defaultPos);
        }

        public AudioSource PlayClip3d(AudioClip clip, Vector3 pos, bool loop = false)
        {
            return PlayClip(clip, loop, true, pos);
        }

        /// <summary>
        /// Destroys every tracked effect, looping ones included; pending KillSound coroutines then
        /// find their source null.
        /// </summary>
        public void ClearActiveClips()
        {
            foreach(var src in m_activeAudios)
            {
                if(src != null && src.gameObject != null)
                {
                    Destroy(src.gameObject);
                }
            }
            m_activeAudios.Clear();
        }

        AudioSource PlayClip(AudioClip clip, bool loop, bool is3d, Vector3 pos)
        {
            var src = SpawnAudioSource(clip);
            if (src == null)
            {
                return null;
            }

            // spatialBlend 1 is fully positional; 0 is flat 2D.
            if (is3d)
            {
                src.transform.position = pos;
                src.spatialBlend = 1;
            }
            else
            {
                src.spatialBlend = 0;
            }            
            src.loop = loop;
            src.outputAudioMixerGroup = m_soundFxMixerGroup;
            src.Play();

            // Looping effects are never destroyed automatically; only ClearActiveClips or the
            // caller removes them.
            if(!loop)
            {
                StartCoroutine(KillSound(src));
            }

            return src;
        }

        /// <summary>
        /// WaitForSeconds uses scaled time, so this countdown pauses while Time.timeScale is 0.
        /// </summary>
        IEnumerator KillSound(AudioSource src)
        {
            yield return new WaitForSeconds(src.clip.length);
            m_activeAudios.Remove(src);
            if(src != null)
            {
                Destroy(src.gameObject);
            }
        }


        AudioSource SpawnAudioSource(AudioClip clip, bool isMusic = false)
        {
            if (clip == null)
            {
                return null;
            }

            var goAudio = Instantiate(m_audioSourcePrefab);
            if (goAudio == null)
            {
                return null;
            }

            var src = goAudio.GetComponent<AudioSource>();
            if (src == null)
            {
                return null;
            }
            // Parenting to the manager lets the sources survive scene loads along with it.
            goAudio.transform.parent = transform;
            src.clip = clip;

            if (!isMusic)
            {
                m_activeAudios.Add(src);
            }

            return src;
        }
    }
}
