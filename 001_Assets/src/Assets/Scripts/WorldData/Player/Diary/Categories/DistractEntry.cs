using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Missions;
using Assets.Scripts.WorldData.Orders.Collect.Collectables;
using static Assets.Scripts.WorldData.Orders.Distract;
using Assets.Scripts.WorldData.Orders.Distract.Distractables;
using Assets.Scripts.WorldData.Orders.Missions.Ambushes;
using Assets.Scripts.WorldData.Orders.Missions.Defends;
using Assets.Scripts.WorldData.Orders.Scavenge.Scavengables;
using Assets.Scripts.WorldData.Orders.Visit.Stumble;
using Assets.Scripts.WorldData.Orders.Visit.Stumble.Stumbles;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Districts;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    /// <summary>
    /// Records a distraction and how strong it was; SMALL is the default.
    /// </summary>
    public class DistractEntry : Entry
    {
        public readonly Intensities Intensity;

        public DistractEntry(Location location, string text = null, Intensities intensity = Intensities.SMALL,
            DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null)
            : base(location, text, timestamp, agentsInvolved)
        {
            Intensity = intensity;
        }
    }
}
