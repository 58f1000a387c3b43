// Reports when the main menu is reached. With --new-game it then takes the path a player's clicks
// take (New game, then the Normal difficulty button), waits for the world to be generated and the
// map to open, ends one turn on the watch, prints a summary of the town and quits.
using System;
using System.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

public class NewGameDriver : MonoBehaviour
{
    private enum Steps { MainMenu, Difficulty, Generating, Turn, Done }

    public bool NewGame;

    private Steps step;
    private DateTime turnStart;

    public static string Summary()
    {
        var sector = DomainGameEntity.CurrentModel.ActiveSector;
        var locations = sector.TownMap.AllLocations.ToList();
        return "Town: " + locations.Count + " locations (" + sector.TownMap.Buildings.Count() + " buildings), "
            + locations.Sum(l => l.Artifacts.ArtifactsHere.Count) + " items, "
            + DomainGameEntity.CurrentModel.Player.Survivors.Count() + " survivors ("
            + string.Join(", ", DomainGameEntity.CurrentModel.Player.Survivors.Select(a => a.Identity.FullName)) + "); time "
            + TimeManager.GameWorldTime.ToString("yyyy-MM-dd HH:mm");
    }

    private void Update()
    {
        var state = GameStateManager.GetActiveGameState();
        switch (step)
        {
            case Steps.MainMenu:
                if (state is MainMenuGameState && !TransitionManager.AreTransitionsRunning)
                {
                    Console.WriteLine("Main menu reached: " + state + ", templates loaded.");
                    if (!NewGame)
                    {
                        step = Steps.Done;
                        break;
                    }
                    MainMenuManager.Instance.OnNewGameClick();
                    step = Steps.Difficulty;
                }
                break;
            case Steps.Difficulty:
                if (!TransitionManager.AreTransitionsRunning)
                    MainMenuManager.Instance.OnNormalDifficultyButtonClick();
                if (WorldCamera.IsFading || !(state is MainMenuGameState))
                    step = Steps.Generating;
                break;
            case Steps.Generating:
                if (state is MapWorldGameState && DomainGameEntity.IsDomainLoaded)
                {
                    Console.WriteLine("World generated. " + Summary());
                    turnStart = TimeManager.GameWorldTime;
                    GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn();
                    step = Steps.Turn;
                }
                break;
            case Steps.Turn:
                if (TimeManager.GameWorldTime > turnStart)
                {
                    Console.WriteLine("Turn ended. " + Summary());
                    step = Steps.Done;
                    Application.Quit();
                }
                break;
        }
    }
}
