/*
 * Keeps track of the missions that start from one location and creates, reuses, executes and
 * removes them. A mission to a destination is reused while it has not yet embarked, and creation
 * only supports breach and investigate orders. The flee helpers build a Flee plan for the living
 * agents given, turn each of its camps into a fleeing breach mission and execute it at once.
 * Trigger is subscribed to the phase manager in the constructor and executes every registered
 * mission during the DO_ORDERS phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player.Diary;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using static Assets.Scripts.WorldData.Player.SocialData;
using Assets.Scripts.WorldData.Templates.Agents;
using ZafehouseDiaries.Unity.Entities;

namespace Assets.Scripts.WorldData.Orders.Missions
{
    using Assets.Scripts.Extensions;
    using Assets.Scripts.WorldData.Broadcast;
    using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
    using Assets.Scripts.WorldData.Places;
    using Assets.Scripts.WorldData.Places.Data;
    using Dalrolin.Collections.Generic;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class MissionData : IWorldListener, IDisposable
    {
        /// <summary>
        /// Missions whose origin is this location, pending or underway; TryGetExistingToDestination
        /// throws if two not-yet-embarked missions here share a destination.
        /// </summary>
        readonly HashSet<Mission> _missionHere = new HashSet<Mission>();
        ReadOnlyHashSet<Mission> _readOnlyMissionsHere;

        public Location Location { get; private set; }
        /// <summary>
        /// The read-only wrapper is built on first access and the same instance is returned
        /// afterwards.
        /// </summary>
        public ReadOnlyHashSet<Mission> MissionsHere { get { if (_readOnlyMissionsHere == null) _readOnlyMissionsHere = new ReadOnlyHashSet<Mission>(_missionHere); return _readOnlyMissionsHere; } }
        /// <summary>
        /// Builds a new set on every call from the assigned agents of all missions here, so an
        /// agent assigned to two missions appears once.
        /// </summary>
        public HashSet<AgentWorldData> AgentsOnMissionHere { get { return MissionsHere.SelectMany(m => m.Assigned).ToHashSet(); } }
        /// <summary>
        /// True only if at least one mission here has an assigned agent; a registered mission with
        /// nobody assigned does not count.
        /// </summary>
        public bool IsMissionHere { get { return AgentsOnMissionHere.Any(); }
 }

        public DateTime? LastBreachHere { get; set; }
        public bool BreachInLastHour
        {
            get
            {
                if (LastBreachHere == null) return false;
                // Example: last breach at 10:00 and game time 10:59 gives 0.98 hours, so true; at
                // 11:00 it gives exactly 1 and returns false.
                return (TimeManager.GameWorldTime - (DateTime)LastBreachHere).TotalHours < 1;
            }
        }

        public MissionData(Location loc)
        {
            Location = loc;
            // The filter limits Trigger to the DO_ORDERS phase, so missions here only execute once
            // per such phase.
            DataManager.Instance.PhaseManager.Listeners.Subscribe(this, Trigger,
                x => x.Flag == Phase.Phases.DO_ORDERS
                );
        }

        public Mission CreateMission(OrderTemplate.Flags type, Location destination, bool isLoaded = false)
        {
            // Looks only at missions that have not embarked yet; it throws if the one it finds has
            // a different order type.
            Mission mis = TryGetExistingToDestination(type, destination);
            // When loading, a new mission is always built, even if one to the same destination
            // already exists.
            if (!isLoaded && mis != null)
                return mis;

            // The resident-only and null-destination checks only run when no existing mission was
            // returned above.
            if (Location.Town.Scenario.Data.OrderTemplateManager.GetOrderTemplate(type).ResidentsOnly)
            {
                throw new Exception("Can't create mission from order: " + type + " is resident only");
            }
            if (destination == null)
            {
                throw new Exception("Can't create mission from order: destination cannot be null");
            }

            // Breach and Investigate are the only order types that can become missions; any other
            // type throws.
            switch (type)
            {
                case OrderTemplate.Flags.BREACH:
                    mis = new Breach(this, Location, destination);
                        break;
                case OrderTemplate.Flags.INVESTIGATE:
                    mis = new Investigate(this, Location, destination);
                        break;
                default:
                    throw new NotImplementedException("Mission " + type + " NYI");
            }
            RegisterMission(mis);
            return mis;

        }

        public void FleeAll(Flee fleePlan)
        {
            // At least one camp is required, otherwise no agent would be moved.
            if (!fleePlan.Destinations.Camps.Any())
                throw new Exception("can't flee, no camps or destinations found");
            foreach (var camp in fleePlan.Destinations.Camps)
            {
                var agentsCamping = camp.Value; var destination = fleePlan.Destinations.CampFocus[camp.Key];
                // CreateMission may hand back an existing pending breach to the same camp focus,
                // and these agents are then added to it.
                Breach mission = CreateMission(OrderTemplate.Flags.BREACH, destination, false) as Breach;
                mission.IsFleeing = true;
                mission.RiskAversion = Mission.RiskAversions.HIGH;
                mission.AssignAgents(agentsCamping);
                // Cargo, breach rooms and execution must follow AssignAgents, because each works
                // on the agents already assigned.
                mission.TryAddRecommendedCargoForMission(true);
                foreach (var agent in agentsCamping)
                    SurvivorManagerGameEntity.Orders.AllocateBreachRoomForAgent(mission, agent, mission.Plan.GetAgentStartRoom(agent));
                // The mission runs at once instead of waiting for the next DO_ORDERS trigger.
                mission.Execute(); 
            }
        }

        public Flee SimpleFlee()
        {
            return SimpleFlee(Location.Agents.AgentsHere.Living());
        }

        public Flee SimpleFlee(IEnumerable<AgentWorldData> fleeingAgents)
        {
            var fleeingList = fleeingAgents.Living().ToList();
            if (!fleeingList.Any())
                return null;
            // Cohesion is read from the first agent's relationships with the whole group, at this
            // moment only.
            float cohesion = fleeingList.First().Controller.Social.GetAverageRelationships(fleeingList); //this is just the cohesion as it is at this moment
            Flee plan = new Flee(null, Location, Antagonist.Flags.ZOMBIE, fleeingList);
            plan.Configure(cohesion, null, null);
            FleeAll(plan);
            return plan;
        }
        public Flee SimpleFlee(IEnumerable<AgentWorldData> fleeingAgents, float forcedCohesion, Func<List<Location>> locationFilter)
        {
            Debugging.Log("Fleeing agents: " + fleeingAgents.FirstNames(true));
            var fleeingList = fleeingAgents.Living().ToList();
            // An empty or all-dead group returns null without creating any plan or mission.
            if (!fleeingList.Any())
                return null;
            Flee plan = new Flee(null, Location, Antagonist.Flags.ZOMBIE, fleeingList);
            plan.Configure(forcedCohesion, null, locationFilter);
            FleeAll(plan);
            return plan;
        }

        public Flee SimpleFlee(IEnumerable<AgentWorldData> fleeingAgents, float forcedCohesion, RelationshipStates forcedState, Func<List<Location>> locationFilter)
        {
            Debugging.Log("Fleeing agents: " + fleeingAgents.FirstNames(true));
            var fleeingList = fleeingAgents.Living().ToList();
            if (!fleeingList.Any())
                return null;
            Flee plan = new Flee(null, Location, Antagonist.Flags.ZOMBIE, fleeingList);
            plan.Configure(forcedCohesion, forcedState, locationFilter);
            FleeAll(plan);
            return plan;
        }

        Mission TryGetExistingToDestination(OrderTemplate.Flags type, Location destination)
        {
            // Only missions still in BEFORE_EMBARK count, so a new mission may be made to a
            // destination that a departed mission is already heading to.
            var pass = _missionHere.Where(x => x.Destination == destination && x.Status == Mission.Statuses.BEFORE_EMBARK);
            if (!pass.Any())
                return null;
            if (pass.Count() > 1)
                throw new Exception("More than one mission heading to " + destination.NameAndCoord + ", which should be impossible. Check no extra missions are being created and/or existing missions are cancelled correctly");
            Mission mis = pass.First();
            if (mis.Template.Flag != type)
                throw new Exception("An existing mission to " + destination.NameAndCoord + " has been found here, but it's a different type to the one we want. There can only be one mission per destination - ensure prior missions are cancelled");
            return mis;

        }

        public void RegisterMission(Mission mission)
        {
            _missionHere.Add(mission);
        }

        public void DeregisterMission(Mission mission)
        {
            _missionHere.Remove(mission);
        }

        /// <summary>
        /// Has the same effect as DeregisterMission: the mission is only dropped from this
        /// location's set.
        /// </summary>
        public void CancelMission(Mission mission)
        {
            _missionHere.Remove(mission);
        }

        public void Trigger(Phase phase)
        {
            // Course changes for inaccessible destinations are checked before any mission here
            // executes.
            BombardData.TryChangeCourseOnInaccessibleDestination(Location.Town.TownMap);
            // Iterates over a copy so that the loop still works if executing a mission adds or
            // removes missions in the set.
            foreach (Mission mission in _missionHere.ToList())
            {
                // A mission executed less than one minute of its own elapsed time ago is skipped
                // in this trigger.
                if (mission.TimeSinceExecution.TotalMinutes < 1)
                    continue;
                Location.Orders.LogAssignment(mission);
                mission.Execute();
            }
        }

        public void Dispose()
        {
            // Removes this object from BroadcastRegister's listeners when it is disposed.
            BroadcastRegister.DeregisterListener(this);
        }
    }
}
