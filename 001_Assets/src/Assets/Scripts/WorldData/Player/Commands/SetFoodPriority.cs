/*
 * Player command that picks a Menu entry for a Cook order, checking the order type on construction
 * and assigning the choice to SelectedOption on execution.
 */
using Assets.Scripts.WorldData.Orders;
using System;
using static Assets.Scripts.WorldData.Orders.Cook;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetFoodPriority : Command
    {
        public Order ToOrder { get; private set; }
        public Menu Menu { get; private set; }


        public SetFoodPriority(Order order, Menu menu)
        {
            ToOrder = order;
            // Non-Cook orders are rejected up front, so the cast in Execute cannot return null.
            if (!(order is Cook)) throw new Exception("Can only set food on cook orders");
            Menu = menu;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as Cook).SelectedOption = Menu;
        }
    }
}
