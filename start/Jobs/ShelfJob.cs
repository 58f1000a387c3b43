// The shelf in play: turns from the map to the shelf with the map's key, lists the items the game
// put there (found or still to find), looks at a found one (the pointer over it shows what it is),
// opens the calendar with the shelf's key, moves it a month on and back to the map.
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
using ZafehouseDiaries.Unity.UserInterface;

public class ShelfJob : MonoBehaviour
{
    private enum Steps { Start, Opening, Calendar, NextMonth, Closing, Leaving }

    private Steps step;
    private int quietFrames;
    private string month;

    private void Update()
    {
        var state = GameStateManager.GetActiveGameState();
        var settled = !TransitionManager.AreTransitionsRunning && !WorldCamera.PostProcess.IsCrossFading && !UserInterfaceManager.IsKeyOverrideProcessingDelayed;
        switch (step)
        {
            case Steps.Start:
                // The tutorial's messages on the way are clicked away first.
                if (JobSteps.TutorialMessagesDismissed(ref quietFrames) && settled)
                {
                    // The map's key for the shelf.
                    EngineHost.Press(KeyCode.A);
                    step = Steps.Opening;
                }
                break;
            case Steps.Opening:
                if (state is ShelfWorldGameState && settled)
                {
                    var items = GameEntityManager.GetEntitiesOfType<ShelfItemGameEntity>().Where(e => e.ShelfItem != null).ToList();
                    Console.WriteLine("Shelf open (" + state + "): " + string.Join(", ", items.Select(e => e.ShelfItem.Flag + (e.gameObject.activeSelf ? " (found)" : " (to find)"))));
                    var found = items.First(e => e.gameObject.activeSelf);
                    found.UserInterface.ProcessOnMouseEnter();
                    Console.WriteLine("Looking at " + found.ShelfItem.Flag + ": " + JobSteps.Text(GenericTooltip.Instance, "tooltipTitle") + " - " + JobSteps.Text(GenericTooltip.Instance, "tooltipText"));
                    found.UserInterface.ProcessOnMouseExit();
                    // The shelf's key for the calendar.
                    EngineHost.Press(KeyCode.A);
                    step = Steps.Calendar;
                }
                break;
            case Steps.Calendar:
                month = Month();
                if (month != null)
                {
                    Console.WriteLine("Calendar open on " + month);
                    // The calendar's key for the next month.
                    EngineHost.Press(KeyCode.D);
                    step = Steps.NextMonth;
                }
                break;
            case Steps.NextMonth:
                if (Month() != month)
                {
                    Console.WriteLine("Calendar moved a month on, to " + Month());
                    // The same key closes the calendar and then leaves the shelf.
                    EngineHost.Press(KeyCode.S);
                    step = Steps.Closing;
                }
                break;
            case Steps.Closing:
                if (Month() == null)
                {
                    EngineHost.Press(KeyCode.S);
                    step = Steps.Leaving;
                }
                break;
            case Steps.Leaving:
                if (state is MapWorldGameState && settled)
                {
                    Console.WriteLine("Back on the map (" + state + ").");
                    Application.Quit();
                }
                break;
        }
    }

    /// <summary>The month on the sheet in the middle of the calendar's overlay; null while it is put away.</summary>
    private static string Month()
    {
        var middle = UserInterfaceManager.Controller<CalendarWorldControl>.Instance.GetComponentsInChildren<CalendarPageUserInterfaceObject>()
            .FirstOrDefault(s => s.GetComponent<RectTransform>().anchoredPosition.x == 0f);
        return middle == null ? null : JobSteps.Text(middle, "calendarMonth");
    }
}
