/*
 * Diary entry for anxiety that lists the agents concerned at one location, while the base
 * constructor handles the shared entry data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using static Assets.Scripts.WorldData.Orders.Ambush;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Agents;
using JetBrains.Annotations;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    /// <summary>
    /// An entry in the event log.
    /// </summary>
    #pragma warning disable 660,661
    public class AnxietyEntry : Entry
    {
        /// <summary>
        /// The distinct agents this entry is about.
        /// </summary>
        public List<AgentWorldData> Agents { get; private set; }

        #region Constructors

        public AnxietyEntry(IEnumerable<AgentWorldData> agents, [NotNull] Location location, string text = null, DateTime? timestamp = null, HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            // Distinct drops repeated agents by their default equality, so agents [a, b, a] are
            // stored as two; a null agents sequence makes Distinct throw ArgumentNullException.
            Agents = agents.Distinct().ToList();
        }

        #endregion
    }
}
