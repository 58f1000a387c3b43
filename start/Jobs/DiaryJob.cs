// The diary in play: opens the diary with the map's key once the tutorial's messages are away,
// prints the entries on the spread it lies open at, turns a page forward and back with the
// diary's keys (where it has a further spread) and closes it with the diary state's key.
using System;
using System.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;

public class DiaryJob : MonoBehaviour
{
    private enum Steps { Start, Opening, Forward, Back, Closing }

    private Steps step;
    private int quietFrames, waitFrames;

    private static DiaryWorldControl Diary => UserInterfaceManager.Controller<DiaryWorldControl>.Instance;

    private static bool Settled => !TransitionManager.AreTransitionsRunning && !Diary.IsBusy && !WorldCamera.PostProcess.IsCrossFading;

    /// <summary>The entries laid out on the spread the diary lies open at, left page first.</summary>
    private static string Spread()
    {
        var pages = new[] { "leftCurrentPage", "rightCurrentPage" };
        var entries = GameEntityManager.GetEntitiesOfType<DiaryEntryGameEntity>()
            .Where(e => e.gameObject.activeSelf && e.transform.parent != null && pages.Contains(e.transform.parent.name))
            .OrderBy(e => Array.IndexOf(pages, e.transform.parent.name))
            .Select(e => e.EntryData.FormattedText.Replace("\n", " ").Trim())
            .Where(text => text.Length > 0);
        return "the spread shows: " + string.Join(" | ", entries);
    }

    /// <summary>Presses the key, then waits for the frame after the one it is down in.</summary>
    private void Press(KeyCode key, Steps next)
    {
        EngineHost.Press(key);
        waitFrames = 2;
        step = next;
    }

    private void Update()
    {
        var state = GameStateManager.GetActiveGameState();
        if (waitFrames-- > 0)
            return;
        switch (step)
        {
            case Steps.Start:
                // The tutorial's messages on the way are clicked away first; then the map's key
                // for the diary.
                if (JobSteps.TutorialMessagesDismissed(ref quietFrames) && Settled)
                    Press(KeyCode.W, Steps.Opening);
                break;
            case Steps.Opening:
                if (state is DiaryWorldGameState && !Diary.IsDiaryInHole && Settled)
                {
                    Console.WriteLine("Diary open (" + state + ") with " + Diary.CurrentLayoutData.Pages.Count + " page(s); " + Spread());
                    // The diary's keys for the next and the previous spread (the basic inputs
                    // Right and Left).
                    Press(KeyCode.D, Steps.Forward);
                }
                break;
            case Steps.Forward:
                if (Settled)
                {
                    Console.WriteLine("Page forward: " + Spread());
                    Press(KeyCode.A, Steps.Back);
                }
                break;
            case Steps.Back:
                if (Settled)
                {
                    Console.WriteLine("Page back: " + Spread());
                    // The diary state's key for closing.
                    Press(KeyCode.S, Steps.Closing);
                }
                break;
            case Steps.Closing:
                if (state is MapWorldGameState && Diary.IsDiaryInHole && Settled)
                {
                    Console.WriteLine("Diary closed (" + state + ").");
                    Application.Quit();
                }
                break;
        }
    }
}
