/*
 * Sets up the zombie attack-rate difficulty option for ZOMBIE_ATTACK_FREQUENCY, with its display
 * strings.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class ZombieAttackFrequency : DiffOption
    {
        /// <summary>
        /// Keeps the base modifiers. A scenario base of 0.3 gives 0.15, 0.3 and 0.6 from EASIER to
        /// HARDER; OFF returns -1.
        /// </summary>
        public ZombieAttackFrequency() : base(DiffFlags.ZOMBIE_ATTACK_FREQUENCY, harderMod: 2f)
        {
            Name = "Zombie attack rate";
            Desc = "Adjust how frequently zombies will try to get inside a location";
            StateDescriptions = new()
            {
                { States.OFF, "Zombies will never attack a location" },
                { States.EASIER, "Zombies are less likely to attack a location" },
                { States.DEFAULT, "Zombies will attack locations at the default rate for the scenario" },
                { States.HARDER, "Zombies are more likely to attack a location" }
            };
        }
    }
}
