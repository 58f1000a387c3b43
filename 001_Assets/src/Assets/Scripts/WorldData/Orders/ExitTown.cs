/*
 * Provides the order that wins the game by leaving town. It is available only at the exit location
 * stored in the town's global flags, and only once the scenario's win condition says the game can
 * end. Executing it clears the active player's SurvivorsInTown flag. Reporting adds a win entry to
 * the diary, using the scenario's win text and the current game-world time. GetTooltip builds help
 * text for each scenario, re-checking availability and, for the flare scenario, listing the
 * requirements that are still unmet.
 */
using System;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Orders
{
    public class ExitTown : Order
    {
        public ExitTown(OrderTemplate template, Location loc) : base(template, loc) { }

        public override bool IsAvailable()
        {
            
            // The exit location is read from a global flag, so any other location fails here
            // before the win condition is consulted.
            if (Location.Town.Globals.GetFlag<Location>(GlobalData.CoreFlags.EXIT_LOCATION).Association != Location)
                return false;
            
            // The scenario template's win condition for this town decides the rest of
            // availability.
            if (!Location.Town.Scenario.GetTemplate().WinCondition.CanEndGame(Location.Town, false))
                return false;
            
            return true;
        }

        public override void Execute()
        {
            // Clearing this flag is the only effect of executing the order.
            Location.Town.Players.ActivePlayer.SurvivorsInTown = false;
        }

        public override void Report()
        {
            var winText = Location.Town.Scenario.GetTemplate().GetWinText(Location.Town);
            // The win text is turned into a string and stamped with the current game-world time
            // before it is registered.
            var entry = new WinEntry(Location, winText.ToString(), TimeManager.GameWorldTime);
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
        }
        

        public string GetTooltip()
        {
            switch (Location.Town.Scenario.GetTemplate().Label)
            {
                case ScenarioTemplate.Labels.SAFE_AS_HOUSES:
                {
                    if (!IsAvailable())
                    {
                        var t = new StringBuilder();
                        // This repeats the exit-location check from IsAvailable and returns only
                        // this message, so the other requirements are not listed for a wrong
                        // location.
                        if (Location.Town.Globals.GetFlag<Location>(GlobalData.CoreFlags.EXIT_LOCATION).Association != Location)
                        {
                            t.AppendLine("Cannot fire the flare from this location");
                            return t.ToString();
                        }

                        // After this heading, each failed check below adds its own line, so
                        // several reasons can appear together.
                        t.AppendLine("Can't call for help yet. ");
                        if (Location.Summary.GetSecurityLevel() < Entrance.Statuses.FORTIFIED)
                            t.AppendLine("Location must be fully fortified. ");
                        // A single living agent at any other location is enough to add this
                        // requirement.
                        if (Location.Town.Agents.AgentsHere.Living().Any(a => a.Place.CurrentLocation != Location))
                            t.AppendLine("All survivors must be at this location. ");
                        if (!Location.Town.Players.ActivePlayer.Shelf.DiscoveredShelfItems.Any(i => i.Flag == ShelfData.ShelfItemFlags.FLARE))
                            t.AppendLine("Flare has not been discovered. ");
                        return t.ToString();
                    }

                    // Once survivors are assigned, the text names them instead of offering to
                    // assign everyone.
                    if (Assigned.Any())
                        return $"{Assigned.FirstNames(true)} will fire a flare and call for help. " +
                               "Click order again to unassign survivors. ";
                    return "Survivors can fire a flare and call for help. " +
                           "Click to assign all survivors in this location. ";
                }
                case ScenarioTemplate.Labels.ROADKILL:
                {
                    if (!IsAvailable())
                    {
                        return "Can't call leave town yet. Make sure the vehicle is repaired and you have a road map. ";
                    }

                    if (Assigned.Any())
                        return $"{Assigned.FirstNames(true)} will start the vehicle and leave town. " +
                               "Anyone not assigned will be left behind. ";
                    return "Survivors can start the vehicle and leave town. " +
                           "Click to assign all survivors in this location. ";
                }
                // These scenario labels have no tooltip text and throw here, and any unlisted
                // label throws ArgumentOutOfRangeException.
                case ScenarioTemplate.Labels.DEADLINE:
                case ScenarioTemplate.Labels.NO_SURVIVORS:
                case ScenarioTemplate.Labels.AMBUSH:
                case ScenarioTemplate.Labels.KILL_SWITCH:
                case ScenarioTemplate.Labels.NIGHT_LIFE:
                    throw new Exception("Couldn't find tooltip text");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
