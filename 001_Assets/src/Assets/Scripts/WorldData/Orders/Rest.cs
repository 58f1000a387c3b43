/*
 * Rest order: each Execute adds a random 0.1–0.15 to every assigned agent's Rest, removes the
 * EXHAUSTED-flag modifier from agents no longer exhausted, and marks agents at 1 or more as
 * finished. AssignAgent records new resters, while SilentAssign does not. Report turns both sets
 * into one diary entry, then ResetOrEnd clears the sets and removes finished agents from the
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Core;
using UnityEngine;

namespace Assets.Scripts.WorldData.Orders
{
    public class Rest : Order
    {
        /// <summary>
        /// Agents added through AssignAgent since the last reset. ResetOrEnd clears it.
        /// </summary>
        private readonly HashSet<Agents.AgentWorldData> _recentlyStarted = new HashSet<Agents.AgentWorldData>();
        /// <summary>
        /// Agents whose Rest has reached 1 since the last reset. ResetOrEnd removes them from the
        /// order.
        /// </summary>
        private readonly HashSet<Agents.AgentWorldData> _recentlyFinished = new HashSet<Agents.AgentWorldData>();

        public Rest(OrderTemplate template, Location loc)
            : base(template, loc)
        {
        }

        public override bool IsAvailable()
        {
            return false;
        }

        public override void Execute()
        {
            var modifier = Location.Town.Scenario.Data.MiscTemplates.GetModifier(Modifier.Flags.EXHAUSTED);

            foreach (var rester in Assigned)
            {
                // Rest is not capped here: 0.95 plus 0.12 gives 1.07.
                rester.Status.Rest += Rng.Range(0.1f, 0.15f);

                // A hash set, so an agent already over 1 is not listed twice across executions
                // before a report.
                if (rester.Status.Rest >= 1f) _recentlyFinished.Add(rester);

                if (!rester.Status.IsExhausted)
                {
                    rester.Status.Modifiers.UnassignModifier(modifier);
                }
            }
        }

        public override void AssignAgent(Agents.AgentWorldData agent)
        {
            base.AssignAgent(agent);
            _recentlyStarted.Add(agent);
        }

        public override void SilentAssign(Agents.AgentWorldData agent)
        {
            // Skips _recentlyStarted, so Report never announces this agent as starting to rest.
            base.AssignAgent(agent);
        }

        public override void Report()
        {
            // With nothing new, no diary entry is written, but finished agents are still removed.
            if (!_recentlyStarted.Any() && !_recentlyFinished.Any())
            {
                ResetOrEnd();
                return;
            }

            var sb = new StringBuilder();

            if (_recentlyStarted.Any())
            {
                // "Everyone" needs more than two starters matching all living agents here. Two out
                // of two still lists names.
                if (_recentlyStarted.Count > 2 && _recentlyStarted.Count == Location.Agents.AgentsHere.Living().Count())
                {
                    sb.Append("Everyone is resting. ");
                }
                else
                {
                    sb.Append(_recentlyStarted.FirstNames(true) + " " + _recentlyStarted.IsAre(false) + " resting. ");
                }
            }

            if (_recentlyFinished.Any())
            {
                if (_recentlyFinished.Count > 2 && _recentlyFinished.Count == Location.Agents.AgentsHere.Living().Count())
                {
                    sb.Append("Everyone is refreshed and available to work. ");
                }
                else
                {
                    sb.Append(_recentlyFinished.FirstNames(true) + " " + _recentlyFinished.IsAre(false) + " now refreshed and available to work. ");
                }
            }

            var entry = new RestEntry(Location, sb.ToString(), null, null);
            SendEntryToDiary(entry);

            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            _recentlyStarted.Clear();

            foreach (var d in _recentlyFinished)
            {
                RemoveAgent(d);
            }

            _recentlyFinished.Clear();
        }
    }
}
