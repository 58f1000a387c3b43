namespace Dalrolin.Unity
{
    using UnityEngine;

    public static class InterpolationUtilities
    {
        /// <summary>
        /// From <paramref name="a"/> at t = 0 to <paramref name="b"/> at t = 1; t is clamped.
        /// </summary>
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Mathf.Clamp01(t);
        }

        /// <summary>
        /// Through three colours: <paramref name="a"/> at t = 0, <paramref name="b"/> at 0.5 and
        /// <paramref name="c"/> at 1; t is clamped.
        /// </summary>
        public static Color Lerp3(Color a, Color b, Color c, float t)
        {
            t = Mathf.Clamp01(t);
            return t < 0.5f ? Color.Lerp(a, b, t * 2f) : Color.Lerp(b, c, (t - 0.5f) * 2f);
        }
    }
}
