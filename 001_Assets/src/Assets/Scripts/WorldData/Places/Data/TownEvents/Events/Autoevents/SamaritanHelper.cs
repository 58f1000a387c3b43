/*
 * Runs a silent event in which an unseen helper aids the location. At outcome time it picks at
 * random among the help that currently applies: repair broken power nodes in the location's
 * radius, fortify weak outer entrances when no one is on the barricade order, or otherwise leave
 * bandages. Each option changes the world, adds its own cinematic effect and returns text voiced
 * by the first living agent here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using static Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.BaseEventTemplate;
using Assets.Scripts.WorldData.Orders;
using System.Text;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    public class SamaritanHelper : SilentEvent
    {
        public SamaritanHelper(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
            ComplexOutcomes.Add(new ComplexOutcome(DoHelp));
        }

        private string DoHelp()
        {
            PrepareCinematic();
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.GENERIC_EVENT_STING);
            // HelpOptions always holds at least DoBandages, so Random has a choice and the chosen
            // delegate is invoked at once.
            return HelpOptions().Random()();
        }

        private List<Func<string>> HelpOptions()
        {
            var result = new List<Func<string>>();
            // Eligible when any location in the radius is an action node of the town power grid
            // and its power is broken.
            if (Location.Borders.RadiusLocations.Where(b => Town.TownMap.PowerGrid.ActionNodes.Contains(b) && b.Power.IsBroken).Any())
                result.Add(FixPower);
            // Needs an outer entrance below half its fortify strength; First throws if the
            // location has no BARRICADE order, but it only runs when such an entrance exists.
            if (Location.EntranceInfo.OuterEntrances.ToList().Where(e => e.StrengthPercentOfFortify < 0.5f).Any())
                if (!Location.Orders.AllOrders.First(o => o.Template.Flag == OrderTemplate.Flags.BARRICADE).Assigned.Any())
                    result.Add(RepairBarricades);
            if (!result.Any())
                result.Add(DoBandages);
            return result;
        }

        private string FixPower()
        {
            // First throws unless a living agent is here; all three options rely on this.
            var helper = Location.Agents.AgentsHere.Living().First();
            var sb = new StringBuilder();
            // Uses the same filter as HelpOptions and is captured before repairing, so the count
            // picks the message: one node gives the singular text, two or more the plural.
            var brokenPowerNodesNearby = Location.Borders.RadiusLocations.Where(b => Town.TownMap.PowerGrid.ActionNodes.Contains(b) && b.Power.IsBroken).ToList();
            if (brokenPowerNodesNearby.Count() == 1)
                sb.AppendLine(helper.Identity.FirstName + " says a broken power circuit nearby has been repaired. Someone must be trying to help. ");
            else
                sb.AppendLine(helper.Identity.FirstName + " says all broken power circuits nearby have been repaired. Someone must be trying to help. ");
            foreach (var loc in brokenPowerNodesNearby)
                loc.Power.Repair(true);
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.POWER_ON);
            return sb.ToString();
        }

        private string RepairBarricades()
        {
            // Example: with five weak entrances only three, picked by shuffle, become FORTIFIED,
            // yet the wording counts all five weak ones.
            var fortunateEntrances = Location.EntranceInfo.OuterEntrances.ToList().Where(e => e.StrengthPercentOfFortify < 0.5f).ToList();
            var helper = Location.Agents.AgentsHere.Living().First();
            var sb = new StringBuilder();
            foreach (var ext in fortunateEntrances.Shuffle().Take(3))
                ext.SetToStrength(Entrance.Statuses.FORTIFIED);
            if (fortunateEntrances.Count() > 1)
                sb.AppendLine(helper.Identity.FirstName + " says some entrances have been fortified from the outside. Someone must be trying to help. ");
            else
                sb.AppendLine(helper.Identity.FirstName + " says an entrance has been fortified from the outside. Someone must be trying to help. ");
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.BACKGROUND_BARRICADING);
            return sb.ToString();
        }

        private string DoBandages()
        {
            // Leaves a random quantity, from Rng.Range(3, 7), of the first BANDAGING template
            // visible here; First throws if no template has that property.
            ArtifactData.CreateAndAddNewArtifact(Location.Town.Scenario.Data.ArtifactTemplates.GetTemplatesWithProperty(ComponentTemplate.Flags.BANDAGING).First(), Dalrolin.Core.Rng.Range(3, 7), Location, ConcealmentState.Flags.VISIBLE);
            var helper = Location.Agents.AgentsHere.Living().First();
            var sb = new StringBuilder();
            sb.AppendLine(helper.Identity.FirstName + " heard a knock at the door. " + helper.HeSheIt(true) + " opened the door and found a pile of bandages. Someone must be trying to help. ");
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.DOOR_KNOCK);
            return sb.ToString();
        }
    }
}
