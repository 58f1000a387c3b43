namespace Dalrolin.Collections.Generic
{
    using System.Collections.Generic;

    public static class Dictionaries
    {
        /// <summary>
        /// Sets the value under the key, adding the key when it is not there yet.
        /// </summary>
        public static void ReplaceValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Adds every pair of the other dictionary; a key already present throws, as Add does.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            foreach (var pair in pairs)
            {
                dictionary.Add(pair.Key, pair.Value);
            }
        }
    }
}
