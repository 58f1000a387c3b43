// The survivors' building on its location map: a click selects it on the town map, a second
// click opens its floor plan (its rooms and the survivors' tokens); a click on one of its rooms
// opens the defence plan, where a survivor's token dropped on a room becomes their place in the
// defence; Escape closes the plan, then the location map, back to the town map.
using System;
using System.Collections;
using System.Linq;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;

public class LocationMapJob : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(Play());
    }

    /// <summary>Where the camera is and how much of the map it takes in.</summary>
    private static Vector4 View(Camera camera)
    {
        var position = camera.transform.position;
        return new Vector4(position.x, position.y, position.z, camera.orthographicSize);
    }

    private IEnumerator Play()
    {
        var elements = SurvivorManagerUserInterfaceObject.CurrentSurvivorUIElements;
        var home = MapGameEntity.WorldDataToEntity(elements[0].Photo.Entity.WorldData.Place.CurrentLocation);
        var camera = MapCamera.Instance.GetComponent<Camera>();
        var townView = View(camera);

        PlayerSteps.Click(home.UserInterface);
        Console.WriteLine("Selected: the " + MapWorldControl.SelectedLocation?.Entity.WorldData.Name + "; " + GameStateManager.GetActiveGameState());
        PlayerSteps.Click(home.UserInterface);
        yield return PlayerSteps.Until<LocationMapWorldGameState>();
        var rooms = home.Partitions.Where(p => p.WorldData.IsRoom && !p.WorldData.IsOutdoor).ToList();
        Console.WriteLine("Location map: " + GameStateManager.GetActiveGameState() + " on the " + home.WorldData.Name + " (" + home.UserInterface.CurrentVisibilityState
            + ", map camera on it: " + (View(camera) != townView) + "); rooms " + string.Join(", ", rooms.Select(p => p.WorldData.Template.Name + (p.UserInterface.GetComponent<CanvasGroup>().alpha > 0f ? "" : " (hidden)")))
            + "; tokens " + string.Join(", ", elements.Where(e => ReferenceEquals(e.MapToken.CurrentTokenHolder, home.UserInterface)).Select(e => e.Photo.Entity.WorldData.Identity.FirstName)));

        PlayerSteps.Click(rooms[0].UserInterface);
        yield return PlayerSteps.Until<DefensePlanWorldGameState>();
        Console.WriteLine("Defence plan: " + GameStateManager.GetActiveGameState() + " over " + GameStateManager.GetGameState<LocationMapWorldGameState>());
        var survivor = elements[0].Photo.Entity.WorldData;
        var room = rooms.Last();
        Console.WriteLine("Token on the " + room.WorldData.Template.Name + ": " + PlayerSteps.DropToken(elements[0].MapToken, room.UserInterface)
            + "; " + survivor.Identity.FirstName + " defends the " + home.WorldData.Combat.ZombieDefensePlan.GetAgentStartRoom(survivor)?.Template.Name);

        PlayerSteps.PressKey(KeyCode.Escape);
        yield return PlayerSteps.Until<LocationMapWorldGameState>();
        Console.WriteLine("Defence plan closed: " + GameStateManager.GetActiveGameState());
        PlayerSteps.PressKey(KeyCode.Escape);
        yield return PlayerSteps.Until<MapWorldGameState>();
        Console.WriteLine("Location map closed: " + GameStateManager.GetActiveGameState() + " (" + home.UserInterface.CurrentVisibilityState + ", map camera back: " + (View(camera) == townView) + ")");
        Application.Quit();
    }
}
