/*
 * Feeds invented order results into the active player's relationship adjustment and logs the
 * outcome, as a debug harness. Custom gives each of the first agents in the active sector one
 * result following a pattern, passes that map with the CLEAN order template, and logs a heading
 * plus the returned text. Go runs every pattern with five agents and a random order flag, which
 * appears only in the heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Player
{
    public static class RelTests
    {
        /// <summary>
        /// Result patterns by agent position: SOLO means the first agent and SOME means the first
        /// three.
        /// </summary>
        public enum PerformanceCategories
        {
            ALL_RANDOM,
            SOLO_BAD_ELSE_GOOD,
            SOLO_GOOD_ELSE_BAD,
            ALL_AVERAGE,
            SOME_BAD_ELSE_GOOD,
            SOME_GOOD_ELSE_BAD
        }

        public static void Go()
        {
            var perfTypes = ((PerformanceCategories[])Enum.GetValues(typeof(PerformanceCategories)));
            foreach (var perfType in perfTypes)
            {
                Custom(perfType, 5, ((Orders.OrderTemplate.Flags[])Enum.GetValues(typeof(Orders.OrderTemplate.Flags))).Random());
            }
        }

        public static void Custom(PerformanceCategories perfType, int numSurvivors, Orders.OrderTemplate.Flags orderFlag)
        {
            var builder = new StringBuilder();
            builder.AppendLine("Testing: " + perfType + " with " + numSurvivors + " survivors on " + orderFlag);
            var sector = DomainGameEntity.CurrentModel.ActiveSector;
            // The sector must have at least numSurvivors agents here, since the loop indexes up to
            // numSurvivors - 1.
            var survivors = sector.Agents.AgentsHere.Take(numSurvivors).ToList();
            // Each agent gets a list holding a single result.
            var orderedPerformance = survivors.ToDictionary(agent => agent, agent => new List<Order.Results>());
            for (var i = 0; i < numSurvivors; i++)
            {
                var agent = survivors[i];
                switch (perfType)
                {
                    case PerformanceCategories.ALL_AVERAGE:
                        orderedPerformance[agent].Add(Order.Results.AVERAGE);
                        break;
                    case PerformanceCategories.ALL_RANDOM:
                        orderedPerformance[agent].Add(((Order.Results[])Enum.GetValues(typeof(Order.Results))).Random());
                        break;
                    case PerformanceCategories.SOLO_BAD_ELSE_GOOD:
                        orderedPerformance[agent].Add((i == 0) ? Order.Results.BAD : Order.Results.GOOD);
                        break;
                    case PerformanceCategories.SOLO_GOOD_ELSE_BAD:
                        orderedPerformance[agent].Add((i == 0) ? Order.Results.GOOD : Order.Results.BAD);
                        break;
                    case PerformanceCategories.SOME_BAD_ELSE_GOOD:
                        // With five agents this gives BAD, BAD, BAD, GOOD, GOOD;
                        // SOME_GOOD_ELSE_BAD gives the reverse.
                        orderedPerformance[agent].Add((i <= 2) ? Order.Results.BAD : Order.Results.GOOD);
                        break;
                    case PerformanceCategories.SOME_GOOD_ELSE_BAD:
                        orderedPerformance[agent].Add((i <= 2) ? Order.Results.GOOD : Order.Results.BAD);
                        break;
                }
            }
            string log;
            // The adjustment's log text comes back through the out parameter and is appended after
            // the heading.
            sector.Players.ActivePlayer.Social.AdjustRelationshipsForPerformance(orderedPerformance, out log, 
                sector.Scenario.Data.OrderTemplateManager.GetOrderTemplate(OrderTemplate.Flags.CLEAN));
            builder.AppendLine(log);
            Debugging.Log(builder);
        }
    }
}
