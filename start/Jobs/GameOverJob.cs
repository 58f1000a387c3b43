// The end of a game on the map. In Deadline the clock is first brought to the hour before each of
// the chopper's calls (49 and 25 hours before the rescue, as the scenario's own hook brings the
// rescue's hour) and that turn ended on the watch: the diary tells of the chopper (a group lost on the way ends the game there); then everyone
// goes to the landing zone and the scenario's own hook brings the chopper's hour (its end condition
// met); in Ambush the walkers' attacks are turned off, the patrol's start is brought to the present
// hour and turns end until it has passed the last step of its route; in the other scenarios every survivor dies (StatusData.Kill).
// A turn later (in Ambush the turn it passes; turns go on until the game is over) the hour's last phase ends the game: once the watch
// has caught up, the epilogue plays in the game-over state line by line, the challenge score is
// kept, and the epilogue's main menu button goes back to the main menu. A dilemma on the way is
// answered with its first option, a newcomer turned away.
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Entities;

public class GameOverJob : MonoBehaviour
{
    private int step;
    private string line;
    private float lineShown;

    private void Start()
    {
        var deadline = DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate<DeadlineTemplate>();
        if (deadline == null)
            return;
        step = -1;
        StartCoroutine(ChopperCalls(deadline));
    }

    private IEnumerator ChopperCalls(DeadlineTemplate deadline)
    {
        foreach (var hours in new[] { 49, 25 })
        {
            TimeManager.GameWorldTime = deadline.RescueTime.AddHours(-hours);
            var seen = DomainGameEntity.CurrentModel.Player.Diary.Entries.Count();
            yield return PlayerSteps.EndTurn();
            foreach (var entry in DomainGameEntity.CurrentModel.Player.Diary.Entries.Skip(seen).OfType<PostEventEntry>().Where(e => e.AssociatedEvent is ChopperApproaching))
                Console.WriteLine("Chopper at " + entry.Timestamp.ToString("ddd HH:mm") + ", " + (int)(deadline.RescueTime - entry.Timestamp).TotalHours + " hours before the rescue: " + entry.Text.Trim() + " (" + string.Join(", ", entry.Cinematic.CustomEffects) + ")");
            if (GameOverManager.GameOverState != GameOverManager.GameOverStates.None)
            {
                step = 1;
                yield break;
            }
        }
        step = 0;
    }

    private void Update()
    {
        var model = DomainGameEntity.IsDomainLoaded ? DomainGameEntity.CurrentModel : null;
        switch (step)
        {
            case 0:
                var deadline = model.ActiveSector.Scenario.GetTemplate<DeadlineTemplate>();
                if (deadline != null)
                {
                    foreach (var survivor in model.Player.Survivors)
                        survivor.Place.MoveTo(deadline.RescueLocation);
                    model.ActiveSector.Scenario.ForceWin();
                    Console.WriteLine("Everyone at the " + deadline.RescueLocation.Name.ToLower() + " at " + TimeManager.GameWorldTime.ToString("ddd HH:mm") + ", the chopper's hour");
                }
                else if (model.ActiveSector.Scenario.GetTemplate<AmbushScenarioTemplate>() is AmbushScenarioTemplate ambush)
                {
                    // The walkers' attacks off (as the customise screen sets them), so that the patrol ends the game.
                    model.Player.Difficulty.Settings[DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY].State = DiffOption.States.OFF;
                    model.GlobalFlags.GetFlag(GlobalData.CoreFlags.TARGET_DATETIME).Timestamp = TimeManager.GameWorldTime;
                    Console.WriteLine("The patrol left alone from " + ambush.MilitaryStartTime.ToString("ddd HH:mm") + ": " + ambush.MilitaryRoute.First().NameAndCoord + " to " + ambush.MilitaryRoute.Last().NameAndCoord
                        + " (" + ambush.MilitaryRoute.Count + " steps)");
                }
                else
                {
                    foreach (var survivor in model.Player.Survivors.ToList())
                        survivor.Status.Kill(Obituary.Flags.DEBUG);
                    Console.WriteLine("Every survivor dead: " + string.Join(", ", model.ActiveSector.Agents.LivingAndDead.Select(a => a.Identity.FirstName + " " + a.Status.IsDead)));
                }
                Console.WriteLine("Turn ended " + GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn() + "; game over: " + GameOverManager.GameOverState);
                step++;
                break;
            case 1:
                CinematicJob.AnswerEvents();
                if (!GameStateManager.IsGameStateActive<GameOverGameState>())
                {
                    // The turns go on until the game is over: in Ambush until the patrol has passed the last
                    // step of its route, in Deadline where a dilemma took the group from the landing zone.
                    if (GameOverManager.GameOverState == GameOverManager.GameOverStates.None && NewArrivalJob.IsTurnOver() && GameStateManager.IsGameStateActive<MapWorldGameState>())
                        Console.WriteLine((model.ActiveSector.Scenario.GetTemplate<AmbushScenarioTemplate>() is AmbushScenarioTemplate left ? "Patrol on the " + (left.Patrol?.CurrentLocation.NameAndCoord ?? "way") : "Game on")
                            + " at " + TimeManager.GameWorldTime.ToString("ddd HH:mm") + "; turn ended " + GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn());
                    break;
                }
                var label = model.ActiveSector.Scenario.GetTemplate().Label;
                Console.WriteLine("Game over in " + GameStateManager.GetActiveGameState() + " (" + GameOverManager.GameOverState + "): " + GameOverManager.EndGameData.EndingType + ", epilogue " + model.ActiveSector.Scenario.Epilogue.Ending
                    + ", diary's last " + model.Player.Diary.Entries.Last().GetType().Name + "; challenge score " + ChallengeDirector.GetScoreForScenario(label) + ", star " + ChallengeDirector.WasStarAwardedForScenario(label)
                    + (label == ScenarioTemplate.Labels.AMBUSH ? "; patrol finished " + model.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_FINISHED_PATROL).Boolean : ""));
                step++;
                break;
            case 2:
                // The lines fade in one after another; the player waits for the last, then leaves.
                var text = (TextMeshProUGUI)typeof(GameOverManager).GetField("epilogueText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(GameOverManager.Instance);
                if (text.text != line)
                {
                    line = text.text;
                    lineShown = Time.time;
                    Console.WriteLine("Epilogue: " + line.Trim());
                }
                else if (Time.time - lineShown > 6f)
                {
                    GameOverManager.Instance.OnMainMenuClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                    step++;
                }
                break;
            case 3:
                if (!GameStateManager.IsGameStateActive<MainMenuGameState>() || TransitionManager.AreTransitionsRunning)
                    break;
                Console.WriteLine("Main menu reached: " + GameStateManager.GetActiveGameState() + ", game over " + GameOverManager.GameOverState + ", domain loaded " + DomainGameEntity.IsDomainLoaded
                    + "; challenge data saved: " + (DomainGameEntity.GetUserGameStateData("ChallengeData") ?? "none").Replace("\n", " "));
                Application.Quit();
                enabled = false;
                break;
        }
    }
}
