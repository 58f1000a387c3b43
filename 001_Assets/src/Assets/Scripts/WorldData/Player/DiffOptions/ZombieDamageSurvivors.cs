/*
 * Sets up the survivor-damage difficulty option for ZOMBIE_DAMAGE_SURVIVORS, with a name,
 * description and state texts.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class ZombieDamageSurvivors : DiffOption
    {
        /// <summary>
        /// With the base modifiers, a scenario base of 0.7 becomes 0.35, 0.7 and 1.4; OFF returns
        /// -1 unscaled.
        /// </summary>
        public ZombieDamageSurvivors() : base(DiffFlags.ZOMBIE_DAMAGE_SURVIVORS, harderMod: 2f)
        {
            Name = "Zombie combat ability";
            Desc = "Adjust how much damage zombies do to survivors";
            StateDescriptions = new()
            {
                { States.OFF, "Zombies will never injure survivors" },
                { States.EASIER, "Zombies are less likely to injure survivors" },
                { States.DEFAULT, "Zombies will injure survivors at the default rate for the scenario" },
                { States.HARDER, "Zombies are more likely to injure survivors" }
            };
        }
    }
}
