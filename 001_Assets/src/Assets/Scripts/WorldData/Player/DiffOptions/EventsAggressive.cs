/*
 * Sets up the aggressive-events difficulty option for EVENTS_AGGRESSIVE, with its name,
 * description and state texts.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class EventsAggressive : DiffOption
    {
        /// <summary>
        /// Uses the base modifiers. For a scenario base of 8, GetModifier yields 4 EASIER, 8
        /// DEFAULT and 16 HARDER, and UpperRange reports 2.
        /// </summary>
        public EventsAggressive() : base(DiffFlags.EVENTS_AGGRESSIVE, harderMod: 2f)
        {
            Name = "Aggressive events";
            Desc = "Adjust the impact and frequency of aggressive events and dilemmas";
            StateDescriptions = new()
            {
                { States.OFF, "There are no aggressive events, except those necessary for the scenario" },
                { States.EASIER, "There are fewer aggressive events and any aggressive event is easier" },
                { States.DEFAULT, "Aggressive events occur at the scenario's default rate" },
                { States.HARDER, "There are more aggressive events and any aggressive event is harder" }
            };
        }
    }
}
