/*
 * Partitions agents into numbered camps and narrates friction between them. GetNaturalCamps does
 * the grouping: it seeds each camp with a leader (its first member), then sends each remaining
 * agent to the leader it relates to best. It can optionally trim the camp count according to how
 * the group gets along. MultiCamp holds the result, while FocusedCamps fills camps explicitly and
 * pairs each with a focus value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places.Data;
using Dalrolin.Core;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player {
    public class MultiCamp
    {
        /// <summary>
        /// Each camp's leader is its first member. First throws on an empty list, so every camp
        /// must have a member when this is read.
        /// </summary>
        public Dictionary<int, AgentWorldData> Leaders { get { return Camps.ToDictionary(x => x.Key, x => x.Value.First()); } }
        public Dictionary<int, List<AgentWorldData>> Camps = new Dictionary<int, List<AgentWorldData>>();

        public int CampCount
        {
            // Counts only camps that have members, so the result can be lower than the number of
            // camp keys.
            get { return Camps.Count(x => x.Value.Any()); }
        }

        public MultiCamp(IEnumerable<AgentWorldData> agents, bool autoAssign, bool adjustCampsForRels, params int[] campNumbers)
        {
            foreach (int campNumber in campNumbers)
            {
                // Dictionary.Add throws on a repeated camp number.
                Camps.Add(campNumber, new List<AgentWorldData>());
            }
            if (autoAssign)
            {
                AssignCamps(agents.Distinct().ToList());
            }
        }

        private void AssignCamps(List<AgentWorldData> agents)
        {
            // Only the number of camps is kept; the result is keyed 1 to Count, which replaces the
            // numbers passed to the constructor.
            Camps = GetNaturalCamps(agents, Camps.Count, false);
        }

        /// <summary>
        /// Closer group relationships mean fewer camps. Example: maxCount 4 and NEUTRAL give 4 - 2
        /// = 2 before noise, while FRIENDS with maxCount 3 gives -1, which is clamped up to 1.
        /// ENEMIES keeps the full count, and any unlisted state adjusts by 0. Noise is applied
        /// before the clamp, so the result stays between 1 and maxCount.
        /// </summary>
        private static int AdjustCountForRels(SocialData.RelationshipStates relState, int maxCount, bool noisy = true)
        {
            int adjustment = 0;
            switch (relState)
            {
                case SocialData.RelationshipStates.ENEMIES:
                    adjustment = 0;
                    break;
                case SocialData.RelationshipStates.DISLIKE:
                    adjustment = -1;
                    break;
                case SocialData.RelationshipStates.NEUTRAL:
                    adjustment = -2;
                    break;
                case SocialData.RelationshipStates.LIKE:
                    adjustment = -3;
                    break;
                case SocialData.RelationshipStates.FRIENDS:
                    adjustment = -4;
                    break;
            }
            if (noisy)
            {
                adjustment -= Rng.Range(-1, 2);
            }
            return Maths.Clamp(maxCount + adjustment, 1, maxCount);
        }

        public static Dictionary<int, List<AgentWorldData>> GetNaturalCamps(IEnumerable<AgentWorldData> agents, int campCount, bool adjustCountForRels)
        {

            if (adjustCountForRels)
            {
                // Social data is read through the first agent, so agents must be non-empty on this
                // path.
                campCount = AdjustCountForRels(agents.First().Controller.Social.GetAverageRelationshipsAsState(agents), campCount);
            }
            Dictionary<int, List<AgentWorldData>> camps = new Dictionary<int, List<AgentWorldData>>();
            for (int i = 0; i < campCount; i++)
            {
                camps.Add(i + 1, new List<AgentWorldData>());
            }
            List<AgentWorldData> agentsNotYetCamped = agents.ToList();
            // With no more agents than camps, each agent gets its own camp in shuffled order and
            // no leader logic runs. Example: two agents and three camps with shuffled keys 3, 1, 2
            // put the first agent in camp 3 and the second in camp 1, leaving camp 2 empty.
            if (agentsNotYetCamped.Count <= camps.Count)
            {
                List<int> shuffledCampNumbers = camps.Keys.Shuffle().ToList();
                foreach (AgentWorldData agent in agentsNotYetCamped.ToList())
                {
                    int agentNumber = agentsNotYetCamped.IndexOf(agent);
                    int campIndex = shuffledCampNumbers.ElementAt(agentNumber);
                    camps[campIndex].Add(agent);
                }
                return camps;
            }
            // Seeding: the first camp takes the first remaining agent as is. Each later camp takes
            // the agent that LeastPopularAmongGroups returns for the leaders already placed.
            foreach (KeyValuePair<int, List<AgentWorldData>> camp in camps.ToList())
            {
                List<AgentWorldData> leaders = GetLeaders(camps);
                if (!leaders.Any())
                {
                    AgentWorldData firstAgent = agentsNotYetCamped.First();
                    camps[camp.Key].Add(firstAgent);
                    agentsNotYetCamped.Remove(firstAgent);
                    continue;
                }
                AgentWorldData leastPopularAmongLeaders = SocialData.LeastPopularAmongGroups(leaders, agentsNotYetCamped);
                camps[camp.Key].Add(leastPopularAmongLeaders);
                agentsNotYetCamped.Remove(leastPopularAmongLeaders);
            }
            if (!agentsNotYetCamped.Any())
            {
                throw new Exception("Can't assign agents to leaders in a multicamp - everyone's been assigned");
            }
            List<AgentWorldData> finalLeaders = GetLeaders(camps);
            if (!finalLeaders.Any())
            {
                throw new Exception("Couldn't find any leaders?");
            }
            SocialData soc = finalLeaders.First().Controller.Social;
            foreach (AgentWorldData agent in agentsNotYetCamped)
            {
                // Shuffling before the stable OrderByDescending breaks ties between equally
                // related leaders at random. The agent then joins the camp that contains the
                // top-ranked leader.
                var ranked = finalLeaders.Shuffle().ToList().OrderByDescending(l => soc.GetRelationship(l, agent));
                int camp = camps.First(c => c.Value.Contains(ranked.First())).Key;
                camps[camp].Add(agent);
            }
            return camps;
        }

        private static List<AgentWorldData> GetLeaders(Dictionary<int, List<AgentWorldData>> camps)
        {
            // Leaders come in dictionary enumeration order, and empty camps are skipped.
            return camps.Where(a => a.Value.Any()).Select(a => a.Value.First()).ToList();
        }

        private List<AgentWorldData> GetLeaders()
        {
            return GetLeaders(Camps);
        }

        /// <summary>
        /// Living members of every other camp get a -2 relationship adjustment with the living
        /// members of angryAt. Camps are excluded by reference, so angryAt must be the same list
        /// instance held in Camps for it to stay off the angry side.
        /// </summary>
        public string AllAngryAtCamp(List<AgentWorldData> angryAt)
        {
            if (angryAt == null || !angryAt.Any())
            {
                return string.Empty;
            }
            List<AgentWorldData> otherCamps = angryAt.Living().ToList();
            if (!otherCamps.Any())
            {
                return string.Empty;
            }
            SocialData social = angryAt.First().Controller.Social;
            List<AgentWorldData> angryCampMembers = Camps.Values.Where(x => x != angryAt && x.Living().Any()).SelectMany(x => x).Living().ToList();
            if (!angryCampMembers.Any())
            {
                return string.Empty;
            }
            social.AdjustRelationshipBetweenGroups(angryCampMembers, otherCamps, -2);
            string otherCampsString = otherCamps.NamePairEveryone(3, "everyone", true);
            string normalCampsString = angryCampMembers.NamePairEveryone(3, "Everyone", true);
            if (angryCampMembers.Count == 2)
            {
                return normalCampsString + " " + angryCampMembers.IsAre(false) + " annoyed at " + otherCampsString + ". ";
            }
            return normalCampsString + " is annoyed at " + otherCampsString + ". ";
        }
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("MULTI CAMPS... ");
            foreach (KeyValuePair<int, List<AgentWorldData>> camp in Camps)
            {
                sb.AppendLine(camp.Key + ": " + camp.Value.FullNames(true));
            }
            return sb.ToString();
        }
    }

    public class FocusedCamps<TFocalThing> : MultiCamp
    {
        public Dictionary<int, TFocalThing> CampFocus { get; private set; }

        /// <summary>
        /// Passes autoAssign as false, so the camps start empty and are filled one at a time
        /// through SetCamp.
        /// </summary>
        public FocusedCamps(IEnumerable<AgentWorldData> agents, bool adjustForRels, params int[] camps) : base(agents, false, adjustForRels, camps)
        {
            // Every camp number starts with default(TFocalThing) as its focus.
            CampFocus = camps.ToDictionary(x => x, x => default(TFocalThing));
        }

        public void SetCamp(int number, List<AgentWorldData> agents, TFocalThing focus)
        {
            // Stores the caller's list itself and replaces any earlier members. A number not given
            // to the constructor adds a new camp through the indexer.
            Camps[number] = agents;
            CampFocus[number] = focus;
        }
    }
}
