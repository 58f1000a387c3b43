/*
 * A target option whose settings are demographics. Supporters belong to the selected demographic,
 * and detractors hold a prejudice aimed at it. Ancestry demographics are refused when the option
 * is built with settings.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    public class TargetDemographicOption : TargetOption<Demographic>
    {
        public TargetDemographicOption() { }

        public TargetDemographicOption(Dictionary<string, Demographic> subOptions)
            : base(subOptions)
        {
            // Ancestry is refused here because it needs its own option type.
            if (subOptions.Any(o => o.Value is AncestryDemographic)) { throw new System.Exception("Can't create general target demo condition for ancestry; use TargetRacismOption"); }
        }

        public override List<AgentWorldData> TargetSupporters(List<AgentWorldData> candidates)
        {
            return candidates.Where(c => c.Personal.Demographics.Contains(SelectedReference)).ToList();
        }
        public override List<AgentWorldData> TargetDetractors(List<AgentWorldData> candidates)
        {
            // Candidates with no prejudice are never detractors.
            return candidates.Where(c => c.Personal.Prejudice != null && c.Personal.Prejudice.TargetDemographic == SelectedReference).ToList();
        }
        public override List<AgentWorldData> TargetNeutrals(List<AgentWorldData> candidates)
        {
            // A candidate who is both supporter and detractor is not neutral. Both lists are
            // rebuilt for every candidate.
            return candidates.Where(c => !TargetSupporters(candidates).Contains(c) && !TargetDetractors(candidates).Contains(c)).ToList();
        }
    }
}
