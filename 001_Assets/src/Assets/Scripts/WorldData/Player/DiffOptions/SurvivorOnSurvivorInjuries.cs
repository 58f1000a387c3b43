/*
 * Sets up the internal-fighting difficulty option for SURVIVOR_DISAGREEMENT_INJURY, with text for
 * all four states.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class SurvivorOnSurvivorInjuries : DiffOption
    {
        /// <summary>
        /// Uses the base modifiers. For a scenario base of 0.5, GetModifier returns 0.25 EASIER,
        /// 0.5 DEFAULT, 1 HARDER and -1 OFF.
        /// </summary>
        public SurvivorOnSurvivorInjuries() : base(DiffFlags.SURVIVOR_DISAGREEMENT_INJURY, harderMod: 2f)
        {
            Name = "Internal fighting";
            Desc = "Adjust the impact of survivors fighting among themselves";
            StateDescriptions = new()
            {
                { States.OFF, "Survivors never argue" },
                { States.EASIER, "Survivors argue, but do not injure each other" },
                { States.DEFAULT, "Survivors argue and injure each other at the scenario's default rate" },
                { States.HARDER, "Survivors argue and injure each other more frequently" }
            };
        }
    }
}
