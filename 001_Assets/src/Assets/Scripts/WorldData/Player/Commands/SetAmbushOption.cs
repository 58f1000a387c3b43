/*
 * Player command that records a direction and a target for an Ambush order, checking the order
 * type when built and writing both values onto the order when executed; IsAvailable never blocks
 * it.
 */
using Assets.Scripts.WorldData.Orders;
using static Dalrolin.Data.BoxSpatial;
using System;
using static Assets.Scripts.WorldData.Orders.Ambush;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetAmbushOption : Command
    {
        public Order ToOrder { get; private set; }
        public Directions Direction { get; private set; }
        public AmbushTargets Target { get; private set; }


        public SetAmbushOption(Order order, Directions direction, AmbushTargets target)
        {
            ToOrder = order;
            // Rejecting non-Ambush orders here keeps the casts in Execute from producing null.
            if (!(order is Ambush)) throw new Exception("Can only set direction on snipe orders");
            Direction = direction;
            Target = target;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            // The base step runs before the direction and target are set on the order.
            base.Execute(controller);
            (ToOrder as Ambush).AmbushDirection = Direction;
            (ToOrder as Ambush).AmbushTarget = Target;
        }
    }
}
