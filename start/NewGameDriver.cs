// Reports when the main menu is reached. With --new-game it then takes the path a player's clicks
// take (New game, the scenario carousel's next banner until --scenario shows, then the Easy,
// Normal or Hard button of --difficulty, or for "custom" the carousel's start button with the
// difficulty options set to mixed states, as the customisation screen's selectors set them),
// waits for the world to be generated and the domain to be handed over, ends one turn on the
// watch, prints a summary of the town and quits.
using System;
using System.Linq;
using System.Reflection;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

public class NewGameDriver : MonoBehaviour
{
    private enum Steps { MainMenu, Scenario, Difficulty, Generating, Turn, Done }

    public bool NewGame;
    public static ScenarioTemplate.Labels Scenario = ScenarioTemplate.Labels.SAFE_AS_HOUSES;
    public static string Difficulty = "normal";

    private Steps step;
    private DateTime turnStart;
    private int framesSinceDomain;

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
                    step = Steps.Scenario;
                }
                break;
            case Steps.Scenario:
                // The carousel turns one banner a click (a click while it turns is ignored).
                if (!TransitionManager.AreTransitionsRunning)
                {
                    if (MenuField<ScenarioTemplate.Labels>("currentScenario") != Scenario)
                        MainMenuManager.Instance.OnScenarionSelectionMouseDown(Click(MenuField<Image>("nextScenarioButton").gameObject));
                    else
                    {
                        if (Difficulty == "custom")
                        {
                            MainMenuManager.Instance.SetAllOptionsDefault();
                            var states = (DiffOption.States[])Enum.GetValues(typeof(DiffOption.States));
                            var options = MenuField<MainMenuManager.ScenarioCustomisationMenu>("scenarioCustomisationMenu").CurrentDifficultySettings.Options.Values.ToList();
                            for (var i = 0; i < options.Count; i++)
                                options[i].State = states[i % states.Length];
                        }
                        step = Steps.Difficulty;
                    }
                }
                break;
            case Steps.Difficulty:
                // Once the scenario selection has turned in, the button starts the fade to black
                // that hands over to the world generation.
                if (!TransitionManager.AreTransitionsRunning && !WorldCamera.IsFading)
                {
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
                // map state follows once the map's screen has its location entities (prefabs).
                if (DomainGameEntity.IsDomainLoaded && ++framesSinceDomain > 30)
                {
                    Console.WriteLine("World generated (" + state + ", " + DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label + ", difficulty "
                        + string.Join("/", DomainGameEntity.CurrentModel.Player.Difficulty.Settings.Values.Select(o => o.State).Distinct().OrderBy(x => x)) + "). " + Summary());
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

    private static T MenuField<T>(string name)
    {
        return (T)typeof(MainMenuManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MainMenuManager.Instance);
    }

    private static PointerEventData Click(GameObject target)
    {
        return new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerEnter = target };
    }
}
