/*
 * Sets up the consumables difficulty option for ITEMS_CONSUMABLE_DENSITY, with its name,
 * description and state texts.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class ConsumableItemDensity : DiffOption
    {
        /// <summary>
        /// The easier value exceeds the harder one, the reverse of the base defaults. A scenario
        /// base of 5 gives 10 EASIER, 5 DEFAULT and 2.5 HARDER, and UpperRange is 2.
        /// </summary>
        public ConsumableItemDensity() : base(DiffFlags.ITEMS_CONSUMABLE_DENSITY, 
            easierMod: 2f, defaultMod: 1f, harderMod: 0.5f)
        {
            Name = "Consumables";
            Desc = "Adjust the distribution of consumable items, such as medical supplies, food and ammunition";
            StateDescriptions = new()
            {
                { States.OFF, "There are no consumables" },
                { States.EASIER, "There are more consumables" },
                { States.DEFAULT, "Consumables are distributed at the scenario's default setting" },
                { States.HARDER, "There are fewer consumables" }
            };
        }
    }
}
