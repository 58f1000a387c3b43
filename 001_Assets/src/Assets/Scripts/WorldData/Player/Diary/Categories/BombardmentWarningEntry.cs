/*
 * Diary entry for a bombardment warning at a location, a type of its own beside BombardmentEntry
 * although it adds no fields or logic.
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
    public class BombardmentWarningEntry : Entry
    {

        #region Constructors
        /// <summary>
        /// All arguments pass unchanged to the base constructor; text, timestamp and agentsInvolved
        /// may be left out and default to null.
        /// </summary>
        public BombardmentWarningEntry([NotNull] Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
        }
        #endregion
    }
}
