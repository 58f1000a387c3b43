/*
 * Always-available command that ends its order at once through ForceEnd. CommandData.ForceEndOrder
 * issues it without checking the order's IsAvailable.
 */
using Assets.Scripts.WorldData.Orders;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class ForceCloseOrder : Command
    {
        public Order ToOrder { get; private set; }

        public ForceCloseOrder(Order order)
        {
            ToOrder = order;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);

            ToOrder.ForceEnd();
        }

    }
}
