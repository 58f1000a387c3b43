/*
 * Player command that sets the intensity of a Distract order; construction fails for other order
 * types, and Execute copies the stored intensity onto the order after the base step.
 */
using Assets.Scripts.WorldData.Orders;
using System;
using static Assets.Scripts.WorldData.Orders.Distract;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetIntensity : Command
    {
        public Order ToOrder { get; private set; }
        public Intensities Intensity { get; private set; }


        public SetIntensity(Order order, Intensities intensity)
        {
            ToOrder = order;
            // The check reads ToOrder, which the line above has already set from order.
            if (!(ToOrder is Distract)) throw new Exception("Can only set intensity on distract orders");
            Intensity = intensity;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as Distract).Intensity = Intensity;
        }
    }
}
