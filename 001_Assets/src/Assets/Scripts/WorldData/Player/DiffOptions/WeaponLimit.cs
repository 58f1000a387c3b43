/*
 * Sets up the starting-weapons difficulty option for WEAPON_LIMIT, with a name, description and
 * four state texts.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class WeaponLimit : DiffOption
    {
        /// <summary>
        /// Modifiers stay off -1, easier 0.5, default 1, harder 2. A scenario base of 6 gives 3
        /// EASIER, 6 DEFAULT and 12 HARDER.
        /// </summary>
        public WeaponLimit() : base(DiffFlags.WEAPON_LIMIT, harderMod: 2f)
        {
            Name = "Weapon limit";
            Desc = "Adjust how many weapons the survivors will start with";
            StateDescriptions = new()
            {
                { States.OFF, "There is no limit. All survivors will start with weapons" },
                { States.EASIER, "Scenario weapon limit is increased. More survivors will have weapons" },
                { States.DEFAULT, "Weapons are supplied according to the scenario's normal rate" },
                { States.HARDER, "Scenario weapon limit is reduced. Survivors will start with fewer weapons, if any" }
            };
        }
    }
}
