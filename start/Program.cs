// The program's start: does what the engine does when it opens the game's scene. The scene itself is
// not in the sources, so this creates its root objects and then runs the engine stand-in's frame loop
// until the game quits or --frames N frames have run.
using System;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity.GameStates;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var frames = 0;
        var newGame = false;
        var save = false;
        var continueGame = false;
        string job = null;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames" && i + 1 < args.Length)
                frames = int.Parse(args[++i]);
            else if (args[i] == "--editor")
                EngineHost.IsEditor = true;
            else if (args[i] == "--new-game")
                newGame = true;
            else if (args[i] == "--save")
                save = true;
            else if (args[i] == "--continue")
                continueGame = true;
            else if (args[i] == "--job" && i + 1 < args.Length)
                job = args[++i];
            else if (args[i] == "--scenario" && i + 1 < args.Length)
                NewGameDriver.Scenario = (ScenarioTemplate.Labels)Enum.Parse(typeof(ScenarioTemplate.Labels), args[++i]);
            else if (args[i] == "--difficulty" && i + 1 < args.Length)
                NewGameDriver.Difficulty = args[++i];
            else if (args[i] == "--dilemma" && i + 1 < args.Length)
                DilemmaJob.Dilemma = (BaseEventTemplate.Labels)Enum.Parse(typeof(BaseEventTemplate.Labels), args[++i]);
            else if (args[i] == "--find")
                NewArrivalJob.Find = true;
        }

        Scene.Open(newGame, save, continueGame, job);

        var ran = EngineHost.Run(frames);
        Console.WriteLine("Ran " + ran + " frame(s); active game state: " + GameStateManager.GetActiveGameState());
        return 0;
    }
}
