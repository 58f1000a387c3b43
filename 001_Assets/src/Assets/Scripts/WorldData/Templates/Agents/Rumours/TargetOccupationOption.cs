/*
 * A target option over occupations. Listeners with the selected occupation support it, and nobody
 * is a detractor. Under Rumour's grouping this option can only make listeners favourable.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    public class TargetOccupationOption : TargetOption<Occupation>
    {
        public TargetOccupationOption() { }
        public TargetOccupationOption(Dictionary<string, Occupation> subOptions) : base(subOptions) { }

        public override List<AgentWorldData> TargetSupporters(List<AgentWorldData> candidates)
        {
            return candidates.Where(c => c.Personal.Occupation == SelectedReference).ToList();
        }
        public override List<AgentWorldData> TargetDetractors(List<AgentWorldData> candidates)
        {
            // Always empty, so this option never cancels a supporter from another option.
            return new List<AgentWorldData>();
        }
        public override List<AgentWorldData> TargetNeutrals(List<AgentWorldData> candidates)
        {
            return candidates.Where(c => c.Personal.Occupation != SelectedReference).ToList();
        }
    }
}
