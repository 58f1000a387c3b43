/*
 * Runs the game through a StartProcess with the LocationMap job and checks the log it prints. The
 * survivors' building is selected, opened on its location map, given a defence plan as a child
 * state, and then closed back to the town map.
 */
using Xunit;

public class LocationMapTests
{
    [Fact]
    public void TheSurvivorsBuildingOpensOnItsLocationMapWithItsDefencePlanAndClosesBack()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 3000 --new-game --job LocationMap");

        // A first click selects the building, a second opens it: its rooms and the survivors'
        // tokens on it.
        Assert.Matches(@"Selected: the (\w+); MapWorldGameState", output);
        Assert.Matches(@"Location map: LocationMapWorldGameState \[Parent\] \[Nodeless\] on the \w+ \(LocationMap, map camera on it: True\); rooms \w+[^;(]*; tokens \w+", output);
        Assert.Contains("Defence plan: DefensePlanWorldGameState [Child] [Nodeless] over LocationMapWorldGameState", output);
        // The \1 ties the room of the token to the room that the survivor is said to defend.
        Assert.Matches(@"Token on the (\w+): True; \w+ defends the \1", output);
        Assert.Contains("Defence plan closed: LocationMapWorldGameState", output);
        Assert.Contains("Location map closed: MapWorldGameState [Parent] [Nodeless] (TownMap, map camera back: True)", output);
    }
}
