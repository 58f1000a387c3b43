/*
 * Sets up the waste difficulty option, tied to WASTE_IMPACT, with text for each state.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class WasteImpact : DiffOption
    {
        /// <summary>
        /// With the base modifiers, a scenario base of 7 yields 3.5, 7 and 14; OFF returns -1.
        /// </summary>
        public WasteImpact() : base(DiffFlags.WASTE_IMPACT, harderMod: 2f)
        {
            Name = "Waste impact";
            Desc = "Adjust how frequently negative events will occur as the number of corpses, spoiled food and junk increases";
            StateDescriptions = new()
            {
                { States.OFF, "No effects" },
                { States.EASIER, "Waste events are very rare" },
                { States.DEFAULT, "Waste events happen every now and then" },
                { States.HARDER, "Waste events occur frequently" }
            };
        }
    }
}
