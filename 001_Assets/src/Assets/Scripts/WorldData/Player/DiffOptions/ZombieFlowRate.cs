/*
 * Sets up the zombie inflow difficulty option, bound to ZOMBIE_FLOW_RATE, with text for each
 * state.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class ZombieFlowRate : DiffOption
    {
        /// <summary>
        /// Uses the base values. A scenario base of 20 yields 10 EASIER, 20 DEFAULT and 40 HARDER,
        /// and UpperRange is 2.
        /// </summary>
        public ZombieFlowRate() : base(DiffFlags.ZOMBIE_FLOW_RATE, harderMod: 2f)
        {
            Name = "Zombie flow rate";
            Desc = "Adjust the number of zombies that flow into the town every turn";
            StateDescriptions = new()
            {
                { States.OFF, "Zombies will never flow into the town" },
                { States.EASIER, "Zombies will flow into the town at a slower rate" },
                { States.DEFAULT, "Zombies will flow into the town at the default rate for the scenario" },
                { States.HARDER, "Zombies will flow into the town at a higher rate" }
            };
        }
    }
}
