/*
 * Eager, pooled sequence operations. A query copies its source into a private array when created.
 * Filtering and sorting operators rewrite that array in place and return the same instance.
 * Operators that change the element type rent a query of the new type, fill it, recycle this one
 * and return the new one. Terminal operators can recycle the query through their recycle flag, so
 * a chain typically ends by returning every intermediate query to its per-type pool.
 */
namespace Dalrolin.Linq
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Core;

    /// <summary>
    /// A pooled, eagerly evaluated query: the elements are copied into a buffer at creation and
    /// each operator works on that buffer in place (or moves the result into a new query and
    /// recycles this one), so chains of operators allocate nothing once the pools are warm.
    /// A recycled query goes back to the pool and must not be used again.
    /// </summary>
    public sealed class Query<T> : IEnumerable<T>, IDisposable
    {
        /// <summary>
        /// Being a static field of a generic class, there is one pool per closed type T, so
        /// Query&lt;int&gt; and Query&lt;string&gt; never share instances. All pushes and pops lock
        /// on it.
        /// </summary>
        private static readonly Stack<Query<T>> pool = new Stack<Query<T>>();

        /// <summary>
        /// Starts as Array&lt;T&gt;.Empty; EnsureCapacity replaces it on the first growth. A
        /// recycled query keeps its grown array, so a rented query usually has room already.
        /// </summary>
        private T[] items = Array<T>.Empty;
        /// <summary>
        /// Only slots below count are live; Truncate keeps every slot at or past count cleared to
        /// default.
        /// </summary>
        private int count;
        /// <summary>
        /// Set by Recycle and cleared by Rent; it guards against pushing the same instance onto the
        /// pool twice.
        /// </summary>
        private bool recycled;

        private Query()
        {
        }

        public int Count
        {
            get { return count; }
        }

        public T this[int index]
        {
            get
            {
                // Casting to uint makes a negative index a huge value, so one comparison rejects
                // both index < 0 and index >= count.
                if ((uint)index >= (uint)count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return items[index];
            }
        }

        /// <summary>
        /// Pooled instances come back empty, because Recycle truncates them to zero before pushing,
        /// so callers only need to fill items and set count.
        /// </summary>
        private static Query<T> Rent()
        {
            lock (pool)
            {
                // The pool is read under the lock, but the fallback allocation happens outside it,
                // so a burst of concurrent rents may each allocate.
                if (pool.Count > 0)
                {
                    Query<T> query = pool.Pop();
                    query.recycled = false;
                    return query;
                }
            }
            return new Query<T>();
        }

        public static Query<T> Create(IEnumerable<T> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            Query<T> query = Rent();
            // Another Query<T> is copied rather than shared, so the source stays usable and later
            // in-place operators on either query do not affect the other.
            Query<T> other = source as Query<T>;
            if (other != null)
            {
                query.EnsureCapacity(other.count);
                Array.Copy(other.items, query.items, other.count);
                query.count = other.count;
                return query;
            }
            // Collections report their size, so the buffer is sized once and filled by CopyTo.
            // Other sequences grow element by element through AddItem.
            ICollection<T> collection = source as ICollection<T>;
            if (collection != null)
            {
                query.EnsureCapacity(collection.Count);
                collection.CopyTo(query.items, 0);
                query.count = collection.Count;
                return query;
            }
            foreach (T element in source)
            {
                query.AddItem(element);
            }
            return query;
        }

        /// <summary>
        /// Casts each element of an untyped sequence to <typeparamref name="T"/>.
        /// </summary>
        public static Query<T> Create(IEnumerable source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // A sequence that is already typed takes the typed path, so a Query<T> or collection
            // passed as plain IEnumerable still gets the fast copy. Otherwise each element is
            // cast, and an element of the wrong type throws InvalidCastException.
            IEnumerable<T> typed = source as IEnumerable<T>;
            if (typed != null)
            {
                return Create(typed);
            }
            Query<T> query = Rent();
            foreach (object element in source)
            {
                query.AddItem((T)element);
            }
            return query;
        }

        /// <summary>
        /// Grows only, never shrinks. The requested size is at least 4, so tiny queries do not
        /// resize on each early add. Array.Resize keeps the existing live elements.
        /// </summary>
        private void EnsureCapacity(int capacity)
        {
            if (items.Length < capacity)
            {
                int size = Maths.NextPowerOfTwo(Math.Max(capacity, 4));
                Array.Resize(ref items, size);
            }
        }

        private void AddItem(T element)
        {
            EnsureCapacity(count + 1);
            items[count++] = element;
        }

        /// <summary>
        /// Clearing the dropped slots releases references they held, so filtered-out objects are
        /// not kept alive by a pooled buffer. A newCount at or above count changes nothing.
        /// </summary>
        private void Truncate(int newCount)
        {
            if (newCount < count)
            {
                Array.Clear(items, newCount, count - newCount);
                count = newCount;
            }
        }

        /// <summary>
        /// Clears the query and returns it to the pool. Recycling twice is ignored.
        /// </summary>
        public void Recycle()
        {
            // Without this guard, a query recycled twice would sit in the pool twice and could be
            // rented by two callers at once.
            if (recycled)
            {
                return;
            }
            Truncate(0);
            recycled = true;
            lock (pool)
            {
                pool.Push(this);
            }
        }

        private void RecycleIf(bool recycle)
        {
            if (recycle)
            {
                Recycle();
            }
        }

        /// <summary>
        /// Compacts in place: kept never passes i, so a write never overwrites an element not yet
        /// read. Example: [1,2,3,4] with an even test writes 2 to slot 0 and 4 to slot 1, then
        /// Truncate(2) clears slots 2 and 3.
        /// </summary>
        public Query<T> Where(Func<T, bool> predicate)
        {
            int kept = 0;
            for (int i = 0; i < count; i++)
            {
                T element = items[i];
                if (predicate(element))
                {
                    items[kept++] = element;
                }
            }
            Truncate(kept);
            return this;
        }

        /// <summary>
        /// Projects into a new query; this query is recycled.
        /// </summary>
        public Query<R> Select<R>(Func<T, R> selector)
        {
            // The result is rented before this query is recycled, so the two are always distinct
            // instances. Capacity is ensured up front, so the loop writes straight into
            // result.items without AddItem.
            Query<R> result = Query<R>.Rent();
            result.EnsureCapacity(count);
            for (int i = 0; i < count; i++)
            {
                result.items[i] = selector(items[i]);
            }
            // Count is set only after all selectors have run. If a selector throws, the result is
            // left with no live elements.
            result.count = count;
            Recycle();
            return result;
        }

        /// <summary>
        /// Filter and projection in one pass; this query is recycled.
        /// </summary>
        public Query<R> WhereSelect<R>(Func<T, bool> predicate, Func<T, R> selector)
        {
            // The output size is unknown until the predicate has run, so elements go through
            // AddItem rather than a presized buffer.
            Query<R> result = Query<R>.Rent();
            for (int i = 0; i < count; i++)
            {
                if (predicate(items[i]))
                {
                    result.AddItem(selector(items[i]));
                }
            }
            Recycle();
            return result;
        }

        public Query<R> SelectMany<R>(Func<T, IEnumerable<R>> selector)
        {
            Query<R> result = Query<R>.Rent();
            for (int i = 0; i < count; i++)
            {
                // Each inner sequence is enumerated once, in order, and its elements are appended
                // after those of earlier outer elements.
                foreach (R inner in selector(items[i]))
                {
                    result.AddItem(inner);
                }
            }
            Recycle();
            return result;
        }

        public Query<R> OfType<R>() where R : class
        {
            Query<R> result = Query<R>.Rent();
            for (int i = 0; i < count; i++)
            {
                // The as cast drops null elements as well as elements of other types, since both
                // give null.
                R element = items[i] as R;
                if (element != null)
                {
                    result.AddItem(element);
                }
            }
            Recycle();
            return result;
        }

        /// <summary>
        /// Puts the elements in a random order (Fisher-Yates, drawing from Rng).
        /// </summary>
        public Query<T> Shuffle()
        {
            // Walks from the last slot down. Each slot i is swapped with a slot drawn from 0 to i
            // (i + 1 is passed as the upper bound, the same form Random uses with count), so j may
            // equal i and the element stays put.
            for (int i = count - 1; i > 0; i--)
            {
                int j = Dalrolin.Core.Rng.Range(0, i + 1);
                T swap = items[i];
                items[i] = items[j];
                items[j] = swap;
            }
            return this;
        }

        /// <summary>
        /// Stable sort by key, ascending.
        /// </summary>
        public Query<T> OrderBy<K>(Func<T, K> keySelector)
        {
            Comparer<K> comparer = Comparer<K>.Default;
            // Only the first count slots are passed for sorting, so the cleared tail is never
            // compared. The key selector runs on both sides of every comparison rather than once
            // per element.
            Sorting.Sort(items, count, (a, b) => comparer.Compare(keySelector(a), keySelector(b)));
            return this;
        }

        /// <summary>
        /// Stable sort by key, descending.
        /// </summary>
        public Query<T> OrderByDescending<K>(Func<T, K> keySelector)
        {
            Comparer<K> comparer = Comparer<K>.Default;
            // Descending order comes from swapping the arguments to Compare, not from negating the
            // result.
            Sorting.Sort(items, count, (a, b) => comparer.Compare(keySelector(b), keySelector(a)));
            return this;
        }

        /// <summary>
        /// Keeps the distinct elements that are not in <paramref name="second"/>, in order.
        /// </summary>
        public Query<T> Except(IEnumerable<T> second)
        {
            // HashSet.Add returns false for an element already in second or already kept, which is
            // why repeated elements of this query are dropped too.
            var excluded = new HashSet<T>(second);
            int kept = 0;
            for (int i = 0; i < count; i++)
            {
                T element = items[i];
                if (excluded.Add(element))
                {
                    items[kept++] = element;
                }
            }
            Truncate(kept);
            return this;
        }

        /// <summary>
        /// Keeps the first element of each key, in order.
        /// </summary>
        public Query<T> DistinctBy<K>(Func<T, K> keySelector)
        {
            // Keys use the default equality of K, so a null key from the selector counts as one
            // key like any other.
            var seen = new HashSet<K>();
            int kept = 0;
            for (int i = 0; i < count; i++)
            {
                T element = items[i];
                if (seen.Add(keySelector(element)))
                {
                    items[kept++] = element;
                }
            }
            Truncate(kept);
            return this;
        }

        public Query<T> Concat(IEnumerable<T> second)
        {
            // Appends to this query in place and returns it; the buffer grows as needed through
            // AddItem.
            foreach (T element in second)
            {
                AddItem(element);
            }
            return this;
        }

        /// <summary>
        /// Appends the elements of <paramref name="second"/> and keeps the first of each equal
        /// element, in order.
        /// </summary>
        public Query<T> Union(IEnumerable<T> second)
        {
            // Because Concat appends first, an element equal to one already in this query keeps
            // its earlier position.
            return Concat(second).DistinctBy(element => element);
        }

        /// <summary>
        /// Keeps at most the first <paramref name="takeCount"/> elements.
        /// </summary>
        public Query<T> Take(int takeCount)
        {
            // A negative count is clamped to zero, which empties the query; a count at or above
            // Count leaves it unchanged.
            Truncate(Math.Max(0, takeCount));
            return this;
        }

        public bool Contains(T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < count; i++)
            {
                if (comparer.Equals(items[i], item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// As <see cref="Contains(T)"/>; with recycle the query is returned to its pool
        /// afterwards.
        /// </summary>
        public bool Contains(T item, bool recycle)
        {
            // The result is captured before recycling, since Recycle clears the buffer that
            // Contains reads.
            bool found = Contains(item);
            if (recycle)
            {
                Recycle();
            }
            return found;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Array.Copy(items, 0, array, arrayIndex, count);
        }

        /// <summary>
        /// Unlike the conversion methods, this and the following terminal operators recycle by
        /// default; pass false to keep using the query afterwards.
        /// </summary>
        public int CountOf(Func<T, bool> predicate, bool recycle = true)
        {
            int matches = 0;
            for (int i = 0; i < count; i++)
            {
                if (predicate(items[i]))
                {
                    matches++;
                }
            }
            RecycleIf(recycle);
            return matches;
        }

        public bool All(Func<T, bool> predicate, bool recycle = true)
        {
            bool result = true;
            // Stops at the first element that fails. An empty query gives true.
            for (int i = 0; i < count && result; i++)
            {
                result = predicate(items[i]);
            }
            RecycleIf(recycle);
            return result;
        }

        public bool Any(Func<T, bool> predicate, bool recycle = true)
        {
            bool result = false;
            // Stops at the first match. An empty query gives false.
            for (int i = 0; i < count && !result; i++)
            {
                result = predicate(items[i]);
            }
            RecycleIf(recycle);
            return result;
        }

        public bool Any(bool recycle = true)
        {
            bool result = count > 0;
            RecycleIf(recycle);
            return result;
        }

        public T FirstOrDefault(Func<T, bool> predicate, bool recycle = true)
        {
            T result = default(T);
            for (int i = 0; i < count; i++)
            {
                if (predicate(items[i]))
                {
                    result = items[i];
                    break;
                }
            }
            RecycleIf(recycle);
            return result;
        }

        public T FirstOrDefault(bool recycle = true)
        {
            // The element is read before RecycleIf, since recycling clears slot 0.
            T result = count > 0 ? items[0] : default(T);
            RecycleIf(recycle);
            return result;
        }

        /// <summary>
        /// A uniformly chosen element, or the default value when empty.
        /// </summary>
        public T Random(bool recycle = true)
        {
            // The upper bound count is never a valid index, so an element in range 0 to count - 1
            // is expected.
            T result = count > 0 ? items[Rng.Range(0, count)] : default(T);
            RecycleIf(recycle);
            return result;
        }

        /// <summary>
        /// Recycles the query, so it can close a using block.
        /// </summary>
        public void Dispose()
        {
            Recycle();
        }

        /// <summary>
        /// Groups the elements by key, keys in order of first appearance, each group holding the
        /// selected values in element order; this query is recycled.
        /// </summary>
        public Query<KeyValuePair<K, List<V>>> GroupBy<K, V>(Func<T, K> keySelector, Func<T, V> valueSelector)
        {
            // The dictionary only finds existing groups. The result keeps key order, and each pair
            // shares its List with the dictionary, so values added later still appear in that
            // pair. Example: keys a, b, a give two pairs, a holding two values.
            var groups = new Dictionary<K, List<V>>();
            Query<KeyValuePair<K, List<V>>> result = Query<KeyValuePair<K, List<V>>>.Rent();
            for (int i = 0; i < count; i++)
            {
                K key = keySelector(items[i]);
                List<V> group;
                if (!groups.TryGetValue(key, out group))
                {
                    group = new List<V>();
                    groups.Add(key, group);
                    result.AddItem(new KeyValuePair<K, List<V>>(key, group));
                }
                group.Add(valueSelector(items[i]));
            }
            Recycle();
            return result;
        }

        /// <summary>
        /// Runs the action on the elements from <paramref name="startIndex"/> on.
        /// </summary>
        public void ForEach(int startIndex, Action<T> action, bool recycle = true)
        {
            // A startIndex at or past Count runs the action on nothing but still recycles when
            // asked.
            for (int i = startIndex; i < count; i++)
            {
                action(items[i]);
            }
            RecycleIf(recycle);
        }

        public void ForEach(Action<T> action, bool recycle = true)
        {
            for (int i = 0; i < count; i++)
            {
                action(items[i]);
            }
            RecycleIf(recycle);
        }

        /// <summary>
        /// Enumerates the elements once and recycles the query when the enumeration ends.
        /// </summary>
        public IEnumerable<T> Consume()
        {
            // The finally block runs when the loop ends or when a foreach over the result breaks
            // and disposes the iterator. Recycling therefore happens only after enumeration has
            // started.
            try
            {
                for (int i = 0; i < count; i++)
                {
                    yield return items[i];
                }
            }
            finally
            {
                Recycle();
            }
        }

        /// <summary>
        /// Defaults to keeping the query, unlike the predicate operators above. The list is
        /// presized to count and holds its own copy of the elements.
        /// </summary>
        public List<T> ToList(bool recycle = false)
        {
            var list = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(items[i]);
            }
            RecycleIf(recycle);
            return list;
        }

        public T[] ToArray(bool recycle = false)
        {
            // An empty query returns the shared Array<T>.Empty rather than a new zero-length
            // array.
            var array = count == 0 ? Array<T>.Empty : new T[count];
            Array.Copy(items, array, count);
            RecycleIf(recycle);
            return array;
        }

        public HashSet<T> ToHashSet(IEqualityComparer<T> comparer = null, bool recycle = false)
        {
            // Duplicates under the chosen comparer collapse silently, unlike ToDictionary's Add.
            var set = new HashSet<T>(comparer ?? EqualityComparer<T>.Default);
            for (int i = 0; i < count; i++)
            {
                set.Add(items[i]);
            }
            RecycleIf(recycle);
            return set;
        }

        /// <summary>
        /// Builds a dictionary; elements whose value is null are left out unless
        /// <paramref name="includeNulls"/> is set. A repeated key throws, as Add does.
        /// </summary>
        public Dictionary<K, V> ToDictionary<K, V>(Func<T, K> keySelector, Func<T, V> valueSelector, IEqualityComparer<K> comparer = null, bool includeNulls = false)
        {
            var dictionary = new Dictionary<K, V>(count, comparer ?? EqualityComparer<K>.Default);
            for (int i = 0; i < count; i++)
            {
                // The value is tested before the key selector runs, so skipped elements never have
                // their key computed. A value type V is never null, so nothing is skipped for it.
                V value = valueSelector(items[i]);
                if (value == null && !includeNulls)
                {
                    continue;
                }
                dictionary.Add(keySelector(items[i]), value);
            }
            return dictionary;
        }

        /// <summary>
        /// As above, but with <paramref name="allowOverwriting"/> a repeated key takes the later
        /// element's value instead of throwing.
        /// </summary>
        public Dictionary<K, V> ToDictionary<K, V>(Func<T, K> keySelector, Func<T, V> valueSelector, bool allowOverwriting, IEqualityComparer<K> comparer = null)
        {
            var dictionary = new Dictionary<K, V>(count, comparer ?? EqualityComparer<K>.Default);
            for (int i = 0; i < count; i++)
            {
                V value = valueSelector(items[i]);
                // In this overload null values are always skipped; there is no flag to include
                // them.
                if (value == null)
                {
                    continue;
                }
                if (allowOverwriting)
                {
                    dictionary[keySelector(items[i])] = value;
                }
                else
                {
                    dictionary.Add(keySelector(items[i]), value);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Returning the struct type lets a foreach over a Query&lt;T&gt; variable run without
        /// allocating an enumerator. The interface methods below box it.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public struct Enumerator : IEnumerator<T>
        {
            private readonly Query<T> query;
            private int index;

            internal Enumerator(Query<T> query)
            {
                this.query = query;
                index = -1;
            }

            public T Current
            {
                // Reads the live buffer, not a snapshot, so in-place operators run during
                // enumeration change what later MoveNext calls see.
                get { return query.items[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index < query.count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
                // Moving the index to count makes every later MoveNext return false, since ++index
                // then exceeds count.
                index = query.count;
            }
        }
    }
}
