/*
 * Sets up the power-grid difficulty option, bound to POWER_SECURITY, with text for each state.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class PowerSecurity : DiffOption
    {
        /// <summary>
        /// With the base modifiers, a scenario base of 0.1 maps to 0.05, 0.1 and 0.2 across EASIER,
        /// DEFAULT and HARDER.
        /// </summary>
        public PowerSecurity() : base(DiffFlags.POWER_SECURITY, harderMod: 2f)
        {
            Name = "Power damage";
            Desc = "Adjust the chance the town's power grid can be attacked";
            StateDescriptions = new()
            {
                { States.OFF, "Power grid will never be damaged during the game" },
                { States.EASIER, "Power grid is less likely to be attacked" },
                { States.DEFAULT, "Power grid will be attacked at the normal rate for the given scenario" },
                { States.HARDER, "Power grid is more likely to be attacked" }
            };
        }
    }
}
