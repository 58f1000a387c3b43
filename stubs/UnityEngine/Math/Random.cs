// Stand-in for UnityEngine.Random: the engine's shared random source, backed by System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value { get { return rng.Next(0x1000001) / (float)0x1000000; } }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An int in [min, max) (max excluded); min when the two are equal, in (max, min] when max is below min.</summary>
        public static int Range(int min, int max)
        {
            if (max > min) return min + rng.Next(max - min);
            if (max < min) return min - rng.Next(min - max);
            return min;
        }

        /// <summary>A uniformly distributed point on the sphere of radius 1.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float sqr = p.sqrMagnitude;
                    if (sqr > 1E-06f && sqr <= 1f) return p / (float)Math.Sqrt(sqr);
                }
            }
        }
    }
}
