using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// The program as its start joins it, run in its own process (the game's singletons and the engine
/// stand-in are process-wide), with a persistent data folder of its own that later runs share.
/// </summary>
public sealed class StartProcess : IDisposable
{
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(DataPath))
            Directory.Delete(DataPath, true);
    }

    /// <summary>
    /// Runs the start with the arguments, and plays again (three games at most) while the game
    /// played asks for another: the dice of an attack in the first hours can leave nobody, or
    /// bring no attack at all.
    /// </summary>
    public string Run(string arguments, Func<string, bool> playAgain)
    {
        var output = Run(arguments);
        for (var game = 1; game < 3 && playAgain(output); game++)
            output = Run(arguments);
        return output;
    }

    /// <summary>Runs the start with the arguments; its log and exceptions in the order written.</summary>
    public string Run(string arguments)
    {
        // Through the shell, so that standard error joins standard output where it was written.
        var info = new ProcessStartInfo("/bin/sh", "-c \"exec dotnet '" + Path.Combine(AppContext.BaseDirectory, "Start.dll") + "' " + arguments + " 2>&1\"")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        info.Environment["GAME_PERSISTENT_DATA_PATH"] = DataPath;
        using (var process = Process.Start(info))
        {
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000), "the start did not end");
            return output;
        }
    }
}
