namespace Dalrolin.Collections.Generic
{
    using System;
    using System.Collections.Generic;
    using Linq;
    using UnityEngine;

    /// <summary>
    ///     A technique employed by Tetris games to require randomized distribution without
    ///     the inconvenience of long gaps without that random element EG without it you would
    ///     likely not get an S element spawn for a full rotation causing frustration. In this
    ///     a list of the "correct" number of unique elements is created and objects are selected
    ///     at random from that list. When the bag of elements is depleted, it is automatically
    ///     refilled with the original list of unique elements.
    /// </summary>
    /// <typeparam name="T">Type of the elements that will be placed in the shuffle bag.</typeparam>
    public class ShuffleBag<T>
    {
        /// <summary>
        /// The part of the array from bagIndex up to currentBagSize is the current shuffle;
        /// anything after currentBagSize was taken out of this round only.
        /// </summary>
        private T[] elements;
        private int bagIndex;
        private int currentBagSize;

        /// <summary>
        /// Elements added here wait until the next refill and are merged into the array then, so
        /// they never join a round already in progress.
        /// </summary>
        private List<T> elementsToAdd;

        private ShuffleBag()
        {
        }

        public ShuffleBag(IEnumerable<T> collection)
        {
            Initialise(collection);
        }

        private void Initialise(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("Collection to populate shuffle bag is null.");
            }
            // Takes a snapshot, so later changes to the source collection do not affect the bag.
            elements = collection.ToArray();
            if (elementsToAdd == null)
            {
                elementsToAdd = new List<T>();
            }
            else
            {
                elementsToAdd.Clear();
            }
            // The bag starts out empty so that a reshuffle fills it; a bag with one element never
            // shuffles and Pop keeps returning that element.
            bagIndex = elements.Length;
            currentBagSize = elements.Length;
            if (elements.Length > 1)
            {
                CheckForReshuffle(true);
            }
        }

        public void Add(T element)
        {
            elementsToAdd.Add(element);
        }

        public void Remove(T element)
        {
            if (element == null)
            {
                return;
            }
            if (elements.Length == 0)
            {
                return;
            }
            // Only the first equal element is dropped; any duplicates stay.
            int indexOfElement = Array.IndexOf(elements, element);
            if (indexOfElement < 0)
            {
                return;
            }
            for (int i = 0; i < elements.Length; i++)
            {
                if (i == indexOfElement)
                {
                    continue;
                }
                // Copies every other element into the pending list and rebuilds the bag from it,
                // so the current round is discarded. Anything that was already pending gets added
                // in twice.
                elementsToAdd.Add(elements[i]);
            }
            // Reset(collection) calls Initialise, which clears elementsToAdd after taking the
            // array.
            Reset(elementsToAdd);
        }

        public void RemoveFromCurrentShuffle(T element)
        {
            if (element == null)
            {
                return;
            }
            if (elements.Length == 0)
            {
                return;
            }
            if (currentBagSize == 0)
            {
                return;
            }
            int indexOfElement = Array.IndexOf(elements, element);
            if (indexOfElement < 0)
            {
                return;
            }
            if (bagIndex > indexOfElement)
            {
                // it's already been removed from the shuffle for this iteration of the bag
                return;
            }
            if (bagIndex == indexOfElement)
            {
                // don't allow return of the removed element
                bagIndex = Math.Min(bagIndex + 1, currentBagSize);
                return;
            }
            if (indexOfElement >= currentBagSize)
            {
                return;
            }
            // Moves the removed element to the end of the live range and shrinks the range by one.
            // For example, with size 5 and index 1, slots 1 to 3 shift down by one, the element
            // goes to slot 4, and the size becomes 4. The element comes back at the next refill.
            int n = Math.Min(currentBagSize, elements.Length);
            n = Math.Max(0, n - 1);
            T removedElement = elements[indexOfElement];
            for (int i = indexOfElement; i < n; i++)
            {
                elements[i] = elements[i + 1];
            }
            elements[n] = removedElement;
            currentBagSize = Math.Max(0, currentBagSize - 1);
        }

