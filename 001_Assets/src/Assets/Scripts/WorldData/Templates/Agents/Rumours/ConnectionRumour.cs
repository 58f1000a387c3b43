/*
 * Builds a connection rumour in which closeness scales the impact and an occupation option names
 * the contacts; the two options are registered with the base rumour and supply the sentence's
 * middle words.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    /// <summary>
    /// The subject knows people in one occupation: the listeners of that occupation warm to them.
    /// </summary>
    public class ConnectionRumour : Rumour
    {
        /// <summary>
        /// Scores 0.5, 1.5 and 2.5; ImpactOption copies this dictionary into its own, and an option
        /// left unselected scores 0.
        /// </summary>
        private readonly ImpactOption _closeness = new ImpactOption(new Dictionary<string, float> { { "loosely", 0.5f }, { "well", 1.5f }, { "closely", 2.5f } }) { OptionSymbol = "CLOSENESS" };
        private readonly TargetOccupationOption _contacts;

        public override string Name { get { return "Connection"; } }

        public ConnectionRumour(AgentWorldData agentWithRumour, List<AgentWorldData> otherAgents) : base(agentWithRumour, otherAgents)
        {
            _contacts = new TargetOccupationOption(GetOccupationSettings()) { OptionSymbol = "CONTACTS" };
            RegisterRumourOptions(_closeness, _contacts);
        }

        public override string GetDynamicString()
        {
            return string.Format("{0} is {1} connected with {2}.", AgentWithRumour.Identity.FirstName, _closeness.GetEmbeddedString(), _contacts.GetEmbeddedString());
        }
    }
}
