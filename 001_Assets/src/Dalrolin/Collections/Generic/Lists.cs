namespace Dalrolin.Collections.Generic
{
    using System.Collections.Generic;

    public static class Lists
    {
        /// <summary>
        /// Reverses the list in place by swapping from both ends.
        /// </summary>
        public static void SlimReverse<T>(this List<T> list)
        {
            for (int i = 0, j = list.Count - 1; i < j; i++, j--)
            {
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}
