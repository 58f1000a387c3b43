using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Zombies at the survivors' building attack in the attack phase of an ordinary game from the start.
public class AttackTests
{
    [Fact]
    public void FromTheStartWalkersBreakInFightRoomByRoomAndTheDefenceIsKeptWrittenUpAndPlayed()
    {
        // Seldom no breach comes within the job's turns; such a game is played again.
        using var start = new StartProcess();
        var output = "";
        for (var game = 0; game < 3 && !output.Contains("Attack job done."); game++)
            output = start.Run("--frames 40000 --new-game --job Attack");

        Assert.Contains("Attack job done.", output);
        var attack = Regex.Matches(output, @"Attack at (\d\d:\d\d) on (.*): breached (\d+), held \d+, zombies in (\d+), fights (\d+), injured (\d+), dead (\d+); (.*)").Last();
        Assert.True(int.Parse(attack.Groups[3].Value) > 0);
        Assert.True(int.Parse(attack.Groups[4].Value) > 0);
        Assert.True(int.Parse(attack.Groups[5].Value) > 0);
        Assert.True(int.Parse(attack.Groups[6].Value) + int.Parse(attack.Groups[7].Value) > 0);
        // The result is the location's latest, the fights' wounds and deaths are the survivors',
        // and the defence cinematic played the attack while the watch passed its time.
        Assert.Equal("the location's latest True; wounds carried True; dead killed True; cinematic played True", attack.Groups[8].Value);
        Assert.Contains("Defence cinematic playing the attack of " + attack.Groups[1].Value + " on " + attack.Groups[2].Value, output);
        Assert.Contains("Diary: Zombies attacked the", output.Substring(attack.Index));
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached", System.StringComparison.Ordinal)));
    }
}
