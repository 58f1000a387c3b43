// A group leaving town in Safe as houses. The exit order is at every building but offered only at
// the rescue building, and only once the scenario's win conditions hold: the scenario's own hook
// finds the flare and fortifies the building, and everyone gathers there. The survivors are given
// the exit order; a turn later they have left (the win entry), and the hour's last phase ends the
// game with a win. A dilemma on the way is answered with its first option, a newcomer turned away.
using System;
using System.Linq;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;

public class ExitTownJob : MonoBehaviour
{
    private int step;

    private void Update()
    {
        var model = DomainGameEntity.CurrentModel;
        switch (step)
        {
            case 0:
                var exit = model.GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.EXIT_LOCATION).Association;
                var order = exit.Orders.AllOrders.OfType<ExitTown>().Single();
                Console.WriteLine("Exit order at " + string.Join(", ", model.ActiveSector.TownMap.Buildings.Where(b => b.Orders.AllOrders.OfType<ExitTown>().Any()).Select(b => b.Address))
                    + "; the rescue building " + exit.Address + "; offered there " + order.IsAvailable());
                model.ActiveSector.Scenario.GetTemplate().DebugForce();
                foreach (var survivor in model.Player.Survivors)
                    survivor.Place.MoveTo(exit);
                Console.WriteLine("Flare found, building fortified, everyone there: offered " + order.IsAvailable() + "; given to "
                    + string.Join(", ", model.Player.Survivors.Where(s => SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.EXIT_TOWN, exit, s)).Select(s => s.Identity.FirstName)));
                Console.WriteLine("Turn ended " + GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn());
                step++;
                break;
            case 1:
                CinematicJob.AnswerEvents();
                if (!GameStateManager.IsGameStateActive<GameOverGameState>())
                    break;
                var left = model.Player.Diary.Entries.OfType<WinEntry>().Single();
                Console.WriteLine("Left town at " + left.Timestamp.ToString("HH:mm") + ": " + left.Text.Trim().Replace("\n", " ") + " Survivors in town " + model.Player.SurvivorsInTown
                    + "; game over in " + GameStateManager.GetActiveGameState() + ": " + GameOverManager.EndGameData.EndingType);
                Application.Quit();
                enabled = false;
                break;
        }
    }
}
