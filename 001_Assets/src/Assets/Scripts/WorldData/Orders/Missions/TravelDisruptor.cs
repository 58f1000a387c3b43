/*
 * Decides whether a travelling mission hits a random incident on its route and carries it out. The
 * chance multiplies a base rate, scaled by difficulty and route length, by a danger value from
 * zombies at the current location. A successful roll picks between a split, where a quarrelling
 * agent leaves and is sent home on a new fleeing breach, and a zombie encounter that may injure
 * the best defender. The resulting narrative is stored in Text, and a non-empty Text also sets the
 * base chance to zero, so later rolls on the same trip are not expected to fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using static Assets.Scripts.WorldData.Player.SocialData;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;
using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using ZafehouseDiaries.Unity.Entities;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;


namespace Assets.Scripts.WorldData.Orders.Missions
{
    using Assets.Scripts.Extensions;
    using Assets.Scripts.Managers;
    using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
    using Assets.Scripts.WorldData.Places;
    using static Assets.Scripts.WorldData.Player.SocialData;

    public class TravelDisruptor
    {



        /// <summary>
        /// Highest base chance per roll, reached only with difficulty modifier 1 and a route of ten
        /// or more locations.
        /// </summary>
        const float RawDisruptChance = 0.05F;

        /// <summary>
        /// Narrative of the incident; any non-empty value, including one set through SetText,
        /// counts as a disruption having happened.
        /// </summary>
        public string Text { get; private set; }
        readonly Mission _mission; Location CurrentLocation { get { return _mission.Controller.Location; } }
        List<Location> Route { get { return _mission.Route; } }
        ZombieData ZData { get { return _mission.Controller.Location.Town.Zombies; } }

        bool HasDisruptionOccurred { get { return !string.IsNullOrEmpty(Text); }}

        float DiffFrequency { get { return DomainGameEntity.CurrentModel.Player.Difficulty.GetModifier(DiffOption.DiffFlags.TRAVEL_DISRUPTION); } }
        DiffOption.States DiffState { get { return DomainGameEntity.CurrentModel.Player.Difficulty.GetState(DiffOption.DiffFlags.TRAVEL_DISRUPTION); } }

        float BaseDisruptionChance
        {
            get
            {
                // Once any text exists, the base chance is zero, so each disruptor is not expected
                // to fire more than once.
                if (HasDisruptionOccurred) return 0;

                float frequency = DiffFrequency;
                if (frequency <= 0)
                    return 0;
                // Longer routes are riskier up to ten locations: a four-location route with
                // frequency 1 gives 0.05 × 1 × 0.4 = 0.02, and fifteen locations give 0.05.
                float routeDistanceWeight = Math.Min(10, Route.Count) / 10F;
                float result = RawDisruptChance * frequency * routeDistanceWeight;
                return result;
            }
        }

        RelationshipStates AvgRelState
        {
            get
            {
                // Fewer than two agents have no pair to average, so the group is treated as
                // friends and never counts as quarrelling.
                if(_mission.Assigned.Count >= 2)
                    return _mission.Assigned.GetAverageRelationshipsAsState();
                return RelationshipStates.FRIENDS;
            }
        }

        public void SetText(string t)
        {
            Text = t;
        }


        float LocationDanger
        {
            get
            {
                // Buildings, both ends of the route and any location beside living agents are
                // treated as free of danger.
                if (CurrentLocation.Category == Location.Categories.BUILDING)
                    return 0;
                if (CurrentLocation == _mission.Origin)
                    return 0;
                if (CurrentLocation == _mission.Destination)
                    return 0;
               
                if (CurrentLocation.Borders.BorderLocations.Values.Any(bLoc => bLoc.Agents.AgentsHere.Living().Any()))
                    return 0;
                // List.IndexOf returns -1 when the current location is not on the route, which
                // also satisfies this check and gives zero danger.
                if (DistanceFromOrigin <= 1)
                    return 0;
                if (DistanceToDestination <= 1)
                    return 0;

                
                // Danger needs at least ten walkers and at least five per assigned agent; for
                // three agents and 25 walkers both checks pass and the count stays under the cap
                // of 30.
                var zeds = (float)ZData.GetWalkersHere(CurrentLocation);
                float minZeds = 10;
                if (zeds < minZeds)
                    return 0;

                float minAgents = _mission.Assigned.Count*5;
                if (zeds < minAgents)
                    return 0;

                float maxZeds = _mission.Assigned.Count * 10;
                // Walkers beyond ten per agent add no further danger.
                zeds = Math.Min(zeds, maxZeds);

                return InterpolationUtilities.Lerp(minAgents, maxZeds, zeds);
            }
        }

        /// <summary>
        /// Like LocationDanger, but it sums walkers over all neighbouring locations, leaves out the
        /// centre itself and has none of the route or building checks.
        /// </summary>
        public static float GetTroubleRatioInBorders(Location centreLocation, int agentsAffected)
        {
            if (agentsAffected <= 0)
                return 0;
            var zData = centreLocation.Town.Zombies;
            float zeds = centreLocation.Borders.BorderLocations.Aggregate(0f, (current, bLoc) => current + zData.GetWalkersHere(bLoc.Value));
            float minZeds = 10F;
            // Uses <= where LocationDanger uses <, so exactly ten walkers already gives zero here.
            if (zeds <= minZeds)
                return 0;
            float minAgents = agentsAffected * 5f;
            if (zeds < minAgents)
                return 0;
            float maxZeds = agentsAffected * 10f;
            zeds = Math.Min(zeds, maxZeds);

            return InterpolationUtilities.Lerp(minAgents, maxZeds, zeds);
        }

        int DistanceFromOrigin  { get { return Route.IndexOf(CurrentLocation); } }
        /// <summary>
        /// Route steps left; this and DistanceFromOrigin are both measured as route indices.
        /// </summary>
        int DistanceToDestination { get { return Route.IndexOf(_mission.Destination) - Route.IndexOf(CurrentLocation); } }
        float RouteProgress { get { return InterpolationUtilities.Lerp(0.0F, Route.IndexOf(_mission.Destination), Route.IndexOf(CurrentLocation)); } }

        /// <summary>
        /// Chance mission will be hit by disruption slowdown/damage and returned to origin
        /// </summary>
        public float DisruptChance
        {
            get
            {
                // Either factor being zero, for example when the route already has disruption text
                // or the location is safe, gives zero overall.
                float result = BaseDisruptionChance * LocationDanger;
                
                return result;
            }
        }

        public TravelDisruptor(Mission mission)
        {
            _mission = mission;
        }

        public bool TryDisrupt()
        {
            // The incident happens only if the chance is at least Rng.Value.
            if(DisruptChance < Rng.Value)
                return false;
            // Missions heading back are never disrupted, even after a successful roll.
            if(_mission.IsReturning)
                return false;

            // A coin picks split or damage; if the split attempt declines, the result is false and
            // damage is not tried in its place.
            if (Coin.Toss())
                return TrySplit(false);
            return TryDamage();
        }

        public bool TrySplit(bool force = false)
        {
            // Relationship states are compared by order, so an unforced split needs the average
            // state to be below LIKE.
            if (!force && AvgRelState >= RelationshipStates.LIKE)
                return false;
            // Fewer than three agents never split, even when forced, so the remaining group keeps
            // at least two members.
            if (_mission.Assigned.Count < 3)
                return false;
            // Far from the midpoint of the route, half of the attempts are dropped, forced ones
            // included.
            if (Math.Abs(RouteProgress - 0.5F) > 0.25F)
                if(Coin.Toss())
                    return false;
            AgentWorldData priest = _mission.Assigned.OfOccupation(Occupation.Flags.PRIEST).FirstOrDefault();
            // A priest, or below a disliking group, can settle the argument: text is set and true
            // returned, but nobody leaves.
            if (!force && priest != null && Coin.Toss())
            {
                Text = "The group argued on the way to the " + _mission.Destination.Name.ToLower() + ", but " + priest.Identity.FirstName + " calmed everyone down. ";
                return true;
            }

            if (!force && AvgRelState == RelationshipStates.DISLIKE && Coin.Toss())
            {
                Text = NumericUtilities.Random(AvoidStrings);
                return true;
            }

            // The first angry pair is preferred; otherwise any random pair of the assigned agents
            // is used.
            var pair = RelationshipBasic.AngryPairs(_mission.Assigned, true).FirstOrDefault() ?? NumericUtilities.Random(RelationshipBasic.AllPairs(_mission.Assigned));
            if (pair == null)
                throw new Exception("Couldn't find unhappy pair when splitting mission, which should be impossible");
            
            AgentWorldData splitter = NumericUtilities.Random(pair.AsList);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(pair.FirstNames + " argued on the way to the "+ _mission.Destination.Name.ToLower() + ". ");
            sb.Append("The commotion attracted nearby zombies and " + splitter.Identity.FirstName + " split from the group. ");
            sb.Append(splitter.HeSheIt(true) + " is heading back to the " + _mission.Origin.NameLowerAndAddress + ". ");
            Text = sb.ToString();
            // Text is set before the split, and the returned true marks a disruption and not an
            // injury.
            SplitToOrigin(splitter);
            return true;
        }

        void SplitToOrigin(AgentWorldData splitter)
        {
            // The splitter must leave this mission before joining the new one, so they are not
            // assigned to both.
            _mission.RemoveAgent(splitter);
            // Created from the current location's mission data, so it may reuse a pending breach
            // from there to the origin; it is not executed here.
            Breach mission = CurrentLocation.MissionController.CreateMission(OrderTemplate.Flags.BREACH,
                _mission.Origin) as Breach;
            mission.IsFleeing = true;
            mission.RiskAversion = Mission.RiskAversions.HIGH;
            mission.AssignAgent(splitter);
            // The text is stored on the new mission's Disruptor ahead of time as the story of the
            // way home.
            mission.Disruptor.Text = splitter.Identity.FirstName + " found " +
                splitter.HisHerIts(false) + " way back to the " + mission.Destination.Name.ToLower() +
                " after becoming separated from he group. ";
            SurvivorManagerGameEntity.Orders.AllocateBreachRoomForAgent(mission, splitter, mission.Plan.GetAgentStartRoom(splitter));
        }

        /// <summary>
        /// Trigger a scene where the group is mauled by zombies and a message explainign the event. Does not expect to split.
        /// Returns true if a member of the group is injured
        /// </summary>
        bool TryDamage()
        {
            // The assigned agent with the highest DEFEND skill is the one who gets caught.
            AgentWorldData hero = _mission.Assigned.OrderByDescending(a => a.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND)).FirstOrDefault();
            string avoidGroupee = "The group";
            // Small groups of two or fewer are named instead of being called the group.
            if(_mission.Assigned.Count <= 2)
                avoidGroupee = _mission.Assigned.FirstNames(true);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(avoidGroupee + " stumbled into a pack of zombies on the way to the " + _mission.Destination.Name.ToLower() + ". ");
            sb.Append(hero.Identity.FirstName + " was caught in the thick of it. ");
            // A DEFEND score above 0.5 avoids the pack; Text is still set, so this outcome also
            // counts as a disruption.
            if (hero.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND) > 0.5f)
            {
                sb.Append("But " + hero.HeSheIt(false) + " avoided them. ");
                Text = sb.ToString();
                return false;
            }
            // Collects agents in neighbouring buildings with living occupants whose current order
            // there is PATROL, sorted by patrol skill from lowest up, so the least skilled
            // patroller is named.
            var possibleHelpers = CurrentLocation.Borders.BorderLocations.Values.Where(border => border.Category == Location.Categories.BUILDING && border.Agents.AgentsHere.Living().Any()).ToList().SelectMany(building => building.Agents.AgentsHere, (building, agent) => new {building, agent}).Select(a => new {a, agentOrder = a.building.Orders.GetOrderOfAgentHere(a.agent)}).Where(a => a.agentOrder.Template.Flag == OrderTemplate.Flags.PATROL).OrderBy(a => a.a.agent.Personal.GetActualSkillScore(OrderTemplate.Flags.PATROL)).Select(a => a.a.agent).ToList();
        
            if (possibleHelpers.Any())
            {
                
                sb.Append("But " + possibleHelpers.First().Identity.FirstName + " was patrolling nearby and helped distract the zombies. ");
                
                Text = sb.ToString();
                return false;
            }


            Antagonist zeds = CurrentLocation.Town.Scenario.Data.MiscTemplates.GetAntagonist(Antagonist.Flags.ZOMBIE);
            // A minor zombie injury is attempted; a null result means none was caused and the text
            // says so.
            Injury injury = hero.Status.CauseInjury(Severity.Flags.MINOR, zeds);
            if (injury != null)
            {
                sb.Append(hero.HeSheIt(true) + " broke free, but was injured. ");

                Dictionary<AgentWorldData, List<Injury>> injuries = new Dictionary<AgentWorldData, List<Injury>>()
                {
                    {
                        hero, new List<Injury>()
                        {
                            injury
                        }
                    }
                };

                CinematicData cData = new CinematicData()
                {
                    Injuries = Breach.GetInjuryCinematics(injuries)
                };
                var entry = new SimpleEntry(CurrentLocation, null, null, null);
                
                entry.AttachCinematicData(cData);
                // Only a real injury adds a diary entry, with the injury cinematic attached.
                DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
                

                Text = sb.ToString();
                return true;
            }
            sb.Append("But " + hero.HeSheIt(false) + " avoided injury. ");
            Text = sb.ToString();
            return false;

        }

        /// <summary>
        /// Messages for a group that dislikes each other but still stays together; one is picked at
        /// random in TrySplit.
        /// </summary>
        static readonly string[] AvoidStrings = new[]
        {
                "On the way, the group had an argument. Luckily, they didn't let it interrupt the mission. ",
                        "The group encountered several zombies on the way. They argued about which way to go, but they managed to stick together. "
            };
    }
}
