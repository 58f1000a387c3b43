// A breach or defence replayed on the map: turns end one after another (a dilemma on the way is
// answered with its first option, a newcomer turned away, a diary that opens closed) until the
// watch reaches the time of a zombie attack on the survivors' building or a mission's breach; its
// cinematic plays in the cinematic state over the map with the watch paused, and once it is over
// play returns to the map and the turn ends. At most two days of turns, as attacks come in some hours only.
using System;
using System.Linq;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cinematics;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Entities;

public class CinematicJob : MonoBehaviour
{
    private const int MaxTurns = 48;

    private int turns;
    private GameState before;
    private CinematicBase playing;
    private float dilemmaShown;

    /// <summary>
    /// Answers what holds the turn on the way: a dilemma's first option, a newcomer turned away.
    /// </summary>
    public static void AnswerEvents()
    {
        DilemmaJob.Choose(0);
        NewArrivalJob.Answer(false);
    }

    private void Update()
    {
        var cinematic = CinematicDirector.Instance.GetComponentsInChildren<CinematicBase>().FirstOrDefault(c => c.CinematicSource is CinematicDirector.EntryCinematic);
        if (playing == null && cinematic != null)
        {
            playing = cinematic;
            var entry = ((CinematicDirector.EntryCinematic)cinematic.CinematicSource).Entry;
            Console.WriteLine(cinematic.CinematicType + " cinematic of the " + entry.GetType().Name + " of " + entry.Timestamp.ToString("HH:mm") + " plays in " + GameStateManager.GetActiveGameState() + " over " + before
                + " (watch " + WatchGameEntity.TimeAccelerationState + " at " + WatchGameEntity.CurrentTime.ToString("HH:mm") + ")");
        }
        else if (playing != null && !playing.gameObject.activeSelf && !GameStateManager.IsGameStateActive<CinematicGameState>())
        {
            Console.WriteLine("Cinematic over: " + GameStateManager.GetActiveGameState() + " (watch " + WatchGameEntity.TimeAccelerationState + ")");
            playing = null;
            turns = MaxTurns;
        }
        if (playing != null || PlayerSteps.AnsweringWhatWaits(ref dilemmaShown) || !NewArrivalJob.IsTurnOver())
            return;
        before = GameStateManager.GetActiveGameState();
        if (turns > 0)
            Console.WriteLine("Turn ended: " + NewArrivalJob.Report());
        if (turns++ >= MaxTurns)
        {
            Application.Quit();
            enabled = false;
        }
        else if (!GameEntityManager.Controller<WatchGameEntity>.Instance.EndTurn())
            Console.WriteLine("The watch refused the turn at " + TimeManager.GameWorldTime.ToString("HH:mm"));
    }
}
