using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Orders;

namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// What an investigation yields: the room knowledge each result grade gives, and the least
    /// grade a group of a given size gets however badly its members roll.
    /// </summary>
    public class InvestigationBaselines : BalanceOption
    {
        public Dictionary<Order.Results, float> KnowledgeGained = new Dictionary<Order.Results, float>();

        /// <summary>
        /// Least grade by group size; larger groups than listed use the largest size.
        /// </summary>
        public Dictionary<int, Order.Results> MinimumResults = new Dictionary<int, Order.Results>();

        public InvestigationBaselines() : base("Adjust knowledge gained and minimum results of investigations", null)
        {
            KnowledgeGained.Add(Order.Results.TERRIBLE, 0.1f);
            KnowledgeGained.Add(Order.Results.POOR, 0.25f);
            KnowledgeGained.Add(Order.Results.AVERAGE, 0.5f);
            KnowledgeGained.Add(Order.Results.GOOD, 0.75f);
            KnowledgeGained.Add(Order.Results.EXCELLENT, 1f);

            MinimumResults.Add(1, Order.Results.TERRIBLE);
            MinimumResults.Add(2, Order.Results.POOR);
            MinimumResults.Add(3, Order.Results.POOR);
            MinimumResults.Add(4, Order.Results.AVERAGE);
        }

        public float GetKnowledgeGained(Order.Results result)
        {
            return KnowledgeGained[result];
        }

        /// <summary>
        /// With nobody in the group there is no minimum, so TERRIBLE.
        /// </summary>
        public Order.Results GetMinimumResultsPerGroupSize(int groupSize)
        {
            if (groupSize < 1)
            {
                return Order.Results.TERRIBLE;
            }
            int size = Math.Min(groupSize, MinimumResults.Keys.Max());
            return MinimumResults.Where(m => m.Key <= size).OrderByDescending(m => m.Key).First().Value;
        }
    }
}