        public T Pop()
        {
            if (elements.Length <= 1 && elementsToAdd.Count > 0)
            {
                CheckForReshuffle(true);
            }
            if (elements.Length == 0)
            {
                throw new IndexOutOfRangeException("Shuffle bag is empty. Populate it first before use.");
            }
            if (elements.Length == 1)
            {
                return elements[0];
            }
            CheckForReshuffle(false);
            // Post-increment: returns the current slot and then moves past it. A reshuffle has
            // just made sure at least one slot is left.
            return elements[bagIndex++];
        }

        /// <summary>
        ///     Rewinds the shuffle bag back one returning the last popped element to the bag.
        /// </summary>
        public void Rewind()
        {
            if (elements.Length <= 1)
            {
                return;
            }
            if (bagIndex == 0)
            {
                return;
            }
            // The slot before bagIndex still holds the last popped element, so stepping back
            // returns it. Repeated calls keep stepping back one at a time until the start of the
            // round.
            bagIndex--;
        }

        /// <summary>
        ///     Resets the shuffle bag.
        /// </summary>
        public void Reset()
        {
            Reset(null);
        }

        /// <summary>
        ///     Resets the shuffle bag using element from the collection provided preserving any elements
        ///     that were added.
        /// </summary>
        /// <param name="collection">Source collection for the elements to fill the shuffle bag.</param>
        public void Reset(IEnumerable<T> collection)
        {
            if (collection != null)
            {
                Initialise(collection);
                return;
            }
            if (elements.Length <= 1)
            {
                return;
            }
            // Marks the current round as used up before forcing a refill. Any pending added
            // elements are merged in.
            bagIndex = currentBagSize;
            CheckForReshuffle(true);
        }

        /// <summary>
        ///     Gets all the elements that are currently in a shuffle bag.
        /// </summary>
        /// <returns></returns>
        public List<T> GetAllElements()
        {
            return elements.ToList();
        }

        /// <summary>
        ///     Gets the current elements that are remaining in the shuffle.
        /// </summary>
        /// <returns>Contents of the not-yet-picked elements.</returns>
        public List<T> GetCurrentElements()
        {
            // Count is only used as the capacity; the loop fills the list with the slots from
            // bagIndex up to currentBagSize.
            List<T> currentElements = new List<T>(Count);
            for (int i = bagIndex; i < currentBagSize; i++)
            {
                currentElements.Add(elements[i]);
            }
            return currentElements;
        }

        /// <summary>
        ///     The current number of elements remaining in the shuffle.
        /// </summary>
        public int Count
        {
            get { return currentBagSize - bagIndex; }
        }

        /// <summary>
        ///     The number of elements the shuffle bag had when it was last populated.
        /// </summary>
        public int StartingCount
        {
            // This is the array length, which includes elements taken out of the current round.
            get { return elements.Length; }
        }

        private void CheckForReshuffle(bool forceRefresh)
        {
            // only want to refill when we're already empty
            // it complicates the removal case and that's more expensive otherwise
            if (!forceRefresh)
            {
                if (elements.Length <= 1)
                {
                    return;
                }
                if (Count > 0)
                {
                    return;
                }
            }
            if (elementsToAdd.Count > 0)
            {
                // Pending elements go first, then the existing ones, and the shuffle that follows
                // mixes them all.
                elementsToAdd.AddRange(elements);
                elements = elementsToAdd.ToArray();
                elementsToAdd.Clear();
            }
            int n = elements.Length;
            // Fisher-Yates shuffle. Random.Range with ints excludes its upper bound, so k can be
            // any index from 0 to n.
            while (n > 1)
            {
                n--;
                int k = UnityEngine.Random.Range(0, n + 1);
                T value = elements[k];
                elements[k] = elements[n];
                elements[n] = value;
            }
            bagIndex = 0;
            currentBagSize = elements.Length;
        }
    }
}
