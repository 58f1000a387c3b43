/*
 * Player command that sets a Patrol order's risk aversion, using the RiskAversions type defined on
 * Mission.
 */
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using System;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetPatrolOption : Command
    {
        public Order ToOrder { get; private set; }
        public Mission.RiskAversions Option { get; private set; }
        

        public SetPatrolOption(Order order, Mission.RiskAversions option)
        {
            ToOrder = order;
            // Only Patrol orders are accepted; any other order throws, which keeps the cast in
            // Execute from returning null.
            if (!(order is Patrol)) throw new Exception("Can only set aversion on patrol orders");
            Option = option;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            // The base step runs first, and then the aversion is written to the order.
            base.Execute(controller);
            (ToOrder as Patrol).RiskAversion = Option;
        }
    }
}
