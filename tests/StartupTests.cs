using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// The program as its start joins it, run in its own process (the game's singletons and the engine
// stand-in are process-wide): the scene's objects, then the frame loop.
public class StartupTests : IDisposable
{
    private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(dataPath))
            Directory.Delete(dataPath, true);
    }

    private string RunStart(string arguments, string data = null)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Start.dll") + "\" " + arguments)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.Environment["GAME_PERSISTENT_DATA_PATH"] = data ?? dataPath;
        using (var process = Process.Start(info))
        {
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000), "the start did not end");
            return output + error.Result;
        }
    }

    [Fact]
    public void StartupLoadsContentAndUserDataThenShowsTheMainMenu()
    {
        var output = RunStart("--frames 30");

        Assert.Contains("Main menu reached: MainMenuGameState", output);
        Assert.Contains("frame(s); active game state: MainMenuGameState", output);
        // The user data was written back with this build's version.
        Assert.NotEmpty(Directory.GetFiles(dataPath));
    }

    [Fact]
    public void ANewGameFromTheMenuGeneratesATownAndATurnPasses()
    {
        var output = RunStart("--frames 3000 --new-game");

        var summary = new Regex(@"Town: (\d+) locations \((\d+) buildings\), (\d+) items, (\d+) survivors .*; time ([\d-]+ [\d:]+)");
        var generated = summary.Match(output.Substring(output.IndexOf("World generated", StringComparison.Ordinal)));
        var turned = summary.Match(output.Substring(output.IndexOf("Turn ended", StringComparison.Ordinal)));
        Assert.True(generated.Success && turned.Success, output);
        // The town plan fills every cell of the town, with buildings on some plots.
        Assert.True(int.Parse(generated.Groups[2].Value) > 0);
        Assert.True(int.Parse(generated.Groups[3].Value) > 0);
        Assert.True(int.Parse(generated.Groups[4].Value) > 0);
        // The turn runs the phases to the next hour.
        Assert.Equal(DateTime.Parse(generated.Groups[5].Value).AddHours(1), DateTime.Parse(turned.Groups[5].Value));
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
        Parallel.For(0, cases.Count, i => outputs[i] = RunStart("--frames 3000 --new-game --scenario " + cases[i][0] + " --difficulty " + cases[i][1], Path.Combine(dataPath, i.ToString())));

        for (var i = 0; i < cases.Count; i++)
        {
            var generated = Regex.Match(outputs[i], @"World generated \(.*, (\w+), difficulty ([\w/]+)\)\. Town: .*, (\d+) survivors");
            Assert.True(generated.Success && outputs[i].Contains("Turn ended"), string.Join(" ", cases[i]) + ":\n" + outputs[i]);
            Assert.Equal(cases[i][0], generated.Groups[1].Value);
            Assert.Equal(cases[i][2], generated.Groups[2].Value);
            Assert.InRange(int.Parse(generated.Groups[3].Value), 1, 5);
        }
    }
}
