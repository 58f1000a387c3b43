/*
 * Builds a celebrity rumour in which the fame level scales its impact and an occupation option
 * picks the fan group; both options are registered with the base rumour and feed the sentence.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    /// <summary>
    /// The subject was famous among one occupation: the listeners of that occupation warm to them.
    /// </summary>
    public class CelebrityRumour : Rumour
    {
        private readonly ImpactOption _fame = new ImpactOption(new Dictionary<string, float> { { "a little", 0.5f }, { "quite", 1.5f }, { "very", 2.5f } }) { OptionSymbol = "FAME" };
        private readonly TargetOccupationOption _fans;

        public override string Name { get { return "Celebrity"; } }

        public CelebrityRumour(AgentWorldData agentWithRumour, List<AgentWorldData> otherAgents) : base(agentWithRumour, otherAgents)
        {
            // Set in the constructor because a field initializer cannot call the instance method
            // GetOccupationSettings; it must be assigned before registration, or a null option
            // would be passed.
            _fans = new TargetOccupationOption(GetOccupationSettings()) { OptionSymbol = "FANS" };
            RegisterRumourOptions(_fame, _fans);
        }

        public override string GetDynamicString()
        {
            return string.Format("{0} was {1} famous among {2}.", AgentWithRumour.Identity.FirstName, _fame.GetEmbeddedString(), _fans.GetEmbeddedString());
        }
    }
}
