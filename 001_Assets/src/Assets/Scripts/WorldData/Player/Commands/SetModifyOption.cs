/*
 * Player command that chooses a Modify option for a Modify order, throwing at construction for any
 * other order and applying the option when executed.
 */
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using System;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetModifyOption : Command
    {
        public Order ToOrder { get; private set; }
        /// <summary>
        /// Option is a public field, so it can change after construction; Execute applies whatever
        /// value it holds at that time.
        /// </summary>
        public Modify.ModifyOptions Option;

        public SetModifyOption(Order order, Modify.ModifyOptions option)
        {
            ToOrder = order;
            if (!(order is Modify)) throw new Exception("Can only modify on a modify order");
            Option = option;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as Modify).Option = Option;
        }
    }
}
