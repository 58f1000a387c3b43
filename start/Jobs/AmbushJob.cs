// Ambush from the start: the walkers' attacks are turned off and the patrol's start is brought to
// the present hour (its route and composition stay the scenario's own); from then it shows on the
// map as a military roamer, a step along its road route each hour, its marker following it. The
// group is armed (a shotgun for each without a gun, and a box of shells, found at home); each hour
// it is moved to a building beside the patrol's field, with the shells (no journey: the patrol moves
// on in an hour), and lays the AMBUSH order there facing the field, for the kind of
// the element passing (lead, follow, rear, as the composition note has them); the diary's ambush
// entries tell the kills. With the patrol killed the hour's last phase ends the game with a win. A
// dilemma on the way is answered with its first choice, a newcomer turned away.
using System;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;

public class AmbushJob : TurnPlayer
{
    private const int MaxTurns = 16;
    private static readonly string[] Elements = { "lead", "follow", "rear" };

    private AmbushScenarioTemplate scenario;
    private Location post;

    private void OnEnable()
    {
        var model = DomainGameEntity.CurrentModel;
        // The walkers' attacks off, as the customise screen's attack frequency selector sets it.
        model.Player.Difficulty.Settings[DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY].State = DiffOption.States.OFF;
        scenario = model.ActiveSector.Scenario.GetTemplate<AmbushScenarioTemplate>();
        var route = scenario.MilitaryRoute;
        Console.WriteLine("Patrol planned: " + string.Join(", ", scenario.MilitaryComposition) + " from " + route.First().NameAndCoord + " to " + route.Last().NameAndCoord
            + " (" + route.Count + " steps), due " + scenario.MilitaryStartTime.ToString("ddd HH:mm"));
        model.GlobalFlags.GetFlag(GlobalData.CoreFlags.TARGET_DATETIME).Timestamp = TimeManager.GameWorldTime;
        Console.WriteLine("Start brought to " + scenario.MilitaryStartTime.ToString("ddd HH:mm"));

        var home = post = model.Player.Survivors.First().Place.CurrentLocation;
        var items = model.ActiveSector.Scenario.Data.ArtifactTemplates.GetAllTemplates().Cast<ArtifactTemplate>().ToList();
        ArtifactData.CreateAndAddNewArtifact(items.Single(t => t.Name == "Shotgun shells"), 12, home, ConcealmentState.Flags.VISIBLE);
        foreach (var survivor in model.Player.Survivors.Where(s => s.Inventory.Primary == null))
            survivor.Inventory.Assign(InventoryData.Slots.PRIMARY, ArtifactData.CreateAndAddNewArtifact(items.Single(t => t.Name == "Shotgun"), 1, home).Single());
        Console.WriteLine("Guns: " + string.Join(", ", model.Player.Survivors.Select(s => s.Identity.FirstName + " " + (s.Inventory.Primary?.Name ?? "none"))) + "; shells at home "
            + home.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.AMMUNITION, true).Count);
    }

    private void Update()
    {
        var over = GameStateManager.IsGameStateActive<GameOverGameState>();
        if (over || TurnOver)
            foreach (var entry in NewEntries().OfType<AmbushEntry>())
                Console.WriteLine("Ambush at " + entry.Timestamp.ToString("HH:mm") + ": " + string.Join(", ", entry.Sniped.Select(s => s.Key.Identity.FirstName + " " + string.Join(" ", s.Value.Select(k => k.Value + " " + k.Key)))));
        if (over)
        {
            NextTurn(true, "Game over in " + GameStateManager.GetActiveGameState() + ": " + GameOverManager.EndGameData.EndingType + "; patrol killed "
                + DomainGameEntity.CurrentModel.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_KILLED).Boolean + ", finished "
                + DomainGameEntity.CurrentModel.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_FINISHED_PATROL).Boolean, null, MaxTurns);
            return;
        }
        if (AnsweringWhatWaits() || !TurnOver || GameOverManager.GameOverState != GameOverManager.GameOverStates.None)
            return;
        var patrol = scenario.Patrol;
        if (patrol != null)
            Lay(patrol);
        NextTurn(false, null, "The patrol was not killed", MaxTurns);
    }

    /// <summary>
    /// The patrol and its marker on the map; the group to a building beside its field, with the
    /// shells, and the ambush there facing it for the passing element's kind.
    /// </summary>
    private void Lay(Roamer patrol)
    {
        var marker = MapWorldControl.Instance.WorldMapObjectsAnchor.GetComponentsInChildren<MapRoamerWorldControl>().FirstOrDefault(m => PlayerSteps.Field(m, "roamerWorldData") == patrol);
        var field = patrol.CurrentLocation;
        Console.WriteLine("Patrol on the map at " + TimeManager.GameWorldTime.ToString("ddd HH:mm") + ": " + patrol.Category + " on the " + field.NameAndCoord + ", step " + scenario.MilitaryRoute.IndexOf(field)
            + (patrol.IsVisible ? " (seen)" : " (unseen)") + "; marker on the " + (marker == null ? "none" : ((Location)PlayerSteps.Field(marker, "lastLocation")).NameAndCoord));

        var spot = DomainGameEntity.CurrentModel.ActiveSector.TownMap.Buildings.SelectMany(b => b.Borders.BorderLocations.Where(kv => kv.Value == field).Select(kv => new { building = b, side = kv.Key })).FirstOrDefault();
        var survivors = DomainGameEntity.CurrentModel.Player.Survivors.Where(s => s.Status.IsAlive).ToList();
        // No building beside the field: the group waits, off the ambush.
        if (spot == null)
        {
            survivors.ForEach(s => SurvivorManagerGameEntity.Orders.RemoveAgentFromOrder(OrderTemplate.Flags.AMBUSH, post, s));
            return;
        }
        foreach (var shell in post.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.AMMUNITION, true))
            ArtifactData.MoveArtifact(shell, shell.CurrentPartition, spot.building.Hierarchy.Children.OfType<Partition>().First(), false, ConcealmentState.Flags.VISIBLE);
        foreach (var survivor in survivors)
            survivor.Place.MoveTo(spot.building);
        post = spot.building;

        // The patrol's health is the share of its elements still up.
        var passing = 3 - (int)Math.Round(patrol.Health * 3);
        var order = post.Orders.AllOrders.OfType<Ambush>().Single();
        survivors.ForEach(s => SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.AMBUSH, post, s));
        order.SetAmbushDirection(DomainGameEntity.CurrentModel.Player, spot.side, scenario.MilitaryComposition[passing]);
        Console.WriteLine("Ambush laid by " + string.Join(", ", order.Assigned.Select(s => s.Identity.FirstName)) + " at the " + post.NameAndCoord + ": " + order.GetOptionSummary().Replace("\n", " ").Trim() + " (the " + Elements[passing] + ")");
    }
}
