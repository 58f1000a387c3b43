using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

// The shelf in play after a new game (start/Jobs/ShelfJob.cs): the scenario's items, one looked
// at, and the calendar moved a month; then an item of the survivors' supplies looked at in the item
// detail state.
public class ShelfJobTests : IDisposable
{
    private readonly StartProcess start = new StartProcess();

    public void Dispose()
    {
        start.Dispose();
    }

    [Fact]
    public void TheShelfHoldsTheScenariosItemsTheCalendarMovesAMonthAndASupplyIsLookedAt()
    {
        var output = start.Run("--frames 10000 --new-game --job Shelf");

        // Safe as houses: the fortify note known from the start, the intro note (found at the
        // start, shown once its find is played) and the flare still to find.
        var shelf = Regex.Match(output, @"Shelf open \(ShelfWorldGameState.*\): (.*)");
        Assert.True(shelf.Success, output);
        Assert.Equal("SAFE_AS_HOUSES_NOTE (to find), FORTIFY_LOCATIONS (found), FLARE (to find)", shelf.Groups[1].Value);
        Assert.Contains("Looking at FORTIFY_LOCATIONS: Fortify locations - Placeholder text.", output);
        var month = Regex.Match(output, "Calendar open on (.*)").Groups[1].Value;
        var next = Regex.Match(output, "Calendar moved a month on, to (.*)").Groups[1].Value;
        Assert.Equal(DateTime.ParseExact(month, "MMMM", CultureInfo.InvariantCulture).AddMonths(1).Month, DateTime.ParseExact(next, "MMMM", CultureInfo.InvariantCulture).Month);
        Assert.Matches(@"Item page open \(ItemDetailWorldGameState.*\): .*<link=""0"">\d+x <#440000>(.*)</color>", output);
        Assert.Equal(Regex.Match(output, @"<link=""0"">\d+x <#440000>(.*?)</color>").Groups[1].Value, Regex.Match(output, "Looking at an item: (.*), weight").Groups[1].Value);
        Assert.EndsWith("Back on the map (MapWorldGameState [Parent] [Nodeless]).", output.Substring(0, output.IndexOf("Ran ", StringComparison.Ordinal)).Trim());
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached", StringComparison.Ordinal)));
    }
}
