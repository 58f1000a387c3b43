// What the jobs that play turns until a rule happens share: a turn is over once the watch has caught
// up and the map is back; then the job ends when its rule happened, the group was lost or its turns
// ran out, or the next turn ends on the watch; a dilemma on the way is answered with its first choice,
// a newcomer turned away and a diary that opens closed.
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;

public abstract class TurnPlayer : MonoBehaviour
{
    private int turns;
    private float dilemmaShown;
    private int entriesSeen;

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

    /// <summary>The diary's entries written since the last call.</summary>
    protected List<Assets.Scripts.WorldData.Player.Diary.Categories.Entry> NewEntries()
    {
        var entries = DomainGameEntity.CurrentModel.Player.Diary.Entries.Skip(entriesSeen).ToList();
        entriesSeen += entries.Count;
        return entries;
    }

    /// <summary>What holds play on the way is answered (PlayerSteps); true while something waits.</summary>
    protected bool AnsweringWhatWaits()
    {
        return PlayerSteps.AnsweringWhatWaits(ref dilemmaShown);
    }

    private void Finish(string message)
    {
        Console.WriteLine(message);
        Application.Quit();
        enabled = false;
    }
}
