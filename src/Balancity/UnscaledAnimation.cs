using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Plays a legacy clip on unscaled time, so it runs during loads and while the game is paused
    /// with timeScale 0. The clip is sampled on this object every update.
    /// </summary>
    public class UnscaledAnimation : MonoBehaviour
    {
        private AnimationClip m_clip;
        private float m_time;
        private bool m_playing = false;

        public void Play(AnimationClip clip)
        {
            m_clip = clip;
            m_time = 0f;
            m_playing = clip != null;
            if (m_playing)
            {
                m_clip.SampleAnimation(gameObject, 0f);
            }
        }

        public bool IsPlaying()
        {
            return m_playing;
        }

        void Update()
        {
            if (!m_playing)
            {
                return;
            }

            m_time += Time.unscaledDeltaTime;
            if (m_time >= m_clip.length)
            {
                // The last frame is sampled once, then the clip counts as done.
                m_clip.SampleAnimation(gameObject, m_clip.length);
                m_playing = false;
                return;
            }

            m_clip.SampleAnimation(gameObject, m_time);
        }
    }
}
