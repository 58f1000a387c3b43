namespace Dalrolin.Collections.Generic
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    ///     A read-only view of a hash set. The set is held by reference, so changes made through
    ///     the source set show up here.
    /// </summary>
    public class ReadOnlyHashSet<T> : IReadOnlyCollection<T>
    {
        private readonly HashSet<T> wrappedSet;

        public ReadOnlyHashSet(HashSet<T> sourceSet)
        {
            wrappedSet = sourceSet;
        }

        public int Count
        {
            get { return wrappedSet.Count; }
        }

        public bool Contains(T item)
        {
            return wrappedSet.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            wrappedSet.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Adds the other elements to the wrapped set. This is the one change the view passes
        /// through, for owners that fill the set through its view.
        /// </summary>
        public void UnionWith(IEnumerable<T> other)
        {
            wrappedSet.UnionWith(other);
        }

        /// <summary>
        /// Returns the struct enumerator so that foreach over this type does not allocate.
        /// </summary>
        public HashSet<T>.Enumerator GetEnumerator()
        {
            return wrappedSet.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return wrappedSet.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return wrappedSet.GetEnumerator();
        }
    }
}
