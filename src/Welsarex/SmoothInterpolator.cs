/*
 * Eases a float from one value to another over a total time along a sine curve, returning the
 * eased value from each Update call as the time runs down.
 */
using UnityEngine;

namespace Welsarex
{
    public class SmoothInterpolator
    {
        float m_from;
        float m_to;
        float m_totalTime;
        float m_timeLeft;

        public SmoothInterpolator()
        {
            m_from = 0;
            m_to = 0;
            m_totalTime = 1;
            m_timeLeft = 0;
        }

        public void Stop()
        {
            m_timeLeft = 0;
        }

        public bool IsValid()
        {
            return m_timeLeft > 0;
        }

        public void Start(float fromValue, float toValue, float totalTime)
        {
            m_from = fromValue;
            m_to = toValue;
            m_totalTime = totalTime;
            m_timeLeft = totalTime;
        }

        public float Update(float timeDelta)
        {
            m_timeLeft -= timeDelta;
            if (m_timeLeft < 0) m_timeLeft = 0;
            // Time left over total time goes from 1 to 0, so the sine term moves from 1 to -1: the
            // result is from at the start, the midpoint halfway, and to at the end.
            return m_to + (m_from - m_to) * (0.5f + 0.5f *Mathf.Sin(Mathf.PI * ((m_timeLeft / m_totalTime) - 0.5f)));
        }
    }
}
