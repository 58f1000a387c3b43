/*
 * Builds a crime rumour: the chosen deed scales its impact, and a wealth-demographic option picks
 * the people the crime helped. Both options are registered with the base rumour and filled into
 * the sentence.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    /// <summary>
    /// The subject broke the law for one wealth class: its members warm to them, those prejudiced
    /// against it cool.
    /// </summary>
    public class CrimeRumour : Rumour
    {
        private readonly ImpactOption _deed = new ImpactOption(new Dictionary<string, float> { { "shoplifted", 0.5f }, { "burgled a house", 1.5f }, { "robbed a bank", 2.5f } }) { OptionSymbol = "DEED" };
        private readonly TargetDemographicOption _beneficiaries;

        public override string Name { get { return "Crime"; } }

        public CrimeRumour(AgentWorldData agentWithRumour, List<AgentWorldData> otherAgents) : base(agentWithRumour, otherAgents)
        {
            // Built in the constructor because a field initializer cannot call the base-class
            // method GetDemographicSettings; its symbol is "FOR", not the field's name.
            _beneficiaries = new TargetDemographicOption(GetDemographicSettings<WealthDemographic>()) { OptionSymbol = "FOR" };
            RegisterRumourOptions(_deed, _beneficiaries);
        }

        public override string GetDynamicString()
        {
            return string.Format("{0} once {1} to help {2} people.", AgentWithRumour.Identity.FirstName, _deed.GetEmbeddedString(), _beneficiaries.GetEmbeddedString());
        }
    }
}
