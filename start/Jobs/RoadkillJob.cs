// Roadkill won by play, with the walkers' attacks turned off (the attack frequency option, as the
// customise screen sets it). The group gathers where most of it stands, then goes from building to
// building on the map, nearest first: those where the engine parts lie hidden and the one with the
// road map, last the vehicle's. Each time its tokens are dropped on the building and the popup's
// breach button clicked, and the parts found so far go with it as the mission's cargo (the item
// screen's transfer); the breach brings them into the building. Where parts lie hidden, those with
// no order search until they are found; the road map is found as the group is in its building. At
// the vehicle one barricades and the others, with no order, repair it hour by hour (the diary's
// entries), using up a part at each fifth of the work. Once it is repaired and the road map found,
// everyone is given the exit order: they leave (the win entry) and the game ends with a win. A
// dilemma on the way is answered with its first option, a newcomer turned away.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

public class RoadkillJob : MonoBehaviour
{
    private const int MaxTurns = 90;

    private int turns;
    private int entriesSeen;
    private bool over;

    private static Domain Model { get { return DomainGameEntity.CurrentModel; } }

    private static List<AgentWorldData> Group { get { return Model.Player.Survivors.Where(s => s.Status.IsAlive).ToList(); } }

    /// <summary>The engine parts the scenario placed, while they last.</summary>
    private static List<ArtifactWorldData> Parts
    {
        get
        {
            return new[] { GlobalData.CoreFlags.ENGINE_PART_1, GlobalData.CoreFlags.ENGINE_PART_2, GlobalData.CoreFlags.ENGINE_PART_3, GlobalData.CoreFlags.ENGINE_PART_4, GlobalData.CoreFlags.ENGINE_PART_5 }
                .Select(f => Model.GlobalFlags.GetFlag<ArtifactWorldData>(f).Association).Where(p => p != null && !p.IsDestroyed).ToList();
        }
    }

    private static Location At(ArtifactWorldData item)
    {
        return (Location)item.CurrentPartition.Hierarchy.Parent;
    }

    private static bool RoadMapFound
    {
        get { return Model.Player.Shelf.DiscoveredShelfItems.Any(i => i.Flag == ShelfData.ShelfItemFlags.ROADMAP); }
    }

    private void Start()
    {
        StartCoroutine(Play());
    }

    private IEnumerator Play()
    {
        // The walkers' attacks off, as the customise screen's attack frequency selector sets it:
        // a group this small seldom lives through two days of them in buildings it has just taken.
        Model.Player.Difficulty.Settings[DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY].State = DiffOption.States.OFF;
        var roadkill = Model.ActiveSector.Scenario.GetTemplate<RoadkillTemplate>();
        var vehicle = roadkill.VehicleLocation;
        var roadMap = Model.Player.Shelf.AllShelfItems.First(i => i.Flag == ShelfData.ShelfItemFlags.ROADMAP).StartingLocation;
        Console.WriteLine(Group.Count + " survivors at " + string.Join(", ", Group.Select(s => s.Place.CurrentLocation.Address).Distinct()) + "; the vehicle at " + vehicle.Address + "; engine parts "
            + string.Join(", ", Parts.Select(p => p.Name + " " + p.Concealment.Flag + " at " + At(p).Address)) + "; the road map at " + roadMap.Address);

        // The group gathers first where most of it stands.
        var here = Group.GroupBy(s => s.Place.CurrentLocation).OrderByDescending(g => g.Count()).First().Key;
        yield return GoTo(here);
        var left = Parts.Select(At).Append(roadMap).Distinct().ToList();
        while (!over && left.Any())
        {
            here = left.OrderBy(b => b.Spatial.DistanceTo(here.Spatial)).First();
            left.Remove(here);
            yield return GoTo(here);
            if (over)
                yield break;
            // A turn there, in which what lies about is found, and more while a part lies hidden:
            // those with no order search.
            do
            {
                foreach (var survivor in Group.Where(s => here.Orders.GetOrderOfAgentHere(s) == null).ToList())
                    SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.SEARCH, here, survivor);
                yield return Turn();
            }
            while (!over && Parts.Any(p => At(p) == here && p.Concealment.Flag != ConcealmentState.Flags.VISIBLE));
        }

