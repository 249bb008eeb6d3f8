/*
 * Produces a sinusoidal 2D shake offset for a limited time. Initialize sets the duration, period,
 * amplitude-scaled direction and priority. Update is called with each time step, counts the timer
 * down and returns the current offset. A request with a lower priority than the active one is
 * ignored, and the priority drops to zero when the timer runs out. Abort cuts the remaining time
 * to less than one cycle.
 */
using UnityEngine;

namespace Balancity
{
    [System.Serializable]
    public class JitterParams
    {
        public float m_time;
        public float m_amplitude;
        public float m_frequency;
        public int m_priority;
    }

    public class FLJitter2D
    {
        private float m_JitterTime;
        private float m_JitterFrequency;
        private Vector2 m_JitterDirection;
        private int m_priority;

        public void Start()
        {
            m_JitterTime = 0.0f;
            m_JitterFrequency = 0.0f;
            m_JitterDirection.Set(1.0f, 0.0f);
        }

        public void Initialize(JitterParams jitter, Vector2 direction)
        {
            if (jitter.m_priority < m_priority)
                return;

            m_JitterTime = jitter.m_time;
            m_JitterFrequency = jitter.m_frequency;

            m_JitterDirection = jitter.m_amplitude * direction;
            m_priority = jitter.m_priority;
        }

        public Vector2 Update(float dt)
        {
            if (m_JitterTime <= 0.0f)
            {
                m_priority = 0;
                return Vector2.zero;
            }

            m_JitterTime -= dt;
            if (m_JitterTime < 0.0f)
            {
                m_JitterTime = 0.0f;
                m_priority = 0;
            }

            // m_JitterFrequency acts as the period in seconds. With 0.5 and 0.125 left, the sine
            // argument is 2π·0.25, so the offset is the full scaled direction.
            float scale = Mathf.Sin(Mathf.PI * 2 * m_JitterTime / m_JitterFrequency);
            return scale * m_JitterDirection;
        }

        public void Abort(int priority)
        {
            if (priority < m_priority)
                return;

            if (m_JitterTime > 0.0f)
            {
                // Keeps only the leftover of the current cycle. For example, 1.3 left with period
                // 0.5 becomes 0.3.
                m_JitterTime = m_JitterTime % m_JitterFrequency;
            }
        }
    }
}
