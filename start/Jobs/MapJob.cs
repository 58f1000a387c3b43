// The town map after a new game: the legend shows an icon for each kind of building on the map; a
// click on an overlay tab switches the map's overlay and a click on the default tab switches back;
// Space opens the survivors' folder on the relationships and closes it again; the survivors' photos
// grey out while another building is selected; the zombies at and in the buildings show as the
// map's sprites, drawn again after a turn; the creature the Hunter dilemma lets go (its second
// choice) shows as a marker that follows it from field to field; and a newcomer let in gets a
// portrait.
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cinematics;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

public class MapJob : MonoBehaviour
{
    private static MapWorldControl Map => MapWorldControl.Instance;

    private static bool lost;

    private void Start()
    {
        StartCoroutine(Play());
    }

    /// <summary>The zombies the model holds at and in the buildings, and the sprites the map draws.</summary>
    private static string Zombies(out Vector3[] positions)
    {
        var sector = DomainGameEntity.CurrentModel.ActiveSector;
        var buildings = GameEntityManager.GetEntitiesOfType<LocationGameEntity>().Where(l => l.WorldData != null).Select(l => l.WorldData).ToList();
        ParticleSprites.SpriteData[] sprites = null;
        ((ParticleSprites)PlayerSteps.Field(Map, "zombieSprites")).GetSpriteData(ref sprites);
        positions = sprites.Select(s => s.Position).ToArray();
        return buildings.Sum(b => b.Borders.ZombiesAtBorders.Values.Sum()) + " walkers at the buildings and " + buildings.Sum(b => sector.Zombies.GetSleepers(b)) + " asleep inside in the model, "
            + sprites.Length + " sprites on the map (" + sprites.Count(s => s.Tag == "external") + " outside)";
    }

    /// <summary>
    /// The markers on the map, each with the roamer it follows, the place it marks and where it
    /// stands on the map's screen.
    /// </summary>
    private static string Roamers(out string marked)
    {
        var markers = Map.WorldMapObjectsAnchor.GetComponentsInChildren<MapRoamerWorldControl>();
        marked = string.Join(", ", markers.Select(m => ((Location)PlayerSteps.Field(m, "lastLocation")).NameAndCoord));
        return markers.Length + " marker(s) for " + DomainGameEntity.CurrentModel.ActiveSector.Roamers.ActiveRoamers.Count + " roamer(s): "
            + string.Join(", ", markers.Select(m => (Roamer)PlayerSteps.Field(m, "roamerWorldData")).Select(r => r.Category + " on the " + r.CurrentLocation.NameAndCoord + (r.IsVisible ? " (seen)" : " (unseen)")))
            + "; marking " + marked + " at " + string.Join(", ", markers.Select(m => m.transform.position.ToString("F3")));
    }

    /// <summary>
    /// The turn ended as PlayerSteps.EndTurn ends it, the dilemma on the way answered with its
    /// choice at the position given, and the newcomer at the door let in once their photo shows.
    /// </summary>
    private static IEnumerator EndTurn(int choice = 0, Action<PhotoWorldControl> newcomer = null)
    {
        yield return PlayerSteps.EndTurn(() =>
        {
            if (choice > 0 && DilemmaManager.IsDilemmaResolving)
            {
                var chosen = DilemmaJob.Choose(choice);
                if (chosen != null)
                {
                    Console.WriteLine("Dilemma: chose " + chosen);
                    choice = 0;
                }
                return true;
            }
            if (newcomer != null && GameStateManager.IsGameStateActive<NewArrivalWorldGameState>() && !TransitionManager.AreTransitionsRunning)
            {
                var photo = (PhotoWorldControl)PlayerSteps.Field(NewArrivalDirector.Instance, "arrivingSurvivorPhoto");
                newcomer(photo);
                if (NewArrivalJob.Answer(true))
                    newcomer = null;
                return true;
            }
            return false;
        });
        if (!DomainGameEntity.CurrentModel.Player.Survivors.Any(a => a.Status.IsAlive))
        {
            Console.WriteLine("The group was lost.");
            Application.Quit();
            lost = true;
            yield break;
        }
        // The markers glide to their roamers' new places.
        yield return new WaitForSeconds(1f);
    }

    private IEnumerator Play()
    {
        Console.WriteLine("Custom-content error panel shown: " + ((GameObject)PlayerSteps.Field(MainMenuManager.Instance, "customErrorCanvas")).activeSelf);

        var legend = Map.GetComponentInChildren<LegendUserInterfaceObject>();
        var kinds = DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children.OfType<Location>().Select(l => l.PhotoFlag.ToString()).Distinct().OrderBy(k => k);
        var icons = legend.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).OrderBy(k => k);
        Console.WriteLine("Legend: " + string.Join(", ", icons) + "; the map's kinds of place: " + string.Join(", ", kinds));

