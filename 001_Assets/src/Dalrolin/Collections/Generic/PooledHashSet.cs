namespace Dalrolin.Collections.Generic
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A hash set taken from a shared pool; disposing it clears it and returns it to the pool. A
    /// set keeps the comparer it was made with, so a request with a comparer only reuses a set
    /// made with that same comparer.
    /// </summary>
    public class PooledHashSet<T> : HashSet<T>, IDisposable
    {
        private static readonly List<PooledHashSet<T>> pool = new List<PooledHashSet<T>>();

        private bool inPool;

        private PooledHashSet(IEqualityComparer<T> comparer) : base(comparer)
        {
        }

        public static PooledHashSet<T> GetFreeCollection()
        {
            return GetFreeCollection(EqualityComparer<T>.Default);
        }

        public static PooledHashSet<T> GetFreeCollection(IEqualityComparer<T> comparer)
        {
            comparer = comparer ?? EqualityComparer<T>.Default;
            lock (pool)
            {
                for (int i = pool.Count - 1; i >= 0; i--)
                {
                    PooledHashSet<T> set = pool[i];
                    if (ReferenceEquals(set.Comparer, comparer))
                    {
                        pool.RemoveAt(i);
                        set.inPool = false;
                        return set;
                    }
                }
            }
            return new PooledHashSet<T>(comparer);
        }

        public static PooledHashSet<T> GetFreeCollection(IEnumerable<T> source)
        {
            PooledHashSet<T> set = GetFreeCollection();
            set.UnionWith(source);
            return set;
        }

        public void Dispose()
        {
            if (inPool)
            {
                return;
            }
            Clear();
            inPool = true;
            lock (pool)
            {
                pool.Add(this);
            }
        }
    }
}
