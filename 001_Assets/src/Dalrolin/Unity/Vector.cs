namespace Dalrolin.Unity
{
    using Dalrolin.Core;
    using UnityEngine;

    /// <summary>
    /// Positions within boxes and rectangles.
    /// </summary>
    public static class Vector
    {
        /// <summary>
        /// A random position inside the bounds, kept <paramref name="margin"/> away from each
        /// face; along an axis too short for the margin the centre is used.
        /// </summary>
        public static Vector3 RandomPositionInBounds(this Bounds bounds, float margin)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            return new Vector3(RandomBetween(min.x, max.x, margin), RandomBetween(min.y, max.y, margin), RandomBetween(min.z, max.z, margin));
        }

        private static float RandomBetween(float min, float max, float margin)
        {
            if (max - min <= margin * 2f)
            {
                return (min + max) * 0.5f;
            }
            return Rng.Range(min + margin, max - margin);
        }

        /// <summary>
        /// The point at fractions <paramref name="tx"/> across and <paramref name="ty"/> up the
        /// rectangle, each clamped to 0..1: (0, 0) is its minimum corner.
        /// </summary>
        public static Vector2 Lerp(this Rect rect, float tx, float ty)
        {
            return new Vector2(Mathf.Lerp(rect.xMin, rect.xMax, tx), Mathf.Lerp(rect.yMin, rect.yMax, ty));
        }

        /// <summary>
        /// The smallest rectangle holding all the given ones; an empty rectangle when there are
        /// none.
        /// </summary>
        public static Rect UnionOf(this System.Collections.Generic.IEnumerable<Rect> rects)
        {
            bool any = false;
            float xMin = 0f, yMin = 0f, xMax = 0f, yMax = 0f;

            foreach (var rect in rects)
            {
                xMin = any ? Mathf.Min(xMin, rect.xMin) : rect.xMin;
                yMin = any ? Mathf.Min(yMin, rect.yMin) : rect.yMin;
                xMax = any ? Mathf.Max(xMax, rect.xMax) : rect.xMax;
                yMax = any ? Mathf.Max(yMax, rect.yMax) : rect.yMax;
                any = true;
            }

            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }
    }
}
