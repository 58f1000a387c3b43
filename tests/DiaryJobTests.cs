using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using ZafehouseDiaries.Unity.Entities;

// The diary in play after a new game (start/Jobs/DiaryJob.cs): it comes out of its hole with the
// map's key and goes back with its own, showing the start's entries; once turns have filled a second spread,
// its keys turn to it and back (a game whose group is lost first is played again).
public class DiaryJobTests : IDisposable
{
    private readonly StartProcess start = new StartProcess();

    public void Dispose()
    {
        start.Dispose();
    }

    [Fact]
    public void TheDiaryOpensOnTheEntriesSoFarTurnsToTheSpreadTheTurnsFilledAndBackAndCloses()
    {
        var output = start.Run("--frames 100000 --new-game --job Diary", played => !played.Contains("Page forward"));

        Assert.Matches(@"Diary open after 0 turn\(s\) \(DiaryWorldGameState.*\) with 1 page\(s\); the spread shows: .*made it to", output);
        var last = Regex.Matches(output, @"Diary open after \d+ turn\(s\) .* with (\d+) page\(s\); (.*)").Last();
        Assert.True(int.Parse(last.Groups[1].Value) > 2, output);
        var forward = Regex.Match(output, "Page forward: (.*)").Groups[1].Value;
        Assert.NotEqual(last.Groups[2].Value, forward);
        Assert.Equal(last.Groups[2].Value, Regex.Match(output, "Page back: (.*)").Groups[1].Value);
        Assert.EndsWith("Diary closed (MapWorldGameState [Parent] [Nodeless]).", output.Substring(0, output.IndexOf("Ran ", StringComparison.Ordinal)).Trim());
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached", StringComparison.Ordinal)));
    }

    private static DiaryWorldControl.EntryLayoutData Entry(float height, bool neverOrphan)
    {
        var entry = (DiaryWorldControl.EntryLayoutData)Activator.CreateInstance(typeof(DiaryWorldControl.EntryLayoutData), true);
        entry.DiaryEntry = new DiaryEntryGameEntity.FormattedEntryData("x", 0UL) { NeverOrphan = neverOrphan };
        entry.OriginalLayoutHeight = height;
        return entry;
    }

    [Fact]
    public void AnHoursHeadingAloneOnAPageStaysThereWhenTheEntryAfterItNeedsAPageOfItsOwn()
    {
        DiaryWorldControl.LeftPageDimensions = DiaryWorldControl.RightPageDimensions = new Vector2(1, 1);
        var layout = new DiaryWorldControl.DiaryLayoutData();
        var stale = new List<DiaryWorldControl.EntryLayoutData>();
        layout.LayoutDiaryEntry(Entry(0.1f, true), stale);
        layout.LayoutDiaryEntry(Entry(0.95f, false), stale);
        Assert.Equal(2, layout.Pages.Count);
    }
}
