// A trap laid in the open ground beside the survivors' building, as a player lays it: one survivor
// takes the TRAPPING order and the others barricade; the order's settings are set as its settings
// panels set them (the side where most walkers gather, from the sides the alternate panel lists,
// then "Open ground"). Turns end on the watch until the trap is set and fires on the walkers that
// cross its ground in the trap phase (at most MaxTurns turns); the trap and each firing are printed
// with the walkers on the ground when it fired and after.
using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity.Entities;
using UnityEngine;
using ZafehouseDiaries.Unity.Entities;

public class TrapJob : TurnPlayer, IWorldListener
{
    private const int MaxTurns = 24;

    private Location home;
    private Location ground;
    private TrapOrder order;
    private int walkersAtTrapUpdate;

    private void OnEnable()
    {
        var player = DomainGameEntity.CurrentModel.Player;
        var survivors = player.Survivors.ToList();
        home = survivors[0].Place.CurrentLocation;
        order = home.Orders.AllOrders.OfType<TrapOrder>().First();
        Console.WriteLine(survivors.Count + " survivors at " + home.Address + "; TRAPPING " + SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.TRAPPING, home, survivors[0])
            + ", BARRICADE " + string.Join(" ", survivors.Skip(1).Select(s => SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.BARRICADE, home, s))));

        // The alternate panel's sides, then the panel's "Open ground".
        var zombies = DomainGameEntity.CurrentModel.ActiveSector.Zombies;
        var side = order.AltOptions().OrderByDescending(o => zombies.GetWalkersHere(home.Borders.BorderLocations[o.Value])).First();
        order.SetTrapOption(player, side.Value, order.TrapSetting);
        order.SetTrapOption(player, order.TrapDirection, order.Options()["Open ground"]);
        ground = home.Borders.BorderLocations[order.TrapDirection];
        Console.WriteLine("Trap settings: " + order.GetOptionSummary() + "(sides " + string.Join(", ", order.AltOptions().Keys) + ")");

        // The walkers on the trap's ground once the zombies have moved, the trap phase next.
        DataManager.Instance.PhaseManager.Listeners.Subscribe(this, p => walkersAtTrapUpdate = zombies.GetWalkersHere(ground), p => p.Flag == Phase.Phases.ZOMBIE_MOVE);
    }

    private void OnDisable()
    {
        DataManager.Instance.PhaseManager.Listeners.Unsubscribe(this);
    }

    private void Update()
    {
        if (AnsweringWhatWaits())
            return;
        if (!TurnOver)
            return;
        var entries = NewEntries();
        foreach (var set in entries.OfType<TrapEntry>())
            Console.WriteLine("Trap set at " + set.Timestamp.ToString("HH:mm") + ": " + set.Text.Trim() + " On " + ground.Name + " " + ground.Address + ": " + ground.Traps.FieldTrap?.Name
                + ", uses " + ground.Traps.FieldTrap?.Uses + (ground.Traps.FieldTrap?.EvenHourOnly == true ? ", even hours only" : ""));
        var fired = entries.OfType<TrapFiredEntry>().ToList();
        foreach (var entry in fired)
            Console.WriteLine("Trap fired at " + entry.Timestamp.ToString("HH:mm") + " on " + entry.TrapLocation.Address + " for " + entry.Location.Address + ": " + entry.Text.Trim()
                + " Walkers on its ground " + walkersAtTrapUpdate + ", after " + DomainGameEntity.CurrentModel.ActiveSector.Zombies.GetWalkersHere(ground)
                + "; uses left " + (ground.Traps.FieldTrap?.Uses ?? 0) + "; effect " + string.Join(",", entry.Cinematic.CustomEffects));

        NextTurn(fired.Any(), "Trap job done.", "No trap fired", MaxTurns);
    }
}
