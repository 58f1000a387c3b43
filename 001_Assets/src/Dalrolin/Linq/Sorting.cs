/*
 * Sorts with a Comparison<T>: the whole of a List<T> through GenericSorter, or positions 0 to
 * length of an array through QuerySorter, each started with Sort(0, n).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Collections.Generic;

namespace Dalrolin.Linq
{
    public static class Sorting
    {
        public static void Sort<T>(List<T> list, Comparison<T> comparison)
        {
            var sorter = new GenericSorter<T>(list, comparison);
            sorter.Sort(0, list.Count);
        }

        public static void Sort<T>(T[] array, int length, Comparison<T> comparison)
        {
            var sorter = new QuerySorter<T>(array, comparison);
            sorter.Sort(0, length);
        }
    }
}
