using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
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

    private string RunStart(string arguments)
    {
        // Through the shell, so that the log and the exceptions come in the order they were written.
        var info = new ProcessStartInfo("/bin/sh", "-c \"exec dotnet '" + Path.Combine(AppContext.BaseDirectory, "Start.dll") + "' " + arguments + " 2>&1\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.Environment["GAME_PERSISTENT_DATA_PATH"] = dataPath;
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
        var saved = Regex.Match(RunStart("--frames 3000 --new-game --save"), "Saved and continued \\(MapWorldGameState.*\\)\\. (Town .*)");
        Assert.True(saved.Success);
        Assert.True(File.Exists(Path.Combine(dataPath, "Session.db")));

        var output = RunStart("--frames 3000 --continue");
        Assert.Contains("Game loaded (DiaryWorldGameState [Parent] [Nodeless]). " + saved.Groups[1].Value.Trim(), output);
        Assert.Contains("frame(s); active game state: MapWorldGameState", output);
    }
}