        // At the vehicle one barricades while the others, with no order, repair it (back there
        // should the group have fled).
        while (!over && (roadkill.RepairProgress < 1 || !RoadMapFound))
        {
            if (Group.All(s => s.Place.CurrentLocation == vehicle))
            {
                yield return Turn();
                continue;
            }
            yield return GoTo(vehicle);
            if (!over)
                Console.WriteLine("At the vehicle with " + Parts.Count(p => At(p) == vehicle) + " parts; barricading "
                    + (Group.Count > 2 && SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.BARRICADE, vehicle, Group.First())) + ", the others repair it");
        }
        if (over)
            yield break;

        var exit = vehicle.Orders.AllOrders.OfType<ExitTown>().Single();
        Console.WriteLine("Vehicle repaired " + roadkill.RepairProgress.ToString("P0") + ", parts left " + Parts.Count + ", road map found " + RoadMapFound + ": exit offered " + exit.IsAvailable() + "; given to "
            + string.Join(", ", Group.Where(s => SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.EXIT_TOWN, vehicle, s)).Select(s => s.Identity.FirstName)));
        Console.WriteLine("Turn ended " + GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn());
        while (!GameStateManager.IsGameStateActive<GameOverGameState>())
        {
            CinematicJob.AnswerEvents();
            yield return null;
        }
        var win = Model.Player.Diary.Entries.OfType<WinEntry>().Single();
        Finish("Left town at " + win.Timestamp.ToString("ddd HH:mm") + " after " + turns + " turns: " + win.Text.Trim().Replace("\n", " ") + " Game over in " + GameStateManager.GetActiveGameState() + ": " + GameOverManager.EndGameData.EndingType);
    }

    /// <summary>
    /// The group's tokens dropped on the building from where each stands, the popup's breach
    /// button clicked where it shows, the parts lying found there loaded as cargo; turns until the
    /// missions are over, again should the group not be there all (a breach given up).
    /// </summary>
    private IEnumerator GoTo(Location target)
    {
        for (var tries = 0; !over && Group.Any(s => s.Place.CurrentLocation != target); tries++)
        {
            var ui = MapGameEntity.WorldDataToEntity(target).UserInterface;
            foreach (var origin in Group.GroupBy(s => s.Place.CurrentLocation).Where(g => g.Key != target).ToList())
            {
                foreach (var survivor in origin)
                    PlayerSteps.DropToken(SurvivorManagerUserInterfaceObject.CurrentSurvivorUIElements.First(e => e.Photo.Entity.WorldData == survivor).MapToken, ui);
                if (origin.Key.MissionController.MissionsHere.Any(m => m.Destination == target && !(m is Breach)))
                    PlayerSteps.ClickButton(MissionSelectTooltip.Instance, "breachButton");
                var mission = origin.Key.MissionController.MissionsHere.FirstOrDefault(m => m.Destination == target);
                if (mission == null || tries == 3)
                {
                    Finish("The group could not get to the " + target.Name.ToLower() + " at " + target.Address + ".");
                    yield break;
                }
                var items = GameEntityManager.Controller<ItemManagementGameEntity>.Instance;
                Console.WriteLine("To the " + target.Name.ToLower() + " at " + target.Address + ": " + mission + "; cargo "
                    + string.Join(", ", Parts.Where(p => At(p) == origin.Key && p.Concealment.Flag == ConcealmentState.Flags.VISIBLE && items.TryAddCargo(origin.Key, target, p)).Select(p => p.Name)));
            }
            while (!over && Group.Any(s => SurvivorManagerGameEntity.Orders.TryGetMissionForAgent(s, out _)))
                yield return Turn();
        }
    }

    /// <summary>
    /// A turn ended on the watch (what waits on the way answered); the diary's new breaches,
    /// searches, finds and repairs printed. The job ends when the group is lost or its turns ran out.
    /// </summary>
    private IEnumerator Turn()
    {
        yield return PlayerSteps.EndTurn();
        turns++;
        foreach (var entry in Model.Player.Diary.Entries.Skip(entriesSeen).ToList())
        {
            var repair = entry is PostEventEntry post && post.AssociatedEvent is RepairVehicle;
            if (repair ? entry.Text.Trim() != "" : entry is MissionBreachEntry || entry is SearchEntry || entry is ShelfDiscoverEntry)
                Console.WriteLine((repair ? "Repair" : entry.GetType().Name.Replace("Entry", "")) + " at " + entry.Timestamp.ToString("ddd HH:mm") + ": " + entry.Text.Trim().Replace("\n", " ")
                    + (repair ? " (" + Model.ActiveSector.Scenario.GetTemplate<RoadkillTemplate>().RepairProgress.ToString("P0") + ", parts " + Parts.Count + ")" : ""));
        }
        entriesSeen = Model.Player.Diary.Entries.Count();
        if (!Group.Any())
            Finish("The group was lost.");
        else if (turns == MaxTurns)
            Finish("Not won within " + MaxTurns + " turns.");
    }

    private void Finish(string message)
    {
        Console.WriteLine(message);
        over = true;
        Application.Quit();
    }
}
