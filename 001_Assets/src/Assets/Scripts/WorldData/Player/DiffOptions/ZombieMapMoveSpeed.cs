/*
 * Sets up the zombie movement difficulty option for ZOMBIE_MAP_MOVEMENT, with display text.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class ZombieMapMoveSpeed : DiffOption
    {
        /// <summary>
        /// The modifiers stay at the base defaults. A scenario base of 1.5 gives 0.75, 1.5 and 3
        /// across EASIER, DEFAULT and HARDER.
        /// </summary>
        public ZombieMapMoveSpeed() : base(DiffFlags.ZOMBIE_MAP_MOVEMENT, harderMod: 2f)
        {
            Name = "Zombie map speed";
            Desc = "Adjust how fast zombies move around the town";
            StateDescriptions = new()
            {
                { States.OFF, "Zombies will never move" },
                { States.EASIER, "Zombies will move slower around the map" },
                { States.DEFAULT, "Zombies will move at the default level for the scenario" },
                { States.HARDER, "Zombies will move faster around the map" }
            };
        }
    }
}
