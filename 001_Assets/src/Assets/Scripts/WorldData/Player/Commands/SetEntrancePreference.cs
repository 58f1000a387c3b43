/*
 * Player command that stores a priority for a Barricade order and applies it on execution; it is
 * always reported available.
 */
using Assets.Scripts.WorldData.Orders;
using System;
using static Assets.Scripts.WorldData.Orders.Barricade;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetEntrancePreference : Command
    {
        public Order ToOrder { get; private set; }
        public Priorities Priority { get; private set; }


        public SetEntrancePreference(Order order, Priorities priority)
        {
            ToOrder = order;
            // Priorities resolves to Barricade's nested type through the static import; any other
            // order type throws, so the cast in Execute succeeds.
            if (!(order is Barricade)) throw new Exception("Can only set entrance category on barricade orders");
            Priority = priority;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as Barricade).Priority = Priority;
        }
    }
}
