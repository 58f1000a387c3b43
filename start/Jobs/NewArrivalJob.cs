// New arrivals on the map: a newcomer knocks (the events' debug queue, taken in the hour's events
// phase), and once the watch reaches the minute the new-arrival state opens; the first newcomer is
// let in with the accept button, a second is turned away with the reject button, and after each
// the turn ends and play goes on. A group of five has no room for two more, so the survivors
// beyond three die first (StatusData.Kill). With --find a shelf item is found at the group's
// building in the minute the first newcomer knocks, so that its cinematic is due with them.
using System;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cinematics;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Entities;

public class NewArrivalJob : MonoBehaviour
{
    public static bool Find;

    private int step;
    private ShelfItem found;

    /// <summary>The town event the next events phase runs.</summary>
    public static void Queue(BaseEventTemplate.Labels label)
    {
        DomainGameEntity.CurrentModel.ActiveSector.Events.QueuedDebugDilemma = DataManager.Instance.DataTemplates.EventTemplateManager.GetEventTemplate<InteractiveEventTemplate>(label);
    }

    /// <summary>The watch has caught up with the model and nothing moves on screen.</summary>
    public static bool IsTurnOver()
    {
        return WatchGameEntity.TimeAccelerationState == WatchGameEntity.TimeAccelerationStates.NotAccelerating && !TransitionManager.AreTransitionsRunning;
    }

    public static string Report()
    {
        var player = DomainGameEntity.CurrentModel.Player;
        return "model " + TimeManager.GameWorldTime.ToString("HH:mm") + ", watch " + WatchGameEntity.CurrentTime.ToString("HH:mm") + ", " + GameStateManager.GetActiveGameState()
            + "; group: " + string.Join(", ", player.Survivors.Select(a => a.Identity.FirstName)) + "; diary: " + string.Join(", ", player.Diary.Entries.GroupBy(e => e.GetType().Name).Select(g => g.Key + " x" + g.Count()));
    }

    /// <summary>
    /// The new arrival's accept or reject button, once its animation has shown the buttons; false
    /// before.
    /// </summary>
    public static bool Answer(bool accept)
    {
        var button = Field<UIButton>(accept ? "acceptButton" : "rejectButton");
        if (!GameStateManager.IsGameStateActive<NewArrivalWorldGameState>() || TransitionManager.AreTransitionsRunning || ZafehouseDiaries.Unity.Cameras.WorldCamera.PostProcess.IsCrossFading || !button.gameObject.activeInHierarchy)
            return false;
        button.OnMouseButtonDown.Invoke(new PointerEventData(EventSystem.current) { pointerEnter = button.gameObject, button = PointerEventData.InputButton.Left });
        return true;
    }

    private static T Field<T>(string name)
    {
        return (T)typeof(NewArrivalDirector).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(NewArrivalDirector.Instance);
    }

    private static void EndTurn()
    {
        Console.WriteLine("Turn ended: " + Report());
        if (!GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn())
            Console.WriteLine("The watch refused the turn at " + TimeManager.GameWorldTime.ToString("HH:mm"));
    }

    private void Update()
    {
        var survivors = DomainGameEntity.CurrentModel.Player.Survivors;
        if (found != null && CinematicDirector.Instance.GetComponentsInChildren<CinematicBase>().Any(c => (c.CinematicSource as CinematicDirector.ShelfItemCinematic)?.ShelfItem.ShelfItem == found))
        {
            found = null;
            Console.WriteLine("The find's cinematic plays (watch " + WatchGameEntity.TimeAccelerationState + " at " + WatchGameEntity.CurrentTime.ToString("HH:mm") + "), newcomer answered " + (NewArrivalDirector.LastArrivingAgent != null));
        }
        switch (step)
        {
            case 0:
                foreach (var survivor in survivors.Skip(3).ToList())
                    survivor.Status.Kill(Obituary.Flags.DEBUG);
                Queue(BaseEventTemplate.Labels.NEW_ARRIVAL);
                EndTurn();
                if (Find)
                {
                    // The model waits at the door; the find is made in the same minute, as the
                    // shelf's own hourly discovery makes it.
                    var shelf = DomainGameEntity.CurrentModel.Player.Shelf;
                    var item = found = GameEntityManager.GetEntitiesOfType<ShelfItemGameEntity>().Select(e => e.ShelfItem).First(i => i != null && !shelf.DiscoveredShelfItems.Contains(i));
                    var home = survivors.First().Place.CurrentLocation;
                    shelf.Discover(item, home, home.Agents.AgentsHere.Living());
                    Console.WriteLine("Found " + item.Flag + " at " + TimeManager.GameWorldTime.ToString("HH:mm") + " with a newcomer at the door");
                }
                step++;
                break;
            case 1:
            case 3:
                // What the table shows: the newcomer's photo among the group's, and the text.
                var shown = GameStateManager.GetActiveGameState() + " (watch " + WatchGameEntity.TimeAccelerationState + " at " + WatchGameEntity.CurrentTime.ToString("HH:mm") + "), photos "
                    + Field<PhotoWorldControl>("arrivingSurvivorPhoto").Entity.WorldData?.Identity.FirstName + " and " + Field<System.Collections.Generic.List<PhotoWorldControl>>("survivorPhotos").Count(p => p.Entity.WorldData != null)
                    + ": '" + Field<ScrollableTextUIControl>("arrivalText").Text.Trim() + "'";
                if (!Answer(step == 1))
                    break;
                var newcomer = NewArrivalDirector.LastArrivingAgent;
                Console.WriteLine("Newcomer " + newcomer.Identity.FirstName + " shown in " + shown + (step == 1 ? "; accepted" : "; turned away") + ": in the group " + survivors.Contains(newcomer) + "; " + Report());
                step++;
                break;
            case 2:
            case 4:
            case 5:
                if (!IsTurnOver())
                    break;
                if (step == 2)
                    Queue(BaseEventTemplate.Labels.NEW_ARRIVAL);
                if (step++ < 5)
                    EndTurn();
                else
                {
                    Console.WriteLine("Done: " + Report() + "; last entries: " + string.Join(" | ", DomainGameEntity.CurrentModel.Player.Diary.Entries.Skip(1).Select(e => e.Text.Replace("\n", " "))));
                    Application.Quit();
                    enabled = false;
                }
                break;
        }
    }
}
