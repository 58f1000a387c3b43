// The program's start: does what the engine does when it opens the game's scene. The scene itself is
// not in the sources, so this creates its root objects and then runs the engine stand-in's frame loop
// until the game quits or --frames N frames have run.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var frames = 0;
        var newGame = false;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length)
                frames = int.Parse(args[++i]);
            else if (args[i] == "--editor")
                EngineHost.IsEditor = true;
            else if (args[i] == "--new-game")
                newGame = true;
        }

        // Resources.Load reads the content the build makes in 001_Assets/Resources (Data/Game.Data,
        // Data/Custom.Base) unless GAME_RESOURCES_PATH names another folder.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH")))
            Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", DefaultResourcesPath());

        // The scene's root object holds the framework's singletons; GameStateManager comes last, as
        // its Awake pushes StartupGameState by name and that state reaches the others.
        var root = new GameObject("Game");
        root.SetActive(false);
        root.AddComponent<Game>();
        root.AddComponent<Events>();
        root.AddComponent<TimeManager>();
        root.AddComponent<GameStateManager>();
        Scene.Build(root);
        if (newGame)
            new GameObject("New game").AddComponent<NewGameDriver>();

        var ran = EngineHost.Run(frames);
        Console.WriteLine("Ran " + ran + " frame(s); active game state: " + GameStateManager.GetActiveGameState());
        return 0;
    }

    private static string DefaultResourcesPath([CallerFilePath] string programFile = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(programFile), "..", "001_Assets", "Resources"));
    }
}
