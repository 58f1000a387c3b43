/*
 * Player command that sets the SpotOption of a Spot order, checking the order type on construction
 * and applying the choice on execution.
 */
using Assets.Scripts.WorldData.Orders;
using System;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetSpotFocus : Command
    {
        public Order ToOrder { get; private set; }
        public Orders.Spot.SpotOptions Option { get; private set; }

        public SetSpotFocus(Order order, Orders.Spot.SpotOptions option)
        {
            ToOrder = order;
            // Spot is qualified with Orders throughout; other order types throw here, so the later
            // cast does not yield null.
            if (!(order is Orders.Spot)) throw new Exception("Can only set direction on spot orders");
            Option = option;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as Orders.Spot).SpotOption = Option;
        }
    }
}
