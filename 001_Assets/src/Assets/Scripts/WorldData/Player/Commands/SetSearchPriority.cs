/*
 * Player command that stores a priority for a Search order and writes it to the order on
 * execution; IsAvailable never blocks it.
 */
using Assets.Scripts.WorldData.Orders;
using System;
using static Assets.Scripts.WorldData.Orders.Search;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetSearchPriority : Command
    {
        public Order ToOrder { get; private set; }
        public Priorities Priority { get; private set; }


        public SetSearchPriority(Order order, Priorities priority)
        {
            ToOrder = order;
            // Priorities here is Search's nested type through the static import; other order types
            // throw, so the cast in Execute succeeds.
            if (!(order is Search)) throw new Exception("Can only set priority category on search orders");
            Priority = priority;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as Search).Priority = Priority;
        }
    }
}
