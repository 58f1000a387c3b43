using System.Text.RegularExpressions;
using Xunit;

public class MapTests
{
    [Fact]
    public void TheMapShowsItsLegendOverlaysFolderZombiesAndRoamerAndANewcomerGetsAPortrait()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 6000 --new-game --job Map", played => played.Contains("The group was lost."));

        Assert.Contains("Custom-content error panel shown: False", output);
        Assert.Matches(@"Legend: (\w+(, \w+)*); the map's kinds of place: \1\r?\n", output);

        // A tab switches the overlay (the home's summary shows), lights up and dims the others.
        Assert.Matches(@"Overlay tab LocationInfo clicked: overlay LocationInfo, the \w+'s summary shown True; tabs Default 0.5, LocationInfo 1, Power 0.5, TrapsAndSnipe 0.5", output);
        Assert.Matches(@"Overlay tab Default clicked: overlay Default, the \w+'s summary shown False; tabs Default 1, LocationInfo 0.5", output);
        Assert.Contains("Space: folder opened, Relationship 'Relationships'", output);
        Assert.Contains("Space: folder closed, TownMap 'Survivors'", output);
        Assert.Matches(@"Survivors' photos with the other \w+ selected: \w+ grey(, \w+ grey)*\r?\n", output);
        Assert.Matches(@"Survivors' photos with the survivors' \w+ selected: \w+ in colour(, \w+ in colour)*\r?\n", output);

        // A sprite for each walker at a building and each sleeper inside, drawn again after a turn.
        foreach (Match zombies in Regex.Matches(output, @"Zombies(?: after a turn)?: (\d+) walkers at the buildings and (\d+) asleep inside in the model, (\d+) sprites on the map \((\d+) outside\)"))
        {
            Assert.Equal(int.Parse(zombies.Groups[1].Value) + int.Parse(zombies.Groups[2].Value), int.Parse(zombies.Groups[3].Value));
            Assert.Equal(zombies.Groups[1].Value, zombies.Groups[4].Value);
        }
        Assert.Contains("sprites changed True", output);

        // The creature the refused hunter leaves roams the town, its marker following it.
        Assert.Contains("Dilemma: chose [Let the hunter go after it alone]", output);
        Assert.Matches(@"Roamers: 1 marker\(s\) for 1 roamer\(s\): SUPER_ZOMBIE on the (Field \(\d,\d\)) \((un)?seen\); marking \1 at", output);
        Assert.Matches(@"Roamer moved: 1 marker\(s\) for 1 roamer\(s\): SUPER_ZOMBIE on the (Field \(\d,\d\)) \((un)?seen\); marking \1 at", output);

        // Let in, the newcomer joins the group, unless the rest of the hour's fights kill them.
        Assert.Matches(@"Newcomer: ((\w+) \w+)'s photo shows (male|female)\.\w+\.\w+; diary: .*\b\2 was let in and joined the group\..*; (alive; in the group: .*\1|died in the hour, \w+;)", output);
        Assert.DoesNotContain("[PORTRAITS] Could not find portrait", output);
        Assert.DoesNotContain("Exception", output);
    }
}
