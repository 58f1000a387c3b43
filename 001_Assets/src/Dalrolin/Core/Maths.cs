namespace Dalrolin.Core
{
    using System.Collections.Generic;

    public static class Maths
    {
        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static float Clamp(this float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>
        /// Wraps an index into 0 to max inclusive, e.g. -1 gives max and max + 1 gives 0.
        /// </summary>
        public static int Wrap(this int value, int max)
        {
            int range = max + 1;
            return ((value % range) + range) % range;
        }

        /// <summary>
        /// Sets every element of the array to the value.
        /// </summary>
        public static void Populate<T>(this T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

        /// <summary>
        /// Clamps a fraction to 0 to 1.
        /// </summary>
        public static float ClampToPercent(this float value)
        {
            return Clamp(value, 0f, 1f);
        }

        /// <summary>
        /// The smallest power of two not below value; 1 for values below 1.
        /// </summary>
        public static int NextPowerOfTwo(int value)
        {
            int result = 1;
            while (result < value)
            {
                result <<= 1;
            }
            return result;
        }

        /// <summary>
        /// The middle value of the sorted values, or the mean of the two middle values when their
        /// number is even; 0 for no values.
        /// </summary>
        public static float Median(this IEnumerable<float> values)
        {
            var sorted = new List<float>(values);
            if (sorted.Count == 0)
            {
                return 0f;
            }
            sorted.Sort();
            int middle = sorted.Count / 2;
            return sorted.Count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) * 0.5f;
        }
    }

    public static class Array<T>
    {
        /// <summary>
        /// One shared empty array per element type.
        /// </summary>
        public static readonly T[] Empty = new T[0];
    }
}
