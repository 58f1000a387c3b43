// The shelf in play: turns from the map to the shelf with the map's key, lists the items the game
// put there (found or still to find), looks at a found one (the pointer over it shows what it is),
// opens the calendar with the shelf's key, moves it a month on, and goes back to the map.
using System;
using System.Collections;
using System.Linq;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

public class ShelfJob : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(Play());
    }

    /// <summary>The month on the sheet in the middle of the calendar's overlay; null while it is put away.</summary>
    private static string Month()
    {
        var middle = UserInterfaceManager.Controller<CalendarWorldControl>.Instance.GetComponentsInChildren<CalendarPageUserInterfaceObject>()
            .FirstOrDefault(s => s.GetComponent<RectTransform>().anchoredPosition.x == 0f);
        return middle == null ? null : PlayerSteps.Text(middle, "calendarMonth");
    }

    private IEnumerator Play()
    {
        yield return PlayerSteps.TutorialMessagesDismissed();
        // The map's key for the shelf.
        yield return PlayerSteps.Press(KeyCode.A);
        yield return PlayerSteps.Until<ShelfWorldGameState>();
        var items = GameEntityManager.GetEntitiesOfType<ShelfItemGameEntity>().Where(e => e.ShelfItem != null).ToList();
        Console.WriteLine("Shelf open (" + GameStateManager.GetActiveGameState() + "): " + string.Join(", ", items.Select(e => e.ShelfItem.Flag + (e.gameObject.activeSelf ? " (found)" : " (to find)"))));
        var found = items.First(e => e.gameObject.activeSelf);
        found.UserInterface.ProcessOnMouseEnter();
        Console.WriteLine("Looking at " + found.ShelfItem.Flag + ": " + PlayerSteps.Text(GenericTooltip.Instance, "tooltipTitle") + " - " + PlayerSteps.Text(GenericTooltip.Instance, "tooltipText"));
        found.UserInterface.ProcessOnMouseExit();

        // The shelf's key for the calendar, the calendar's for the next month; the same key
        // closes the calendar, then leaves the shelf.
        yield return PlayerSteps.Press(KeyCode.A);
        Console.WriteLine("Calendar open on " + Month());
        yield return PlayerSteps.Press(KeyCode.D);
        Console.WriteLine("Calendar moved a month on, to " + Month());
        yield return PlayerSteps.Press(KeyCode.S);
        Console.WriteLine("Calendar put away: " + (Month() == null));
        yield return PlayerSteps.Press(KeyCode.S);
        yield return PlayerSteps.Until<MapWorldGameState>();
        Console.WriteLine("Back on the map (" + GameStateManager.GetActiveGameState() + ").");
        Application.Quit();
    }
}
