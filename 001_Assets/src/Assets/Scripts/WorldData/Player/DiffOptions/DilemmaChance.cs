/*
 * Sets up the dilemma difficulty option, tied to DILEMMA_CHANCE, with player-facing text for each
 * state.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class DilemmaChance : DiffOption
    {
        /// <summary>
        /// Widens both ends of the range. A scenario base of 0.2 gives 0.05 EASIER, 0.2 DEFAULT and
        /// 0.6 HARDER; UpperRange is 3 and OFF still returns -1.
        /// </summary>
        public DilemmaChance() : base(DiffFlags.DILEMMA_CHANCE, easierMod: 0.25f, harderMod: 3f)
        {
            Name = "Dilemma chance";
            Desc = "Adjust the odds that any dilemma event will occur";
            StateDescriptions = new ()
            {
                { States.OFF, "Only critical or scenario-specific dilemmas will occur" },
                { States.EASIER, "All dilemmas occur less frequently" },
                { States.DEFAULT, "Dilemma events will occur at the normal rate for the given scenario" },
                { States.HARDER, "Dilemmas are more likely to occur" }
            };
        }
    }
}
