using System.Text.RegularExpressions;
using Xunit;

// Roadkill won by play from the start (the Roadkill job).
public class RoadkillJobTests
{
    [Fact]
    public void FromTheStartTheGroupFindsTheEnginePartsCarriesThemToTheVehicleRepairsItAndDrivesOut()
    {
        // A group lost on the way (to a breach's sleepers, a dilemma, its wounds) is played again.
        using var start = new StartProcess();
        var output = start.Run("--frames 30000 --new-game --scenario ROADKILL --difficulty easy --job Roadkill", o => !o.Contains("Left town at"));

        Assert.Matches(@"the vehicle at [^;]+; engine parts (Spark plug HIDDEN at [^,;]+(, )?){5}; the road map at", output);
        Assert.Matches(@"Search at .*: .* found .*spark plug", output);
        Assert.Matches(@"To the \w+ at .*; cargo Spark plug", output);
        // All five parts reach the vehicle: those there when the job prints its line, and those an
        // arrival hour's repair used up before it.
        var arrival = Regex.Match(output, @"At the vehicle with (\d) parts");
        Assert.True(arrival.Success, "the group did not reach the vehicle");
        Assert.Equal(5, int.Parse(arrival.Groups[1].Value) + Regex.Matches(output.Substring(0, arrival.Index), @"Repair at .*replaced the vehicle's").Count);
        Assert.Matches(@"ShelfDiscover at .*: \w+ found a road map\.", output);
        // A part is used up as each fifth of the repairs is done.
        foreach (var fifth in new[] { "20 %, parts 4", "40 %, parts 3", "60 %, parts 2", "80 %, parts 1", "100 %, parts 0" })
            Assert.Matches(@"Repair at .*: .* replaced the vehicle's spark plug\. \(" + fifth + @"\)", output);
        Assert.Contains("Vehicle repaired 100 %, parts left 0, road map found True: exit offered True; given to ", output);
        Assert.Matches(@"Left town at .* piled into the vehicle\. .* Game over in GameOverGameState .*: WIN", output);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }
}
