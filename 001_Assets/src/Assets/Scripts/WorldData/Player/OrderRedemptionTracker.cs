/*
 * Measures how far a duration-based redemption has got by counting the hours a target agent has
 * worked one kind of order in the current sector. The constructor rejects any order kind outside a
 * fixed set. Only the order flag is stored, and the template is looked up from the sector's
 * scenario each time Order is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Player
{
    public class OrderRedemptionTracker : DurationRedemptionTracker
    {
        /// <summary>
        /// The only order kinds the constructor accepts; any other flag makes it throw, with this
        /// set listed in the message.
        /// </summary>
        public static HashSet<OrderTemplate.Flags> AcceptableRedemptionOrders =
            new HashSet<OrderTemplate.Flags>()
            {
                Orders.OrderTemplate.Flags.BARRICADE,
                Orders.OrderTemplate.Flags.PATROL,
                Orders.OrderTemplate.Flags.MODIFY,
                Orders.OrderTemplate.Flags.COOK,
                Orders.OrderTemplate.Flags.CLEAN
            };

        private readonly Orders.OrderTemplate.Flags _order;
        public OrderTemplate Order
        {
            get { return Controller.CurrentSector.Scenario.Data.OrderTemplateManager.GetOrderTemplate(_order); }
        }

        public OrderRedemptionTracker(PlayerController controller, AgentWorldData prejudiced, AgentWorldData target, int hours, OrderTemplate.Flags order,
            DateTime? startTime)
            : base(controller, prejudiced, target, hours, startTime)
        {
            if (!AcceptableRedemptionOrders.Contains(order))
            {
                throw new Exception(order + " is not acceptable for an order redemption. Current acceptable orders: " +
                                    AcceptableRedemptionOrders.JoinAsString(",", true));
            }
            _order = order;
        }

        /// <summary>
        /// Each assignment-history entry at a child location of the current sector counts as one
        /// hour when it comes after StartTime and the target is among its workers; every child must
        /// be a Location or the Cast throws. For example, an 8-hour duration with 6 matching turns
        /// gives 0.75.
        /// </summary>
        public override float PercentComplete()
        {
            double durationInHours = Duration.TotalHours;
            int hoursCompleted = 0;
            var cast = Controller.CurrentSector.Hierarchy.Children.Cast<Location>();
            foreach (var loc in cast)
            {
                if (loc.Orders.AssignmentHistory.ContainsKey(_order))
                {
                    // count all the turns that the order was completed since the start time, where the target worked the order
                    hoursCompleted += loc.Orders.AssignmentHistory[_order].Count(turn => turn.First > StartTime && turn.Second.Contains(Target));
                    // Once the count passes the duration the result is capped at 1 and the
                    // remaining locations are skipped; an exact match falls through and also
                    // yields 1.
                    if (hoursCompleted > Duration.TotalHours)
                        return 1.0f; // we're done - don't need to count all locs
                }
            }
            return hoursCompleted / (float)durationInHours;
        }
    }
}
