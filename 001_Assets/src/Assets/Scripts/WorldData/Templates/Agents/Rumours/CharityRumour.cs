/*
 * Builds a charity rumour: the size of the gift scales its impact, and an age-demographic option
 * picks who the charity served. Both options are registered with the base rumour in the
 * constructor and read back when the sentence is built.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    /// <summary>
    /// The subject gave to a charity for one age group: its members warm to them, those prejudiced
    /// against it cool.
    /// </summary>
    public class CharityRumour : Rumour
    {
        /// <summary>
        /// "their savings" scores 2.5 through GetImpactAsScore and "a month's wages" 1.5; a gift
        /// left unselected scores 0.
        /// </summary>
        private readonly ImpactOption _gift = new ImpactOption(new Dictionary<string, float> { { "some spare change", 0.5f }, { "a month's wages", 1.5f }, { "their savings", 2.5f } }) { OptionSymbol = "GIFT" };
        private readonly TargetDemographicOption _cause;

        public override string Name { get { return "Charity"; } }

        public CharityRumour(AgentWorldData agentWithRumour, List<AgentWorldData> otherAgents) : base(agentWithRumour, otherAgents)
        {
            _cause = new TargetDemographicOption(GetDemographicSettings<AgeDemographic>()) { OptionSymbol = "CAUSE" };
            RegisterRumourOptions(_gift, _cause);
        }

        public override string GetDynamicString()
        {
            return string.Format("{0} gave {1} to a charity for {2} people.", AgentWithRumour.Identity.FirstName, _gift.GetEmbeddedString(), _cause.GetEmbeddedString());
        }
    }
}
