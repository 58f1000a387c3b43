using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Collection helpers that choose an equality comparer by key type instead of relying on the
/// default.
/// </summary>
public static class GeneralUtilities {
	public static void Swap<T>(ref T x, ref T y) {
		T t = y;
		y = x;
		x = t;
	}

	public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source) {
		// Enum keys use EnumComparer rather than the default comparer.
		if (Dalrolin.Core.EnumComparer<T>.IsEnum) {
			return new HashSet<T>(source, Dalrolin.Core.EnumComparer<T>.Comparer);
		}

		return new HashSet<T>(source, EqualityComparer<T>.Default);
	}

	/// <summary>
	/// Strings compare ordinally, so case and culture never merge keys.
	/// </summary>
	public static HashSet<String> ToHashSet(this IEnumerable<String> source) {
		return new HashSet<String>(source, StringComparer.Ordinal);
	}

	/// <summary>
	/// Duplicate keys throw as in the LINQ ToDictionary this calls.
	/// </summary>
	public static Dictionary<TKey, TElement> ToDictionary<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector) {
		if (Dalrolin.Core.EnumComparer<TKey>.IsEnum) {
			return source.ToDictionary(keySelector, elementSelector, Dalrolin.Core.EnumComparer<TKey>.Comparer);
		}
		return source.ToDictionary(keySelector, elementSelector, EqualityComparer<TKey>.Default);
	}

	public static Dictionary<String, TElement> ToDictionary<TSource, TElement>(this IEnumerable<TSource> source, Func<TSource, String> keySelector, Func<TSource, TElement> elementSelector) {
		return source.ToDictionary(keySelector, elementSelector, StringComparer.Ordinal);
	}

	public static Dictionary<Type, TElement> ToDictionary<TSource, TElement>(this IEnumerable<TSource> source, Func<TSource, Type> keySelector, Func<TSource, TElement> elementSelector) {

		// Type keys are compared with the comparer from ReflectionUtilities.
		return source.ToDictionary(keySelector, elementSelector, Dalrolin.Reflection.ReflectionUtilities.TypeComparer.Comparer);
	}

	/// <summary>
	/// Copies a dictionary, choosing the comparer by key type rather than keeping the source's own
	/// comparer.
	/// </summary>
	public static Dictionary<TSource, TElement> ToDictionary<TSource, TElement>(this IDictionary<TSource, TElement> source) {
		return ToDictionary<KeyValuePair<TSource, TElement>, TSource, TElement>(source, x => x.Key, x => x.Value);
	}

	public static Dictionary<TSource, TElement> ToDictionary<TSource, TElement>(this IEnumerable<KeyValuePair<TSource, TElement>> source) {
		return ToDictionary<KeyValuePair<TSource, TElement>, TSource, TElement>(source, x => x.Key, x => x.Value);
	}

	/// <summary>
	/// How many times each distinct element occurs, e.g. a, b, a gives {a: 2, b: 1}.
	/// </summary>
	public static Dictionary<T, int> CountByElement<T>(this IEnumerable<T> source) {
		var counts = new Dictionary<T, int>();
		foreach (var element in source) {
			int count;
			counts.TryGetValue(element, out count);
			counts[element] = count + 1;
		}
		return counts;
	}

	public static void Fill<T>(this T[] array, T value) {
		for (int i = 0; i < array.Length; i++) {
			array[i] = value;
		}
	}

	/// <summary>
	/// The element at the index wrapped round the list, so with 2 items index 4 gives the first.
	/// An empty list throws.
	/// </summary>
	public static T ElementAtMod<T>(this IList<T> source, int index) {
		return source[index % source.Count];
	}

	/// <summary>
	/// True once at least the duration has gone by between start and this time.
	/// </summary>
	public static bool HasDurationPassed(this DateTime now, DateTime start, TimeSpan duration) {
		return now - start >= duration;
	}

	/// <summary>
	/// The first share of the elements, rounded up: half of 3 gives 2, 0.6 of 10 gives 6.
	/// </summary>
	public static IEnumerable<T> TakePercent<T>(this IEnumerable<T> source, float percent) {
		var list = source.ToList();
		// Rounded to 4 places first, so float error such as 6.0000002 doesn't round up to 7.
		return list.Take((int)Math.Ceiling(Math.Round(list.Count * (double)percent, 4)));
	}

	/// <summary>
	/// The last count elements in their order; all of them when there are fewer.
	/// </summary>
	public static IEnumerable<T> TakeLastN<T>(this IList<T> source, int count) {
		return source.Skip(Math.Max(0, source.Count - count));
	}
}
