// Reports when the main menu is reached. With --new-game it then takes the path a player's clicks
// take (New game, then the Normal difficulty button), waits for the world to be generated and the
// starting diary to open, closes it with its close button, and once on the map ends one turn on
// the watch, prints a summary of the town and quits.
using System;
using System.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

public class NewGameDriver : MonoBehaviour
{
    private enum Steps { MainMenu, Difficulty, Generating, Diary, Turn, Done }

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
                // Once the scenario selection has turned in, the button starts the fade to black
                // that hands over to the world generation.
                if (!TransitionManager.AreTransitionsRunning && !WorldCamera.IsFading)
                {
                    MainMenuManager.Instance.OnNormalDifficultyButtonClick();
                    if (WorldCamera.IsFading)
                        step = Steps.Generating;
                }
                break;
            case Steps.Generating:
                // The generated domain is handed to its entity at the end of the generation; the
                // world state then opens the diary on the starting entry.
                if (DomainGameEntity.IsDomainLoaded && state is DiaryWorldGameState)
                {
                    Console.WriteLine("World generated (" + state + "). " + Summary());
                    step = Steps.Diary;
                }
                break;
            case Steps.Diary:
                // The diary's close button, until the camera has moved to the map.
                if (!(state is MapWorldGameState))
                {
                    UserInterfaceManager.Controller<DiaryWorldControl>.Instance.OnCloseDiaryButtonClicked(null);
                    break;
                }
                if (!TransitionManager.AreTransitionsRunning)
                {
                    Console.WriteLine("Map reached: " + state);
                    turnStart = TimeManager.GameWorldTime;
                    if (!GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn())
                        throw new InvalidOperationException("The watch could not end the turn.");
                    step = Steps.Turn;
                }
                break;
            case Steps.Turn:
                // The model has run the turn's phases to the next hour; the watch's hands follow it
                // while game time runs.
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
