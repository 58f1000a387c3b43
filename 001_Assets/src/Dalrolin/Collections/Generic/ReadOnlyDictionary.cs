namespace Dalrolin.Collections.Generic
{
    using System.Collections.Generic;

    /// <summary>
    ///     A read-only view of a dictionary; the dictionary is held by reference, so changes made
    ///     through it show up here.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public ReadOnlyDictionary(IDictionary<TKey, TValue> sourceDictionary)
            : base(sourceDictionary)
        {
        }
    }
}
