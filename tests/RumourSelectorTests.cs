/*
 * Plays a Rumour job and checks the selector's five categories for a survivor. The told rumour's
 * rich text names a listener's trade. Each relationship change must land on its expected value,
 * and the first listener must rise by one. The diary keeps the words without markup, and closing
 * the selector allows no second rumour.
 */
using System.Text.RegularExpressions;
using Xunit;

public class RumourSelectorTests
{
    [Fact]
    public void ARumourChosenInTheSelectorMovesTheListenersItNames()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 3000 --new-game --job Rumour");

        Assert.Matches(@"Rumours about \w+: Activism, Celebrity, Charity, Connection, Crime", output);
        // A little fame among the first listener's trade: they warm by one, the others don't care.
        var told = Regex.Match(output, @"Rumour told: (\w+) was <b><color=#660000><link=""0"">a little</link></color></b> famous among <b><color=#660000><link=""1"">(\w+)</link></color></b>\.");
        Assert.True(told.Success, output);
        // Matches are taken only after "Relationships to", each giving a name, the old value, the
        // new value and the expected value.
        var changes = Regex.Matches(output.Substring(output.IndexOf("Relationships to", System.StringComparison.Ordinal)), @"(\w+) (-?\d+) -> (-?\d+) \(expected (-?\d+)\)");
        Assert.True(changes.Count >= 2);
        // Every new value must equal its expected one.
        Assert.All(changes, c => Assert.Equal(c.Groups[4].Value, c.Groups[3].Value));
        // The first listener warms by exactly one, for example 3 -> 4.
        Assert.Equal(int.Parse(changes[0].Groups[2].Value) + 1, int.Parse(changes[0].Groups[3].Value));
        // The diary holds the rumour without its tags, followed by the first listener's name.
        Assert.Contains("Diary: " + told.Groups[1].Value + " was a little famous among " + told.Groups[2].Value + ". " + changes[0].Groups[1].Value, output);
        Assert.Contains("Selector closed: True; another rumour allowed: False; DossierWorldGameState", output);
    }
}
