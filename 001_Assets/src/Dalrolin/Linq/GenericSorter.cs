/*
 * Two sorters share one stable merge sort. GenericSorter copies a range of a list into a new
 * array, sorts it and writes it back, while QuerySorter sorts a range of its array in place.
 * MergeSort makes one scratch array the size of the range and splits the range in halves
 * recursively. It finishes short runs with insertion sort and merges halves through the scratch.
 */
namespace Dalrolin.Linq
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Stable merge sort over a range of a list; equal elements keep their order, which
    /// List.Sort does not promise.
    /// </summary>
    public sealed class GenericSorter<T>
    {
        private readonly List<T> list;
        private readonly Comparison<T> comparison;

        public GenericSorter(List<T> list, Comparison<T> comparison)
        {
            this.list = list;
            this.comparison = comparison;
        }

        public void Sort(int index, int length)
        {
            if (length < 2)
            {
                return;
            }
            // MergeSort works only on arrays, so the list range is copied out and then written
            // back element by element.
            T[] buffer = new T[length];
            list.CopyTo(index, buffer, 0, length);
            MergeSort.Sort(buffer, 0, length, comparison);
            for (int i = 0; i < length; i++)
            {
                list[index + i] = buffer[i];
            }
        }
    }

    /// <summary>
    /// Stable merge sort over a range of an array, so a partly filled buffer can be sorted.
    /// </summary>
    public sealed class QuerySorter<T>
    {
        private readonly T[] array;
        private readonly Comparison<T> comparison;

        public QuerySorter(T[] array, Comparison<T> comparison)
        {
            this.array = array;
            this.comparison = comparison;
        }

        public void Sort(int index, int length)
        {
            MergeSort.Sort(array, index, length, comparison);
        }
    }

    internal static class MergeSort
    {
        private const int InsertionThreshold = 16;

        public static void Sort<T>(T[] array, int index, int length, Comparison<T> comparison)
        {
            if (length < 2)
            {
                return;
            }
            T[] scratch = new T[length];
            SortRange(array, scratch, index, index + length, comparison);
        }

        private static void SortRange<T>(T[] array, T[] scratch, int start, int end, Comparison<T> comparison)
        {
            // Runs of at most 16 go through insertion sort; it shifts only on a strictly greater
            // element, so equal ones keep their order. A range of 40 splits into 20 and 20, then
            // into runs of 10.
            if (end - start <= InsertionThreshold)
            {
                for (int i = start + 1; i < end; i++)
                {
                    T value = array[i];
                    int j = i - 1;
                    while (j >= start && comparison(array[j], value) > 0)
                    {
                        array[j + 1] = array[j];
                        j--;
                    }
                    array[j + 1] = value;
                }
                return;
            }
            int middle = start + (end - start) / 2;
            SortRange(array, scratch, start, middle, comparison);
            SortRange(array, scratch, middle, end, comparison);
            // When the left half's last element is not greater than the right half's first, the
            // halves are already in order and the merge is skipped.
            if (comparison(array[middle - 1], array[middle]) <= 0)
            {
                return;
            }
            int left = start, right = middle, k = 0;
            while (left < middle && right < end)
            {
                // The right element is taken only when strictly smaller, so ties come from the
                // left half first, which keeps the sort stable.
                scratch[k++] = comparison(array[right], array[left]) < 0 ? array[right++] : array[left++];
            }
            while (left < middle)
            {
                scratch[k++] = array[left++];
            }
            while (right < end)
            {
                scratch[k++] = array[right++];
            }
            // Each merge fills scratch from index 0 with k = end - start elements, so one buffer
            // serves every level of the recursion.
            Array.Copy(scratch, 0, array, start, k);
        }
    }
}
