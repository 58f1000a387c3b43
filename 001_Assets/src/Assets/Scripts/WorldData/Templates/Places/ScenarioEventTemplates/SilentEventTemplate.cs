/*
 * Template for auto events that run without player input. CanEventRun takes the base eligibility
 * set and adds vetoes for particular labels. For REPAIR_VEHICLE it also replaces that set with the
 * repairers found at the vehicle. ConfigureSimpleOutcomes flattens all outcomes into Outcomes, and
 * InitialiseEvent maps each label to its auto event class, throwing for any other label.
 * LocationEventTemplate derives from this class and runs this check first through base.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Data;
using Autoevents = Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    public class SilentEventTemplate : AutoEventTemplate
    {
        public SilentEventTemplate(DataRow data, Database db) : base(data, db)
        {
        }

        public override bool CanEventRun(Sector town, out HashSet<AgentWorldData> focalAgents, float chanceModifier = 1)
        {
            HashSet<AgentWorldData> localAgents;
            if (!base.CanEventRun(town, out localAgents, chanceModifier))
            {
                focalAgents = null;
                return false;
            }

            // A special modifier event needs a modifier that can apply to one of them.
            if (Label == Labels.SPECIAL_MODIFIER_EVENTS && !SpecialModEvents.GetCandidates(town, localAgents).Any())
            {
                focalAgents = null;
                return false;
            }

            // The vehicle is repaired where it stands, by those there with no order, while the work
            // is not done and a part lies there; they are the event's survivors.
            if (Label == Labels.REPAIR_VEHICLE)
            {
                // The vehicle's location, held by the scenario's RoadkillTemplate, decides who
                // counts, not where the base set's agents stand.
                var roadkill = town.Scenario.GetTemplate<RoadkillTemplate>();
                // The base set is thrown away here. The focal agents become whoever Repairers
                // returns at the vehicle, even if none of them were in the base set.
                localAgents = RepairVehicle.Repairers(roadkill.VehicleLocation).ToHashSet();
                // A RepairProgress of 1 or more counts as finished. For example, progress 0.8 with
                // one visible part and one repairer lets the event go ahead, while progress 1.0 or
                // no visible parts stops it.
                if (roadkill.RepairProgress >= 1 || !RepairVehicle.VisibleVehicleParts(roadkill.VehicleLocation).Any() || !localAgents.Any())
                {
                    focalAgents = null;
                    return false;
                }
            }

            // The chopper is heard only at its hours before the rescue.
            if (Label == Labels.CHOPPER_APPROACHING && ChopperApproaching.GetChopperDistance(localAgents.First().Place.CurrentLocation) == ChopperApproaching.ChopperDistances.NO_CHOPPER)
            {
                focalAgents = null;
                return false;
            }

            // Each branch above compares this template's single Label, so at most one of them
            // applies. For every other label the base set passes through unchanged.
            focalAgents = localAgents;
            return true;
        }

        public override void ConfigureSimpleOutcomes()
        {
            // Replaces Outcomes with every outcome from all keys, so repeated calls do not pile up
            // duplicates.
            Outcomes = SimpleEventOutcomeCreator.GetOutcomes(this).SelectMany(x => x.Value).ToList();
        }

        /// <summary>
        /// The switch reads the passed template's Label, not this template's, and returns a new
        /// event without calling anything on it.
        /// </summary>
        public override AutoEvent InitialiseEvent(BaseEventTemplate template, Location loc, IEnumerable<AgentWorldData> focalAgents)
        {
            switch (template.Label)
            {
                case Labels.DAY_NIGHT_CHANGER:
                    return new Autoevents.DayNightChange(template, loc, focalAgents);

                case Labels.ADDICTION:
                    return new Autoevents.Addiction(template, loc, focalAgents);

                case Labels.SCHOOL_EVENTS:
                    return new Autoevents.SchoolEvents(template, loc, focalAgents);

                case Labels.RELATIONSHIP_EVENTS:
                    return new Autoevents.RelationshipBasic(template, loc, focalAgents);

                case Labels.SPECIAL_MODIFIER_EVENTS:
                    return new Autoevents.SpecialModEvents(template, loc, focalAgents);

                case Labels.WEATHER_CHANGE:
                    return new Autoevents.WeatherChanger(template, loc, focalAgents);

                case Labels.REDEMPTION:
                    return new Autoevents.RedemptionEvent(template, loc, focalAgents);

                case Labels.REPAIR_VEHICLE:
                    return new Autoevents.RepairVehicle(template, loc, focalAgents);

                case Labels.CHOPPER_APPROACHING:
                    return new Autoevents.ChopperApproaching(template, loc, focalAgents);

                case Labels.POWER_HANDLING:
                    return new Autoevents.PowerHandling(template, loc, focalAgents);

                case Labels.WASTE_EVENTS:
                    return new Autoevents.WasteEvent(template, loc, focalAgents);

                case Labels.PLAY_EVENTS:
                    return new Autoevents.PlayEvent(template, loc, focalAgents);

                case Labels.SCAVENGERS_SWAP:
                    return new Autoevents.ScavengerSwap(template, loc, focalAgents);

                case Labels.SAMARITAN_HELP:
                    return new Autoevents.SamaritanHelper(template, loc, focalAgents);

                case Labels.REJECTED_SURVIVOR:
                    return new Autoevents.RejectedSurvivor(template, loc, focalAgents);

                default:
                    // A label with no case throws. REPAIR_VEHICLE, SPECIAL_MODIFIER_EVENTS and
                    // CHOPPER_APPROACHING each have both a check in CanEventRun and a case here.
                    throw new Exception("Couldn't create auto event for " + template.Label);
            }
        }
    }
}
