// Reports when the main menu is reached. With --new-game it then takes the path a player's clicks
// take (New game, the scenario carousel's next banner until --scenario shows, then the Easy, Normal
// or Hard button of --difficulty, in Safe as houses on the difficulty popup that the scenario's
// start button opens, or for "custom" the customisation screen, where each difficulty
// selector of the page gets a button of its own, and its start button), waits for the world to be
// generated and the starting diary to open, closes it with its close button, and once on the map ends one turn on
// the watch, prints a summary of the town and quits; with --save it first saves through the pause
// menu. With --continue it loads the saved game from the main menu's Continue instead, and quits
// once on the map.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

public class NewGameDriver : MonoBehaviour
{
    private enum Steps { MainMenu, Scenario, Customise, Difficulty, Generating, Diary, Turn, PauseMenu, Saving, Done }

    public bool NewGame;
    // After the turn, save through the pause menu and go on playing; or continue the saved game
    // from the main menu instead of a new game.
    public bool Save, Continue;
    // A job (start/Jobs) that takes over once on the map, or at the main menu without a game: a
    // player's steps.
    public MonoBehaviour Job;
    public static ScenarioTemplate.Labels Scenario = ScenarioTemplate.Labels.SAFE_AS_HOUSES;
    public static string Difficulty = "normal";

    private Steps step;
    private DateTime turnStart;

    public static string Summary()
    {
        var sector = DomainGameEntity.CurrentModel.ActiveSector;
        var locations = sector.TownMap.AllLocations.ToList();
        return "Town " + sector.TownMap.TownName + ": " + locations.Count + " locations (" + sector.TownMap.Buildings.Count() + " buildings), "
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
                    if (Continue)
                    {
                        MainMenuManager.Instance.OnContinueGameClick();
                        step = Steps.Generating;
                    }
                    else if (NewGame)
                    {
                        MainMenuManager.Instance.OnNewGameClick();
                        step = Steps.Scenario;
                    }
                    else
                    {
                        // A job without a game starts from the main menu.
                        if (Job != null)
                            Job.enabled = true;
                        step = Steps.Done;
                    }
                }
                break;
            case Steps.Scenario:
                // The carousel turns one banner a click (a click while it turns is ignored).
                if (!TransitionManager.AreTransitionsRunning)
                {
                    if (MenuField<ScenarioTemplate.Labels>(MainMenuManager.Instance, "currentScenario") != Scenario)
                        MainMenuManager.Instance.OnScenarionSelectionMouseDown(Click(MenuField<Image>(MainMenuManager.Instance, "nextScenarioButton").gameObject));
                    else if (Difficulty == "custom")
                    {
                        MainMenuManager.Instance.OnCustomiseScenarioClick(Click(null));
                        step = Steps.Customise;
                    }
                    else
                        step = Steps.Difficulty;
                }
                break;
            case Steps.Customise:
                // Each selector of the page sets its option to a state of its own.
                if (!TransitionManager.AreTransitionsRunning)
                {
                    var selectors = MenuField<List<DifficultyOptionSelector>>(MenuField<object>(MainMenuManager.Instance, "scenarioCustomisationMenu"), "diffSelectors");
                    for (var i = 0; i < selectors.Count; i++)
                    {
                        var button = MenuField<List<Image>>(selectors[i], "optionButtons")[i % 4];
                        button.GetComponent<UnityUIMouseInputHandler>().OnMouseButtonDown.Invoke(Click(button.gameObject));
                    }
                    step = Steps.Difficulty;
                }
                break;
            case Steps.Difficulty:
                // Once the scenario selection has turned in, the button starts the fade to black
                // that hands over to the world generation.
                if (!TransitionManager.AreTransitionsRunning && !WorldCamera.IsFading)
                {
                    // In Safe as houses, which warns of nothing before the tutorial is played, the
                    // scenario's start button opens the difficulty popup first, as a player's click does.
                    var popup = MenuField<CanvasGroup>(MainMenuManager.Instance, "selectDifficultyPopup");
                    if (Difficulty != "custom" && Scenario == ScenarioTemplate.Labels.SAFE_AS_HOUSES && !popup.gameObject.activeSelf)
                    {
                        MainMenuManager.Instance.OnScenarioStartGameClick();
                        Console.WriteLine("Start clicked: difficulty popup shown " + popup.gameObject.activeSelf);
                        if (WorldCamera.IsFading)
                            step = Steps.Generating;
                        break;
                    }
                    if (Difficulty == "easy")
                        MainMenuManager.Instance.OnEasyDifficultyButtonClick();
                    else if (Difficulty == "hard")
                        MainMenuManager.Instance.OnHardDifficultyButtonClick();
                    else if (Difficulty == "custom")
                        MainMenuManager.Instance.OnScenarioStartGameClick();
                    else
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
                    Console.WriteLine((Continue ? "Game loaded (" : "World generated (") + state + ", " + DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label + ", difficulty "
                        + string.Join("/", DomainGameEntity.CurrentModel.Player.Difficulty.Settings.Values.Select(o => o.State).Distinct().OrderBy(x => x)) + "). " + Summary());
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
                    if (Job != null)
                    {
                        Job.enabled = true;
                        step = Steps.Done;
                        break;
                    }
                    if (Continue)
                    {
                        step = Steps.Done;
                        Application.Quit();
                        break;
                    }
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
                    step = Save ? Steps.PauseMenu : Steps.Done;
                    if (!Save)
                        Application.Quit();
                }
                break;
            case Steps.PauseMenu:
                // The pause menu opens from the map; its save button writes the session and
                // play goes on.
                if (state is MapWorldGameState && MainMenuManager.TryShowGameInProgressMenu())
                    step = Steps.Saving;
                break;
            case Steps.Saving:
                if (state is MainMenuGameState && !TransitionManager.AreTransitionsRunning && !DomainGameEntity.IsSaveInProgress)
                    MainMenuManager.Instance.OnSaveAndContinueClick();
                else if (state is MapWorldGameState && !DomainGameEntity.IsSaveInProgress)
                {
                    Console.WriteLine("Saved and continued (" + state + "). " + Summary());
                    step = Steps.Done;
                    Application.Quit();
                }
                break;
        }
    }

    private static T MenuField<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    private static PointerEventData Click(GameObject target)
    {
        return new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerEnter = target };
    }
}
