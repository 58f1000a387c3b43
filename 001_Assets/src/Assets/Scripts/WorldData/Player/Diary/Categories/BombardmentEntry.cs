/*
 * Diary entry marking a bombardment at a location; it adds no data of its own, so everything it
 * records lives in the base entry.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using JetBrains.Annotations;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    /// <summary>
    /// An entry in the event log.
    /// </summary>
    #pragma warning disable 660,661
    public class BombardmentEntry : Entry
    {

        #region Constructors
        /// <summary>
        /// Every argument goes straight to the base constructor, and only location is marked as
        /// required.
        /// </summary>
        public BombardmentEntry([NotNull] Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
        }
        #endregion
    }
}
