/*
 * Diary entry that keeps a mission breach result and its risk setting on top of the shared Entry
 * data.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Places;
using RiskAversions = Assets.Scripts.WorldData.Orders.Missions.Mission.RiskAversions;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class MissionBreachEntry : Entry
    {
        public MissionBreachResult Result { get; private set; }
        public RiskAversions Risk { get; private set; }

        /// <summary>
        /// Result and risk have no defaults and come before the optional parameters; both are
        /// stored as passed.
        /// </summary>
        public MissionBreachEntry(MissionBreachResult result, Location location, RiskAversions risk, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            Result = result;
            Risk = risk;
        }
    }
}
