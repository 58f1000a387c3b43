using System.Text.RegularExpressions;
using Xunit;

// A trap laid with the TRAPPING order in an ordinary game from the start fires in the trap phase.
public class TrapTests
{
    [Fact]
    public void FromTheStartATrapLaidInTheOpenGroundFiresOnTheWalkersThatCrossIt()
    {
        // An attack can leave nobody before the walkers reach the trap; such a game is played again.
        using var start = new StartProcess();
        var output = "";
        for (var game = 0; game < 3 && !output.Contains("Trap job done."); game++)
            output = start.Run("--frames 30000 --new-game --job Trap");

        var side = Regex.Match(output, @"Trap settings: \w+ will set traps in the open ground to the (\w+)\. ");
        Assert.True(side.Success);
        var set = Regex.Match(output, @"Trap set at \d\d:07: \w+ set [\w ]+ to the " + side.Groups[1].Value + @"\. On \w+ (.+?): ");
        Assert.True(set.Success);
        // It fired on the ground it was laid on (a field or a street, by its address), for the
        // building that laid it: each walker caught is gone from that ground.
        var fired = Regex.Match(output, @"Trap fired at \d\d:42 on (.+?) for (.*): The [\w ]+ went off\. (It caught (\d+) zombies?\.|The zombies got through unharmed\.).* Walkers on its ground (\d+), after (\d+); uses left \d; effect (\w+)");
        Assert.True(fired.Success);
        Assert.Equal(set.Groups[1].Value, fired.Groups[1].Value);
        Assert.Contains(" survivors at " + fired.Groups[2].Value + ";", output);
        var caught = fired.Groups[4].Success ? int.Parse(fired.Groups[4].Value) : 0;
        Assert.Equal(int.Parse(fired.Groups[5].Value) - caught, int.Parse(fired.Groups[6].Value));
        Assert.Equal(caught > 0 ? "TRAP_FIRING_HIT" : "TRAP_FIRING_MISS", fired.Groups[7].Value);
        Assert.Contains("Trap job done.", output);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached", System.StringComparison.Ordinal)));
    }
}
