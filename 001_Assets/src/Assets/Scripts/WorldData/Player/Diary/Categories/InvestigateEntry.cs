/*
 * Diary entry for an investigation, keeping its risk setting and whether the discovery is fresh.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using RiskAversions = Assets.Scripts.WorldData.Orders.Missions.Mission.RiskAversions;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class InvestigateEntry : Entry
    {
        public Location TargetBuilding { get; private set; }
        public RiskAversions Risk { get; private set; }
        public bool IsDiscoveryFresh { get; private set; }

        public InvestigateEntry(bool isFresh, Location location, RiskAversions risk, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            // TargetBuilding is set from the same location passed to the base and has only a
            // private setter, so it matches Location.
            TargetBuilding = location;
            Risk = risk;
            IsDiscoveryFresh = isFresh;
        }
    }
}
