/*
 * Exposes a List<T> through IList<T> and the non-generic IList, forwarding every read to the list
 * and throwing InvalidOperationException from the members that would change it. The list is kept
 * by reference, so changes made through the original list show through this wrapper.
 */
namespace Dalrolin.Collections.Generic
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    ///     A wrapper for a collection that restricts changes and
    ///     makes the collection read-only.
    /// </summary>
    /// <typeparam name="T">Type of the elements contained in the collection.</typeparam>
    public class ReadOnlyList<T> : IList<T>, ICollection<T>, IList
    {
        /// <summary>
        /// The same instance passed to the constructor, not a copy, so Count, indexing and
        /// enumeration follow later changes made through the source list.
        /// </summary>
        private readonly List<T> wrappedList;

        /// <summary>
        /// Stops code outside the class from building a wrapper with no list behind it.
        /// </summary>
        private ReadOnlyList()
        {
        }

        public ReadOnlyList(List<T> sourceList)
        {
            wrappedList = sourceList;
        }

        public int Count
        {
            get { return wrappedList.Count; }
        }

        public bool Contains(T item)
        {
            return wrappedList.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            wrappedList.CopyTo(array, arrayIndex);
        }

        public int IndexOf(T item)
        {
            return wrappedList.IndexOf(item);
        }

        /// <summary>
        /// Reading uses List&lt;T&gt; indexing, which throws ArgumentOutOfRangeException for an
        /// index below 0 or at or past Count. The setter throws whatever value is given.
        /// </summary>
        public T this[int index]
        {
            get { return wrappedList[index]; }
            // ReSharper disable once ValueParameterNotUsed
            set { throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection."); }
        }

        /// <summary>
        /// Returns the struct List&lt;T&gt;.Enumerator, so foreach over a variable typed
        /// ReadOnlyList&lt;T&gt; avoids boxing; the interface versions below return the same
        /// enumerator boxed. Because it is the list's own enumerator, changing the source list
        /// during enumeration makes MoveNext throw InvalidOperationException.
        /// </summary>
        public List<T>.Enumerator GetEnumerator()
        {
            return wrappedList.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return wrappedList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return wrappedList.GetEnumerator();
        }

        /// <summary>
        /// Goes through the list's ICollection implementation, so its checks on array rank, bounds
        /// and element type apply.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection) wrappedList).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return ((ICollection) wrappedList).IsSynchronized; }
        }

        /// <summary>
        /// This is the wrapped list's SyncRoot, so locking on it locks the same object as code that
        /// uses the source list.
        /// </summary>
        object ICollection.SyncRoot
        {
            get { return ((ICollection) wrappedList).SyncRoot; }
        }

        /// <summary>
        /// Add, Remove, Clear, Insert and RemoveAt are explicit interface members, so they can be
        /// reached only through an interface reference, and each one throws.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }

        bool ICollection<T>.Remove(T item)
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }

        void ICollection<T>.Clear()
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }

        /// <summary>
        /// Reports true so callers that check IsReadOnly can avoid the members that throw.
        /// </summary>
        bool ICollection<T>.IsReadOnly
        {
            get { return true; }
        }

        void IList<T>.Insert(int index, T item)
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }


        int IList.Add(object value)
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }

        void IList.Clear()
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }

        /// <summary>
        /// Object-based lookups use the list's IList implementation, which returns false or -1 for
        /// a value that isn't a T instead of throwing.
        /// </summary>
        bool IList.Contains(object value)
        {
            return ((IList)wrappedList).Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return ((IList) wrappedList).IndexOf(value);
        }

        void IList.Insert(int index, object value)
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }

        /// <summary>
        /// Returns false even though this wrapper cannot change its size; the source list can still
        /// grow or shrink.
        /// </summary>
        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return true; }
        }

        void IList.Remove(object value)
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }

        void IList.RemoveAt(int index)
        {
            throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection.");
        }

        object IList.this[int index]
        {
            get { return ((IList) wrappedList)[index]; }
            // ReSharper disable once ValueParameterNotUsed
            set { throw new InvalidOperationException("Items cannot be added to or removed from a read-only collection."); }
        }

        /// <summary>
        /// Same figure as the public Count, given through the non-generic interface.
        /// </summary>
        int ICollection.Count
        {
            get { return wrappedList.Count; }
        }
    }
}
