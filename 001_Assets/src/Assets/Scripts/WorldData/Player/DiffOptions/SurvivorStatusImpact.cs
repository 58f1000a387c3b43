/*
 * Sets up the status-rate difficulty option, bound to SURVIVOR_STATUS_IMPACT, with display text.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class SurvivorStatusImpact : DiffOption
    {
        /// <summary>
        /// The modifiers stay at 0.5, 1 and 2. A scenario base of 12 becomes 6 EASIER, 12 DEFAULT
        /// and 24 HARDER; OFF is -1.
        /// </summary>
        public SurvivorStatusImpact() : base(DiffFlags.SURVIVOR_STATUS_IMPACT, harderMod: 2f)
        {
            Name = "Status impact";
            Desc = "Adjust how quickly survivors become hungry, tired or filthy";
            StateDescriptions = new()
            {
                { States.OFF, "Survivors are not affected by hunger, fatigue and hygiene" },
                { States.EASIER, "Hunger, fatigue and hygiene increase slower" },
                { States.DEFAULT, "Hunger, fatigue and hygiene increase at the default rate" },
                { States.HARDER, "Hunger, fatigue and hygiene increase faster" }
            };
        }
    }
}
