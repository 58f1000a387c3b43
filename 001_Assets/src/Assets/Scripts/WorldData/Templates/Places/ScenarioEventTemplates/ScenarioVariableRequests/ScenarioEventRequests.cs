/*
 * Resolves locations, single agents and agent groups for scenario events from a list of focal
 * agents. Most methods treat the first focal agent as the representative, using its current
 * location, its controller's sector or its controller's social data. Group splits come back as
 * dictionaries keyed by DILEMMA_SUPPORTER_GROUP_A and DILEMMA_SUPPORTER_GROUP_B, and GetGroup
 * throws for those two keys. Selections draw on NumericUtilities.Random and Rng.Range, so repeated
 * calls can differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ScenarioVariableRequests;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ScenarioVariableRequests
{
    /// <summary>
    /// Helper class for getting agents, groups of agents, and locations for 
    /// for ScenarioEvents
    /// </summary>
    public static class ScenarioEventRequests
    {
        #region Flags for grabbing an individual or group of interest
        public enum LocationRequests
        {
            FOCAL_LOCATION,
            LOCATION_OF_INTEREST,
        }

        public enum AgentRequests
        {
            MOST_INJURED,
            DILEMMA_SUPPORTER_A,
            DILEMMA_SUPPORTER_B,
            // any at all
            RANDOM_AGENT
        }

        public enum GroupRequests
        {
            DILEMMA_SUPPORTER_GROUP_A,
            DILEMMA_SUPPORTER_GROUP_B,
            ENEMY_PAIR,
            FRIENDLY_PAIR,
            EVERYONE_HERE
        }

        #endregion

        public static Location GetLocationFromAgents(LocationRequests flag, List<AgentWorldData> focalAgents)
        {
            switch (flag)
            {
                case LocationRequests.FOCAL_LOCATION:
                    return focalAgents.First().Place.CurrentLocation;
                // Picks a random building from the first agent's controller's current sector town
                // map, leaving out the building the first agent is in.
                case LocationRequests.LOCATION_OF_INTEREST:
                    return NumericUtilities.Random(focalAgents.First().Controller.CurrentSector.TownMap.Buildings
                            .Where(b => b != focalAgents.First().Place.CurrentLocation));
                default:
                    throw new Exception("No request associated with " + flag);
            }
        }

        public static AgentWorldData GetAgent(AgentRequests flag, List<AgentWorldData> focalAgents)
        {
            // RANDOM_AGENT is the only value resolved here; any other AgentRequests value reaches
            // the throw below.
            if (flag == AgentRequests.RANDOM_AGENT)
            {
                return NumericUtilities.Random(focalAgents);
            }
            throw new Exception("No request associated with " + flag);
        }

        public static List<AgentWorldData> GetGroup(GroupRequests flag, List<AgentWorldData> focalAgents)
        {
            // Rejects a null list or a single agent; an empty list passes this check and then
            // fails at First() below.
            if (focalAgents == null || focalAgents.Count == 1)
            {
                throw new Exception("Can't get a sub group from a group of size 1");
            }

            // take the first focal agent, as the representative agent rom whose perspective we'll get
            // a group of agents to present in this scenario event
            var perspective = focalAgents.First().Controller.Social;

            // this is the group of characters we'll ask script writers to manipulate
            switch (flag)
            {
                // Both dilemma group keys are produced only by GetDilemmaSupportersAroundPerson
                // and GetOpposingGroups, so asking for either one here throws.
                case GroupRequests.DILEMMA_SUPPORTER_GROUP_A:
                    throw new Exception("Can't extract generic dilemma groups; use GetDilemmaSupportersAroundPerson or GetOpposingGroups");
                case GroupRequests.DILEMMA_SUPPORTER_GROUP_B:
                    throw new Exception("Can't extract generic dilemma groups; use GetDilemmaSupportersAroundPerson or GetOpposingGroups");
                case GroupRequests.ENEMY_PAIR:
                    // The pair is chosen among the focal agents, with relationship states read
                    // from the first agent's social data.
                    return perspective.GetRandomRelationshipPairOfState(
                         SocialData.RelationshipStates.ENEMIES,
                         focalAgents);
                case GroupRequests.FRIENDLY_PAIR:
                    return perspective.GetRandomRelationshipPairOfState(
                        SocialData.RelationshipStates.FRIENDS,
                        focalAgents);
                case GroupRequests.EVERYONE_HERE:
                    // Everyone is read from the location itself rather than from focalAgents, so
                    // the result is not limited to the list passed in.
                    return focalAgents.First().Place.CurrentLocation.Agents.AgentsHere.ToList();
                default:
                    throw new ArgumentOutOfRangeException("flag", flag, null);
            }
        }

        // Broken into two groups depending on character's relationship to person of interest
        public static Dictionary<GroupRequests, List<AgentWorldData>> GetDilemmaSupportersAroundPerson(List<AgentWorldData> focalAgents, 
            AgentWorldData personOfInterest)
        {
            // A copy is taken so that removing the person of interest leaves the caller's list
            // unchanged; Remove drops only the first occurrence.
            var focalAffected = focalAgents.ToList();
            if (focalAgents.Contains(personOfInterest))
            {
                focalAffected.Remove(personOfInterest);
            }

            // At least two remaining agents keep both groups non-empty: with two, firstGroupSize
            // is 1 and each group gets one agent.
            if (focalAffected.Count < 2)
            {
                throw new Exception("Can't get dilemma supporters; less than two supplied");
            }

            // the size of the first group is half the size of the focal agents
            var firstGroupSize = (int)Math.Floor(focalAffected.Count / 2.0f);
            // Each agent's relationship is read from its own controller's social data, and the
            // list is sorted strongest first; with five agents, floor(5 / 2) = 2 go to group A and
            // the other three to group B.
            var orderedByRelationshipToPoi = focalAffected.Select(c => new
            {
                c,
                rel = c.Controller.Social.GetRelationship(c, personOfInterest)
            }).OrderByDescending(a => a.rel).Select(a => a.c).ToList();

            return new Dictionary<GroupRequests, List<AgentWorldData>>()
            {
                { GroupRequests.DILEMMA_SUPPORTER_GROUP_A, orderedByRelationshipToPoi.Take(firstGroupSize).ToList() },
                { GroupRequests.DILEMMA_SUPPORTER_GROUP_B, orderedByRelationshipToPoi.Skip(firstGroupSize).ToList() },
            };
        }

        /// <summary>
        /// Using a combination of friendship and popularity, break the input characters (focal agents)
        /// into two groups around opposing charismatic agents.
        /// 
        /// The "charismatic agent" with the most friends is put in the the first group.
        /// From there all agents are eached to opposing groups separeted around 
        /// the second charismatic agent with the least friendship with the first charsimatic agent
        /// **weighted towards whichever charismatic agent they already like**
        /// 
        /// throw exception if this function can't split the characters into two groups
        /// </summary>
        public static Dictionary<GroupRequests, List<AgentWorldData>> GetOpposingGroups(List<AgentWorldData> focalAgents)
        {
            // A split needs at least two agents.
            if (focalAgents.Count < 2)
            {
                throw new Exception("Can't get opposing groups, only one agent here");
            }

            // With exactly two agents no social data is consulted: the first goes to group A and
            // the second to group B.
            if (focalAgents.Count == 2)
            {
                return new Dictionary<GroupRequests, List<AgentWorldData>>()
                {
                    { GroupRequests.DILEMMA_SUPPORTER_GROUP_A, new List<AgentWorldData>() { focalAgents.First() }},
                    { GroupRequests.DILEMMA_SUPPORTER_GROUP_B, new List<AgentWorldData>() { focalAgents.ElementAt(1) }}
                };
            }

            if (focalAgents.Count == 3)
            {
                // With three agents, the most popular agent and the agent most friendly toward it
                // form group A, and the remaining agent forms group B.
                var leader = SocialData.MostPopular(focalAgents);
                var right = SocialData.MostFriendly(focalAgents, leader);
                var left = focalAgents.Where(a => a != leader && a != right).First();

                return new Dictionary<GroupRequests, List<AgentWorldData>>()
                {
                    { GroupRequests.DILEMMA_SUPPORTER_GROUP_A, new List<AgentWorldData>() { leader, right } },
                    { GroupRequests.DILEMMA_SUPPORTER_GROUP_B, new List<AgentWorldData>() { left } }
                };
            }

            // With four or more agents, the most popular agent seeds group A and the agent least
            // friendly toward it seeds group B.
            var leaderA = SocialData.MostPopular(focalAgents);
            var antagA = SocialData.LeastFriendly(focalAgents, leaderA);
          
            var supA = new List<AgentWorldData>() { leaderA };

            var supB = new List<AgentWorldData>() { antagA };

            // Both seeds are excluded here so that neither one is placed a second time by the
            // loop.
            var restOfAgents = focalAgents.Where(a => a != leaderA && a != antagA).ToList();

            // Every relationship in the loop is measured from leaderA's social data, not from each
            // agent's own.
            var perspective = leaderA.Controller.Social;

            foreach (var agentWorldDatum in restOfAgents)
            {
                var valToBeat = perspective.GetRelationship(agentWorldDatum, antagA);

                // A random draw bounded by the agent's relationship to antagA must exceed its
                // relationship to leaderA for the agent to join group B. A draw equal to that
                // value goes to group A. For example, with 10 toward antagA and 4 toward leaderA,
                // only draws above 4 send the agent to group B.
                if (Rng.Range(0, valToBeat + 1) > perspective.GetRelationship(agentWorldDatum, leaderA))
                {
                    supB.Add(agentWorldDatum);
                } else
                {
                    supA.Add(agentWorldDatum);
                }
            }

            return new Dictionary<GroupRequests, List<AgentWorldData>>()
            {
                { GroupRequests.DILEMMA_SUPPORTER_GROUP_A, supA },
                { GroupRequests.DILEMMA_SUPPORTER_GROUP_B, supB }
            };
        }

        /// <summary>
        /// Builds every ordered pair of distinct focal agents in list order and returns the first
        /// pair whose state is ENEMIES in the first agent's social data, or null when no such pair
        /// exists.
        /// </summary>
        private static System.Collections.Generic.Tuple<AgentWorldData, AgentWorldData> GetFirstEnemyPair(List<AgentWorldData> focalAgents)
        {
            var socialData = focalAgents.First().Controller.Social;

            var enemyPair = focalAgents.SelectMany(a1 => focalAgents, (a1, a2) => new { a1, a2 })
                .Where(a => a.a1 != a.a2 && socialData.GetRelationshipState(a.a1,
                                                a.a2) == SocialData.RelationshipStates.ENEMIES)
                .Select(a => new System.Collections.Generic.Tuple<AgentWorldData, AgentWorldData>(a.a1, a.a2)).FirstOrDefault();
            return enemyPair;
        }
    }
}
