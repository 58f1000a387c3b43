// Stand-in for UnityEngine.Mathf: the engine's float maths helpers.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 1f / Deg2Rad;
        /// <summary>
        /// Always the smallest denormal float here; Unity's Mathf.Epsilon switches to the smallest
        /// normal float on platforms that flush denormals to zero.
        /// </summary>
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Tan(float f) { return (float)Math.Tan(f); }
        public static float Atan(float f) { return (float)Math.Atan(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }

        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Ceil(float f) { return (float)Math.Ceiling(f); }
        /// <summary>Rounds to the nearest integer; halves go to the even neighbour, as the engine does.</summary>
        public static float Round(float f) { return (float)Math.Round(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }

        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
        /// <summary>Clamps to [0, 1]; NaN gives 0.</summary>
        public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value >= 0f ? value : 0f; }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

        public static float InverseLerp(float a, float b, float value) { return a != b ? Clamp01((value - a) / (b - a)) : 0f; }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Math.Sign(target - current) * maxDelta;
        }

        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);
        }

        public static bool IsPowerOfTwo(int value) { return value > 0 && (value & (value - 1)) == 0; }

        /// <summary>The smallest power of two at least <paramref name="value"/>; 0 for 0.</summary>
        public static int NextPowerOfTwo(int value)
        {
            value -= 1;
            value |= value >> 16; value |= value >> 8; value |= value >> 4; value |= value >> 2; value |= value >> 1;
            return value + 1;
        }

        /// <summary>The power of two nearest <paramref name="value"/> (the higher one on a tie).</summary>
        public static int ClosestPowerOfTwo(int value)
        {
            if (value <= 1) return 1;
            int next = NextPowerOfTwo(value), previous = next >> 1;
            return next - value <= value - previous ? next : previous;
        }

        static readonly int[] perm = BuildPermutation();

        static int[] BuildPermutation()
        {
            // The lattice hashes come from a shuffle seeded with 1, so the noise pattern is fixed
            // between runs but is not the one Unity's PerlinNoise produces.
            var rng = new System.Random(1);
            int[] p = new int[512];
            for (int i = 0; i < 256; i++) p[i] = i;
            for (int i = 255; i > 0; i--)
            {
                int j = rng.Next(i + 1), t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            for (int i = 0; i < 256; i++) p[256 + i] = p[i];
            return p;
        }

        static float Gradient(int hash, float x, float y)
        {
            switch (hash & 7)
            {
                case 0: return x + y; case 1: return -x + y; case 2: return x - y; case 3: return -x - y;
                case 4: return x; case 5: return -x; case 6: return y; default: return -y;
            }
        }

        static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

        /// <summary>2D gradient (Perlin) noise with period 256, mapped to [0, 1]; 0.5 on integer lattice points.</summary>
        public static float PerlinNoise(float x, float y)
        {
            float fx = (float)Math.Floor(x), fy = (float)Math.Floor(y);
            int xi = (int)((long)fx & 255), yi = (int)((long)fy & 255);
            float dx = x - fx, dy = y - fy, u = Fade(dx), v = Fade(dy);
            int aa = perm[perm[xi] + yi], ab = perm[perm[xi] + yi + 1], ba = perm[perm[xi + 1] + yi], bb = perm[perm[xi + 1] + yi + 1];
            float x1 = Gradient(aa, dx, dy) + (Gradient(ba, dx - 1f, dy) - Gradient(aa, dx, dy)) * u;
            float x2 = Gradient(ab, dx, dy - 1f) + (Gradient(bb, dx - 1f, dy - 1f) - Gradient(ab, dx, dy - 1f)) * u;
            // Clamping keeps the result inside [0, 1] here, whereas Unity's PerlinNoise can return
            // values slightly below 0 or above 1.
            return Clamp01(0.5f + 0.5f * (x1 + (x2 - x1) * v));
        }
    }
}
