using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Timelogs;

namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// How far a spotter sees: a radius from the spotting result, scaled by weather and time of
    /// day, and held between a minimum and a hard ceiling.
    /// </summary>
    public class VisibilityFactors : BalanceOption
    {
        public float MinVisibilityRadius = 1f;
        public float HardRadiusCeiling = 5f;
        public float WatchtowerBonus = 1f;

        private readonly Dictionary<WeatherData.Categories, float> _weatherVisibility = new Dictionary<WeatherData.Categories, float>();
        private readonly Dictionary<TimeWindow.Flags, float> _timeVisibility = new Dictionary<TimeWindow.Flags, float>();

        public VisibilityFactors() : base("Adjust spotting radius and environmental visibility", null)
        {
            _weatherVisibility.Add(WeatherData.Categories.CLEAR, 1f);
            _weatherVisibility.Add(WeatherData.Categories.RAIN, .75f);
            _weatherVisibility.Add(WeatherData.Categories.STORM, .5f);

            _timeVisibility.Add(TimeWindow.Flags.NIGHT, .5f);
            _timeVisibility.Add(TimeWindow.Flags.DAWN, .75f);
            _timeVisibility.Add(TimeWindow.Flags.DUSK, .75f);
        }

        /// <summary>
        /// Radius in map fields for a spotting result; a watchtower at the location adds its bonus.
        /// </summary>
        public float GetVisibilityRadius(Order.Results score, Location location, bool hasWatchtower)
        {
            float radius;
            switch (score)
            {
                case Order.Results.EXCELLENT: radius = 3f; break;
                case Order.Results.GOOD: radius = 2.5f; break;
                case Order.Results.AVERAGE: radius = 2f; break;
                case Order.Results.POOR: radius = 1.5f; break;
                default: radius = MinVisibilityRadius; break;
            }
            return hasWatchtower ? radius + WatchtowerBonus : radius;
        }

        /// <summary>
        /// Multiplier from weather and the active time windows. The weather-impact difficulty
        /// scales how much of the weather's loss applies: at 0 the weather costs nothing, at 1 its
        /// full value (rain 0.75), above 1 more. The darkest active window applies.
        /// </summary>
        public float GetEnvironmentalVisibilityModifier(WeatherData.Categories weather, float weatherImpact, HashSet<TimeWindow.Flags> activeWindows)
        {
            float modifier = 1f - (1f - _weatherVisibility[weather]) * weatherImpact;
            float time = 1f;
            foreach (var window in activeWindows)
            {
                if (_timeVisibility.ContainsKey(window) && _timeVisibility[window] < time) time = _timeVisibility[window];
            }
            modifier *= time;
            return modifier < 0f ? 0f : modifier;
        }
    }
}
