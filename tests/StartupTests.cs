using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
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

        // The scenario's start button asks for the difficulty, whose Normal button starts the game.
        Assert.Contains("Start clicked: difficulty popup shown True", output);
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
        // A game lost in its first turn (the dice of an attack) has nothing to save: it is played again.
        var saved = Regex.Match(start.Run("--frames 3000 --new-game --save", o => o.Contains("active game state: GameOverGameState")), "Saved and continued \\(MapWorldGameState.*\\)\\. (Town .*)");
        Assert.True(saved.Success);
        Assert.True(File.Exists(Path.Combine(start.DataPath, "Session.db")));

        var output = start.Run("--frames 3000 --continue");
        Assert.Contains("). " + saved.Groups[1].Value.Trim(), output.Substring(output.IndexOf("Game loaded", StringComparison.Ordinal)));
        Assert.Contains("frame(s); active game state: MapWorldGameState", output);
    }

    [Fact]
    public void EveryScenarioGeneratesItsTownOnEasyHardAndCustomDifficulties()
    {
        // Each case twice, as each generation draws its town anew. A custom difficulty is started
        // from Safe as houses: the other scenarios first warn that the tutorial wasn't played.
        var cases = new[] { "TUTORIAL", "SAFE_AS_HOUSES", "DEADLINE", "AMBUSH", "ROADKILL" }
            .SelectMany(s => new[] { s + " easy EASIER", s + " hard HARDER" }).Append("SAFE_AS_HOUSES custom OFF/EASIER/DEFAULT/HARDER")
            .SelectMany(c => new[] { c.Split(' '), c.Split(' ') }).ToList();
        var outputs = new string[cases.Count];
        Parallel.For(0, cases.Count, i =>
        {
            using var own = new StartProcess();
            outputs[i] = own.Run("--frames 3000 --new-game --scenario " + cases[i][0] + " --difficulty " + cases[i][1]);
        });

        for (var i = 0; i < cases.Count; i++)
        {
            var generated = Regex.Match(outputs[i], @"World generated \(.*, (\w+), difficulty ([\w/]+)\)\. Town [^:]*: .*, (\d+) survivors");
            Assert.True(generated.Success && outputs[i].Contains("Turn ended") && outputs[i].Contains("active game state: MapWorldGameState"), string.Join(" ", cases[i]) + ":\n" + outputs[i]);
            Assert.Equal(cases[i][0], generated.Groups[1].Value);
            Assert.Equal(cases[i][2], generated.Groups[2].Value);
            Assert.InRange(int.Parse(generated.Groups[3].Value), 1, 5);
        }
    }
}
