// The shelf in play: turns from the map to the shelf with the map's key, lists the items the game
// put there (found or still to find), looks at a found one (the pointer over it shows what it is),
// opens the calendar with the shelf's key, moves it a month on, and goes back to the map; there the
// survivors' building's supplies are opened in the item detail state and an item in them looked at.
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

        // The survivors' building clicked, then the map's key for its supplies: the item page (the
        // item detail state), where the pointer moves down the list until it rests on an item,
        // whose details show; then the page's key for going back.
        PlayerSteps.Click(MapGameEntity.WorldDataToEntity(DomainGameEntity.CurrentModel.Player.Survivors.First().Place.CurrentLocation).UserInterface);
        yield return PlayerSteps.Press(KeyCode.D);
        yield return PlayerSteps.Until<ItemDetailWorldGameState>();
        var supplies = UserInterfaceManager.Controller<LocationItemsWorldControl>.Instance;
        var list = (TMPro.TextMeshProUGUI)PlayerSteps.Field(supplies, "itemsText");
        Console.WriteLine("Item page open (" + GameStateManager.GetActiveGameState() + "): " + list.text.Replace("\n", " | "));
        var corners = new Vector3[4];
        list.rectTransform.GetWorldCorners(corners);
        var pointer = Enumerable.Range(0, 2000).Select(i => (Vector2)supplies.RenderCamera.WorldToScreenPoint(Vector3.Lerp(Vector3.Lerp(corners[1], corners[0], i / 40 / 50f), Vector3.Lerp(corners[2], corners[3], i / 40 / 50f), i % 40 / 40f)))
            .First(point => TMPro.TMP_TextUtilities.FindIntersectingLink(list, point, supplies.RenderCamera) >= 0);
        list.GetComponent<UnityUIMouseInputHandler>().OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(null) { position = pointer, pointerEnter = list.gameObject });
        yield return null;
        Console.WriteLine("Looking at an item: " + PlayerSteps.Text(ItemDetailsTooltip.Instance, "orderTitle") + ", weight " + PlayerSteps.Text(ItemDetailsTooltip.Instance, "weightText"));
        yield return PlayerSteps.Press(KeyCode.Escape);
        yield return PlayerSteps.Until<MapWorldGameState>();
        Console.WriteLine("Back on the map (" + GameStateManager.GetActiveGameState() + ").");
        Application.Quit();
    }
}
