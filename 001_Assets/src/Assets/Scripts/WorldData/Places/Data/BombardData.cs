/*
 * Schedules and carries out bombardments of town buildings in a sector. Target buildings and their
 * due times are held in one dictionary, filled by CreateEstimates or SideloadEstimate and read by
 * the query methods that list roads, buildings and dates. The constructor subscribes Trigger to
 * the zombie-move phase. Each time Trigger runs, it takes the earliest due building and either
 * bombards it or posts an early warning when the rounded hours left equal a per-instance warning
 * hour. A bombardment destroys the building, kills its occupants, may injure agents outdoors and
 * reroutes missions headed to destroyed places. Both outcomes become diary entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using ZafehouseDiaries.Unity.Entities;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class BombardData : IWorldListener, IDisposable
    {
        private readonly Sector _sector;

        public Dictionary<Location, DateTime> BombardmentEstimates
        {
            get { return _bombardmentEstimates.ToDictionary(); }
        }

        private readonly Dictionary<Location, DateTime> _bombardmentEstimates = new Dictionary<Location, DateTime>();

        /// <summary>
        /// Hours before impact at which the warning fires, drawn once per instance from
        /// Rng.Range(5, 9).
        /// </summary>
        private readonly int _earlyWarningHour;

        public BombardData(Sector sector)
        {
            _sector = sector;
            _earlyWarningHour = Rng.Range(5, 9);

            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(
                this, Trigger, (x => x.Flag == Phase.Phases.ZOMBIE_MOVE));
        }

        public void CreateEstimates(int maxLocations = 5)
        {
            // Estimates are only created for the NO_SURVIVORS scenario; other scenarios leave the
            // dictionary empty unless SideloadEstimate fills it.
            if (_sector.Scenario.GetTemplate().Label != ScenarioTemplate.Labels.NO_SURVIVORS) return;

            foreach (var loc in _sector.TownMap.Buildings.Take(maxLocations))
            {
                // Each new time is chained after the latest time already stored, not just after
                // the previous loop step, so sideloaded times also push later ones back. Example:
                // start at hour 0, a first offset of 60 gives hour 60, and a next offset of 70
                // gives hour 130.
                var previousTime = _sector.Time.StartTime;
                if (_bombardmentEstimates.Any())
                {
                    previousTime = _bombardmentEstimates
                        .OrderByDescending(x => x.Value).First().Value;
                }
              
                var forecast = previousTime.AddHours(Rng.Range(48, 96));
                // Add throws if the building already has an estimate.
                _bombardmentEstimates.Add(loc, forecast);
            }
        }

        public List<string> GetTargetedRoadnames()
        {
            // The indexer throws if a target building has no entry in BuildingToRoad; repeated
            // road names collapse before the first five are taken.
            return _bombardmentEstimates.Keys
                .Select(loc => _sector.TownMap.Roads.BuildingToRoad[loc])
                .Select(road => road.Name)
                .Distinct()
                .Take(5)
                .ToList();
        }

        public List<Location> GetTargetedLocations()
        {
            return _bombardmentEstimates.Keys.Shuffle().Take(5).ToList();
        }

        public List<string> GetTargetDates()
        {
            // Takes five random due times and sorts them ascending before formatting them as day
            // and month name, such as "07 March".
            return _bombardmentEstimates.Values.Shuffle().Take(5)
                .OrderBy(x => x).Select((x => x.ToString("dd MMMM"))).ToList();
        }

        public void SideloadEstimate(Location loc, DateTime time)
        {
            _bombardmentEstimates.Add(loc, time);
        }

        public void Trigger(Phase ph)
        {
            // Nothing happens unless the active player has survivors in town, some target is
            // scheduled, and more than one building is still accessible.
            if (!_sector.Players.ActivePlayer.SurvivorsInTown) return;

            if (!_bombardmentEstimates.Any()) return;
  
            // lots of checks to stop this bombarding a cul-de-sac on a 1 house map
            if (_sector.TownMap.Buildings.Count(b => b.Accessibility == Location.Accessibilities.ACCESSIBLE) <= 1) return;
 
            // Only the earliest due target is considered per call, so at most one bombardment or
            // warning happens each time this runs.
            var toBombard = _bombardmentEstimates.OrderBy(x => x.Value).First();

            var hoursToTarget = (toBombard.Value - TimeManager.GameWorldTime).TotalHours;
            if (hoursToTarget <= 0)
            {
                // bombard
                Location loc = toBombard.Key;
               
                string report;
                DoBombardmentNow(loc, out report);
                var entry = new BombardmentEntry(loc, report);
                var ciData = new CinematicData();
                ciData.CustomEffects.Add(CinematicData.CustomEffectTypes.BOMBARD_DESTROY);
                entry.AttachCinematicData(ciData);
                DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
            }
            else
            {
                // bombard in however long time to target
                if (Math.Round((toBombard.Value - TimeManager.GameWorldTime).TotalHours) == _earlyWarningHour)
                {
                    DoEarlyWarning(toBombard.Key);
                }
            }
        }

        public void DoEarlyWarning(Location loc)
        {
            var report = new StringBuilder();
            report.AppendLine("The town's evacuation alarms have activated. ");
            report.AppendLine("A bombardment is likely to occur within a few hours. ");
            
            var entry = new BombardmentWarningEntry(loc, report.ToString());
            var ciData = new CinematicData();
            ciData.CustomEffects.Add(CinematicData.CustomEffectTypes.BOMBARD_WARNING);
            entry.AttachCinematicData(ciData);
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
        }

        public void DoBombardmentNow(Location loc, out string report, bool force = false)
        {
            // Without force, the location must be a scheduled target. With force, Remove on a
            // missing key does nothing and the building is still destroyed.
            if (!force && !_bombardmentEstimates.ContainsKey(loc)) throw new Exception("Can't do a bombardment - location now targeted? Set force to true if this is for testing");

            _bombardmentEstimates.Remove(loc);
            loc.Accessibility = Location.Accessibilities.DESTROYED;

            var killedInLocation = new List<AgentWorldData>();

            if (loc.Agents.AgentsHere.Living().Any())
            {
                // Iterates a snapshot, so any change Kill makes to the set does not disturb the
                // loop.
                foreach (var agent in loc.Agents.AgentsHere.Living().ToList())
                {
                    agent.Status.Kill(Obituary.Flags.BOMBARDMENT);
                    killedInLocation.Add(agent);
                }
            }

            // With no living agents anywhere in the sector, injuries and rerouting are skipped but
            // the report is still built.
            if (!_sector.Agents.AgentsHere.Living().Any())
            {
                // we don't need to do anything else - no-one to injure or reroute...
                report = GetReport(loc, killedInLocation);
                return;
            }

            // Missions are rerouted before agents outdoors are injured.
            TryChangeCourseOnInaccessibleDestination(_sector.TownMap);

            foreach (var roadOrField in _sector.TownMap.FieldsAndRoads)
            {
                if (roadOrField.Agents.AgentsHere.Living().Any())
                {
                    foreach (var agent in roadOrField.Agents.AgentsHere.Living())
                    {
                        // When Coin.Toss returns false, the agent takes five minor injuries,
                        // alternating bludgeon and cutting.
                        if (!Coin.Toss())
                        {
                            agent.Status.CauseInjury(Severity.Flags.MINOR, ComponentTemplate.Flags.BLUDGEON, false);
                            agent.Status.CauseInjury(Severity.Flags.MINOR, ComponentTemplate.Flags.CUTTING, false);
                            agent.Status.CauseInjury(Severity.Flags.MINOR, ComponentTemplate.Flags.BLUDGEON, false);
                            agent.Status.CauseInjury(Severity.Flags.MINOR, ComponentTemplate.Flags.CUTTING, false);
                            agent.Status.CauseInjury(Severity.Flags.MINOR, ComponentTemplate.Flags.BLUDGEON, false);
                        }
                    }

                    // Every mission here with a living assignee gets disruption text naming its
                    // agents.
                    foreach (var mission in roadOrField.MissionController.MissionsHere.Where(m => m.Assigned.Living().Any()))
                    {
                        mission.Disruptor.SetText(mission.Assigned.FirstNames(true) + " " + mission.Assigned.WasWere() + " caught outside during a bombardment. ");
                    }
                }
            }

            report = GetReport(loc, killedInLocation);
        }

        public static void TryChangeCourseOnInaccessibleDestination(TownMapData town)
        {
            // Every location not currently accessible; shuffling does not affect set membership.
            var destinationSet = town.AllLocations.Shuffle().Where(b => b.Accessibility != Location.Accessibilities.ACCESSIBLE).ToHashSet();
            foreach (var loc in town.AllLocations)
            {
                if (loc.MissionController.IsMissionHere)
                {
                    // A snapshot is walked, so missions created or removed here during the loop do
                    // not disturb it.
                    foreach (var mission in loc.MissionController.MissionsHere.ToList())
                    {
                        if (destinationSet.Contains(mission.Destination) && mission.Assigned.Living().Any())
                        {
                            // The replacement is built from this same location. Agents and cargo
                            // are captured, and the old mission is emptied and cancelled. A
                            // fleeing breach with high risk aversion to the new building then
                            // takes them over, with cargo re-added one item at a time through
                            // TryAddCargo. Each agent is given a breach room from its start room
                            // in the plan.
                            var destination = GetNewDestinationForDestroyedDestination(mission.Origin);
                            var missionAssigned = mission.Assigned.ToList();
                            var missionCargo = mission.Cargo.ToList();

                            mission.ClearCargo();
                            mission.Cancel();
                            mission.RemoveAll();

                            var newMission = loc.MissionController.CreateMission(OrderTemplate.Flags.BREACH, destination) as Breach;
                            newMission.IsFleeing = true;
                            newMission.RiskAversion = Mission.RiskAversions.HIGH;
                            newMission.AssignAgents(missionAssigned);
                            foreach (var cargo in missionCargo)
                            {
                                newMission.TryAddCargo(cargo);
                            }

                            foreach (var agent in newMission.Assigned)
                            {
                                SurvivorManagerGameEntity.Orders.AllocateBreachRoomForAgent(newMission, agent,
                                    newMission.Plan.GetAgentStartRoom(agent));
                            }
                        }
                    }
                }
            }
        }

        public static Location GetNewDestinationForDestroyedDestination(Location origin)
        {
            // Picks an accessible building, preferring the origin itself, then buildings already
            // breached, then any other. Example: if the origin is destroyed and building B was
            // breached, B is chosen over unvisited ones; among equals, the town's list order
            // decides.
            var newBreachDest = origin.Town.TownMap.AllLocations
                .Where(location => location.Category == Location.Categories.BUILDING && location.Accessibility == Location.Accessibilities.ACCESSIBLE)
                .Select(location => new
                {
                    location,
                    visitedBefore = location.VisitState == Location.VisitStates.BREACHED
                })
                .OrderByDescending(a => a.location == origin)
                .ThenByDescending(a => a.visitedBefore)
                .Select(a => a.location)
                .FirstOrDefault();

            // Throws when the town has no accessible building left.
            if (newBreachDest == null) throw new Exception("Can't find a free accessible building to send re-routed survivors");
            
            return newBreachDest;
        }

        private string GetReport(Location loc, IEnumerable<AgentWorldData> killedInLocation)
        {
            var report = new StringBuilder();
            report.AppendLine("The " + loc.NameLowerAndAddress + " has been destroyed. ");
            // Materialised once so the checks and name helpers below do not enumerate the sequence
            // again.
            var killed = killedInLocation as AgentWorldData[] ?? killedInLocation.ToArray();
            if (!killed.Any()) report.AppendLine ("Fortunately, nobody was inside at the time. ");
            else report.AppendLine(killed.FirstNames(true) + " " + killed.WasWere() + " inside at the time. " +
                killed.HeSheItThey(true) + " didn't make it. ");
            return report.ToString();
        }

        public void ClearAllBombardmentPlans()
        {
            _bombardmentEstimates.Clear();
        }

        public void Dispose()
        {
            BroadcastRegister.DeregisterListener(this);
        }

    }
}
