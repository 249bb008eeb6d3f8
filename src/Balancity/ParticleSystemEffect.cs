using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// One-shot effect made of the particle systems under this object. StartEffect plays them
    /// and the callback is invoked once, on the first update where none is still playing.
    /// </summary>
    public class ParticleSystemEffect : MonoBehaviour
    {
        private ParticleSystem[] m_particleSystems;
        private System.Action m_onFinished;
        private bool m_running = false;

        public void StartEffect(System.Action onFinished)
        {
            m_onFinished = onFinished;
            m_particleSystems = GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem ps in m_particleSystems)
            {
                ps.Play();
            }
            m_running = true;
        }

        /// <summary>
        /// Stops emitting; the callback still comes once the live particles are gone.
        /// </summary>
        public void StopEffect()
        {
            if (m_particleSystems == null)
            {
                return;
            }

            foreach (ParticleSystem ps in m_particleSystems)
            {
                if (ps != null)
                {
                    ps.Stop();
                }
            }
        }

        void Update()
        {
            if (!m_running)
            {
                return;
            }

            foreach (ParticleSystem ps in m_particleSystems)
            {
                if (ps != null && (ps.isPlaying || ps.IsAlive()))
                {
                    return;
                }
            }

            // Cleared before the call, so the callback runs only once.
            m_running = false;
            System.Action onFinished = m_onFinished;
            m_onFinished = null;
            if (onFinished != null)
            {
                onFinished();
            }
        }
    }
}
