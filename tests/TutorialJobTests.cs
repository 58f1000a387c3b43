using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The tutorial in a Safe as houses game (start/Jobs/TutorialJob.cs): on for a new user, its first
// messages come in order and are clicked away; ticked off, which the user data keeps, none comes.
public class TutorialJobTests : IDisposable
{
    private readonly StartProcess start = new StartProcess();

    public void Dispose()
    {
        start.Dispose();
    }

    [Fact]
    public void TheFirstMessagesComeInOrderWhileTheTutorialIsOnAndNoneOnceItIsOff()
    {
        var on = start.Run("--frames 10000 --new-game --job Tutorial");

        Assert.Contains("Tutorial Unset in SAFE_AS_HOUSES", on);
        var titles = Regex.Matches(on, @"Tutorial message \d+: (.*?) - ").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(4, titles.Count);
        Assert.StartsWith("Welcome", titles[0]);
        Assert.Equal(new[] { "The diary", "Survivor tokens (1/2)", "Survivor tokens (2/2)" }, titles.Skip(1));
        Assert.Contains("Tutorial messages read and dismissed: 4", on);
        Assert.Contains("Tutorial ticked off on the scenario selection: Disabled", on);

        var off = start.Run("--frames 10000 --new-game --job Tutorial");
        Assert.Contains("Tutorial Disabled in SAFE_AS_HOUSES", off);
        Assert.Contains("Frames with a tutorial message while the tutorial is off: 0", off);
    }
}
