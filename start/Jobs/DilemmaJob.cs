// A dilemma and a notice on the map: a dilemma (the events' debug queue, in the hour's events
// phase) plays its cinematic once the watch reaches its minute, which shows its choices; the first
// option is picked through its text's input handler, the outcome reaches the model and the diary,
// and the turn ends. Then a notice is shown in its hour, where the survivors still share a building,
// and the next turn ends too. The dilemma is HANGOVER, or the one --dilemma LABEL names; for
// TIME_OUT the others first breach another building, where the camps of the two left at home can go.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using ZafehouseDiaries.Unity.Cinematics;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Entities;

public class DilemmaJob : MonoBehaviour
{
    private int step;
    private bool withNotice;
    private Location home, breaching;

    private static T Field<T>(string name)
    {
        return (T)typeof(DilemmaManager).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(DilemmaManager.Instance);
    }

    /// <summary>
    /// Clicks the option text at the position among those shown, once the dilemma's intro has put
    /// them in place; the text clicked, or null while there is none to click.
    /// </summary>
    public static string Choose(int position)
    {
        if (!DilemmaManager.IsDilemmaResolving || Field<List<DG.Tweening.Tween>>("activeTweens").Count > 0)
            return null;
        var option = Field<List<DilemmaManager.OptionBundle>>("optionBundles").SelectMany(b => b.OptionTextMeshes).Where(t => t.gameObject.activeInHierarchy).ElementAt(position);
        option.GetComponent<UnityUIMouseInputHandler>().OnMouseButtonDown.Invoke(new PointerEventData(EventSystem.current) { pointerEnter = option.gameObject, button = PointerEventData.InputButton.Left });
        return option.text;
    }

    // The dilemma shown: HANGOVER, or the one --dilemma LABEL names.
    public static BaseEventTemplate.Labels Dilemma = BaseEventTemplate.Labels.HANGOVER;

    private static InteractiveEvent Playing()
    {
        var source = CinematicDirector.Instance.GetComponentsInChildren<CinematicBase>().Select(c => c.CinematicSource).OfType<CinematicDirector.EventCinematic>().FirstOrDefault();
        return source?.Event;
    }

    private void Update()
    {
        switch (step)
        {
            case 0:
            case 2:
            case 3:
                if (!NewArrivalJob.IsTurnOver())
                    break;
                if (step > 0)
                    Console.WriteLine("Turn ended: " + NewArrivalJob.Report());
                if (step == 3)
                {
                    if (withNotice)
                    {
                        var notice = DomainGameEntity.CurrentModel.Player.Diary.Entries.OfType<PostEventEntry>().Last(e => e.AssociatedEvent is NotifyEvent);
                        Console.WriteLine("Notice " + notice.AssociatedEvent.Template.Label + " in the diary at " + notice.Timestamp.ToString("HH:mm") + ": " + notice.Text.Trim());
                    }
                    Application.Quit();
                    enabled = false;
                    break;
                }
                // The time out's camps need another breached building: the survivors but the first
                // two (who stay, for the camps the dilemma splits here) breach the nearest building
                // with the fewest sleepers first, in the mission the planner makes, and the turns
                // end until it is breached.
                if (step == 0 && Dilemma == BaseEventTemplate.Labels.TIME_OUT && !TimeOut.GetTimeOutLocations(home ??= DomainGameEntity.CurrentModel.Player.Survivors.First().Place.CurrentLocation).Any())
                {
                    if (breaching == null)
                    {
                        breaching = DomainGameEntity.CurrentModel.ActiveSector.TownMap.Buildings.Where(b => b != home && !b.Agents.AgentsHere.Any())
                            .OrderBy(b => b.Town.Zombies.GetSleepers(b)).ThenBy(b => b.Spatial.DistanceTo(home.Spatial)).First();
                        foreach (var survivor in DomainGameEntity.CurrentModel.Player.Survivors.Skip(2))
                            SurvivorManagerGameEntity.Orders.CreateMissionAtLocationAndAssignAgent(home, breaching, survivor, true);
                    }
                    Console.WriteLine("Breaching the " + breaching.Name + ": " + NewArrivalJob.Report());
                    GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn();
                    break;
                }
                // A notice goes to the first survivor's place, for them all: none follows where the
                // survivors no longer share a building (a time out's scatter, a fire's flight on the road).
                var places = DomainGameEntity.CurrentModel.Player.Survivors.Where(s => s.Status.IsAlive).Select(s => s.Place.CurrentLocation).Distinct().ToList();
                withNotice = step == 2 && places.Count == 1 && places[0].Category == Location.Categories.BUILDING;
                if (step == 0 || withNotice)
                    NewArrivalJob.Queue(step == 0 ? Dilemma : BaseEventTemplate.Labels.LUCKY_DIP);
                if (!GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn())
                    Console.WriteLine("The watch refused the turn at " + TimeManager.GameWorldTime.ToString("HH:mm"));
                step++;
                break;
            case 1:
                var dilemma = (ChoiceEvent)Playing();
                var shown = GameStateManager.GetActiveGameState() + " over " + GameStateManager.GetPreviousGameState() + " (watch " + WatchGameEntity.TimeAccelerationState + " at " + WatchGameEntity.CurrentTime.ToString("HH:mm")
                    + "), title '" + Field<TextMeshProUGUI>("dilemmaTitle").text + "', options " + string.Join(" ", Field<List<DilemmaManager.OptionBundle>>("optionBundles").SelectMany(b => b.OptionTextMeshes).Where(t => t.gameObject.activeInHierarchy).Select(t => t.text));
                var chosen = Choose(0);
                if (chosen == null)
                    break;
                Console.WriteLine("Dilemma " + dilemma.Template.Label + " shown in " + shown + "; chose " + chosen + ": resolving " + DilemmaManager.IsDilemmaResolving + ", hung over "
                    + string.Join(", ", dilemma.FocalAgents.Select(a => a.Identity.FirstName + " " + a.Status.Modifiers.HasMod(Modifier.Flags.HANGOVER))) + "; diary: " + dilemma.DiaryEntry.Text.Replace("\n", " ").Trim()
                    + " (in the diary " + DomainGameEntity.CurrentModel.Player.Diary.Entries.Contains(dilemma.DiaryEntry) + ")");
                step++;
                break;
        }
    }
}
