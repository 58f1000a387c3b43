/*
 * Wraps a TimeDuration supplied by the caller as a condition. The data row only feeds the base
 * class, and the sector and focal agents play no part in the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Timelogs;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class TimeDurationTemplate : ConditionTemplate
    {
        public TimeDuration Duration { get; private set; }

        public TimeDurationTemplate(TimeDuration duration, String flagString, DataRow data, Database db) : base(flagString, data, db)
        {
            this.Duration = duration;
        }

        public override bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            // IsInWindow takes no argument here, unlike the time window condition, which passes
            // the game time.
            return Duration.IsInWindow();
        }

        public override string ToString()
        {
            return "Time duration: " + Duration.ToString();
        }
    }
}
