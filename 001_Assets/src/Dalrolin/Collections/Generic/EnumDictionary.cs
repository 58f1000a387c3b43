namespace Dalrolin.Collections.Generic
{
    using System.Collections.Generic;
    using Core;

    /// <summary>
    /// A dictionary keyed by an enum, using <see cref="EnumComparer{T}"/> so keys are not boxed.
    /// </summary>
    public class EnumDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TKey : struct
    {
        public EnumDictionary()
            : base(EnumComparer<TKey>.Comparer)
        {
        }

        public EnumDictionary(int capacity)
            : base(capacity, EnumComparer<TKey>.Comparer)
        {
        }
    }
}
