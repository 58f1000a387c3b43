/*
 * Sets up the entrance-damage difficulty option, tied to ZOMBIE_DAMAGE_ENTRANCES, with per-state
 * text.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class ZombieDamageEntrances : DiffOption
    {
        /// <summary>
        /// The values stay 0.5, 1 and 2. A scenario base of 9 gives 4.5 EASIER, 9 DEFAULT and 18
        /// HARDER, and UpperRange is 2.
        /// </summary>
        public ZombieDamageEntrances() : base(DiffFlags.ZOMBIE_DAMAGE_ENTRANCES, harderMod: 2f)
        {
            Name = "Zombie destruction";
            Desc = "Adjust how much damage zombies do to entrances when they attack";
            StateDescriptions = new()
            {
                { States.OFF, "Zombies will never damage entrances" },
                { States.EASIER, "Zombies will do less damage to entrances" },
                { States.DEFAULT, "Zombies will damage entrances at the default level for the scenario" },
                { States.HARDER, "Zombies will do more damage to entrances" }
            };
        }
    }
}
