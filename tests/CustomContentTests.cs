/*
 * Runs the game twice with the CustomContent job on one StartProcess. The first run starts with no
 * custom content, has a too-short name refused, makes a two-survivor group and saves. The second
 * run reads back the survivors, group, item and occupation and starts a town with the picked
 * group.
 */
using System.Text.RegularExpressions;
using Xunit;

public class CustomContentTests
{
    [Fact]
    public void SurvivorsAGroupAClonedItemAndJobAreSavedReadBackAndTheGroupStartsAGame()
    {
        using var start = new StartProcess();
        var made = start.Run("--frames 3000 --job CustomContent");

        // From the main menu's editors, with nothing saved before.
        Assert.Contains("Custom content read: survivors [], groups [], items [], occupations []", made);
        Assert.Matches("Name refused, kept '[^']{3,}'\\. Message: Invalid name - too short / A character's name must be unique", made);
        Assert.Contains("Group made: Ann Example, Bob Example", made);
        Assert.Contains("Custom content saved.", made);
        Assert.DoesNotContain("Exception", made.Substring(made.IndexOf("Main menu reached", System.StringComparison.Ordinal)));

        // The next start reads them back; the group picked on the customise screen starts the town.
        var played = start.Run("--frames 3000 --job CustomContent");
        Assert.Contains("Custom content read: survivors [Ann Example, Bob Example], groups [Example group (Ann Example, Bob Example)], items [Example item], occupations [Example occupation]", played);
        Assert.Contains("Group picked: Example group", played);
        // The survivor names come from the world-generation line, and both group members must be
        // among them.
        var survivors = Regex.Match(played, @"World generated with the group\. Town .* survivors \((.*)\); time").Groups[1].Value;
        Assert.Contains("Ann Example", survivors);
        Assert.Contains("Bob Example", survivors);
    }
}
