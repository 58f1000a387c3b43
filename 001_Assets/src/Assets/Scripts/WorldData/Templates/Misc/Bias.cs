using System;
using System.Collections.Generic;
using System.Data;
using Dalrolin.Core;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Misc
{
    /// <summary>
    /// A leaning of an occupation towards the low, middle or high third of a range, used for
    /// attributes and order skills.
    /// </summary>
    public class Bias : DataTemplate
    {
        public enum Flags { NEGATIVE, NONE, POSITIVE }

        public Flags Flag { get; private set; }

        public Bias(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
        }

        /// <summary>
        /// The part of min..max a bias covers: NEGATIVE the lowest third, NONE the middle third,
        /// POSITIVE the highest.
        /// </summary>
        private static void GetBand(Flags bias, float min, float max, out float low, out float high)
        {
            float third = (max - min) / 3f;
            switch (bias)
            {
                case Flags.NEGATIVE:
                    low = min;
                    high = min + third;
                    break;
                case Flags.NONE:
                    low = min + third;
                    high = max - third;
                    break;
                case Flags.POSITIVE:
                    low = max - third;
                    high = max;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("bias");
            }
        }

        /// <summary>
        /// A value in the bias's band, rounded to a whole number, so integer attributes rolled
        /// from it always match the same bias again.
        /// </summary>
        public static float Generate(Flags bias, float min, float max)
        {
            float low, high;
            GetBand(bias, min, max, out low, out high);
            return (float) Math.Round(Rng.Range(low, high));
        }

        /// <summary>
        /// Every bias whose band holds the value, with half a point of tolerance for rounding, so
        /// a value on a band edge matches both neighbours.
        /// </summary>
        public static HashSet<Flags> BiasMatches(float value, MinMax range)
        {
            var matches = new HashSet<Flags>();
            foreach (Flags bias in Enum.GetValues(typeof(Flags)))
            {
                float low, high;
                GetBand(bias, range.Min, range.Max, out low, out high);
                if (value >= low - 0.5f && value <= high + 0.5f)
                    matches.Add(bias);
            }
            return matches;
        }
    }
}
