namespace Dalrolin.Collections.Generic
{
    using System.Collections.Generic;

    /// <summary>
    /// A set that remembers whether it changed since it was last copied out, so a caller keeping
    /// an array copy for fast iteration rebuilds it only after an Add or Remove.
    /// </summary>
    public class StaleSet<T>
    {
        private readonly HashSet<T> members = new HashSet<T>();
        private bool stale = true;

        public int Count
        {
            get { return members.Count; }
        }

        public bool Add(T item)
        {
            if (members.Add(item))
            {
                stale = true;
                return true;
            }
            return false;
        }

        public bool Remove(T item)
        {
            if (members.Remove(item))
            {
                stale = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the set changed since the last <see cref="CopyTo"/>.
        /// </summary>
        public bool IsStale()
        {
            return stale;
        }

        /// <summary>
        /// Copies the members into the array and marks the set fresh.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            members.CopyTo(array, arrayIndex);
            stale = false;
        }
    }
}
