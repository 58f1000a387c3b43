/*
 * Sets up the weather difficulty option, bound to WEATHER_IMPACT, with display text for every
 * state.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using Assets.Scripts.WorldData.Broadcast;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public class WeatherImpact : DiffOption
    {
        /// <summary>
        /// Uses the base modifiers. A scenario base of 0.8 becomes 0.4 EASIER, 0.8 DEFAULT and 1.6
        /// HARDER, and UpperRange is 2.
        /// </summary>
        public WeatherImpact() : base(DiffFlags.WEATHER_IMPACT, harderMod: 2f)
        {
            Name = "Weather impact";
            Desc = "Adjust the frequency of weather changes and the impact of weather effects";
            StateDescriptions = new()
            {
                { States.OFF, "Weather does not change" },
                { States.EASIER, "Weather rarely changes, thunderstorms never occur, and visibility is less affected by rain" },
                { States.DEFAULT, "Weather changes at the typical rate and weather effects are normal" },
                { States.HARDER, "Thunderstorms are more frequent and visibility is reduced" }
            };
        }
    }
}
