// Stand-in for the Unity engine's Random (only the members the game calls, plus InitState for seeding).
using System;

namespace UnityEngine
{
    // Backed by System.Random; InitState reseeds it so sequences can be repeated.
    public static class Random
    {
        private static System.Random s_rng = new System.Random();

        public static void InitState(int seed) { s_rng = new System.Random(seed); }

        // Uniform in [0, 1], both ends included.
        public static float value
        {
            get { return s_rng.Next(0, (1 << 24) + 1) / (float)(1 << 24); }
        }

        // Float range: min and max both included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            if (t >= 1f) return maxInclusive;
            float r = minInclusive + (maxInclusive - minInclusive) * t;
            float lo = Math.Min(minInclusive, maxInclusive), hi = Math.Max(minInclusive, maxInclusive);
            if (r < lo) r = lo;
            if (r > hi) r = hi;
            return r;
        }

        // Int range: min included, max excluded. Equal bounds return min; reversed bounds give a
        // value in (max, min], as Unity does.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)s_rng.NextInt64(minInclusive, maxExclusive);
            if (minInclusive > maxExclusive) return (int)(minInclusive - s_rng.NextInt64(0, (long)minInclusive - maxExclusive));
            return minInclusive;
        }

        // Uniform random point inside (or on) the circle of radius 1.
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = value * 2.0 * Math.PI;
                double radius = Math.Sqrt(value);
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }

        // Uniform random point on the surface of the sphere of radius 1.
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = 2.0 * value - 1.0;
                double angle = value * 2.0 * Math.PI;
                double r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }
    }
}
