// Stand-in for the Unity engine's AnimationCurve and Keyframe (only the members the game calls).
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
    }

    // Keys are kept sorted by time. Evaluate interpolates linearly between neighbouring keys
    // (tangents are not modelled) and holds the first/last value outside the key range.
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { SetKeys(keys); }

        // A copy of the keys, as in Unity; assigning replaces all keys.
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set { SetKeys(value); }
        }

        public int length { get { return m_Keys.Length; } }

        private void SetKeys(Keyframe[] keys)
        {
            Keyframe[] copy = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            // Stable sort by time.
            int[] order = new int[copy.Length];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Keyframe[] sorted = new Keyframe[copy.Length];
            Array.Sort(order, (p, q) =>
            {
                int c = copy[p].time.CompareTo(copy[q].time);
                return c != 0 ? c : p.CompareTo(q);
            });
            for (int i = 0; i < order.Length; i++) sorted[i] = copy[order[i]];
            m_Keys = sorted;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Length;
            if (n == 0) return 0f;
            if (n == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;

            for (int i = 1; i < n; i++)
            {
                Keyframe k1 = m_Keys[i];
                if (time <= k1.time)
                {
                    Keyframe k0 = m_Keys[i - 1];
                    float dt = k1.time - k0.time;
                    if (dt <= 0f) return k1.value;
                    float t = (time - k0.time) / dt;
                    return k0.value + (k1.value - k0.value) * t;
                }
            }
            return m_Keys[n - 1].value;
        }
    }
}
