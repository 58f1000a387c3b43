using System.Text.RegularExpressions;
using Xunit;

public class DilemmaTests
{
    [Fact]
    public void FromTheStartADilemmaIsChosenInItsCinematicAndANoticeShownWhileTheTurnsGoOn()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 4000 --new-game --job Dilemma", o => o.Contains("LoseEntry"));

        // The dilemma plays over the map at its minute with its choices; the first is clicked,
        // and everyone it concerned is hung over; its diary entry tells of it.
        var dilemma = Regex.Match(output, @"Dilemma HANGOVER shown in CinematicGameState .* over MapWorldGameState .*\(watch Paused at \d\d:14\), title 'Meanwhile, at .*', options \[Drink the booze\] \[Throw it away\]; chose \[Drink the booze\]: resolving False, hung over ([^;]*); diary: (.*)");
        Assert.True(dilemma.Success, output);
        Assert.Matches(@"^\w+ True(, \w+ True)*$", dilemma.Groups[1].Value);
        Assert.Matches(@"found a stash of booze.* They drank .*\(in the diary True\)$", dilemma.Groups[2].Value);
        // Both turns end at the hour on the map; the notice is in the diary.
        var turns = Regex.Matches(output, @"Turn ended: model (\d\d):00, watch \1:00, MapWorldGameState");
        Assert.Equal(2, turns.Count);
        Assert.Matches(@"Notice LUCKY_DIP in the diary at \d\d:14: \w+", output);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }
}
