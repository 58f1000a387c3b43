/*
 * Shared numeric and random helpers: path searches over adjacency dictionaries, weighted and
 * uniform random picks, rising-chance curves, statistics, wrapping, affine point transforms,
 * cosine similarity, rounding, rectangle adjacency and a Perlin noise grid. Most members are
 * stateless. The exceptions are ChanceTracker, which keeps its step between calls, FastExponent,
 * whose power tables are built on first lookup, and a static scratch vector used by the two-matrix
 * transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Core;
using UnityEngine;

public static class NumericUtilities
{
    /// <summary>
    /// Depth-first listing of paths from origin to dest that never revisit a node. Each level
    /// copies route before appending, so sibling branches don't share a list, and a node missing
    /// from graph is a dead end. Once the collected count reaches max, no further neighbours are
    /// tried, but a neighbour's results are added whole, so the total can pass max.
    /// </summary>
    public static List<List<T>> GetPaths<T>(Dictionary<T, List<T>> graph, T origin, T dest, int max = 5,
     List<T> route=null)
    {
        if (route == null) route = new List<T>();

        route = new List<T>(route.Concat(new List<T>() {origin}));
        
        var newPaths = new List<List<T>>();

        // Base case
        if (origin.Equals(dest))
        {
            newPaths.Add(route);
            return newPaths;
        }

        // Recursive case
        if (!graph.ContainsKey(origin))
            return newPaths;

        foreach (T r in graph[origin])
            if (!route.Contains(r))
            {
                var result = GetPaths(graph, r, dest, max, route);
                foreach (List<T> path in result) newPaths.Add(path);
            
                if (newPaths.Count > 0 && newPaths.Count >= max)
                    return newPaths;
            }

        return newPaths;
    }

    /// <summary>
    /// Stateful form of GetGuaranteedChance: each parameterless GetChance moves one step on, and
    /// the chance is 1 from maxSteps onward.
    /// </summary>
    public class ChanceTracker
    {
        private readonly float denominator;
        private readonly float exponent;
        private float c;
        private float currentStep;
        private readonly float maxSteps;

        public ChanceTracker(float maxSteps, float exponent = 1f, float start = 0f)
        {
            this.maxSteps = maxSteps;
            this.exponent = exponent;
            denominator = this.maxSteps;

            // Exponents of 1 or less keep the curve linear; only larger ones raise steps and
            // maxSteps to that power.
            if (exponent > 1f) denominator = Mathf.Pow(maxSteps, exponent);

            // c makes the chance at step 1 equal start. With maxSteps 10, exponent 1 and start
            // 0.5, c = (5 - 1) / 0.5 = 8, so step 1 gives 9/18 = 0.5 and step 5 gives 13/18, about
            // 0.72.
            if (start > 0f) c = (start * denominator - 1) / (1f - start);
        }

        public float GetChance()
        {
            return GetChance(currentStep + 1f);
        }

        /// <summary>
        /// Also stores step as the current step, so the next parameterless call continues from it.
        /// Step 0, or an exponent of 0 or less, gives 0 until maxSteps is reached.
        /// </summary>
        public float GetChance(float step)
        {
            currentStep = step;
            var chance = 0f;
            if (currentStep >= maxSteps)
            {
                chance = 1f;
            }
            else if (currentStep > 0 && exponent > 0f)
            {
                var numerator = currentStep;
                if (exponent > 1f)
                    numerator = Mathf.Pow(currentStep, exponent);
                chance = (numerator + c) / (denominator + c);
            }

            return chance;
        }

        public void Reset()
        {
            currentStep = 0f;
        }

        public bool IsFinished()
        {
            return currentStep >= maxSteps;
        }
    }

    /// <summary>
    /// Population deviation, dividing by count; zero for fewer than two items. items is enumerated
    /// several times and itemValue is called twice per item in the sum.
    /// </summary>
    public static double StdDev<T>(this IEnumerable<T> items,
        Func<T, double> itemValue)
    {
        double ret = 0.0d;

        // Get count.
        int count = items.Count();

        // Compute stdev only if we have more than 1 items.
        if (count > 1)
        {
            // Compute average.
            double avg = items.Average(item => itemValue(item));

            // Perform computation.
            ret = Math.Sqrt(items.Sum(item => (itemValue(item) - avg) * (itemValue(item) - avg)) / count);
        }

        return ret;
    }

    /// <summary>
    /// Walks the running sum of weights and returns the first item whose sum exceeds g. With A=1
    /// and B=3 the total is 4, and g = 2.5 passes A at 1 and stops at B at 4. Zero-weight items are
    /// never chosen unless they are the only item; if g is not below the final sum, default is
    /// returned.
    /// </summary>
    public static T RandomElementByWeight<T>(this IEnumerable<T> items, Func<T, double> weight)
    {
        int itemsItemCount = items.Count();
        switch (itemsItemCount)
        {
            case 0:
                return default;
            case 1:
                return items.First();
        }

        double totalWeight = items.Sum(item => weight(item));
        double g = Rng.Value * totalWeight;
        double f = 0.0;

        foreach (var item in items)
        {
            f += weight(item);
            if (g < f)
                return item;
        }

        return default;
    }

    /// <summary>
    /// Favours low weights. After weights of zero or less are dropped, each weight w becomes min +
    /// max - w, so 1, 2 and 5 turn into 5, 4 and 1 before the ordinary weighted pick.
    /// </summary>
    public static T RandomElementByWeightReverse<T>(this IEnumerable<T> items, Func<T, double> weight)
    {
        var itemsItemCount = items.Count();
        switch (itemsItemCount)
        {
            case 0:
                return default;
            case 1:
                return items.First();
        }

        var itemsForReal = items.Where(i => weight(i) > 0).ToList();

        switch (itemsForReal.Count())
        {
            case 0:
                return default;
            case 1:
                return itemsForReal.First();
        }

        var min = itemsForReal.Min(weight);
        var max = itemsForReal.Max(weight);

        return RandomElementByWeight(itemsForReal,
            x => min + (max - weight(x)));
    }

    /// <summary>
    /// Uniform pick: empty gives default, and a single item skips the draw.
    /// </summary>
    public static T Random<T>(this IEnumerable<T> items)
    {
        var count = items.Count();

        if (count == 0) return default;
        if (count == 1) return items.First();

        var rngIndex = Rng.Range(0, count);
        return items.ElementAt(rngIndex);
    }

    public static T Random<T>(this IEnumerable<T> items, Predicate<T> predicate)
    {
        var filteredItems = items.Where(x => predicate(x)).ToList();
        var count = filteredItems.Count();

        if (count == 0)
            return default;
        if (count == 1)
            return filteredItems.First();

        var rngIndex = Rng.Range(0, count);
        return filteredItems.ElementAt(rngIndex);
    }

    public static T Random<T>(this List<T> items)
    {
        var count = items.Count;

        if (count == 0)
            return default;
        if (count == 1)
            return items[0];

        var rngIndex = Rng.Range(0, count);
        return items[rngIndex];
    }

    public static T Random<T>(this T[] items)
    {
        var count = items.Length;

        if (count == 0)
            return default;
        if (count == 1)
            return items[0];

        var rngIndex = Rng.Range(0, count);
        return items[rngIndex];
    }

    public static IEnumerable<T> RandomGroup<T>(this IEnumerable<T> items, int count)
    {
        var shuffled = items.Shuffle().ToList();
        var amountToTake = Mathf.Min(shuffled.Count, count);
        return shuffled.Take(amountToTake);
    }

    /// <summary>
    /// Breadth-first search from root to the first node that satisfies target. It returns the path
    /// with the fewest hops, root first, or an empty list. nodeRestriction limits which nodes may
    /// be passed through, but target nodes and root are always admitted, and null lifts the limit.
    /// Every dequeued node must be a key in graph.
    /// </summary>
    public static List<T> SimpleBFSPath<T>(T root, Dictionary<T, List<T>> graph, Func<T,bool> target,
        Func<T,bool> nodeRestriction)
    {
        var path = new List<T>();
        if (target(root))
        {
            path.Add(root);
            return path;
        }
        
        HashSet<T> visited = new HashSet<T>();
        
        var parentMap = new Dictionary<T, T>();
        var queue = new Queue<T>();
        queue.Enqueue(root);
        T current = default;
        bool pathFound= false;
        while (queue.Any())
        {
            current = queue.Dequeue();
            // Nodes are marked visited only when dequeued, so a node can be queued twice;
            // parentMap keeps its first parent, which lies on a shortest route.
            visited.Add(current);

            if (target(current))
            {
                // Arrived.
                pathFound = true;
                break;
            }

            // Adjacent poles.
            var adjacent = graph[current].Where(adj => !visited.Contains(adj));

            foreach (var adj in adjacent)
                if (nodeRestriction == null || target(adj) || Equals(adj, root) || nodeRestriction(adj))
                {
                    queue.Enqueue(adj);
                    if(!parentMap.ContainsKey(adj))
                        parentMap.Add(adj, current);
                }
        }

        if (pathFound)
        {
            path.Add(current);
            var parent = current;
            // Follows parent links back to root, building the path end first; the final Reverse
            // puts root first.
            while (!path.Last().Equals(root))
            {
                parent = parentMap[parent];
                path.Add(parent);
            }
        }
        
        path.Reverse();
        return path;
    }

    public static List<T> SimpleBFSPath<T>(T root, Dictionary<T, List<T>> graph, Func<T, bool> target)
    {
        return SimpleBFSPath(root, graph, target, null);
    }

    /// <summary>
    /// Float remainder carrying the sign of a: for a = -7 and b = 3, |a/b| = 2.333, its fraction
    /// 0.333 times 3 is 1, and the result is -1 (up to rounding).
    /// </summary>
    public static float Fmod(float a, float b)
    {
        //number = intpart + remainder; intpart/x = integer
        var c = Frac(Mathf.Abs(a / b)) * Mathf.Abs(b);
        return a < 0 ? -c : c;
    }

    public static float Frac(float v)
    {
        return v - Mathf.Floor(v);
    }

    public static int Wrap(int value, int maxValue)
    {
        return Wrap(value, 0, maxValue);
    }

    /// <summary>
    /// Wraps into the inclusive range minValue..maxValue. Values below minValue are first raised by
    /// whole ranges, because C# % keeps the dividend's sign: Wrap(-1, 0, 9) gives 9 and Wrap(12, 0,
    /// 9) gives 2.
    /// </summary>
    public static int Wrap(int value, int minValue, int maxValue)
    {
        int range = maxValue - minValue + 1;

        if (value < minValue)
            value += range * ((minValue - value) / range + 1);

        return minValue + (value - minValue) % range;
    }

    /// <summary>
    /// Treats v as a point: the top three rows apply, including the translation column, and the
    /// bottom row is ignored.
    /// </summary>
    public static void MultiplyPoint3x4ByMatrix(ref Matrix4x4 matrix, ref Vector3 v, ref Vector3 result)
    {
        result.x = matrix.m00 * v.x + matrix.m01 * v.y + matrix.m02 * v.z + matrix.m03;
        result.y = matrix.m10 * v.x + matrix.m11 * v.y + matrix.m12 * v.z + matrix.m13;
        result.z = matrix.m20 * v.x + matrix.m21 * v.y + matrix.m22 * v.z + matrix.m23;
    }

    // Reusable vector to optimise where calling matrix multiplication multiple times per frame.
    private static Vector3 vt = Vector3.zero;
    /// <summary>
    /// Applies matrix1, then matrix2. v is fully read into vt before result is written, so result
    /// may be the same variable as v.
    /// </summary>
    public static void MultiplyPoint3x4ByMatrices(ref Matrix4x4 matrix1, ref Matrix4x4 matrix2, ref Vector3 v, ref Vector3 result)
    {
        vt.x = matrix1.m00 * v.x + matrix1.m01 * v.y + matrix1.m02 * v.z + matrix1.m03;
        vt.y = matrix1.m10 * v.x + matrix1.m11 * v.y + matrix1.m12 * v.z + matrix1.m13;
        vt.z = matrix1.m20 * v.x + matrix1.m21 * v.y + matrix1.m22 * v.z + matrix1.m23;
        
        result.x = matrix2.m00 * vt.x + matrix2.m01 * vt.y + matrix2.m02 * vt.z + matrix2.m03;
        result.y = matrix2.m10 * vt.x + matrix2.m11 * vt.y + matrix2.m12 * vt.z + matrix2.m13;
        result.z = matrix2.m20 * vt.x + matrix2.m21 * vt.y + matrix2.m22 * vt.z + matrix2.m23;
    }

    /// <summary>
    /// Keys missing from one side count as zero. The dot product uses shared keys, and each
    /// magnitude covers all of its own values. Empty or all-zero input makes the division NaN,
    /// which is returned as 0.
    /// </summary>
    public static float CosineSimilarity<T>(Dictionary<T, int> v1, Dictionary<T, int> v2)
    {
        var intersection = v1.Keys.Intersect(v2.Keys);
        var dotProduct = 0f;
        var magnitude1 = 0f;
        var magnitude2 = 0f;

        foreach (var key in intersection)
        {
            var value1 = v1[key];
            var value2 = v2[key];

            dotProduct += value1 * value2;
        }

        foreach (var value in v1.Values) magnitude1 += (float) value * value;
        foreach (var value in v2.Values) magnitude2 += (float) value * value;

        var sim = dotProduct / (Mathf.Sqrt(magnitude1) * Mathf.Sqrt(magnitude2));
        return !float.IsNaN(sim) ? sim : 0f;
    }

    public static float CosineSimilarity<T>(Dictionary<T, float> v1, Dictionary<T, float> v2)
    {
        // Only counts are compared; every key of v1 must also be in v2, or the indexer throws.
        if (v1.Count != v2.Count)
            throw new Exception("Cosine similarity requires equal length vectors");

        var dotProduct = 0f;
        var magnitude1 = 0f;
        var magnitude2 = 0f;

        foreach (var key in v1.Keys)
        {
            var value1 = v1[key];
            var value2 = v2[key];

            dotProduct += value1 * value2;
            magnitude1 += value1 * value1;
            magnitude2 += value2 * value2;
        }

        var sim = dotProduct / (Mathf.Sqrt(magnitude1) * Mathf.Sqrt(magnitude2));
        return !float.IsNaN(sim) ? sim : 0f;
    }

    /// <summary>
    /// The chance is (step^e + c) / (maxSteps^e + c), with c derived from start. With no start,
    /// maxSteps 4 and exponent 2 give 1/16 at step 1, 9/16 at step 3 and 1 from step 4.
    /// </summary>
    public static float GetGuaranteedChance(float currentStep, float maxSteps, float exponent = 1f,
        float start = 0f)
    {
        var chance = 0f;
        if (currentStep >= maxSteps)
        {
            chance = 1f;
        }
        else if (currentStep > 0 && exponent > 0f)
        {
            
            var numerator = currentStep;
            var denominator = maxSteps;
            var c = 0f;

            if (exponent > 1f)
            {
                numerator = Mathf.Pow(numerator, exponent);
                denominator = Mathf.Pow(denominator, exponent);
            }

            if (start > 0f)
                c = (start * denominator - 1) / (1f - start);
            chance = (numerator + c) / (denominator + c);
        }

        return chance;
    }

    public static int Random(int min, int max)
    {
        return Rng.Range(min, max + 1);
    }

    /// <summary>
    /// One of the three values, each as likely.
    /// </summary>
    public static T Random<T>(T first, T second, T third)
    {
        switch (Rng.Range(0, 3))
        {
            case 0: return first;
            case 1: return second;
            default: return third;
        }
    }


    /// <summary>
    /// Tables of i squared, cubed and to the fourth for i below arrSize; entry 0 stays 0. They are
    /// computed in int, so fourth powers are exact only up to i = 215.
    /// </summary>
    public static class FastExponent
    {
        public static float[] EXP_2;
        public static float[] EXP_3;
        public static float[] EXP_4;

        private static bool initialised;

        public static bool IsInitialised()
        {
            return initialised;
        }

        public static void Initialise(bool reset = false, int arrSize = 101)
        {
            // Rebuilds only on first use or when reset is true, so a different arrSize needs
            // reset.
            if (!initialised || (initialised & reset))
            {
                EXP_2 = new float[arrSize];
                EXP_3 = new float[arrSize];
                EXP_4 = new float[arrSize];

                for (int i = 1; i < arrSize; i++)
                {
                    EXP_2[i] = i * i;
                    EXP_3[i] = i * i * i;
                    EXP_4[i] = i * i * i * i;
                }

                initialised = true;
            }
        }

        /// <summary>
        /// value must be below the table size; exponents other than 2, 3 and 4 throw.
        /// </summary>
        public static float LookUp(int value, int exponent)
        {
            if (!initialised)
                Initialise();

            if (exponent == 2) return EXP_2[value];
            if (exponent == 3) return EXP_3[value];
            if (exponent == 4) return EXP_4[value];

            throw new Exception("No lookup for exponent: " + exponent);
        }
    }

    /// <summary>
    /// True when the intervals a1..a2 and b1..b2 overlap by more than a point: 0..2 with 2..4 gives
    /// false, and 0..2 with 1..4 gives true.
    /// </summary>
    public static bool IsCollinear(float a1, float a2, float b1, float b2)
    {
        return a1 <= b1 && b1 < a2 ||
               a1 < b2 && b2 <= a2 ||
               b1 <= a1 && a2 <= b2;
    }

    /// <summary>
    /// True when the rectangles share part of an edge: one's y meets the other's yMax (or x meets
    /// xMax), and the other axis overlaps by more than a point. Corner contact gives false, and
    /// edges are compared with exact float equality.
    /// </summary>
    public static bool IsAdjacent(this Rect r1, Rect r2)
    {
        if ((r1.y == r2.yMax || r1.yMax == r2.y) && IsCollinear(r1.x, r1.xMax, r2.x, r2.xMax))
            return true;
        if ((r1.x == r2.xMax || r1.xMax == r2.x) && IsCollinear(r1.y, r1.yMax, r2.y, r2.yMax))
            return true;

        return false;
    }

    /// <summary>
    /// 3.14159 to 2 decimals becomes 314.159, rounds to 314 and gives 3.14; negative decimals round
    /// to tens and above, so 1234 with -1 gives 1230.
    /// </summary>
    public static float RoundTo(this float value, int decimals)
    {
        switch (decimals)
        {
            case 0:
                return Mathf.Round(value);
            case 1:
                return Mathf.Round(value * 10) / 10;
            case 2:
                return Mathf.Round(value * 100) / 100;
            default:
                return Mathf.Round(value * Mathf.Pow(10, decimals)) / Mathf.Pow(10, decimals);
        }
    }

    public static float RoundToNearest(this float value, float increment)
    {
        return Mathf.Round(value / increment) * increment;
    }

    public static float PopulationStandardDeviation(IEnumerable<float> nums)
    {
        if (nums.Count() == 0)
            return 0;

        float mean = nums.Average();
        return Mathf.Sqrt(nums.Select(n => Mathf.Pow(n - mean, 2)).Average());
    }

    /// <summary>
    /// Mean minus median in units of the population deviation, positive when the mean lies above
    /// the median; empty or constant input gives 0.
    /// </summary>
    public static float Skew(IEnumerable<float> nums)
    {
        if (nums.Count() == 0)
            return 0;

        var std = PopulationStandardDeviation(nums);
        if (std == 0) return 0;

        var mean = nums.Average();
        var med = nums.Median();

        return (mean - med) / std;
    }

    public static float ScaleToRange(float x, float a, float b, float min, float max)
    {
        // Linear map of x from min..max onto a..b, with no clamping: 5 in 0..10 onto 100..200
        // gives 150, and 20 gives 300.
        return ((x - min) * (b - a) / (max - min)) + a;
    }

    /// <summary>
    /// Draws its offset and scale from UnityEngine.Random, and one offset is shared by both axes.
    /// The magnifier, between 1 and 10, sets how many noise features span the grid. Each sample is
    /// multiplied by range, rounded up and clamped to min..max.
    /// </summary>
    public static int[,] Get2DNoise(int width, int length, int range, int min, int max)
    {
        float offsetY = UnityEngine.Random.Range(1f, 100000f);

        float noiseMagnifier = UnityEngine.Random.Range(1f, 10f);
        var noise = new int[width, length];
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < length; j++)
            {
                int newVal = Mathf.CeilToInt(
                    Mathf.PerlinNoise(
                        offsetY + (float) i / (float) width * noiseMagnifier,
                        offsetY + ((float) j / (float) length) * noiseMagnifier) * range);

                newVal = Mathf.Clamp(newVal, min, max);

                noise[i, j] = newVal;
            }
        }

        return noise;
    }
}
