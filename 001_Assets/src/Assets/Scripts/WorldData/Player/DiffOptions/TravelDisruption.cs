/*
 * Sets up the travel difficulty option for TRAVEL_DISRUPTION, with its name, description and state
 * texts.
 */
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class TravelDisruption : DiffOption
    {
        /// <summary>
        /// Keeps the base values. A scenario base of 0.25 gives 0.125 EASIER, 0.25 DEFAULT and 0.5
        /// HARDER, and UpperRange is 2.
        /// </summary>
        public TravelDisruption() : base(DiffFlags.TRAVEL_DISRUPTION, harderMod: 2f)
        {
            Name = "Travel disruption";
            Desc = "Adjust the severity and frequency of negative events while travelling";
            StateDescriptions = new()
            {
                { States.OFF, "No disruptions. Survivors will always reach their destination unharmed" },
                { States.EASIER, "A survivor may fall behind while travelling" },
                { States.DEFAULT, "Survivors may split from the group and/or suffer minor injuries" },
                { States.HARDER, "Increased chance of injury or disagreements while travelling" }
            };
        }
    }
}
