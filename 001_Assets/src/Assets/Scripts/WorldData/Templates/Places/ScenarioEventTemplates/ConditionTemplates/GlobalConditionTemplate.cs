/*
 * Tests one global flag object through a stored predicate and ignores the sector and focal agents,
 * so the result depends only on the flag's state when ConditionsMet is called.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Dalrolin.Data;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class GlobalConditionTemplate<TGlobalFlag> : LogicCondition where TGlobalFlag : GlobalFlag
    {
        public TGlobalFlag FlagReference
        {
            get;
            private set;
        }

        /// <summary>
        /// The internal setter lets code in the same assembly swap the predicate after
        /// construction, and the next check uses the new one.
        /// </summary>
        internal Func<TGlobalFlag, bool> Check { get; set; }

        public GlobalConditionTemplate(TGlobalFlag globalFlag, Func<TGlobalFlag, bool> check, String flagString)
            : base(flagString)
        {
            FlagReference = globalFlag;
            Check = check;
        }

        public override bool ConditionsMet(Sector sector, System.Collections.Generic.IEnumerable<AgentWorldData> focalAgents)
        {
            return Check(this.FlagReference);
        }
    }
}
