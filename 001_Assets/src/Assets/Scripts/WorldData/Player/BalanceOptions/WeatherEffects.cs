using System.Collections.Generic;
using Assets.Scripts.WorldData.Places.Data;

namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// How strongly each kind of weather tends to hold from one weather check to the next.
    /// </summary>
    public class WeatherEffects : BalanceOption
    {
        /// <summary>
        /// Upper bound of the stickiness roll per weather: the higher it is, the more often that
        /// weather holds. Storms pass sooner than rain, and rain sooner than clear skies.
        /// </summary>
        public Dictionary<WeatherData.Categories, float> WeatherStickiness = new Dictionary<WeatherData.Categories, float>();

        public WeatherEffects() : base("Adjust how long each weather holds", null)
        {
            WeatherStickiness.Add(WeatherData.Categories.CLEAR, 1f);
            WeatherStickiness.Add(WeatherData.Categories.RAIN, .75f);
            WeatherStickiness.Add(WeatherData.Categories.STORM, .5f);
        }
    }
}
