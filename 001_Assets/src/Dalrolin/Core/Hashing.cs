namespace Dalrolin.Core
{
    using System.Collections;

    /// <summary>
    /// An object with a stable 64-bit identity that survives saving and loading, so references to
    /// it can be stored as numbers.
    /// </summary>
    public interface IHashable
    {
        ulong Hash { get; }
    }

    /// <summary>
    /// A 64-bit FNV-1a hash built up value by value: Hash64.Start().Hash("Entry").Hash(3). The
    /// default value is empty, which marks a hash not computed yet.
    /// </summary>
    public struct Hash64
    {
        private const ulong OffsetBasis = 14695981039346656037UL;
        private const ulong Prime = 1099511628211UL;

        private readonly ulong value;

        private Hash64(ulong value)
        {
            this.value = value;
        }

        public bool IsEmpty
        {
            get { return value == 0UL; }
        }

        public ulong Value
        {
            get { return value; }
        }

        public static Hash64 Start()
        {
            return new Hash64(OffsetBasis);
        }

        public Hash64 Hash(string text)
        {
            ulong h = value;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                h = (h ^ (byte)c) * Prime;
                h = (h ^ (byte)(c >> 8)) * Prime;
            }
            // A terminator keeps "ab" + "c" apart from "a" + "bc".
            h = (h ^ 0xFFUL) * Prime;
            return new Hash64(h == 0UL ? OffsetBasis : h);
        }

        public Hash64 Hash(int number)
        {
            ulong h = value;
            for (int shift = 0; shift < 32; shift += 8)
            {
                h = (h ^ (byte)(number >> shift)) * Prime;
            }
            return new Hash64(h == 0UL ? OffsetBasis : h);
        }
    }

    public static class Hashing
    {
        /// <summary>
        /// The first element that is a <typeparamref name="T"/> with the given hash, or null.
        /// </summary>
        public static T FindFirstHashableOfType<T>(IEnumerable source, ulong hash) where T : class
        {
            foreach (object element in source)
            {
                IHashable hashable = element as IHashable;
                if (element is T && hashable != null && hashable.Hash == hash)
                {
                    return (T)element;
                }
            }
            return null;
        }

        /// <summary>
        /// The last element that is a <typeparamref name="T"/> with the given hash, or null.
        /// </summary>
        public static T FindLastHashableOfType<T>(IEnumerable source, ulong hash) where T : class
        {
            T found = null;
            foreach (object element in source)
            {
                IHashable hashable = element as IHashable;
                if (element is T && hashable != null && hashable.Hash == hash)
                {
                    found = (T)element;
                }
            }
            return found;
        }
    }
}
