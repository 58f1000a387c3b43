/*
 * Sets up the order difficulty option for ORDER_CHALLENGE, with its name, description and four
 * state texts.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class OrderChallenge : DiffOption
    {
        /// <summary>
        /// Keeps the base modifiers. A scenario base of 3 gives 1.5 EASIER, 3 DEFAULT and 6 HARDER;
        /// OFF returns -1.
        /// </summary>
        public OrderChallenge() : base(DiffFlags.ORDER_CHALLENGE, harderMod: 2f)
        {
            Name = "Order challenge";
            Desc = "Adjust the base difficulty of all orders";
            StateDescriptions = new()
            {
                { States.OFF, "Orders pose no challenge at all for survivors" },
                { States.EASIER, "Orders are easier for all survivors" },
                { States.DEFAULT, "Orders will pose a challenge at the default level" },
                { States.HARDER, "Orders are harder for all survivors" }
            };
        }
    }
}
