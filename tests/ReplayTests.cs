/*
 * Plays turns from a new game until an attack's cinematic is replayed over the map. It then checks
 * that play returns to the map with the watch accelerating and that the next turn ends on the
 * hour.
 */
using System.Text.RegularExpressions;
using Xunit;

public class ReplayTests
{
    [Fact]
    public void FromTheStartAnAttackIsReplayedOverTheMapAndPlayGoesBackToIt()
    {
        // Turns end until zombies attack the survivors' building; two days without one are played again.
        using var start = new StartProcess();
        var output = start.Run("--frames 20000 --new-game --job Cinematic", o => !o.Contains("Cinematic over"));

        // Group 3 holds the entry's time, and \3 requires the watch to be paused at that same
        // minute.
        var replay = Regex.Match(output, @"(Defend|Breach) cinematic of the (ZombieDefenseEntry|MissionBreachEntry) of (\d\d:\d\d) plays in CinematicGameState .* over MapWorldGameState .* \(watch Paused at \3\)");
        Assert.True(replay.Success, output);
        // Later checks look only at text from the replay onward.
        var after = output.Substring(replay.Index);
        Assert.Contains("Cinematic over: MapWorldGameState [Parent] [Nodeless] (watch Accelerating)", after);
        // \1 makes the watch's hour equal the model's hour.
        Assert.Matches(@"Turn ended: model (\d\d):00, watch \1:00, MapWorldGameState", after);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }
}
