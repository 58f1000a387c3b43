namespace Dalrolin.Collections.Generic
{
    using System;

    /// <summary>
    /// A binary min-heap: Dequeue returns the item with the lowest priority. An item may be queued
    /// more than once, each time with its own priority.
    /// </summary>
    public class PriorityQueue<T>
    {
        private struct Entry
        {
            public T Item;
            public int Priority;
        }

        private Entry[] heap;
        private int count;

        public PriorityQueue(int capacity)
        {
            heap = new Entry[Math.Max(capacity, 4)];
        }

        public int Count
        {
            get { return count; }
        }

        /// <summary>
        /// Empties the queue. With <paramref name="trimExcess"/> the storage is also shrunk back to
        /// a small size; otherwise it is kept for reuse.
        /// </summary>
        public void Clear(bool trimExcess)
        {
            Array.Clear(heap, 0, count);
            count = 0;
            if (trimExcess)
            {
                heap = new Entry[4];
            }
        }

        public void Enqueue(T item, int priority)
        {
            if (count == heap.Length)
            {
                Array.Resize(ref heap, heap.Length * 2);
            }
            int index = count++;
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                if (heap[parent].Priority <= priority)
                {
                    break;
                }
                heap[index] = heap[parent];
                index = parent;
            }
            heap[index] = new Entry { Item = item, Priority = priority };
        }

        public T Dequeue()
        {
            if (count == 0)
            {
                throw new InvalidOperationException("The queue is empty.");
            }
            T result = heap[0].Item;
            Entry last = heap[--count];
            heap[count] = default(Entry);
            int index = 0;
            while (count > 0)
            {
                int child = index * 2 + 1;
                if (child >= count)
                {
                    break;
                }
                if (child + 1 < count && heap[child + 1].Priority < heap[child].Priority)
                {
                    child++;
                }
                if (last.Priority <= heap[child].Priority)
                {
                    break;
                }
                heap[index] = heap[child];
                index = child;
            }
            if (count > 0)
            {
                heap[index] = last;
            }
            return result;
        }
    }
}
