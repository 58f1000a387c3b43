using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The program from its start: the main menu, a new game to the map, save and continue.
public class StartupTests : IDisposable
{
    private readonly StartProcess start = new StartProcess();

    public void Dispose()
    {
        start.Dispose();
    }

    [Fact]
    public void StartupLoadsContentAndUserDataThenShowsTheMainMenu()
    {
        var output = start.Run("--frames 30");

        Assert.Contains("Main menu reached: MainMenuGameState", output);
        Assert.Contains("frame(s); active game state: MainMenuGameState", output);
        // The user data was written back with this build's version.
        Assert.NotEmpty(Directory.GetFiles(start.DataPath));
    }

    [Fact]
    public void ANewGameFromTheMenuGeneratesATownAndATurnPasses()
    {
        var output = start.Run("--frames 3000 --new-game");

        var summary = new Regex(@"Town [^:]*: (\d+) locations \((\d+) buildings\), (\d+) items, (\d+) survivors .*; time ([\d-]+ [\d:]+)");
        var generated = summary.Match(output.Substring(output.IndexOf("World generated", StringComparison.Ordinal)));
        var turned = summary.Match(output.Substring(output.IndexOf("Turn ended", StringComparison.Ordinal)));
        Assert.True(generated.Success && turned.Success, output);
        // The town plan fills every cell of the town, with buildings on some plots.
        Assert.True(int.Parse(generated.Groups[2].Value) > 0);
        Assert.True(int.Parse(generated.Groups[3].Value) > 0);
        Assert.True(int.Parse(generated.Groups[4].Value) > 0);
        // The turn runs the phases to the next hour, on the map the starting diary closed onto.
        Assert.Equal(DateTime.Parse(generated.Groups[5].Value).AddHours(1), DateTime.Parse(turned.Groups[5].Value));
        Assert.Contains("Map reached: MapWorldGameState", output);
        Assert.Contains("frame(s); active game state: MapWorldGameState", output);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Main menu reached", StringComparison.Ordinal)));
    }

    [Fact]
    public void SavingFromThePauseMenuAndContinuingFromTheMainMenuReloadsTheTown()
    {
        var saved = Regex.Match(start.Run("--frames 3000 --new-game --save"), "Saved and continued \\(MapWorldGameState.*\\)\\. (Town .*)");
        Assert.True(saved.Success);
        Assert.True(File.Exists(Path.Combine(start.DataPath, "Session.db")));

        var output = start.Run("--frames 3000 --continue");
        Assert.Contains("Game loaded (DiaryWorldGameState [Parent] [Nodeless]). " + saved.Groups[1].Value.Trim(), output);
        Assert.Contains("frame(s); active game state: MapWorldGameState", output);
    }
}
