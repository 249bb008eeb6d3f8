using UnityEngine;

namespace Balancity
{
    /// <summary>
    /// Integer that counts from one value to another over a duration. Example: Set(0, 100, 1, now)
    /// gives 50 half a second later and 100 from one second on.
    /// </summary>
    public class TimedCounter
    {
        private int m_from;
        private int m_to;
        private float m_duration;
        private float m_startTime;

        public void Set(int from, int to, float duration, float now)
        {
            m_from = from;
            m_to = to;
            m_duration = duration;
            m_startTime = now;
        }

        public int GetRound(float now)
        {
            // A zero duration jumps straight to the end value.
            if (m_duration <= 0f)
            {
                return m_to;
            }

            float k = Mathf.Clamp01((now - m_startTime) / m_duration);
            return Mathf.RoundToInt(Mathf.Lerp(m_from, m_to, k));
        }
    }
}
