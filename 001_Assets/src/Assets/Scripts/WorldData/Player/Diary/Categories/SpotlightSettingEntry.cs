/*
 * Diary entry recording the ArtifactWorldData operational mode that was chosen, stored in NewMode,
 * while location, text, time and agents go to Entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class SpotlightSettingEntry : Entry
    {
        public ArtifactWorldData.OperationalModes NewMode; 
        

        public SpotlightSettingEntry(ArtifactWorldData.OperationalModes newMode, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            NewMode = newMode;
        }

    }
}
