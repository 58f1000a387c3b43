/*
 * Extension methods that combine two int- or float-valued dictionaries key by key (sum,
 * difference, ratio, product, with optional clamping), redistribute integer amounts among a
 * dictionary's keys either randomly or by moving units between keys, turn a collection into an
 * adjacency dictionary, and format a dictionary as text. The merge methods build and return a new
 * dictionary and leave both inputs untouched. RandomlyDistributeValues and
 * AdjustValuesProportionally change the dictionary in place. The shorter MergeAndSum and
 * AdjustValuesProportionally overloads only fill in defaults and forward to a fuller overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Utilities;
using UnityEngine;

public static class DictionaryExtensions
{
    /// <summary>
    /// Keys present in either dictionary appear once in the result with their values summed, so
    /// {a:1,b:2} and {b:3} give {a:1,b:5}.
    /// </summary>
    public static Dictionary<T1, int> MergeAndSum<T1>(this Dictionary<T1, int> dict, Dictionary<T1, int> otherDict) 	    {
        return dict.Concat(otherDict)
            .GroupBy(kvp => kvp.Key)
            .Select(g => new KeyValuePair<T1, int>(g.Key, g.Sum(kvp => kvp.Value)))
            .ToDictionary(
                newKvp => newKvp.Key, 
                newKvp => newKvp.Value
            );
    }

    public static Dictionary<T1, float> MergeAndSum<T1>(this Dictionary<T1, float> dict, Dictionary<T1, float> otherDict)        {
        return dict.Concat(otherDict)
            .GroupBy(kvp => kvp.Key)
            .Select(g => new KeyValuePair<T1, float>(g.Key, g.Sum(kvp => kvp.Value)))
            .ToDictionary(
                newKvp => newKvp.Key, 
                newKvp => newKvp.Value
            );
    }

    /// <summary>
    /// Clamps only from below, passing a null max to the four-argument overload.
    /// </summary>
    public static Dictionary<T1, int> MergeAndSum<T1>(this Dictionary<T1, int> dict, Dictionary<T1, int> otherDict, int? min) {
        return dict.MergeAndSum(otherDict, min, null);
    }

    /// <summary>
    /// Sums like the two-argument version, then clamps each merged value, applying min before max,
    /// so if min exceeds max every value ends at max; {a:2} and {a:5} with min 0 and max 6 give 7,
    /// then 6.
    /// </summary>
    public static Dictionary<T1, int> MergeAndSum<T1>(this Dictionary<T1, int> dict, Dictionary<T1, int> otherDict, int? min, int? max) {
        var newDict = new Dictionary<T1, int>();
        foreach(var kvp in dict.Concat(otherDict)) {
            // The first occurrence of a key seeds it with 0 so the addition below works for keys
            // from either side.
            if(!newDict.ContainsKey(kvp.Key))
                newDict.Add(kvp.Key, 0);
                
            newDict[kvp.Key] += kvp.Value;
        }

        if(min.HasValue || max.HasValue) {
            // Keys are copied to a list so that assigning values is not done while enumerating the
            // dictionary's own key collection.
            foreach(var key in newDict.Keys.ToList()) {
                if(min.HasValue)
                    newDict[key] = Mathf.Max(min.Value, newDict[key]);
                    
                if(max.HasValue)
                    newDict[key] = Mathf.Min(max.Value, newDict[key]);
            }
        }

        return newDict;
    }

    /// <summary>
    /// Only keys of the first dictionary appear in the result: keys found only in otherDict are
    /// dropped, and keys missing from otherDict keep their own value. With absolute set, {a:3}
    /// against {a:5} gives 2 instead of -2.
    /// </summary>
    public static Dictionary<T, int> MergeAndDiff<T>(this Dictionary<T, int> dict, Dictionary<T, int> otherDict, bool absolute = false) {
        var newDict = new Dictionary<T, int>();
        foreach(var kvp in dict) {
            var key = kvp.Key;
            var val = kvp.Value;
            int otherVal;
            if(otherDict.TryGetValue(key, out otherVal)) {
                newDict.Add(key, absolute ? Mathf.Abs(val - otherVal) : val - otherVal);
            } else {
                newDict.Add(key, val);
            }
        }

        return newDict;
    }

    /// <summary>
    /// Keys found only in otherDict are dropped, keys missing from it keep their value, and a zero
    /// divisor counts as 1, so {a:3,b:4} over {a:2,b:0} gives {a:1.5,b:4}.
    /// </summary>
    public static Dictionary<T, float> MergeAndRatio<T>(this Dictionary<T, int> dict, Dictionary<T, int> otherDict)  {
        var newDict = new Dictionary<T, float>();
        foreach(var kvp in dict) {
            var key = kvp.Key;
            var val = kvp.Value;
            int otherVal;
            if(otherDict.TryGetValue(key, out otherVal)) {
                if(otherVal == 0)
                    otherVal = 1;
                    
                newDict.Add(key, val / (float) otherVal);
            } else {
                newDict.Add(key, val);
            }
        }

        return newDict;
    }

    /// <summary>
    /// Values sharing a key are multiplied starting from 1, so a key in only one dictionary keeps
    /// its value: {a:2,b:3} with {a:4} gives {a:8,b:3}.
    /// </summary>
    public static Dictionary<T, int> MergeAndMultiply<T>(this Dictionary<T, int> dict, Dictionary<T, int> otherDict)        {
        return dict.Concat(otherDict)
            .GroupBy(kvp => kvp.Key)
            .Select(g => new KeyValuePair<T, int>(g.Key, g.Select(kvp => kvp.Value).Aggregate(1, (l, r) => l*r)))
            .ToDictionary(
                newKvp => newKvp.Key, 
                newKvp => newKvp.Value
            );
    }

    /// <summary>
    /// For input that passes both checks, every value ends in [minVal, maxVal] and the values total
    /// exactly upToTotal.
    /// </summary>
    public static void RandomlyDistributeValues<T>(this Dictionary<T, int> dict, int minVal, int maxVal, int upToTotal) {
        if(minVal < 0 || minVal > maxVal || maxVal > upToTotal)
            throw new Exception("Cannot only distribute values: 0 < minVal < maxVal < upToTotal");

        var count = dict.Keys.Count;
        // The total must be reachable; three keys with min 1 and max 4 allow totals from 3 to 12.
        if(minVal * count > upToTotal || maxVal * count < upToTotal)
            throw new Exception($"Cannot randomly distribute {count} values between {minVal} and {maxVal} up to {upToTotal}");

        // Holds the keys that may still grow; a key leaves once it reaches maxVal, so later picks
        // cannot push it past the bound.
        var hashSet = dict.Keys.ToHashSet();
        foreach(var key in hashSet) {
            dict[key] = minVal;
        }

        // Runs once per unit left after the minimums; a total of 10 over 3 keys with min 1 hands
        // out 7 units.
        for(int i = upToTotal - (minVal * count); i > 0; i--) {
            var key = NumericUtilities.Random(hashSet);
            dict[key] += 1;
            if(dict[key] == maxVal)
                hashSet.Remove(key);
        }
    }

    /// <summary>
    /// Moves units to or from key one at a time, taking them from or giving them to the other
    /// non-excluded keys, so the sum of all values stays the same. It stops early once key reaches
    /// its bound or no other key can give or take.
    /// </summary>
    public static void AdjustValuesProportionally<T>(this Dictionary<T, int> dict, T key, int amount, int lowerBound, int upperBound, IEnumerable<T> exclusions) {
        if(amount == 0)
            return;

        if(!dict.ContainsKey(key))
            throw new Exception("Cannot adjust proportions, key not found.");

        var sign = amount > 0 ? 1 : -1;
        // Shuffling once means the stable per-step orderings below break ties between equal values
        // in random order.
        var kvps = dict
            .Where(kvp => !kvp.Key.Equals(key) && (exclusions == null || !exclusions.Contains(kvp.Key)))
            .OrderBy(kvp => Guid.NewGuid())
            .Select(kvp => kvp.Key)
            .ToList();

        for(var i = 0; i < Mathf.Abs(amount); i++) {
            if(sign > 0 && dict[key] == upperBound) break;
            if(sign < 0 && dict[key] == lowerBound) break;

            var done = false;
            T newKey = default(T);
            if(sign > 0) {
                // When key grows, the donor is the largest other value still above lowerBound, so
                // the biggest shares shrink first.
                foreach(var k in kvps.OrderByDescending(k => dict[k])) {
                    if(dict[k] > lowerBound) {
                        newKey = k;
                        done = true;
                        break;
                    }
                }
            } else {
                // When key shrinks, the receiver is the smallest other value still below
                // upperBound.
                foreach(var k in kvps.OrderBy(k => dict[k])) {
                    if(dict[k] < upperBound) {
                        newKey = k;
                        done = true;
                        break;
                    }
                }
            }

            if(!done)
                break;

            // For amount 2 on key a in {a:1,b:3,c:2}, b gives first, then b or c (now tied at 2),
            // leaving a at 3.
            dict[newKey] -= sign;
            dict[key] += sign;
        }
    }

    public static void AdjustValuesProportionally<T>(this Dictionary<T, int> dict, T key, int amount, IEnumerable<T> exclusions) {
        // Bounds default to 0 and the current sum of all values.
        dict.AdjustValuesProportionally(key, amount, 0, dict.Values.Sum(), exclusions);
    }

    public static void AdjustValuesProportionally<T>(this Dictionary<T, int> dict, T key, int amount) {
        dict.AdjustValuesProportionally(key, amount, 0, dict.Values.Sum(), null);
    }

    public static void AdjustValuesProportionally<T>(this Dictionary<T, int> dict, T key, int amount, int lowerBound, int upperBound) {
        dict.AdjustValuesProportionally(key, amount, lowerBound, upperBound, null);
    }

    /// <summary>
    /// Each element maps to a list of what connections returns for it; a repeated element makes
    /// ToDictionary throw.
    /// </summary>
    public static Dictionary<T, List<T>> ConvertToGraph<T>(this IEnumerable<T> collection, Func<T, IEnumerable<T>> connections) {
        return collection.ToDictionary(
            c => c,
            c => connections(c).ToList()
        );
    }

    /// <summary>
    /// Each entry is formatted as "key = value"; the one-line form joins entries through
    /// JoinAsString with " |", and the other form ends every entry, the last included, with a
    /// newline.
    /// </summary>
    public static string PrettyPrint<K, V>(this Dictionary<K, V> dict, bool oneLiner)
    {
        if (oneLiner) {
            return dict.Select(kvp => kvp.Key.ToString() + " = " + kvp.Value.ToString()).JoinAsString(" |", true);
        } else {
            var toReturn = new StringBuilder();
            foreach (KeyValuePair<K, V> entry in dict) {
                toReturn.AppendLine(entry.Key.ToString() + " = " + entry.Value.ToString());
            }

            return toReturn.ToString();
        }
    }
}
