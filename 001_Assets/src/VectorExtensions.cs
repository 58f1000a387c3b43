/*
 * Adds conversions and geometry helpers for Unity vectors: converting to and from the integer
 * Point type, grid snapping, front and behind tests, polyline length, arc-length interpolation and
 * path smoothing. Smooth resamples a polyline at a fixed spacing, then inserts midpoints computed
 * by CatmullRom. The methods keep no state, and only Smooth changes the object it is given.
 */
using System;
using System.Collections.Generic;
using Dalrolin.Core;
using UnityEngine;

public static class VectorExtensions
{
    /// <summary>
    /// Truncation drops the fraction toward zero while the default uses Mathf.Round, so -1.7 gives
    /// -1 truncated and -2 rounded.
    /// </summary>
    public static Point ToPoint(this Vector2 v, bool truncate = false)
    {
        if (truncate)
        {
            return new Point((int) v.x, (int) v.y);
        }
        return new Point((int) Mathf.Round(v.x), (int) Mathf.Round(v.y));
    }

    /// <summary>
    /// Rounds each axis to the nearest multiple of increment: with 0.5, x = 1.3 becomes 1.3 / 0.5 =
    /// 2.6, rounded to 3, giving 1.5.
    /// </summary>
    public static Vector3 Snap(this Vector3 v, float increment)
    {
        return new Vector3
        {
            x = Mathf.Round(v.x / increment)*increment,
            y = Mathf.Round(v.y / increment)*increment,
            z = Mathf.Round(v.z / increment)*increment
        };
    }

    /// <summary>
    /// A target exactly perpendicular to forward, or at the source position (whose normalized
    /// offset is zero), counts as behind because the dot product is 0.
    /// </summary>
    public static bool IsBehind(Vector3 sourcePosition, Vector3 forward, Vector3 targetPosition)
    {
        return Vector3.Dot((targetPosition - sourcePosition).normalized, forward) <= 0.0f;
    }

    public static bool IsInFront(Vector3 sourcePosition, Vector3 forward, Vector3 targetPosition)
    {
        return !IsBehind(sourcePosition, forward, targetPosition);
    }

    /// <summary>
    /// Sums the segments joining the first count points, where -1 means all points and larger
    /// counts are capped at the array length; three points with count 2 give only the first
    /// segment's length.
    /// </summary>
    public static float Distance(this Vector3[] vectors, int count = -1)
    {
        if (vectors == null || vectors.Length <= 1)
        {
            return 0;
        }

        if (count == -1)
        {
            count = vectors.Length;
        }
        else
        {
            count = Mathf.Min(count, vectors.Length);
        }

        var distanceSum = 0f;
        for (var i = 0; i < count - 1; i++)
        {
            distanceSum += Vector3.Distance(vectors[i], vectors[i + 1]);
        }
        return distanceSum;
    }

    /// <summary>
    /// Finds the point at fraction t of the total length of the first length points, not of their
    /// count. For (0,0,0), (1,0,0), (3,0,0) and t = 0.5, the total is 3 and the target 1.5 falls in
    /// the second segment (1 to 3), whose local ratio 0.25 gives (1.5,0,0).
    /// </summary>
    public static Vector3 Lerp(this Vector3[] vectors, int length, float t)
    {
        Vector3 result = Vector3.zero;
        float vectorsDistance = 0;
        //Cache the individual distances to calculate the real T
        var distanceAtSegment = new float[length];
        distanceAtSegment[0] = 0;

        for (var i = 0; i < length - 1; i++)
        {
            vectorsDistance += Vector3.Distance(vectors[i], vectors[i + 1]);
            distanceAtSegment[i + 1] = vectorsDistance;
        }

        // Mathf.Lerp clamps t to 0..1, so realRatio is a distance along the polyline, not a ratio.
        var realRatio = Mathf.Lerp(0, vectorsDistance, t);

        for (var i = 0; i < length - 1; i++)
        {
            var aDistance = distanceAtSegment[i];
            var bDistance = distanceAtSegment[i + 1];

            if (realRatio >= aDistance && realRatio <= bDistance)
            {
                var segmentRatio = (realRatio - aDistance)/(bDistance - aDistance);
                result = Vector3.Lerp(vectors[i], vectors[i + 1], segmentRatio);
                break;
            }
        }

        // Stays Vector3.zero when no segment matched, as with a single point.
        return result;
    }

