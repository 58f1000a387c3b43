/*
 * Diary entry for barricading work at a location, holding an int per Partition for entrance
 * improvements alongside the shared entry data set by the base constructor.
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
    public class BarricadeEntry : Entry
    {
        /// <summary>
        /// All improvements to entrances.
        /// </summary>
        private Dictionary<Partition, int> entrancesImproved;

        #region Constructors

        public BarricadeEntry(Dictionary<Partition, int> entrancesImproved, [NotNull] Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // The caller's dictionary reference is stored as given rather than copied, so later
            // changes the caller makes to it show through here; a null argument is stored
            // unchecked.
            this.entrancesImproved = entrancesImproved;
        }
        #endregion
    }
}