        var elements = SurvivorManagerUserInterfaceObject.CurrentSurvivorUIElements;
        var home = MapGameEntity.WorldDataToEntity(elements[0].Photo.Entity.WorldData.Place.CurrentLocation);
        PlayerSteps.Click(home.UserInterface);
        var tabs = Map.GetComponentsInChildren<MapOverlayTabWorldControl>();
        foreach (var mode in new[] { MapWorldControl.MapOverlayModes.LocationInfo, MapWorldControl.MapOverlayModes.Default })
        {
            PlayerSteps.Click(tabs.First(t => (MapWorldControl.MapOverlayModes)PlayerSteps.Field(t, "overlayMode") == mode));
            Console.WriteLine("Overlay tab " + mode + " clicked: overlay " + MapWorldControl.MapOverlayMode + ", the " + home.WorldData.Name + "'s summary shown " + ((Component)PlayerSteps.Field(home.UserInterface, "summaryOverlayCanvasGroup")).gameObject.activeSelf
                + "; tabs " + string.Join(", ", tabs.Select(t => PlayerSteps.Field(t, "overlayMode") + " " + ((CanvasGroup)PlayerSteps.Field(t, "modeSymbol")).alpha)));
        }

        var folder = FindObjectOfType<AgentFolderWorldControl>();
        foreach (var press in new[] { "opened", "closed" })
        {
            yield return PlayerSteps.Press(KeyCode.Space);
            Console.WriteLine("Space: folder " + press + ", " + folder.FolderPosition + " '" + ((TMPro.TextMeshProUGUI)PlayerSteps.Field(folder, "folderTitleText")).text + "' at " + folder.transform.localPosition);
        }

        // The survivors' photos grey out while another building is selected.
        var away = GameEntityManager.GetEntitiesOfType<LocationGameEntity>().First(l => l.WorldData != null && l != home && !l.IsInaccessible);
        foreach (var selected in new[] { away, home })
        {
            PlayerSteps.Click(selected.UserInterface);
            Console.WriteLine("Survivors' photos with the " + (selected == home ? "survivors' " : "other ") + selected.WorldData.Name + " selected: "
                + string.Join(", ", elements.Where(e => e.Photo.Entity.WorldData != null).Select(e => e.Photo.Entity.WorldData.Identity.FirstName + " " + (e.Photo.PhotoColour == Color.white ? "in colour" : "grey"))));
        }

        Console.WriteLine("Zombies: " + Zombies(out var before));
        NewArrivalJob.Queue(BaseEventTemplate.Labels.HUNTER);
        yield return EndTurn(1);
        if (lost)
            yield break;
        Console.WriteLine("Zombies after a turn: " + Zombies(out var after) + "; sprites changed " + !before.SequenceEqual(after));
        Console.WriteLine("Roamers: " + Roamers(out var marked));
        // Half the time the creature heads for the first field by people, which can be the one it
        // stands on, so the job gives it a day to move on.
        for (var turn = 0; turn < 24; turn++)
        {
            yield return EndTurn();
            if (lost)
                yield break;
            var shown = Roamers(out var now);
            if (now != marked)
            {
                Console.WriteLine("Roamer moved: " + shown);
                break;
            }
        }

        foreach (var survivor in DomainGameEntity.CurrentModel.Player.Survivors.Skip(4).ToList())
            survivor.Status.Kill(Obituary.Flags.DEBUG);
        NewArrivalJob.Queue(BaseEventTemplate.Labels.NEW_ARRIVAL);
        string portrait = null;
        yield return EndTurn(0, photo => portrait = photo.Entity.WorldData?.Identity.FullName + "'s photo shows " + (((Texture2D)PlayerSteps.Field(photo, "photoImage"))?.name ?? "no portrait"));
        if (lost)
            yield break;
        var newcomer = NewArrivalDirector.LastArrivingAgent;
        // The click runs the rest of the hour, whose fights can kill a newcomer just let in; the
        // arrival's diary entry tells what the answer did.
        var arrival = DomainGameEntity.CurrentModel.Player.Diary.Entries.OfType<PostEventEntry>().LastOrDefault(e => e.AssociatedEvent is NewArrival a && a.ArrivingAgent == newcomer);
        Console.WriteLine("Newcomer: " + (portrait ?? "none came") + "; diary: " + arrival?.Text.Replace("\n", " ").Trim() + "; " + (newcomer?.Status.IsDead == true ? "died in the hour, " + newcomer.Status.Obituary.Flag : "alive")
            + "; in the group: " + string.Join(", ", DomainGameEntity.CurrentModel.Player.Survivors.Select(a => a.Identity.FullName)));
        Application.Quit();
    }
}
