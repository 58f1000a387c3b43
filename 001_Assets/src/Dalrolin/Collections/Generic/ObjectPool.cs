namespace Dalrolin.Collections.Generic
{
    using System.Collections.Generic;

    /// <summary>
    /// Shared pool of reusable instances. Pop hands back a pushed instance when one is waiting and
    /// a new one otherwise; callers reset an instance before pushing it.
    /// </summary>
    public static class ObjectPool<T> where T : class, new()
    {
        private static readonly Stack<T> pool = new Stack<T>();

        public static T Pop()
        {
            lock (pool)
            {
                if (pool.Count > 0)
                {
                    return pool.Pop();
                }
            }
            return new T();
        }

        public static void Push(T item)
        {
            if (item == null)
            {
                return;
            }
            lock (pool)
            {
                pool.Push(item);
            }
        }
    }
}
