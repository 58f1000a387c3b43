/*
 * Player command that configures a TrapOrder with both a trap setting and a direction, rejecting
 * any other order type when built and writing both values when executed.
 */
using Assets.Scripts.WorldData.Orders;
using static Dalrolin.Data.BoxSpatial;
using System;
using static Assets.Scripts.WorldData.Orders.TrapOrder;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetTrapOption : Command
    {
        public Order ToOrder { get; private set; }
        public Assets.Scripts.WorldData.Orders.TrapOrder.TrapSettings Option { get; private set; }
        public Directions Direction { get; private set; }

        /// <summary>
        /// The direction comes before the setting in these parameters, while the properties list
        /// them the other way round, so callers must pass them in this order.
        /// </summary>
        public SetTrapOption(Order order, Directions dir, Assets.Scripts.WorldData.Orders.TrapOrder.TrapSettings option)
        {
            ToOrder = order;
            if (!(order is TrapOrder)) throw new Exception("Can only set trap option on trap order");
            Option = option;
            Direction = dir;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as TrapOrder).TrapSetting = Option;
            (ToOrder as TrapOrder).TrapDirection = Direction;
        }
    }
}
