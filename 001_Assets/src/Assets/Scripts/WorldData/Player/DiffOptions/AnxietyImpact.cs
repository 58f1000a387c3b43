/*
 * Sets up the anxiety difficulty option, tied to ANXIETY_IMPACT, with its display name,
 * description and text for each state.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class AnxietyImpact : DiffOption
    {
        /// <summary>
        /// The harderMod of 2f equals the base default, so the values stay off -1, easier 0.5,
        /// default 1, harder 2. A scenario base of 4 gives 2, 4 and 8, and UpperRange is 2.
        /// </summary>
        public AnxietyImpact() : base(DiffFlags.ANXIETY_IMPACT, harderMod: 2f)
        {
            Name = "Anxiety effects";
            Desc = "Adjust how anxious survivors get when zombie numbers increase and food or medical supplies are limited";
            StateDescriptions = new()
            {
                { States.OFF, "No anxiety" },
                { States.EASIER, "Passive penalties due to zombie numbers and supply shortages" },
                { States.DEFAULT, "Survivors can become actively anxious, in addition to passive penalties" },
                { States.HARDER, "Survivors more likely to become actively anxious, passive penalties have a greater impact" }
            };
        }
    }
}
