namespace Dalrolin.Collections.Generic
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A list taken from a shared pool; disposing it clears it and returns it to the pool, so a
    /// using block borrows a list without allocating one each time.
    /// </summary>
    public class PooledList<T> : List<T>, IDisposable
    {
        private static readonly Stack<PooledList<T>> pool = new Stack<PooledList<T>>();

        private bool inPool;

        public static PooledList<T> GetFreeCollection()
        {
            lock (pool)
            {
                if (pool.Count > 0)
                {
                    PooledList<T> list = pool.Pop();
                    list.inPool = false;
                    return list;
                }
            }
            return new PooledList<T>();
        }

        public static PooledList<T> GetFreeCollection(int capacity)
        {
            PooledList<T> list = GetFreeCollection();
            if (list.Capacity < capacity)
            {
                list.Capacity = capacity;
            }
            return list;
        }

        public static PooledList<T> GetFreeCollection(IEnumerable<T> source)
        {
            PooledList<T> list = GetFreeCollection();
            list.AddRange(source);
            return list;
        }

        /// <summary>
        /// Returning a list twice is ignored, so a list never sits in the pool more than once.
        /// </summary>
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
                pool.Push(this);
            }
        }
    }
}
