/*
 * Sets up the prejudice difficulty option for SURVIVOR_PREJUDICES, with its display strings.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class PrejudiceCount : DiffOption
    {
        /// <summary>
        /// The values remain off -1, easier 0.5, default 1, harder 2. A scenario base of 2 yields
        /// 1, 2 and 4.
        /// </summary>
        public PrejudiceCount() : base(DiffFlags.SURVIVOR_PREJUDICES, harderMod: 2f)
        {
            Name = "Prejudices";
            Desc = "Adjust the number of prejudices";
            StateDescriptions = new()
            {
                { States.OFF, "There are no prejudices" },
                { States.EASIER, "There are fewer prejudices and redemptions are easier" },
                { States.DEFAULT, "Prejudices appear at the default rate of the scenario" },
                { States.HARDER, "There are more prejudices and redemptions are harder" }
            };
        }
    }
}
