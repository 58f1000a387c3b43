/*
 * Sets up and judges the vehicle-escape scenario. InitialiseGlobals puts the vehicle in the empty
 * building farthest from the most crowded one and scatters five engine parts over the other empty
 * buildings. The vehicle's building and its repair progress live together on the EXIT_LOCATION
 * global flag. VehicleFlag and every property built on it read that flag afresh.
 * AdjustRepairProgress changes the progress, and the win check, the tracker note, the objective
 * list and the lose text all read it back. GenerateShelfItems places the vehicle location note,
 * the repair tracker and the road map, whose discovery is a second win check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;
using Dalrolin.Data;
using Dalrolin.Unity;
using UnityEngine;

namespace Assets.Scripts.WorldData.Templates.Scenarios
{
    /// <summary>
    /// A broken-down vehicle stands in a building far from the group. Survivors with no order
    /// there repair it with the engine parts they bring; once it is fixed and a road map is found,
    /// the exit order drives everyone assigned out of town.
    /// </summary>
    public class RoadkillTemplate : ScenarioTemplate
    {
        private GlobalFlag<Location> VehicleFlag
        {
            // Each read looks the flag up again, so InitialiseGlobals must have registered
            // EXIT_LOCATION before any property below is used.
            get { return Flags.GetFlag<Location>(GlobalData.CoreFlags.EXIT_LOCATION); }
        }

        public Location VehicleLocation
        {
            get { return VehicleFlag.Association; }
        }

        /// <summary>
        /// From 0 to 1, kept on the vehicle's flag so that it is saved with the game.
        /// </summary>
        public float RepairProgress
        {
            // A flag with no real value reads as zero progress.
            get { return VehicleFlag.Real ?? 0f; }
        }

        public RoadkillTemplate(StartProfile startProfile, DataRow r, Database db) : base(startProfile, r, db)
        {
            Difficulty = ScenarioDifficulties.HARD;
        }

        /// <summary>
        /// Progress is held between 0 and 1.
        /// </summary>
        public void AdjustRepairProgress(float change)
        {
            // Clamped to [0, 1]. At 0.9, a change of 0.25 stores 1 rather than 1.15, and a change
            // of -1 from 0.2 stores 0, so the >= 1 win check is reached exactly.
            VehicleFlag.Real = Mathf.Clamp01(RepairProgress + change);
        }

        public override void InitialiseGlobals()
        {
            // Survivors must already be placed: both the start building and the empty-building
            // filter depend on who is where at the moment of the call.
            var domain = Domain;
            var map = domain.ActiveSector.TownMap;

            // The vehicle stands in the empty building farthest from where most survivors start.
            var start = map.Buildings.OrderByDescending(b => b.Agents.AgentsHere.Count).First();
            // OrderByDescending keeps the Buildings order among equal keys, so ties in crowding or
            // in distance go to the earlier building. First throws when no building is empty.
            var vehicle = map.Buildings.Where(b => !b.Agents.AgentsHere.Any())
                .OrderByDescending(b => b.Spatial.DistanceTo(start.Spatial)).First();

            // Real starts at 0 so RepairProgress reads zero from the outset; from here the same
            // flag carries both the building and the progress.
            domain.GlobalFlags.RegisterCoreFlag(new GlobalFlag<Location>(GlobalData.CoreFlags.EXIT_LOCATION, false, new List<Location> { vehicle }) { Real = 0f });
            Debugging.Log("Registered vehicle: " + vehicle.NameAndCoord);

            // Five engine parts lie in the empty buildings other than the vehicle's, hidden as their
            // template has them, each named by its flag.
            var parts = domain.ActiveSector.Scenario.Data.ArtifactTemplates.GetTemplatesWithProperty(ComponentTemplate.Flags.ENGINE_PART).ToList();
            // Parts never go into the vehicle's building or into any building with agents in it.
            // Both picks below are random with repeats, so two parts may share a template or a
            // building.
            var places = map.Buildings.Where(b => !b.Agents.AgentsHere.Any() && b != vehicle).ToList();
            foreach (var flag in new[] { GlobalData.CoreFlags.ENGINE_PART_1, GlobalData.CoreFlags.ENGINE_PART_2, GlobalData.CoreFlags.ENGINE_PART_3, GlobalData.CoreFlags.ENGINE_PART_4, GlobalData.CoreFlags.ENGINE_PART_5 })
            {
                // Each new artifact is kept in its own ENGINE_PART core flag, so each of the five
                // parts can be reached through that flag.
                var part = ArtifactData.CreateAndAddNewArtifact(parts.Random(), 1, places.Random());
                domain.GlobalFlags.RegisterCoreFlag(new GlobalFlag<ArtifactWorldData>(flag, false, part));
            }
        }

        public override void ConfigureCustomConditions(Domain domain)
        {
            // Two separate win conditions are registered: repair complete, and road map
            // discovered. The road map check reads the shelf of the sector's active player, while
            // ObjectiveNoteText reads Domain.Player's shelf.
            RegisterCondition(EndingEventTemplate.EndingTypes.WIN, new CustomLogicCondition("Vehicle repaired", (sector, agents) => RepairProgress >= 1f), true);
            RegisterCondition(EndingEventTemplate.EndingTypes.WIN, new CustomLogicCondition("Has road map", (sector, agents) =>
                sector.Players.ActivePlayer.Shelf.DiscoveredShelfItems.Any(i => i.Flag == ShelfData.ShelfItemFlags.ROADMAP)), true);
        }

        public override void GenerateShelfItems(ShelfData shelf)
        {
            // Any ShelfItems key other than the four cases below throws, so the content data must
            // list only these for this scenario.
            foreach (var kvp in ShelfItems)
            {
                switch (kvp.Key)
                {
                    case ShelfData.ShelfItemFlags.ROADKILL_INTRO_NOTE:
                        RegisterIntroNote(shelf, kvp.Key, "... the car's still in one piece, mostly. Needs parts, and a map to get past the roadblocks ... ",
                            " found a note about a vehicle somewhere in town. If they can fix it, they can drive out. ");
                        break;
                    case ShelfData.ShelfItemFlags.VEHICLE_LOCATION_NOTE:
                        // The diary line is a lambda, so it reads VehicleLocation when it is
                        // called, not when the note is registered.
                        shelf.RegisterShelfItem(new ShelfNote(kvp.Key, CluePlace(shelf, VehicleLocation), "... left the car at the " + VehicleLocation.NameLowerAndAddress + " ... ")
                        {
                            DiaryString = (l, discoverers) => discoverers.FirstNames(true) + " found out the vehicle is at the " + VehicleLocation.NameLowerAndAddress + ". "
                        });
                        break;
                    case ShelfData.ShelfItemFlags.VEHICLE_PART_TRACKER:
                        // The tracker sits in the start building. TextUpdater formats progress
                        // with P0, so 0.4 shows as 40 percent in the current culture's style.
                        shelf.RegisterShelfItem(new ShelfNote(kvp.Key, StartBuilding(shelf), "Vehicle repairs")
                        {
                            TextUpdater = () => "Vehicle repairs: " + RepairProgress.ToString("P0")
                        });
                        break;
                    case ShelfData.ShelfItemFlags.ROADMAP:
                        // The road map is a ShelfObject placed by CluePlace with the vehicle's
                        // building; discovering it satisfies the second win condition.
                        shelf.RegisterShelfItem(new ShelfObject(kvp.Key, CluePlace(shelf, VehicleLocation), "Road map")
                        {
                            DiaryString = (l, discoverers) => discoverers.FirstNames(true) + " found a road map. It shows a way out of town. "
                        });
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override EpilogueData GenerateEpilogue(Sector town, EndingEventTemplate.EndingTypes ending)
        {
            return GenerateEpilogue(town, ending, Player.Diary.Categories.CinematicData.CustomEffectTypes.CAR_ENGINE_DRIVE);
        }

        public override StringBuilder GetWinText(Sector town)
        {
            var alive = town.Agents.AgentsHere.Living().ToList();
            var sb = new StringBuilder();
            sb.AppendLine("The engine coughed, then caught. " + alive.FirstNames(true) + " piled into the vehicle. ");
            sb.AppendLine("With the road map, " + alive.HeSheItThey(false) + " found a way past the roadblocks. ");
            sb.AppendLine(town.TownMap.TownName + " was now just a memory. ");
            return sb;
        }

        public override StringBuilder GetLoseText(Sector town)
        {
            var everyone = town.Agents.LivingAndDead.ToList();
            var sb = new StringBuilder();
            sb.AppendLine(everyone.FirstNames(true) + " never made it out of " + town.TownMap.TownName + ". ");
            // Shows how far the repair got; for example, 0.6 appears as 60 percent.
            sb.AppendLine("The vehicle is still standing at the " + VehicleLocation.NameLowerAndAddress + ", " + RepairProgress.ToString("P0") + " repaired. ");
            return sb;
        }

        public override void DebugForce()
        {
            // Reveals every shelf item, the road map included, and adds 1 to progress, which the
            // clamp holds at 1 whatever it was before. Both win conditions then hold.
            Domain.Player.Shelf.DiscoverAll();
            AdjustRepairProgress(1f);
        }

        public override string ObjectiveNoteText()
        {
            var discovered = Domain.Player.Shelf.DiscoveredShelfItems;

            // Rebuilt on each call, so the repair line carries the current percentage.
            ObjectiveText = new StringBuilder();

            RegisterObjectiveNoteLine("Find the vehicle", discovered.Any(i => i.Flag == ShelfData.ShelfItemFlags.VEHICLE_LOCATION_NOTE));
            // Ticked only at full progress; at 0.75 the line reads 75 percent and stays open.
            RegisterObjectiveNoteLine("Repair the vehicle (" + RepairProgress.ToString("P0") + ")", RepairProgress >= 1f);
            RegisterObjectiveNoteLine("Find a road map", discovered.Any(i => i.Flag == ShelfData.ShelfItemFlags.ROADMAP));
            // Leaving is the ending itself, so it is never shown as done.
            RegisterObjectiveNoteLine("Drive out of town", false);

            return ObjectiveText.ToString();
        }
    }
}
