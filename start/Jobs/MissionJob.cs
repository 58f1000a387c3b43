// Missions from the player's path: two survivors' tokens dropped on the nearest building nobody
// holds make a mission and its popup; the popup's Configure opens the planner, whose mission
// type buttons switch it to a breach and back to an investigation, and Done closes it; the
// clipboard shows the mission's tab; a third survivor dropped on the group's own building makes
// none. Turns on the watch: the pair travels, investigates the building, comes home and the diary
// has their report.
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

/// <summary>
/// Drives the whole run from one coroutine; each step acts as the player would, then prints what
/// the model and the interface show in response.
/// </summary>
public class MissionJob : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(Play());
    }

    /// <summary>
    /// A null mission prints as "none", so drops that make no mission, such as the third survivor's
    /// at home, still give a readable line.
    /// </summary>
    private static string Describe(Mission mission)
    {
        return mission == null ? "none" : mission.GetType().Name + " of the " + mission.Destination.Name + " by " + mission.Assigned.FirstNames(false) + " (" + mission.Status + ")";
    }

    /// <summary>
    /// Home and the destination are checked before the category, so those two always print by role;
    /// any other building prints as its lowercased category.
    /// </summary>
    private static string Place(Location location, Location home, Location target)
    {
        return location == home ? "home" : location == target ? "the destination" : "the " + location.Category.ToString().ToLowerInvariant();
    }

    private IEnumerator Play()
    {
        var elements = SurvivorManagerUserInterfaceObject.CurrentSurvivorUIElements;
        // Needs at least three survivor elements; the first survivor's building counts as the
        // group's home.
        var (first, second, third) = (elements[0].Photo.Entity.WorldData, elements[1].Photo.Entity.WorldData, elements[2].Photo.Entity.WorldData);
        var home = first.Place.CurrentLocation;
        // Skips home, occupied buildings and inaccessible ones, then takes the nearest by
        // straight-line map distance. For example, candidates 3 and 5 units away give the one at
        // 3. First throws if nothing qualifies.
        var target = DomainGameEntity.CurrentModel.ActiveSector.TownMap.AllBuildings
            .Where(b => b != home && b.Agents.AgentsHere.Count == 0 && !MapGameEntity.WorldDataToEntity(b).IsInaccessible)
            .OrderBy(b => Vector2.Distance(new Vector2(b.Spatial.X, b.Spatial.Y), new Vector2(home.Spatial.X, home.Spatial.Y)))
            .First();
        var targetUi = MapGameEntity.WorldDataToEntity(target).UserInterface;
        PlayerSteps.DropToken(elements[0].MapToken, targetUi);
        PlayerSteps.DropToken(elements[1].MapToken, targetUi);
        Mission mission;
        // The mission is looked up through the first survivor alone, since both tokens went to the
        // same building.
        SurvivorManagerGameEntity.Orders.TryGetMissionForAgent(first, out mission);
        Console.WriteLine("Tokens dropped: " + Describe(mission) + "; popup shows " + MissionSelectTooltip.SelectedMissions.Count);

        PlayerSteps.ClickButton(MissionSelectTooltip.Instance, "configureButton");
        // Waits for the planner's game state before reading its selected mission.
        yield return PlayerSteps.Until<MissionPlanningWorldGameState>();
        Console.WriteLine("Planner open: " + GameStateManager.GetActiveGameState() + " on " + Describe(MissionPlanningWorldControl.SelectedMission));
        var types = MonoBehaviourBase.FindComponentsInRootOfType<MissionTypeItemWorldControl>();
        // Investigate comes last, so the mission left for the turns is an investigation, which the
        // loop below waits on.
        foreach (var type in new[] { MissionTypeItemWorldControl.MissionTypes.Breach, MissionTypeItemWorldControl.MissionTypes.Investigate })
        {
            // Each button is matched through its private type field; First throws if no button has
            // that type.
            PlayerSteps.Click(types.First(t => (MissionTypeItemWorldControl.MissionTypes)PlayerSteps.Field(t, "missionItemType") == type));
            Console.WriteLine("Planner on " + type + ": " + Describe(MissionPlanningWorldControl.SelectedMission));
        }
        PlayerSteps.ClickButton(MissionPlanningWorldControl.Instance, "doneButton");
        yield return PlayerSteps.Until<MapWorldGameState>();
        // Looked up again after Done, so the line shows the mission the planner left behind.
        SurvivorManagerGameEntity.Orders.TryGetMissionForAgent(first, out mission);
        Console.WriteLine("Planner closed: " + GameStateManager.GetActiveGameState() + "; " + Describe(mission));
        // Only active tabs count.
        Console.WriteLine("Mission tabs: " + string.Join(", ", MonoBehaviourBase.FindComponentsInRootOfType<MissionTabWorldControl>().Where(t => t.gameObject.activeSelf).Select(t => Describe(t.LinkedMission))));

        PlayerSteps.DropToken(elements[2].MapToken, MapGameEntity.WorldDataToEntity(home).UserInterface);
        Mission stay;
        SurvivorManagerGameEntity.Orders.TryGetMissionForAgent(third, out stay);
        Console.WriteLine("Dropped at home: " + third.Identity.FirstName + "'s mission " + Describe(stay));

        // The watch ends turns until the pair has looked the building over.
        for (var turn = 1; turn <= 6 && target.VisitState != Location.VisitStates.INVESTIGATED; turn++)
        {
            yield return PlayerSteps.EndTurn();
            Console.WriteLine("Turn " + turn + ": " + first.Identity.FirstName + " at " + Place(first.Place.CurrentLocation, home, target) + ", " + second.Identity.FirstName + " at "
                + Place(second.Place.CurrentLocation, home, target) + "; the " + target.Name + " " + target.VisitState);
        }
        // Prints an empty text if no investigation entry was written.
        Console.WriteLine("Diary: " + DomainGameEntity.CurrentModel.Player.Diary.Entries.OfType<InvestigateEntry>().LastOrDefault()?.Text.Replace("\n", " "));
        Application.Quit();
    }
}
