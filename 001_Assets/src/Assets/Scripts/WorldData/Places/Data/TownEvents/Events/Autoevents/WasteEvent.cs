/*
 * Two silent town events that settle their outcome when constructed. WasteEvent checks the
 * location's corpse, junk and spoilage conditions, picks one that holds at random and queues the
 * matching waste change as its outcome. WeatherChanger steps the town weather one stage and
 * applies it at once. It queues a message describing the change and, when its diary entry is set
 * up, adds the matching weather effect to the cinematic. CanChangeWeather is a separate static
 * check deciding whether a change should happen at all.
 */
namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    using System;
    using System.Linq;
    using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
    using Assets.Scripts.WorldData.Agents;
    using System.Collections.Generic;

    using Dalrolin.Core;

    public class WasteEvent : SilentEvent
    {
        public WasteEvent(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            // Only checks that return true right now are kept, so the random pick is always among
            // waste types that can run.
            List<Func<bool>> checkWasteAvailability = new List<Func<bool>>
            {
                Location.Waste.CanDoCorpseEvent,
                Location.Waste.CanDoJunkEvent,
                Location.Waste.CanDoSpoilageEvent
            }.Where(ev => ev()).ToList();

            if (!checkWasteAvailability.Any()) throw new Exception("Tried to run a waste event, but couldn't find one that passes all conditions?");

            Func<bool> chosenWasteType = checkWasteAvailability.Random();

            // Delegates compare equal when they wrap the same method on the same object, so the
            // chosen check can be matched against a newly made method group for each type.
            if (chosenWasteType == Location.Waste.CanDoCorpseEvent)
            {
                ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Location.Waste.DoCorpseChange));
            }
            else if (chosenWasteType == Location.Waste.CanDoJunkEvent)
            {
                ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Location.Waste.DoJunkChange));
            }
            else if (chosenWasteType == Location.Waste.CanDoSpoilageEvent)
            {
                ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Location.Waste.DoSpoilageChange));
            }
            else
            {
                throw new Exception($"Couldn't run a waste event - waste event check {chosenWasteType} doesn't have an action");
            }
        }
    }

    public class WeatherChanger : SilentEvent
    {
        public WeatherData.Categories OldWeather { get; private set; }

        public WeatherData.Categories NewWeather { get; private set; }

        public WeatherChanger(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            // The change is applied in the constructor, so creating this event already alters the
            // town weather.
            OldWeather = Location.Town.Weather.Currentweather;

            NewWeather = TryChangeWeather(OldWeather, Location.Town.Players.ActivePlayer.Difficulty.GetState(Player.DiffOptions.DiffOption.DiffFlags.WEATHER_IMPACT));

            if (OldWeather == NewWeather) throw new Exception("Can't change weather - old is same as new");

            Location.Town.Weather.ChangeWeather(NewWeather);

            ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(GetMessage));
        }

        private static WeatherData.Categories TryChangeWeather(WeatherData.Categories currentWeather, Player.DiffOptions.DiffOption.States diff)
        {
            switch (currentWeather)
            {
                case WeatherData.Categories.CLEAR:
                    return WeatherData.Categories.RAIN;
                case WeatherData.Categories.RAIN:
                    // From rain, a difficulty state above EASIER gives a coin toss for a storm;
                    // otherwise, or on a losing toss, the sky clears. Clear and storm both step to
                    // rain.
                    if (diff > Player.DiffOptions.DiffOption.States.EASIER && Coin.Toss())
                    {
                        return WeatherData.Categories.STORM;
                    }

                    return WeatherData.Categories.CLEAR;
                case WeatherData.Categories.STORM:
                    return WeatherData.Categories.RAIN;
                default:
                    throw new ArgumentOutOfRangeException("currentWeather", currentWeather, null);
            }
        }

        public static bool CanChangeWeather(WeatherData.Categories currentWeather, float weatherChangeDiff)
        {
            // If the weather should never change (difficulty) no point in checking further.
            if (weatherChangeDiff <= 0f) return false;

            var weatherChange = Dalrolin.Unity.Entities.DomainGameEntity.CurrentModel.Player.Balance.GetOption<Player.BalanceOptions.WeatherEffects>();

            // Stickiness is looked up per current weather in the balance options; a higher value
            // makes the first draw below likelier to beat the second, which keeps the weather.
            float weatherCountForStickiness = weatherChange.WeatherStickiness[currentWeather];

            // Check if the current weather is "sticky" enough to hold for this cycle.
            if (Rng.Range(0f, weatherCountForStickiness) > Rng.Value) return false;

            // Past the stickiness check, the difficulty value is compared with a fresh draw, so
            // 0.3 changes the weather whenever the draw is below 0.3.
            return weatherChangeDiff > Rng.Value;
        }

        public override void InitialiseEntry()
        {
            base.InitialiseEntry();
            // A cinematic is attached before the early return, so the entry has one even without a
            // weather effect.
            DiaryEntry.AttachCinematicData(new Player.Diary.Categories.CinematicData());

            // Didn't actually change weather.
            if (OldWeather == NewWeather) return;

            if (NewWeather == WeatherData.Categories.CLEAR)
            {
                DiaryEntry.Cinematic.CustomEffects.Add(Player.Diary.Categories.CinematicData.CustomEffectTypes.CLEAR_WEATHER);
            }

            if (NewWeather == WeatherData.Categories.RAIN)
            {
                DiaryEntry.Cinematic.CustomEffects.Add(Player.Diary.Categories.CinematicData.CustomEffectTypes.RAIN);
            }

            if (NewWeather == WeatherData.Categories.STORM)
            {
                DiaryEntry.Cinematic.CustomEffects.Add(Player.Diary.Categories.CinematicData.CustomEffectTypes.STORM);
            }
        }

        private string GetMessage()
        {
            // Rain checks come first because their wording depends on whether it came from clear
            // or storm; the clear and storm messages do not depend on the old weather.
            if (NewWeather == WeatherData.Categories.RAIN && OldWeather == WeatherData.Categories.CLEAR)
            {
                return "It's starting to rain. Zombies will be harder to spot, but they'll be less likely to hear any noise coming from the location. ";
            }

            if (NewWeather == WeatherData.Categories.RAIN && OldWeather == WeatherData.Categories.STORM)
            {
                return "The storm is easing up. ";
            }

            if (NewWeather == WeatherData.Categories.CLEAR)
            {
                return "The rain has stopped. Zombies will be easier to spot. ";
            }

            if (NewWeather == WeatherData.Categories.STORM)
            {
                return "A storm is coming. Zombies could enter unsecured locations or change their position inside. ";
            }

            throw new Exception($"Couldn't find message on weather change from {OldWeather} to {NewWeather}");
        }
    }
}
