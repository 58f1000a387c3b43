/*
 * Turns a colour grey by weighting its channels into one brightness, scaled by an intensity,
 * keeping alpha.
 */
using UnityEngine;

namespace UnityEngine {
    // Extension methods for colours
    public static class ColourExtensions
    {

        // Return an 'intense' grayscale value
        public static Color ToGreyscale(this Color colour, float intensity = 1f)
        {
            float lum = Luminance(colour) * intensity;
            return new Color(lum, lum, lum, colour.a);
        }

        public static float Luminance(this Color colour)
        {
            // Weights sum to 1: white gives 1.
            return 0.2126f * colour.r + 0.7152f * colour.g + 0.0722f * colour.b;
        }

    }

}
