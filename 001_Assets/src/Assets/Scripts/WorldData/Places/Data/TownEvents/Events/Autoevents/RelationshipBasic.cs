using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    /// <summary>
    /// Two focal survivors spend the hour together and their relationship drifts: enemies and
    /// those who dislike each other argue, friends and those who like each other grow closer, and
    /// neutral pairs go either way.
    /// </summary>
    public class RelationshipBasic : SilentEvent
    {
        public AgentWorldDataPair Pair { get; private set; }
        public SocialData.RelationshipStates State { get; private set; }

        public RelationshipBasic(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            var social = Location.Town.Players.ActivePlayer.Social;
            // Agents whose relationships are frozen take no part.
            var candidates = FocalAgents.Living().Where(a => !social.BlockAdditionalRelationshipAdjustments.Contains(a)).ToList();
            Pair = AllPairs(candidates).Random();
            if (Pair == null)
                throw new System.Exception("Can't run a relationship event - fewer than two survivors available");

            State = social.GetRelationshipState(Pair.First, Pair.Second);
            ComplexOutcomes.Add(GetMessage);
        }

        /// <summary>
        /// Every unordered pair of distinct living agents, each pair once.
        /// </summary>
        public static List<AgentWorldDataPair> AllPairs(IEnumerable<AgentWorldData> agents)
        {
            var living = agents.Living().Distinct().ToList();
            var pairs = new List<AgentWorldDataPair>();
            for (int i = 0; i < living.Count; i++)
                for (int j = i + 1; j < living.Count; j++)
                    pairs.Add(new AgentWorldDataPair(living[i], living[j]));
            return pairs;
        }

        /// <summary>
        /// The pairs who are enemies, and with includeDislike also those who dislike each other;
        /// the worst relationships come first.
        /// </summary>
        public static List<AgentWorldDataPair> AngryPairs(IEnumerable<AgentWorldData> agents, bool includeDislike)
        {
            var pairs = AllPairs(agents);
            if (!pairs.Any()) return pairs;

            var social = pairs.First().First.Controller.Social;
            var threshold = includeDislike ? SocialData.RelationshipStates.DISLIKE : SocialData.RelationshipStates.ENEMIES;
            return pairs.Select(p => new { p, state = social.GetRelationshipState(p.First, p.Second) })
                .Where(a => a.state <= threshold)
                .OrderBy(a => a.state)
                .Select(a => a.p)
                .ToList();
        }

        private string GetMessage()
        {
            var social = Location.Town.Players.ActivePlayer.Social;
            var first = Pair.First.Identity.FirstName;
            var second = Pair.Second.Identity.FirstName;

            bool closer = State > SocialData.RelationshipStates.NEUTRAL
                          || (State == SocialData.RelationshipStates.NEUTRAL && Coin.Toss());
            if (closer)
            {
                social.AdjustRelationship(Pair.First, Pair.Second, 1);
                return first + " and " + second + " spent some time talking. They're getting along better. ";
            }

            social.AdjustRelationship(Pair.First, Pair.Second, -1);
            return first + " and " + second + " got into an argument. ";
        }
    }
}
