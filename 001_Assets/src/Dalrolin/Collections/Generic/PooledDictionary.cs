namespace Dalrolin.Collections.Generic
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A dictionary taken from a shared pool; disposing it clears it and returns it to the pool.
    /// A copy keeps the source's key comparer, so only a dictionary made with that comparer is
    /// reused for it.
    /// </summary>
    public class PooledDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDisposable
    {
        private static readonly List<PooledDictionary<TKey, TValue>> pool = new List<PooledDictionary<TKey, TValue>>();

        private bool inPool;

        private PooledDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {
        }

        public static PooledDictionary<TKey, TValue> GetFreeCollection(IEqualityComparer<TKey> comparer = null)
        {
            comparer = comparer ?? EqualityComparer<TKey>.Default;
            lock (pool)
            {
                for (int i = pool.Count - 1; i >= 0; i--)
                {
                    PooledDictionary<TKey, TValue> dictionary = pool[i];
                    if (ReferenceEquals(dictionary.Comparer, comparer))
                    {
                        pool.RemoveAt(i);
                        dictionary.inPool = false;
                        return dictionary;
                    }
                }
            }
            return new PooledDictionary<TKey, TValue>(comparer);
        }

        public static PooledDictionary<TKey, TValue> GetFreeCollection(Dictionary<TKey, TValue> source)
        {
            PooledDictionary<TKey, TValue> dictionary = GetFreeCollection(source.Comparer);
            foreach (KeyValuePair<TKey, TValue> pair in source)
            {
                dictionary.Add(pair.Key, pair.Value);
            }
            return dictionary;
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
