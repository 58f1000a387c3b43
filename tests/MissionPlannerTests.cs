/*
 * Runs a new game with the Mission job and checks the output text that Run returns. Two survivors'
 * tokens dropped on a building create an assigned Investigate mission. The planner then opens as a
 * child state, is switched to Breach and back to Investigate, and closes to the map with the
 * mission kept. Later turn lines show the pair going out and coming home with the building
 * investigated.
 */
using System.Text.RegularExpressions;
using Xunit;

public class MissionPlannerTests
{
    [Fact]
    public void TwoTokensDroppedOnABuildingMakeAMissionThePlannerSwitchesAndTheTurnsCarryItOut()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 8000 --new-game --job Mission");

        // The three groups capture the building and the two survivors' names, and each later check
        // is built from them.
        var dropped = Regex.Match(output, @"Tokens dropped: Investigate of the (\w+) by (\w+) and (\w+) \(ASSIGNED\); popup shows 1");
        Assert.True(dropped.Success, output);
        var (building, first, second) = (dropped.Groups[1].Value, dropped.Groups[2].Value, dropped.Groups[3].Value);
        // Every later line must name this same building and pair.
        var mission = " of the " + building + " by " + first + " and " + second + " (ASSIGNED)";
        Assert.Contains("Planner open: MissionPlanningWorldGameState [Child] [Nodeless] on Investigate" + mission, output);
        Assert.Contains("Planner on Breach: Breach" + mission, output);
        Assert.Contains("Planner on Investigate: Investigate" + mission, output);
        Assert.Contains("Planner closed: MapWorldGameState [Parent] [Nodeless]; Investigate" + mission, output);
        Assert.Contains("Mission tabs: Investigate" + mission, output);
        // A token dropped on home gives that survivor no mission.
        Assert.Matches(@"Dropped at home: \w+'s mission none", output);
        // Turns on the way, then one to look the building over and come home with the report.
        Assert.Matches("Turn 1: " + first + @" at the (road|field), " + second + @" at the (road|field); the " + building + " UNVISITED", output);
        Assert.Matches("Turn \\d: " + first + " at home, " + second + " at home; the " + building + " INVESTIGATED", output);
        // The diary names the building in lower case, unlike the turn lines.
        Assert.Contains("Diary: " + first + " and " + second + " investigated the " + building.ToLowerInvariant() + " at ", output);
    }
}
