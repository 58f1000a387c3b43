using System;
using System.Text.RegularExpressions;
using Xunit;

// The diary in play after a new game (start/Jobs/DiaryJob.cs): it comes out of its hole with the
// map's key and goes back with its own, showing the start's entries, its pages turned by its keys.
public class DiaryJobTests : IDisposable
{
    private readonly StartProcess start = new StartProcess();

    public void Dispose()
    {
        start.Dispose();
    }

    [Fact]
    public void TheDiaryOpensOnTheEntriesSoFarTurnsOnlyToASpreadItHasAndCloses()
    {
        var output = start.Run("--frames 10000 --new-game --job Diary");

        var open = Regex.Match(output, @"Diary open \(DiaryWorldGameState.*\) with (\d+) page\(s\); the spread shows: (.*)");
        Assert.True(open.Success, output);
        // The starting entry and the note the survivors found where they start.
        Assert.Contains("made it to", open.Groups[2].Value);
        Assert.Contains("discovered a note", open.Groups[2].Value);
        // Forward turns only where a spread follows; back returns to the first.
        var forward = Regex.Match(output, "Page forward: (.*)").Groups[1].Value;
        var back = Regex.Match(output, "Page back: (.*)").Groups[1].Value;
        Assert.Equal(int.Parse(open.Groups[1].Value) > 2, forward != "the spread shows: " + open.Groups[2].Value);
        Assert.Equal("the spread shows: " + open.Groups[2].Value, back);
        Assert.Contains("Diary closed (MapWorldGameState", output);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached", StringComparison.Ordinal)));
    }
}
