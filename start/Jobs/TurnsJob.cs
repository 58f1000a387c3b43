// Orders and turns on the map: two survivors get two orders at their building as the orders grid
// gives them, an order the building doesn't offer is refused, then three turns end one after
// another on the watch, each once the watch's clock has caught up with the model's hour.
using System;
using System.Linq;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Unity.Entities;
using UnityEngine;
using ZafehouseDiaries.Unity.Entities;

public class TurnsJob : MonoBehaviour
{
    private int turns;

    private void OnEnable()
    {
        var survivors = DomainGameEntity.CurrentModel.Player.Survivors.ToList();
        var home = survivors[0].Place.CurrentLocation;
        Console.WriteLine(survivors.Count + " survivors at " + home.Address + "; orders: SEARCH " + SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.SEARCH, home, survivors[0])
            + ", BARRICADE " + SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.BARRICADE, home, survivors[1])
            + ", FIX_POWER " + SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.FIX_POWER, home, survivors[0]));
    }

    private void Update()
    {
        if (WatchGameEntity.TimeAccelerationState != WatchGameEntity.TimeAccelerationStates.NotAccelerating)
            return;
        if (turns > 0)
            Console.WriteLine("Turn " + turns + " ended: model " + TimeManager.GameWorldTime.ToString("HH:mm") + ", watch " + WatchGameEntity.CurrentTime.ToString("HH:mm")
                + "; alive " + DomainGameEntity.CurrentModel.Player.Survivors.Count(a => a.Status.IsAlive) + "/" + DomainGameEntity.CurrentModel.Player.Survivors.Count() + "; diary: " + string.Join(", ", DomainGameEntity.CurrentModel.Player.Diary.Entries.GroupBy(e => e.GetType().Name).Select(g => g.Key + " x" + g.Count())));
        if (turns++ == 3)
        {
            Application.Quit();
            enabled = false;
        }
        else if (!GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn())
            Console.WriteLine("The watch refused the turn at " + TimeManager.GameWorldTime.ToString("HH:mm"));
    }
}
