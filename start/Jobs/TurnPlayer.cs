// What the jobs that play turns until a rule happens share: a turn is over once the watch has caught
// up and the map is back; then the job ends when its rule happened, the group was lost or its turns
// ran out, or the next turn ends on the watch.
using System;
using System.Linq;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;

public abstract class TurnPlayer : MonoBehaviour
{
    private int turns;

    protected static bool TurnOver
    {
        get { return WatchGameEntity.TimeAccelerationState == WatchGameEntity.TimeAccelerationStates.NotAccelerating && GameStateManager.GetActiveGameState() is MapWorldGameState; }
    }

    protected void NextTurn(bool happened, string done, string notHappened, int maxTurns)
    {
        if (happened)
            Finish(done);
        else if (!DomainGameEntity.CurrentModel.Player.Survivors.Any(a => a.Status.IsAlive))
            Finish("The group was lost.");
        else if (turns++ == maxTurns)
            Finish(notHappened + " within " + maxTurns + " turns.");
        else if (!GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn())
            Console.WriteLine("The watch refused the turn at " + TimeManager.GameWorldTime.ToString("HH:mm"));
    }

    private void Finish(string message)
    {
        Console.WriteLine(message);
        Application.Quit();
        enabled = false;
    }
}
