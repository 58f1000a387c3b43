/*
 * Wraps a TimeWindow supplied by the caller and passes when the current game world time falls
 * inside it. The sector and focal agents are ignored.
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
    public class TimeWindowTemplate : ConditionTemplate
    {
        public TimeWindow TimeWindow { get; private set; }

        public TimeWindowTemplate(TimeWindow timeWindow, String flagString, DataRow data, Database db) : base(flagString, data, db)
        {
            this.TimeWindow = timeWindow;
        }

        public override bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            // The clock is read from TimeManager.GameWorldTime on each call, so the same instance
            // can pass at one moment and fail later.
            return TimeWindow.IsInWindow( TimeManager.GameWorldTime );
        }

        public override String ToString()
        {
            return "Time window condition: " + TimeWindow.ToString();
        }
    }
}
