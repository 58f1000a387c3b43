/*
 * Sets up the investigation difficulty option, bound to INVESTIGATION_CHALLENGE, with display text
 * for every state.
 */
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class InvestigationChance : DiffOption
    {
        /// <summary>
        /// The values stay 0.5, 1 and 2 with -1 for OFF. A scenario base of 0.4 becomes 0.2, 0.4
        /// and 0.8 from EASIER to HARDER.
        /// </summary>
        public InvestigationChance() : base(DiffFlags.INVESTIGATION_CHALLENGE, harderMod: 2f)
        {
            Name = "Investigation challenge";
            Desc = "Adjust the chance of revealing zombies while investigating";
            StateDescriptions = new()
            {
                { States.OFF, "All zombies that can be seen from an investigation border are revealed" },
                { States.EASIER, "It is easier to reveal zombies during an investigation" },
                { States.DEFAULT, "Zombies will be revealed at the normal rate during an investigation" },
                { States.HARDER, "Zombies are less likely to be revealed during an investigation" }
            };
        }
    }
}
