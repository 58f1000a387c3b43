/*
 * Unit checks for the shuffle bag, the ordinal string dictionary and the sorting helpers. The
 * shuffle bag tests compare each round sorted because draw order is random, and they rely on Count
 * falling to zero when a round ends and on the next pop starting a fresh round.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Collections.Generic;

using Xunit;

public class CollectionsTests
{
    [Fact]
    public void ShuffleBagGivesEveryElementOncePerRoundAndRefills()
    {
        // Each of three rounds of five pops must yield every value exactly once, in whatever
        // order.
        var bag = new ShuffleBag<int>(new[] { 1, 2, 3, 4, 5 });
        for (var round = 0; round < 3; round++)
        {
            var drawn = Enumerable.Range(0, 5).Select(_ => bag.Pop()).ToList();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, drawn.OrderBy(x => x));
            Assert.Equal(0, bag.Count);
        }
    }

    [Fact]
    public void ShuffleBagRewindRemoveAndAddFollowTheRound()
    {
        var bag = new ShuffleBag<string>(new[] { "a", "b", "c", "d" });
        var first = bag.Pop();
        // Rewind puts the popped element back, so Count returns to four and the next pop yields
        // that same element again.
        bag.Rewind();
        Assert.Equal(4, bag.Count);
        Assert.Equal(first, bag.Pop());

        // Taken out of this round only: the rest of the round never returns it, the next one does.
        var left = bag.GetCurrentElements();
        bag.RemoveFromCurrentShuffle(left[1]);
        var rest = Enumerable.Range(0, bag.Count).Select(_ => bag.Pop()).ToList();
        Assert.DoesNotContain(left[1], rest);
        Assert.Equal(2, rest.Count);

        // An added element waits for the next refill.
        bag.Add("e");
        // These five pops come after the round ran out, so the refill holds both the element
        // removed from the last round and the added 'e'.
        var next = Enumerable.Range(0, 5).Select(_ => bag.Pop()).OrderBy(x => x).ToList();
        Assert.Equal(new[] { "a", "b", "c", "d", "e" }, next);
        Assert.Equal(5, bag.StartingCount);

        // Remove drops 'c' from the bag's full set, not only from the current round.
        bag.Remove("c");
        Assert.Equal(new[] { "a", "b", "d", "e" }, bag.GetAllElements().OrderBy(x => x));
    }

    [Fact]
    public void StringDictionaryMatchesKeysOrdinally()
    {
        var dictionary = new StringDictionary<int> { ["Key"] = 1 };
        Assert.True(dictionary.ContainsKey("Key"));
        // Lookup is case-sensitive, so a key that differs only in case is not found.
        Assert.False(dictionary.ContainsKey("key"));
    }

    [Fact]
    public void SortingSortsAListAndOnlyTheFilledPartOfAnArray()
    {
        var list = new List<int> { 5, 3, 9, 1, 7, 3 };
        Dalrolin.Linq.Sorting.Sort(list, (a, b) => a.CompareTo(b));
        Assert.Equal(new[] { 1, 3, 3, 5, 7, 9 }, list);

        var buffer = new[] { 4, 2, 8, 6, 0, -1 };
        // Only the first four slots are sorted, here in descending order; the trailing 0 and -1
        // stay where they were.
        Dalrolin.Linq.Sorting.Sort(buffer, 4, (a, b) => b.CompareTo(a));
        Assert.Equal(new[] { 8, 6, 4, 2, 0, -1 }, buffer);
    }
}
