/*
 * Builds an activism rumour about one agent, told to the others. An effort option scales how
 * strongly the rumour moves relationships, and a sexuality-demographic option picks whose rights
 * were championed. Both options are registered with the base rumour, and the sentence is put
 * together from their embedded strings.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    /// <summary>
    /// The subject campaigned for the rights of one group: its members warm to them, those
    /// prejudiced against it cool.
    /// </summary>
    public class ActivismRumour : Rumour
    {
        /// <summary>
        /// Picking "for years" makes GetImpactAsScore return 2.5, five times "now and then"; with
        /// no key selected the option adds 0.
        /// </summary>
        private readonly ImpactOption _effort = new ImpactOption(new Dictionary<string, float> { { "now and then", 0.5f }, { "every weekend", 1.5f }, { "for years", 2.5f } }) { OptionSymbol = "EFFORT" };
        private readonly TargetDemographicOption _cause;

        public override string Name { get { return "Activism"; } }

        public ActivismRumour(AgentWorldData agentWithRumour, List<AgentWorldData> otherAgents) : base(agentWithRumour, otherAgents)
        {
            _cause = new TargetDemographicOption(GetDemographicSettings<SexualityDemographic>()) { OptionSymbol = "CAUSE" };
            RegisterRumourOptions(_effort, _cause);
        }

        public override string GetDynamicString()
        {
            return string.Format("{0} campaigned {1} for the rights of {2} people.", AgentWithRumour.Identity.FirstName, _effort.GetEmbeddedString(), _cause.GetEmbeddedString());
        }
    }
}
