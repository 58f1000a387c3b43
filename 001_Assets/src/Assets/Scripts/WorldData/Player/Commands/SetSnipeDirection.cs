/*
 * Player command that sets the snipe option of a Snipe order, refusing any other order type when
 * constructed and assigning the option after the base Execute step.
 */
using Assets.Scripts.WorldData.Orders;
using System;
using static Assets.Scripts.WorldData.Orders.Snipe;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetSnipeDirection : Command
    {
        public Order ToOrder { get; private set; }
        public SnipeOptions Option { get; private set; }

        public SetSnipeDirection(Order order, SnipeOptions option)
        {
            ToOrder = order;
            // Because non-Snipe orders throw here, the cast in Execute always finds a Snipe.
            if (!(order is Snipe)) throw new Exception("Can only set direction on snipe orders");
            Option = option;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as Snipe).SnipeOption = Option;
        }
    }
}
