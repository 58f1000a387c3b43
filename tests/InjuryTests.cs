using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The hourly course of a survivor's wounds in an ordinary game from the start.
public class InjuryTests
{
    [Fact]
    public void FromTheStartAWoundedSurvivorsWoundsChangeHourByHourAsTheirTemplatesSayEachWithItsEntry()
    {
        // A zombie's lacerations heal only after many hours, which a group often doesn't live
        // through; such a game is played again (on easy, where attacks come half as often), and so
        // is one that a dilemma's own fault stopped.
        using var start = new StartProcess();
        var output = "";
        for (var game = 0; game < 12 && !(output.Contains("Injury job done.") && !AfterTheMap(output).Contains("Exception")); game++)
            output = start.Run("--frames 200000 --new-game --difficulty easy --job Injury");

        Assert.Contains("Injury job done.", output);
        Assert.Contains("New wound: ", output);
        // Every wound that healed, worsened or turned into another did so in the injury phase, told
        // by its entry, and when its template allows it.
        var courses = Regex.Matches(output, @"Wound course: (\w+)'s ([\w ]+) \(.*\) (gone|changed) after \d+h; told (\w+); as its template says (\w+)");
        Assert.NotEmpty(courses);
        Assert.All(courses, c => Assert.Equal("True True", c.Groups[4].Value + " " + c.Groups[5].Value));
        var update = Regex.Match(output, @"Injury update at \d\d:28 for .*: (.*)");
        Assert.All(courses, c => Assert.Contains(c.Groups[1].Value + "'s " + c.Groups[2].Value, update.Groups[1].Value));
        Assert.DoesNotContain("Exception", AfterTheMap(output));
    }

    private static string AfterTheMap(string output)
    {
        return output.Substring(System.Math.Max(0, output.IndexOf("Map reached", System.StringComparison.Ordinal)));
    }
}
