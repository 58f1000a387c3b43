/*
 * Dictionary keyed by strings that compares keys ordinally, so lookups are case-sensitive and
 * ignore culture.
 */
namespace Dalrolin.Collections.Generic
{
    using System;
    using System.Collections.Generic;

    public class StringDictionary<TValue> : Dictionary<string, TValue>
    {
        public StringDictionary()
            : base(StringComparer.Ordinal)
        {
        }

        public StringDictionary(int capacity)
            : base(capacity, StringComparer.Ordinal)
        {
        }
    }
}
