/*
 * Gives LINQ-style extension methods that mostly return pooled Query objects or pooled collections
 * instead of lazy sequences. Chaining calls such as Where, Select, OrderBy, Except and Take each
 * start with Query<T>.Create over the source and hand the rest to the new Query<T>. Terminal calls
 * like Sum, CopyTo, Count and the Query overloads of ToPooledList and ToPooledHashSet read the
 * query first and then call Recycle on it, so a query passed to them with recycling on should be
 * treated as handed back and not used again. FirstOrDefault and Any test for arrays, List, HashSet
 * and Query and walk them directly, falling back to a query for any other source.
 */
namespace Dalrolin.Linq
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Dalrolin.Collections.Generic;

    public static class Enumerable
    {
        /// <summary>
        /// Adds the integers from startIndex up to count - 1, so count works as an exclusive end
        /// value rather than a length: Range(2, 5) adds 2, 3 and 4, and when startIndex is not
        /// below count nothing is added.
        /// </summary>
        public static void Range(this ICollection<int> collection, int startIndex, int count)
        {
            for (int i = startIndex; i < count; ++i)
            {
                collection.Add(i);
            }
        }

        /// <summary>
        /// Allocates count slots and writes each index i from startIndex to count - 1 into slot i,
        /// so slots below startIndex keep 0: Range(2, 5) gives [0, 0, 2, 3, 4]. A negative count
        /// throws when the array is allocated.
        /// </summary>
        public static int[] Range(int startIndex, int count)
        {
            var result = new int[count];

            for (int i = startIndex; i < count; ++i)
            {
                result[i] = i;
            }

            return result;
        }

        /// <summary>
        /// Copies the source into a new List&lt;T&gt;; a null source throws ArgumentNullException
        /// before the copy starts.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException();
            }

            return new List<T>(source);
        }

        /// <summary>
        /// Null is rejected here because EnumerableHelpers.ToArray has no null check of its own.
        /// </summary>
        public static T[] ToArray<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException();
            }

            return EnumerableHelpers.ToArray<T>(source);
        }

        /// <summary>
        /// The source is only read into the collection from PooledList&lt;T&gt;.GetFreeCollection;
        /// unlike the Query overload below, nothing is recycled.
        /// </summary>
        public static PooledList<T> ToPooledList<T>(this IEnumerable<T> source)
        {
            return PooledList<T>.GetFreeCollection(source);
        }

        public static PooledList<T> ToPooledList<T>(this Query<T> source)
        {
            // The list is filled before Recycle is called, so the query's elements are read while
            // it is still live.
            PooledList<T> result = PooledList<T>.GetFreeCollection(source);
            source.Recycle();
            return result;
        }

        public static PooledHashSet<T> ToPooledHashSet<T>(this IEnumerable<T> source)
        {
            return PooledHashSet<T>.GetFreeCollection(source);
        }

        /// <summary>
        /// Only a Dictionary&lt;T, K&gt; is accepted here, not any sequence of key-value pairs.
        /// </summary>
        public static PooledDictionary<T, K> ToPooledDictionary<T, K>(this Dictionary<T, K> source)
        {
            return PooledDictionary<T, K>.GetFreeCollection(source);
        }

        public static PooledHashSet<T> ToPooledHashSet<T>(this Query<T> source)
        {
            // Same order as the pooled list overload: fill the set first, recycle the query
            // second.
            PooledHashSet<T> result = PooledHashSet<T>.GetFreeCollection(source);
            source.Recycle();
            return result;
        }

        /// <summary>
        /// An empty query sums to 0; recycling happens only after the loop has read every element.
        /// </summary>
        public static int Sum(this Query<int> source, bool recycle = true)
        {
            int count = 0;

            foreach (var element in source)
            {
                count += element;
            }

            if (recycle)
            {
                source.Recycle();
            }

            return count;
        }

        /// <summary>
        /// Same flow as the int overload, with the running total kept as a float.
        /// </summary>
        public static float Sum(this Query<float> source, bool recycle = true)
        {
            float count = 0;

            foreach (var element in source)
            {
                count += element;
            }

            if (recycle)
            {
                source.Recycle();
            }

            return count;
        }

        /// <summary>
        /// The sum of the selected values; with recycle the query is returned to its pool
        /// afterwards.
        /// </summary>
        public static int Sum<T>(this Query<T> source, Func<T, int> selector, bool recycle = true)
        {
            int sum = 0;

            // The selector runs once per element, in the query's enumeration order.
            foreach (var element in source)
            {
                sum += selector(element);
            }

            if (recycle)
            {
                source.Recycle();
            }

            return sum;
        }

        /// <summary>
        /// Float version of the selector sum; the flow and the recycle step after the loop are the
        /// same.
        /// </summary>
        public static float Sum<T>(this Query<T> source, Func<T, float> selector, bool recycle = true)
        {
            float sum = 0;

            foreach (var element in source)
            {
                sum += selector(element);
            }

            if (recycle)
            {
                source.Recycle();
            }

            return sum;
        }

        /// <summary>
        /// Adds every element to the collection; with recycle the query is returned to its pool
        /// afterwards.
        /// </summary>
        public static void CopyTo<T>(this Query<T> source, ICollection<T> destination, bool recycle = true)
        {
            // The destination is not cleared first, so elements are appended to whatever it
            // already holds; for a set, duplicates follow that set's Add rules.
            foreach (var element in source)
            {
                destination.Add(element);
            }

            if (recycle)
            {
                source.Recycle();
            }
        }

        /// <summary>
        /// These four wrap the source in a new query through Query&lt;T&gt;.Create and return
        /// whatever that query's matching method returns.
        /// </summary>
        public static Query<T> OrderBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            return Query<T>.Create(source).OrderBy<K>(keySelector);
        }

        public static Query<T> OrderByDescending<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            return Query<T>.Create(source).OrderByDescending<K>(keySelector);
        }

        public static Query<T> Where<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return Query<T>.Create(source).Where(predicate);
        }

        public static Query<R> Select<T, R>(this IEnumerable<T> source, Func<T, R> selector)
        {
            return Query<T>.Create(source).Select<R>(selector);
        }

        /// <summary>
        /// Walks a non-generic sequence and returns the first element that converts to T through
        /// as, so nulls and other types are skipped, and that also passes the predicate; with no
        /// predicate one that accepts everything is used, and null comes back when nothing matches.
        /// </summary>
        public static T FirstOfTypeOrDefault<T>(this IEnumerable source, Func<T, bool> predicate = null) where T : class
        {
            if (source == null)
            {
                throw new ArgumentNullException("Source cannot be null.");
            }

            predicate = predicate ?? ((x) => true);

            foreach (var element in source)
            {
                T obj = element as T;

                if (obj != null && predicate(obj))
                {
                    return obj;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Checks the source's runtime type in order, array, List&lt;T&gt;, HashSet&lt;T&gt;,
        /// Query&lt;T&gt;, and scans the first type that fits, returning default(T) when nothing
        /// passes; a null source throws NullReferenceException rather than ArgumentNullException.
        /// </summary>
        public static T FirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, bool recycle = true)
        {
            if (source == null)
            {
                throw new NullReferenceException("Source cannot be null.");
            }

            // Only an exact T[] matches this cast; the array is then scanned by index.
            T[] array = source as T[];

            if (array != null)
            {
                if (array.Length == 0)
                {
                    return default(T);
                }

                for (int i = 0; i < array.Length; i++)
                {
                    if (predicate(array[i]))
                    {
                        return array[i];
                    }
                }

                return default(T);
            }

            List<T> list = source as List<T>;

            if (list != null)
            {
                if (list.Count == 0)
                {
                    return default(T);
                }

                for (int i = 0; i < list.Count; i++)
                {
                    var element = list[i];

                    if (predicate(element))
                    {
                        return element;
                    }
                }

                return default(T);
            }

            // For a set, the result is whichever match the set's own enumeration reaches first.
            HashSet<T> hashSet = source as HashSet<T>;

            if (hashSet != null)
            {
                if (hashSet.Count == 0)
                {
                    return default(T);
                }

                foreach (var element in hashSet)
                {
                    if (predicate(element))
                    {
                        return element;
                    }
                }

                return default(T);
            }

            // A query is scanned through its Count and indexer rather than an enumerator.
            Query<T> query = source as Query<T>;

            if (query != null)
            {
                if (query.Count == 0)
                {
                    return default(T);
                }

                for (int i = 0; i < query.Count; i++)
                {
                    var element = query[i];

                    if (predicate(element))
                    {
                        return element;
                    }
                }

                return default(T);
            }


            // Any other source is wrapped with ToQuery, so this call lands in the Query<T> branch
            // above.
            return source.ToQuery().FirstOrDefault(predicate, recycle);
        }

        /// <summary>
        /// Returns the first pair in the dictionary's enumeration order, or a pair with default key
        /// and value when it is empty; the loop returns on its first pass.
        /// </summary>
        public static KeyValuePair<T, K> FirstOrDefault<T, K>(this Dictionary<T, K> source)
        {
            foreach (var element in source)
            {
                return element;
            }

            return default(KeyValuePair<T, K>);
        }

        /// <summary>
        /// Passes an always-true predicate, so the result is the first element, or default(T) when
        /// the source is empty.
        /// </summary>
        public static T FirstOrDefault<T>(this IEnumerable<T> source)
        {
            return FirstOrDefault<T>(source, element => true);
        }

        /// <summary>
        /// No conversion happens here; the non-generic source goes straight into
        /// Query&lt;T&gt;.Create.
        /// </summary>
        public static Query<T> CastTo<T>(this IEnumerable source)
        {
            return Query<T>.Create(source);
        }

        /// <summary>
        /// The source is first wrapped as a query of object and then narrowed by that query's
        /// OfType.
        /// </summary>
        public static Query<T> OfType<T>(this IEnumerable source) where T : class
        {
            return Query<object>.Create(source).OfType<T>();
        }

        /// <summary>
        /// Counts elements for which is T holds; null elements never count, and a null source
        /// throws once enumeration starts.
        /// </summary>
        public static int CountOfType<T>(this IEnumerable source) where T : class
        {
            int count = 0;

            foreach (var element in source)
            {
                if (element is T)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns all elements from the source that's not in the second source.
        /// </summary>
        public static Query<T> Except<T>(this IEnumerable<T> source, IEnumerable<T> second)
        {
            return Query<T>.Create(source).Except(second);
        }

        /// <summary>
        /// The number of elements; a query is recycled afterwards when <paramref name="recycle"/>
        /// is set.
        /// </summary>
        public static int Count<T>(this IEnumerable<T> source, bool recycle)
        {
            // A query's Count is saved before Recycle, so the value returned is read while the
            // query is still live.
            Query<T> query = source as Query<T>;
            if (query != null)
            {
                int queryCount = query.Count;
                if (recycle)
                {
                    query.Recycle();
                }
                return queryCount;
            }
            // Other collections report Count without enumerating and are never recycled.
            ICollection<T> collection = source as ICollection<T>;
            if (collection != null)
            {
                return collection.Count;
            }
            // Anything else is counted by a full enumeration, and the using block disposes the
            // enumerator afterwards.
            int count = 0;
            using (IEnumerator<T> e = source.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the amount of elements in the source that matches a certain predicate.
        /// </summary>
        public static int CountOf<T>(this IEnumerable<T> source, Func<T, bool> predicate, bool recycle = true)
        {
            // Always builds a new query over the source, even when it is already a query, and
            // leaves the recycle decision to the query's CountOf.
            return source.ToQuery().CountOf(predicate, recycle);
        }

        /// <summary>
        /// Returns false if any of the elements in the source returns false from the predicate.
        /// </summary>
        public static bool All<T>(this IEnumerable<T> source, Func<T, bool> predicate, bool recycle = true)
        {
            // Like CountOf, builds a query over the source and passes recycle on to the query's
            // All.
            return source.ToQuery().All(predicate, recycle);
        }

        /// <summary>
        /// Returns true if any of the elements in the source returns true from the predicate.
        /// </summary>
        public static bool Any<T>(this IEnumerable<T> source, Func<T, bool> predicate, bool recycle = true)
        {
            // Same type dispatch as FirstOrDefault: arrays, lists, sets and queries are scanned
            // directly and stop at the first element that passes, returning false when none do or
            // the source is empty.
            if (source == null)
            {
                throw new NullReferenceException("Source cannot be null.");
            }

            T[] array = source as T[];

            if (array != null)
            {
                if (array.Length == 0)
                {
                    return false;
                }

                for (int i = 0; i < array.Length; i++)
                {
                    if (predicate(array[i]))
                    {
                        return true;
                    }
                }

                return false;
            }

            List<T> list = source as List<T>;

            if (list != null)
            {
                if (list.Count == 0)
                {
                    return false;
                }

                for (int i = 0; i < list.Count; i++)
                {
                    var element = list[i];

                    if (predicate(element))
                    {
                        return true;
                    }
                }

                return false;
            }

            HashSet<T> hashSet = source as HashSet<T>;

            if (hashSet != null)
            {
                if (hashSet.Count == 0)
                {
                    return false;
                }

                foreach (var element in hashSet)
                {
                    if (predicate(element))
                    {
                        return true;
                    }
                }

                return false;
            }

            Query<T> query = source as Query<T>;

            if (query != null)
            {
                if (query.Count == 0)
                {
                    return false;
                }

                for (int i = 0; i < query.Count; i++)
                {
                    var element = query[i];

                    if (predicate(element))
                    {
                        return true;
                    }
                }

                return false;
            }


            // Other sources become a query, which the Query<T> branch above then scans.
            return source.ToQuery().Any(predicate, recycle);
        }

        /// <summary>
        /// Returns a Query with the X amount of elements from source.
        /// If there's are less than X elements available, returns a Query with all available elements.
        /// </summary>
        public static Query<T> Take<T>(this IEnumerable<T> source, int count)
        {
            return source.ToQuery().Take(count);
        }

        /// <summary>
        /// Returns a Query with all the elements from source that matches the predicate up to X elements.
        /// </summary>
        public static Query<T> Take<T>(this IEnumerable<T> source, int count, Func<T, bool> predicate)
        {
            // Filtering comes before Take, so count limits matching elements, not scanned ones:
            // with [1, 2, 3, 4, 5], an even-number predicate and count 1, the result holds only 2.
            return source.ToQuery().Where(predicate).Take(count);
        }

        /// <summary>
        /// Separate overload for IList&lt;T&gt; that scans by index through the list's indexer and
        /// stops at the first element the predicate accepts; a null list throws
        /// ArgumentNullException.
        /// </summary>
        public static bool Any<T>(this IList<T> source, Func<T, bool> predicate)
        {
            if (source == null)
            {
                throw new ArgumentNullException("Source cannot be null.");
            }

            if (source.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < source.Count; i++)
            {
                if (predicate(source[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the action on every element, in enumeration order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // A null source throws once the foreach starts; nothing is collected or returned.
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Runs the action on every element with its position, counting from 0.
        /// </summary>
        public static void ForEachIndexed<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            var index = 0;
            // The index is bumped after each call, so the first element gets 0 and the third gets
            // 2.
            foreach (var item in source)
            {
                action(item, index++);
            }
        }

        /// <summary>
        /// Runs the action on every key and value, in the dictionary's enumeration order.
        /// </summary>
        public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue> source, Action<TKey, TValue> action)
        {
            // Key and value are passed separately instead of as a KeyValuePair.
            foreach (var pair in source)
            {
                action(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Every chaining method in this class starts from the same Query&lt;T&gt;.Create call used
        /// here.
        /// </summary>
        public static Query<T> ToQuery<T>(this IEnumerable<T> source)
        {
            return Query<T>.Create(source);
        }

        /// <summary>
        /// The same as <see cref="ToQuery{T}"/>: a pooled query over the elements.
        /// </summary>
        public static Query<T> AsQuery<T>(this IEnumerable<T> source)
        {
            return Query<T>.Create(source);
        }

        /// <summary>
        /// Each UnionWith overload adds through HashSet.Add, so elements already in the set are
        /// skipped; arrays and lists are walked by index, sets with foreach.
        /// </summary>
        public static void UnionWith<T>(this HashSet<T> source, T[] other)
        {
            for (int i = 0; i < other.Length; i++)
            {
                source.Add(other[i]);
            }
        }

        public static void UnionWith<T>(this HashSet<T> source, List<T> other)
        {
            for (int i = 0; i < other.Count; i++)
            {
                source.Add(other[i]);
            }
        }

        public static void UnionWith<T>(this HashSet<T> source, HashSet<T> other)
        {
            foreach (var element in other)
            {
                source.Add(element);
            }
        }

        /// <summary>
        /// Builds arrays from any sequence: the overload with an out length may return a buffer
        /// longer than the element count, and the single-argument overload trims it to that count.
        /// </summary>
        internal static class EnumerableHelpers
        {
            internal static T[] ToArray<T>(IEnumerable<T> source)
            {
                int length;
                var array = ToArray<T>(source, out length);
                // Array.Resize cuts off the spare slots left by buffer doubling; when the buffer
                // already fits exactly, nothing changes.
                Array.Resize(ref array, length);
                return array;
            }

            internal static T[] ToArray<T>(IEnumerable<T> source, out int length)
            {
                T[] a = source as T[];

                if (a != null)
                {
                    // A T[] source is copied into a new array so the result never shares storage
                    // with the source.
                    var array = new T[a.Length];
                    Array.Copy(a, array, a.Length);
                    length = array.Length;
                    return array;
                }

                ICollection<T> coll = source as ICollection<T>;

                if (coll != null)
                {
                    // An empty collection skips this block and ends at the shared empty result
                    // below.
                    var count = coll.Count;

                    if (count > 0)
                    {
                        var result = new T[count];
                        coll.CopyTo(result, 0);
                        length = count;
                        return result;
                    }
                }
                else
                {
                    using (IEnumerator<T> e = source.GetEnumerator())
                    {
                        // Sequences of unknown size go into a buffer that starts at 4 slots and
                        // doubles when full: 5 elements fill the first 4 slots, the fifth doubles
                        // it to 8, and length comes back as 5.
                        if (e.MoveNext())
                        {
                            const int DefaultCapacity = 4;
                            T[] array = new T[DefaultCapacity];
                            array[0] = e.Current;
                            var count = 1;

                            while (e.MoveNext())
                            {
                                if (count == array.Length)
                                {
                                    var newLength = count << 1;
                                    // Casting to uint also catches a doubled length that
                                    // overflowed into a negative number; growth is then clamped to
                                    // the limit, but still by at least one slot.
                                    if ((uint)newLength > 2146435071U) // Array.MaxArrayLength
                                    {
                                        newLength = Math.Max(2146435071, count + 1);
                                    }
                                    Array.Resize(ref array, newLength);
                                }

                                array[count++] = e.Current;
                            }

                            length = count;
                            return array;
                        }
                    }
                }

                // Empty collections and empty sequences both end here with length 0.
                length = 0;
                return Dalrolin.Core.Array<T>.Empty;
            }
        }
    }
}
