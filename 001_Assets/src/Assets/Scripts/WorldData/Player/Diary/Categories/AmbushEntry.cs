/*
 * Records the outcome of an ambush as a diary entry: for each agent, how many times each ambush
 * target was hit by sniping, by trapping and by slaughter. The constructor passes location, text,
 * timestamp and involved agents to the base entry and keeps the three result tables in public
 * fields.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using static Assets.Scripts.WorldData.Orders.Ambush;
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
    public class AmbushEntry : Entry
    {
        /// <summary>
        /// Sniping results per agent, by target.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<AmbushTargets, int>> Sniped;

        /// <summary>
        /// Trapping results per agent, by target.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<AmbushTargets, int>> Trapped;

        /// <summary>
        /// Slaughter results per agent, by target.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<AmbushTargets, int>> Slaughtered;

        #region Constructors

        /// <summary>
        /// All three tables have the same shape, an agent mapped to a count per AmbushTargets
        /// value; text, timestamp and agentsInvolved are optional and default to null.
        /// </summary>
        public AmbushEntry([NotNull] IDictionary<AgentWorldData, Dictionary<AmbushTargets, int>> sniped, [NotNull] IDictionary<AgentWorldData, Dictionary<AmbushTargets, int>> trapped, [NotNull] IDictionary<AgentWorldData, Dictionary<AmbushTargets, int>> slaughtered, [NotNull] Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved) {
            // ToDictionary turns each IDictionary argument into the concrete Dictionary type the
            // fields are declared with.
            Sniped = sniped.ToDictionary();
            Trapped = trapped.ToDictionary();
            Slaughtered = slaughtered.ToDictionary();
        }

        #endregion
    }
}
