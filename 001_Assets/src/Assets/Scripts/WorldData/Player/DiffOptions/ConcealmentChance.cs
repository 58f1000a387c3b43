/*
 * Sets up the concealment difficulty option, bound to CONCEALMENT, with display text for each
 * state.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class ConcealmentChance : DiffOption
    {
        /// <summary>
        /// With the base modifiers, a scenario base of 0.3 becomes 0.15 EASIER, 0.3 DEFAULT and 0.6
        /// HARDER; OFF returns -1.
        /// </summary>
        public ConcealmentChance() : base(DiffFlags.CONCEALMENT, harderMod: 2f)
        {
            Name = "Item concealment";
            Desc = "Adjust the chance that items will be hidden or concealed in locations";
            StateDescriptions = new()
            {
                { States.OFF, "All items are visible" },
                { States.EASIER, "Most items are visible" },
                { States.DEFAULT, "Items are concealed at the typical rate for the given scenario" },
                { States.HARDER, "Most items concealed" }
            };
        }
    }
}
