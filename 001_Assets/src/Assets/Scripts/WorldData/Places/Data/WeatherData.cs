using Assets.Scripts;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using System;
using System.Linq;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class WeatherData
    {
        public Categories Currentweather { get; private set; }

        private readonly Sector _sector;

        public WeatherData(Sector sector)
        {
            this._sector = sector;
        }

        /// <summary>
        /// Only a change to STORM reshuffles sleepers; any other weather just sets the value.
        /// </summary>
        public void ChangeWeather(Categories newWeather)
        {
            Currentweather = newWeather;
            if (Currentweather != Categories.STORM) return;


            ReconfigureSleepers();
        }

        public void ReconfigureSleepers()
        {
            var zData = _sector.Zombies;
            //Rather than go through each sleeper and distribute them, we can geta list of everyone who CAN sleep or be awoken here, and just dump sleepers into those. 

            var possibleLocations = _sector.TownMap.Buildings.Shuffle().ToList().Select(location => new { location, sleeperCount = zData.GetSleepers(location) }).Where(a => a.sleeperCount > 0 && a.location.Summary.GetSecurityLevel() <= Entrance.Statuses.SECURED && !a.location.Agents.AgentsHere.Living().Any()).Select(a => new { a.location, a.sleeperCount }).ToDictionary(x => x.location, x => x.sleeperCount).TakePercent(0.5f);
            foreach (var locData in possibleLocations.ToList())
            {
                var newSleepers = locData.Value;

                //Borrow from close locations. 
                if (newSleepers < 10 && locData.Key.Summary.GetSecurityLevel() == Entrance.Statuses.NORMAL)
                {
                    //Take it from the whole building, to make sure we (as much as possible) don't steal all walkers from a specific room, as that can unbalance a lot of situations.
                    //It's also a cheat because it loads the sector data for another location - but there's no side effects and it's mutable so I think it's fine.
                    foreach (var loc in locData.Key.Borders.BorderLocations)
                    {
                        var desiredTransfer = 3; //Up to 3 walkers.
                        desiredTransfer = Math.Min(desiredTransfer, zData.GetWalkersHere(loc.Value));
                        zData.AdjustWalkerCount(loc.Value, -desiredTransfer);

                        newSleepers += desiredTransfer;
                    }
                }

                //Go wild
                zData.NukeSleepers(locData.Key);
                // Existing sleepers are cleared first, so the location ends with exactly
                // newSleepers.
                zData.AddSleepersToLocation(locData.Key, newSleepers);
            }
        }

        public enum Categories
        {
            CLEAR,

            RAIN,

            STORM
        }
    }
}
