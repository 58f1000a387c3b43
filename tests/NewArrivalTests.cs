using System.Text.RegularExpressions;
using Xunit;

public class NewArrivalTests
{
    [Fact]
    public void FromTheStartANewcomerIsLetInAndASecondTurnedAwayAndTheTurnsGoOn()
    {
        // A game with an attack on the group's building (the dice of the defence can kill the
        // newcomer or the whole group) is played again.
        using var start = new StartProcess();
        var output = start.Run("--frames 4000 --new-game --job NewArrival", o => o.Contains("LoseEntry") || o.Contains("ZombieDefenseEntry"));

        // Each knocks in a turn of its own: the watch stops at the minute, the table shows the
        // newcomer's photo with the group's and the text; the button decides.
        var arrivals = Regex.Matches(output, @"Newcomer (\w+) shown in NewArrivalWorldGameState .*\(watch Paused at \d\d:14\), photos \1 and [1-4]: '\1, .* wants to join the group\..*'; (accepted|turned away): in the group (\w+)");
        Assert.Equal(2, arrivals.Count);
        Assert.Equal(new[] { "accepted", "True" }, new[] { arrivals[0].Groups[2].Value, arrivals[0].Groups[3].Value });
        Assert.Equal(new[] { "turned away", "False" }, new[] { arrivals[1].Groups[2].Value, arrivals[1].Groups[3].Value });
        // After each the turn ends at the hour, and the next turn follows.
        var turns = Regex.Matches(output, @"(Turn ended|Done): model (\d\d):00, watch \2:00");
        Assert.Equal(4, turns.Count);
        var done = output.Substring(output.IndexOf("Done:"));
        Assert.Matches(@"group: [^;]*\b" + arrivals[0].Groups[1].Value + @"\b", done);
        Assert.DoesNotMatch(@"group: [^;]*\b" + arrivals[1].Groups[1].Value + @"\b", done);
        Assert.Contains(arrivals[0].Groups[1].Value + " was let in and joined the group.", done);
        Assert.Contains(arrivals[1].Groups[1].Value + " was turned away.", done);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }

    [Fact]
    public void FromTheStartANewcomerAtTheDoorInTheMinuteOfAFindIsAnsweredThenTheFindPlaysAndTheTurnEnds()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 4000 --new-game --job NewArrival --find", o => o.Contains("LoseEntry") || o.Contains("ZombieDefenseEntry"));

        // The find's cinematic and the newcomer are due at the same minute: the newcomer's screen
        // comes first and waits for the answer, the cinematic plays after it, the turn ends.
        Assert.Matches(@"Found \w+ at (\d\d:14) with a newcomer at the door\n(?:.*\n)*?Newcomer \w+ shown in NewArrivalWorldGameState .*\(watch Paused at \1\).*; accepted: in the group True;.*\n"
            + @"(?:.*\n)*?The find's cinematic plays \(watch Paused at \d\d:\d\d\), newcomer answered True\n(?:.*\n)*?Turn ended: model (\d\d):00, watch \2:00", output);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }
}
