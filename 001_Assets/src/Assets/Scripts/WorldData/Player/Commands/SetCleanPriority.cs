/*
 * Player command that sets the cleaning priority of a Clean order; the constructor rejects any
 * other order type, and Execute writes the stored focus onto the order.
 */
using Assets.Scripts.WorldData.Orders;
using System;
using static Assets.Scripts.WorldData.Orders.Clean;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetCleanPriority : Command
    {
        public Order ToOrder { get; private set; }
        public CleaningPriorities Focus { get; private set; }


        public SetCleanPriority(Order order, CleaningPriorities focus)
        {
            ToOrder = order;
            // Because this check runs at construction, the cast in Execute cannot yield null for
            // any built instance.
            if (!(order is Clean)) throw new Exception("Can only set direction on clean orders");
            Focus = focus;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as Clean).CleanPriority = Focus;
        }
    }
}