    /// <summary>
    /// Rewrites the list in two passes, and lists of zero or one point are left unchanged.
    /// </summary>
    public static void Smooth(this List<Vector3> pointList, float increment)
    {
        if (pointList.Count <= 1)
        {
            return;
        }

        var newPoints = new List<Vector3>();
        for (var p = 0; p < pointList.Count - 1; p++)
        {
            var a = pointList[p];
            var b = pointList[p + 1];
            var d = Vector3.Distance(a, b);
            var direction = (b - a).normalized;
            // Emits points from a toward b every increment, starting at a and stopping short of b:
            // d = 1 with increment 0.3 gives offsets 0, 0.3, 0.6 and 0.9. A zero-length segment
            // adds nothing.
            for (var i = 0; i < d/increment; i++)
            {
                newPoints.Add(a + direction*(i*increment));
            }
        }

        // Each segment's b is the next segment's a, so only the final point is still missing.
        newPoints.Add(pointList[pointList.Count - 1]);

        pointList.Clear();
        pointList.AddRange(newPoints);
        newPoints.Clear();

        // The spline needs a neighbour before and after each segment, so lists under four points
        // keep their resampled form.
        if (pointList.Count < 4)
        {
            return;
        }

        newPoints.Add(pointList[0]);
        // A midpoint follows each point from index 1 to Count - 3, so the first and last segments
        // get none.
        for (var i = 1; i < pointList.Count - 2; i++)
        {
            newPoints.Add(pointList[i]);
            newPoints.Add(CatmullRom(pointList[i - 1], pointList[i], pointList[i + 1], pointList[i + 2], .5f));
        }

        newPoints.Add(pointList[pointList.Count - 2]);
        newPoints.Add(pointList[pointList.Count - 1]);

        pointList.Clear();
        pointList.AddRange(newPoints);
    }

    public class Vector3Comparer : IEqualityComparer<Vector3>
    {
        /// <summary>
        /// object.Equals boxes both values and compares them exactly through Vector3.Equals, with
        /// no tolerance.
        /// </summary>
        public bool Equals(Vector3 x, Vector3 y)
        {
            return object.Equals(x, y);
        }

        public int GetHashCode(Vector3 obj)
        {
            return obj.GetHashCode();
        }
    }

    /// <summary>
    /// Evaluates the uniform Catmull-Rom segment between p1 and p2, where t = 0 gives p1 and t = 1
    /// gives p2. At t = 0.5, as Smooth uses it, the weights are -0.0625, 0.5625, 0.5625 and
    /// -0.0625, which sum to 1.
    /// </summary>
    public static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        var result = new Vector3();

        var A0 = ((-t + 2.0f)*t - 1.0f)*t*0.5f;
        var A1 = ((3.0f*t - 5.0f)*t*t + 2.0f)*0.5f;
        var A2 = ((-3.0f*t + 4.0f)*t + 1.0f)*t*0.5f;
        var A3 = (t - 1.0f)*t*t*0.5f;

        result.x = p0.x*A0 + p1.x*A1 + p2.x*A2 + p3.x*A3;
        result.y = p0.y*A0 + p1.y*A1 + p2.y*A2 + p3.y*A3;
        result.z = p0.z*A0 + p1.z*A1 + p2.z*A2 + p3.z*A3;

        return result;
    }

    public static Vector3 ToVector3(this Point point)
    {
        return new Vector3(point.X, point.Y, 0);
    }

    /// <summary>
    /// Vector4 is a struct passed by value, so the caller's vector is unchanged and only the
    /// returned copy holds the random components.
    /// </summary>
    public static Vector4 Random(this Vector4 v, float min = 0f, float max = 1f)
    {
        for (var i = 0; i < 4; i++)
        {
            v[i] = UnityEngine.Random.Range(min, max);
        }

        return v;
    }

    public static Vector2 xy(this Vector4 v)
    {
        return new Vector2(v.x, v.y);
    }

    public static Vector2 zw(this Vector4 v)
    {
        return new Vector2(v.z, v.w);
    }
}
