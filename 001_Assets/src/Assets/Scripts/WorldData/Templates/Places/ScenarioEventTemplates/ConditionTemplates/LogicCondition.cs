/*
 * Base for conditions built in code instead of from a data row. It parses the flag string into
 * ConditionTemplate.Flags the same way the data-driven base does, and subclasses supply
 * ConditionsMet.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public abstract class LogicCondition : ICondition
    {
        public ConditionTemplate.Flags Flag { get; set; }
        public String CustomFlag { get; set; }

        protected LogicCondition(String flagString)
        {
            try
            {
                // The parse ignores case, and anything that does not parse becomes CUSTOM with the
                // text kept in CustomFlag.
                Flag = (ConditionTemplate.Flags)Enum.Parse(typeof(ConditionTemplate.Flags), flagString, true);
            }
            catch
            {
                Flag = ConditionTemplate.Flags.CUSTOM;
                CustomFlag = flagString;
            }
        }

        public override String ToString()
        {
            if (Flag == ConditionTemplate.Flags.CUSTOM)
                return this.CustomFlag + "[" + CustomFlag + "]";
            return Flag.ToString();
        }

        public abstract bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents);
    }
}
