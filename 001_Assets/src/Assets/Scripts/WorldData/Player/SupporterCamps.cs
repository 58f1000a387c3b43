/*
 * Splits agents into a supporting camp and an opposing camp around a focal agent, then applies and
 * narrates relationship changes between them. Construction makes the focal agent's friendliest
 * agent the first friend and the least friendly of the rest the first enemy. Every other agent
 * then joins whichever seed it relates to better. The relationship methods work from the Friends,
 * Enemies and FocalAgent values filled during construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;

namespace Assets.Scripts.WorldData.Player {
    public class SupporterCamps
    {
        public AgentWorldData FocalAgent;
        /// <summary>
        /// Concat and ToList build a fresh list on each read, so AllInvolved can append FocalAgent
        /// without changing Friends or Enemies.
        /// </summary>
        public List<AgentWorldData> CombinedGroups { get { return Friends.Concat(Enemies).ToList(); } }
        public List<AgentWorldData> AllInvolved { get { List<AgentWorldData> combined = CombinedGroups; combined.Add(FocalAgent); return combined; } }
        public List<AgentWorldData> Friends = new List<AgentWorldData>();
        public List<AgentWorldData> Enemies = new List<AgentWorldData>();
        public int DefaultAdjustment = -2;

        public SupporterCamps(IEnumerable<AgentWorldData> agents, AgentWorldData focalAgent)
        {
            // Duplicates and the focal agent itself do not count toward the minimum of two, which
            // gives one seed for each camp.
            if (agents.Where(a => a != focalAgent).Distinct().Count() < 2)
            {
                throw new Exception("Can't create supporter camps around focal agent: need at least two agents to form camps");
            }
            FocalAgent = focalAgent;
            AssignCamps(agents, focalAgent);
        }

        public SupporterCamps(IEnumerable<AgentWorldData> agents)
        {
            if (agents.Distinct().Count() < 3) {
                throw new Exception("Can't create supporter camps: need at least three agents (one for the focal agent; two for each camp");
            }
            // The first agent in the sequence becomes the focal agent, so callers choose the focus
            // through ordering.
            FocalAgent = agents.First();
            AssignCamps(agents.Where(a => a != FocalAgent), FocalAgent);
        }

        private void AssignCamps(IEnumerable<AgentWorldData> agents, AgentWorldData focalAgent)
        {
            // Shuffling varies the order in which candidates reach MostFriendly and LeastFriendly.
            // Excluding mostSupportive from the second search keeps the two seeds apart.
            List<AgentWorldData> uniqueAgents = agents.Where(a => a != focalAgent).Distinct().Shuffle().ToList();
            AgentWorldData mostSupportive = SocialData.MostFriendly(uniqueAgents, focalAgent);
            AgentWorldData leastSupportive = SocialData.LeastFriendly(uniqueAgents.Where(a => a != mostSupportive), focalAgent);
            Friends.Add(mostSupportive);
            Enemies.Add(leastSupportive);
            uniqueAgents.Remove(mostSupportive);
            uniqueAgents.Remove(leastSupportive);
            if (!uniqueAgents.Any())
            {
                return;
            }
            SocialData soc = focalAgent.Controller.Social;
            foreach (AgentWorldData agent in uniqueAgents)
            {
                int friendliness = soc.GetRelationship(agent, mostSupportive);
                int hostility = soc.GetRelationship(agent, leastSupportive);
                // Ties go to Friends: an agent that relates at 3 to the friend seed and 3 to the
                // enemy seed becomes a friend.
                if (friendliness >= hostility)
                {
                    Friends.Add(agent);
                }
                else
                {
                    Enemies.Add(agent);
                }
            }
        }


        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SUPPORT CAMPS - focal agent " + FocalAgent.Identity.FullName + "; supporters " + Friends.FullNames(true) + "; enemies "
                          + Enemies.FullNames(true));
            return sb.ToString();
        }

        public string DefaultEnemyRelationChange()
        {
            return CustomRelationshipAdjustment(DefaultAdjustment, Enemies);
        }

        public string DefaultFriendRelationChange()
        {
            return CustomRelationshipAdjustment(DefaultAdjustment, Friends);
        }

        /// <summary>
        /// The adjustment always runs between the happy group (living friends plus the focal agent
        /// if alive) and the living enemies; unhappyCamp only picks the wording. List does not
        /// override Equals, so only the Friends instance itself gives the first sentence. Any other
        /// sequence, even a copy of Friends, gives the second.
        /// </summary>
        public string CustomRelationshipAdjustment(int adjustment, IEnumerable<AgentWorldData> unhappyCamp)
        {
            List<AgentWorldData> happyGroup = Friends.Living().ToList();
            if (FocalAgent.Status.IsAlive)
            {
                happyGroup.Add(FocalAgent);
            }
            List<AgentWorldData> unhappyGroup = Enemies.Living().ToList();
            // Make sure both camps have living members
            happyGroup = happyGroup.Where(f => f.Status.IsAlive).ToList();
            unhappyGroup = unhappyGroup.Where(f => f.Status.IsAlive).ToList();
            // If either side has no living member, no relationship changes and the message is
            // empty.
            if (!happyGroup.Any() || !unhappyGroup.Any())
            {
                return "";
            }

            happyGroup.First().Controller.Social.AdjustRelationshipBetweenGroups(happyGroup, unhappyGroup, adjustment);
            // Check if Friends or Enemies were unhappy
            if (unhappyCamp.Equals(Friends))
            {
                return happyGroup.FirstNames(true) + " " + happyGroup.IsAre(false) + " unhappy with " + unhappyGroup.FirstNames(true) + ". ";
            }
            else
            {
                return unhappyGroup.FirstNames(true) + " " + unhappyGroup.IsAre(false) + " unhappy with " + happyGroup.FirstNames(true) + ". ";
            }
        }
    }
}
