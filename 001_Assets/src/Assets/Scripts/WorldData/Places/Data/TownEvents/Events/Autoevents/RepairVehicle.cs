/*
 * Runs a silent event that advances the repair of the scenario vehicle, keeping its progress on
 * the scenario's RoadkillTemplate. The constructor checks its preconditions and registers
 * GetMessage as the outcome. At run time each idle living agent rolls the location's MODIFY order,
 * and any roll above AVERAGE adds 0.05 to the shared progress. When a run's progress lands on a
 * fifth of the work, a visible engine part is destroyed and the text reports it as replaced.
 * Otherwise it returns a short summary, or empty text on even game hours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using static Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.BaseEventTemplate;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Unity;
using Assets.Scripts.WorldData.Artifacts;


namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    public class RepairVehicle : SilentEvent
    {
        /// <summary>
        /// Any failed precondition throws rather than building a no-op event; the static helpers
        /// below let the same checks be made on a Location beforehand.
        /// </summary>
        public RepairVehicle(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
            var rot = Location.Town.Scenario.GetTemplate<RoadkillTemplate>();
            var vehicleLocation = rot.VehicleLocation;
            if (Location != vehicleLocation)
                throw new Exception("Can't repair vehicle, not at vehicle location");
            if (rot.RepairProgress >= 1)
                throw new Exception("Can't repair vehicle, vehicle already prepared");
            if (!VisibleVehicleParts(Location).Any())
                throw new Exception("Can't repair vehicle - no vehicle parts here. ");
            if (!Repairers(Location).Any())
                throw new Exception("Can't repair vehicle - no repairers here. ");
            ComplexOutcomes.Add(new ComplexOutcome(GetMessage));
        }

        private string GetMessage()
        {
            PrepareCinematic();
            // First throws if the location has no MODIFY order; that order's available equipment
            // is also passed to every roll.
            var repairOrder = Location.Orders.AllOrders.First(x => x.Template.Flag == OrderTemplate.Flags.MODIFY);
            var vrt = Location.Town.Scenario.GetTemplate<RoadkillTemplate>();
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.BACKGROUND_MODIFY_TRAP);
            Debugging.Log(Cinematic.GetDebugOutput());
            var repairTotal = 0f;
            // Example: at progress 0.3 with two repairers who both succeed, 0.35 then 0.4 is
            // reached, a part is replaced and the method returns, so later repairers in the list
            // get no roll.
            foreach (var repairer in Repairers(Location))
            {
                if (repairOrder.RollChallenge(repairer, repairOrder.GetAvailableEquipment()) > Order.Results.AVERAGE)
                {
                    vrt.AdjustRepairProgress(0.05f);
                    repairTotal += 0.05f;
                }
                // True at each fifth of the work (0.2, 0.4 ... 1); the float sums drift a little
                // either side of it, so the remainder is taken from the nearest fifth:
                if (repairTotal > 0 && vrt.RepairProgress > 0 && Math.Abs(Math.IEEERemainder(vrt.RepairProgress, 0.2f)) < 0.0001)
                {
                    var part = VisibleVehicleParts(Location).Random();
                    part.Destroy();
                    Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.ENGINE_REPAIR_REV);
                    return Repairers(Location).FirstNames() + " replaced the vehicle's " + part.Name.ToLower() + ". ";
                }
            }
            // On even hours a run without a replacement reports nothing, though any progress it
            // made is kept.
            if (TimeManager.GameWorldTime.Hour % 2 == 0)
                return string.Empty;
            var repairerList = Repairers(Location);
            // A total of zero means no repairer beat AVERAGE this run.
            return repairTotal <= 0 ? repairerList.FirstNames() + " " + repairerList.IsAre(false) + " struggling to make repairs. " : repairerList.FirstNames() + " made minor repairs to the vehicle. ";
        }

        public static List<ArtifactWorldData> VisibleVehicleParts(Location loc)
        {
            // Only visible engine parts at this location count, so concealed ones neither allow
            // nor receive repairs.
            return loc.Artifacts.ArtifactsHere.Where(a => a.Concealment.Flag == ConcealmentState.Flags.VISIBLE && a.HasProperty(ComponentTemplate.Flags.ENGINE_PART)).ToList();
        }

        public static List<AgentWorldData> Repairers(Location loc)
        {
            // Keeps living agents here who have no order at this location, so busy agents are not
            // counted as repairers.
            return loc.Agents.AgentsHere.Living().ToList().Select(a => new { a, order = loc.Orders.GetOrderOfAgentHere(a) }).Where(a => a.order == null).Select(a => a.a).ToList();
        }
    }
}
