using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    /// <summary>
    /// A stranger asks to join the group. Each survivor in town forms a first impression of them;
    /// accepting (option 1) brings them into the group with relationships shaped by those
    /// impressions, rejecting (option 2) turns them away.
    /// </summary>
    public class NewArrival : ChoiceEvent
    {
        private readonly Dictionary<AgentWorldData, SocialData.RelationshipStates> _impressions = new Dictionary<AgentWorldData, SocialData.RelationshipStates>();

        /// <summary>
        /// Relationship change applied on acceptance for each first impression.
        /// </summary>
        private static readonly Dictionary<SocialData.RelationshipStates, int> ImpressionAdjustments = new Dictionary<SocialData.RelationshipStates, int>
        {
            { SocialData.RelationshipStates.ENEMIES, -2 },
            { SocialData.RelationshipStates.DISLIKE, -1 },
            { SocialData.RelationshipStates.NEUTRAL, 0 },
            { SocialData.RelationshipStates.LIKE, 1 },
            { SocialData.RelationshipStates.FRIENDS, 2 }
        };

        public AgentWorldData ArrivingAgent { get; private set; }
        public List<AgentWorldData> AllAgentsInTown { get; private set; }
        public override AgentWorldData PivotSurvivor => ArrivingAgent;

        private PlayerController Player => Town.Players.ActivePlayer;

        public NewArrival(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents) { }

        public override void Initialise()
        {
            // The group holds at most five survivors, so a full group can't take anyone in.
            if (Player.Survivors.Count >= 5)
                throw new Exception("Can't create a new arrival - the group is already full");

            // A hidden survivor registered at this building is used up; anywhere else a new one is
            // made without spending a registered slot.
            ArrivingAgent = Player.CreateHiddenSurvivor(Player.HiddenSurvivors.ContainsKey(Location) ? Location : null);
            AllAgentsInTown = Town.Agents.AgentsHere.Living().ToList();
            foreach (var agent in AllAgentsInTown)
                _impressions[agent] = RollFirstImpression(agent);

            ConfigureOptions();

            var name = ArrivingAgent.Identity.FirstName;
            var occupation = ArrivingAgent.Personal.Occupation.Name.AorAn().ToLower();
            var intro = new StringBuilder();
            intro.AppendLine($"{name}, {occupation}, is at the door of the {Location.Name.ToLower()}. {ArrivingAgent.HeSheIt(true)} wants to join the group. ");
            if (Options[1].Supporters.Any()) intro.AppendLine($"{Options[1].Supporters.FirstNames(true)} {Options[1].Supporters.IsAre(false)} taken with {ArrivingAgent.HimHerIt(false)}. ");
            if (Options[2].Supporters.Any()) intro.AppendLine($"{Options[2].Supporters.FirstNames(true)} {Options[2].Supporters.IsAre(false)} suspicious of {ArrivingAgent.HimHerIt(false)}. ");
            UpdateIntroText(intro.ToString());

            DiaryEntry.AppendText($"{name}, {occupation}, turned up at the {Location.Name.ToLower()} asking to join the group. ");
        }

        /// <summary>
        /// A prejudice either way sours the impression (both ways: enemies); otherwise it leans
        /// towards neutral, with liking more likely than dislike.
        /// </summary>
        private SocialData.RelationshipStates RollFirstImpression(AgentWorldData agent)
        {
            bool agentPrejudiced = agent.Personal.Prejudice != null && agent.Personal.Prejudice.GetTargetsOfPrejudice(new[] { ArrivingAgent }).Any();
            bool arrivalPrejudiced = ArrivingAgent.Personal.Prejudice != null && ArrivingAgent.Personal.Prejudice.GetTargetsOfPrejudice(new[] { agent }).Any();
            if (agentPrejudiced && arrivalPrejudiced) return SocialData.RelationshipStates.ENEMIES;
            if (agentPrejudiced || arrivalPrejudiced) return SocialData.RelationshipStates.DISLIKE;

            return new[]
            {
                SocialData.RelationshipStates.DISLIKE,
                SocialData.RelationshipStates.NEUTRAL,
                SocialData.RelationshipStates.NEUTRAL,
                SocialData.RelationshipStates.LIKE,
                SocialData.RelationshipStates.LIKE,
                SocialData.RelationshipStates.FRIENDS
            }.Random();
        }

        /// <summary>
        /// Agents not in town when the arrival came have no impression and count as neutral.
        /// </summary>
        public SocialData.RelationshipStates GetFirstImpression(AgentWorldData agent)
        {
            SocialData.RelationshipStates impression;
            return _impressions.TryGetValue(agent, out impression) ? impression : SocialData.RelationshipStates.NEUTRAL;
        }

        public override void ConfigureOptions()
        {
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption());
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption());

            Options[1].Title = "ACCEPT";
            Options[1].Description = $"{ArrivingAgent.Identity.FirstName} will join the group";
            Options[1].Supporters = AllAgentsInTown.Where(a => GetFirstImpression(a) > SocialData.RelationshipStates.NEUTRAL).ToList();
            Options[1].ComplexOutcomes.Add(Accept);

            Options[2].Title = "REJECT";
            Options[2].Description = $"{ArrivingAgent.Identity.FirstName} will be turned away";
            Options[2].Supporters = AllAgentsInTown.Where(a => GetFirstImpression(a) < SocialData.RelationshipStates.NEUTRAL).ToList();
            Options[2].ComplexOutcomes.Add(Reject);
        }

        private string Accept()
        {
            Player.RegisterSurvivor(ArrivingAgent);
            ArrivingAgent.Place.MoveTo(Location.Hierarchy.Children.Cast<Partition>().Where(r => r.IsRoom).Random());

            // Relationships are created on registration; the first impressions then push them.
            foreach (var impression in _impressions)
            {
                if (impression.Key.Status.IsDead) continue;
                int change = ImpressionAdjustments[impression.Value];
                if (change != 0) Player.Social.AdjustRelationship(impression.Key, ArrivingAgent, change);
            }

            return $"{ArrivingAgent.Identity.FirstName} was let in and joined the group. ";
        }

        private string Reject()
        {
            return $"{ArrivingAgent.Identity.FirstName} was turned away. {ArrivingAgent.HeSheIt(true)} didn't take it well. ";
        }
    }
}
