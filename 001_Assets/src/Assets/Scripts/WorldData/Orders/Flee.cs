using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using static Assets.Scripts.WorldData.Player.SocialData;

namespace Assets.Scripts.WorldData.Orders
{
    /// <summary>
    /// Survivors abandoning a location. How well they get on decides into how many groups they
    /// split (friends stay together, enemies each go their own way); each group heads for its
    /// own building, the safest and nearest first.
    /// </summary>
    public class Flee : CombatPlan
    {
        /// <summary>
        /// The groups and the building each flees to.
        /// </summary>
        public FocusedCamps<Location> Destinations { get; private set; }

        public Flee(OrderTemplate template, Location location, Antagonist.Flags antag, List<AgentWorldData> fleeing) : base(template, location, antag)
        {
            AssignAgents(fleeing);
        }

        /// <summary>
        /// Splits the fleeing survivors by their cohesion (an average relationship score), or by
        /// the given state, and gives each group a destination from the filter's list (by default
        /// every other standing building, in Flee's priority).
        /// </summary>
        public void Configure(float cohesion, RelationshipStates? forcedState, Func<List<Location>> locationFilter)
        {
            var fleeing = Assigned.Living().ToList();
            var state = forcedState ?? Location.Town.Players.ActivePlayer.Balance.GetOption<RelationshipRanges>().GetState(cohesion);
            var destinations = locationFilter != null
                ? locationFilter()
                : GetPrioritisedLocations(Location, Location.Town.TownMap.AllBuildings.Where(b => b != Location && b.Accessibility == Location.Accessibilities.ACCESSIBLE));

            // Every step of liking above ENEMIES keeps one more survivor together: enemies all split
            // up, friends split into at most all but four groups. No two groups share a building,
            // as each group's flight is a mission of its own.
            int campCount = Math.Max(1, Math.Min(fleeing.Count - (int)state, destinations.Count));
            var camps = MultiCamp.GetNaturalCamps(fleeing, campCount, false).Where(c => c.Value.Any()).ToList();

            // With nowhere to go there are no groups, and fleeing fails.
            Destinations = new FocusedCamps<Location>(fleeing, false, destinations.Any() ? camps.Select(c => c.Key).ToArray() : new int[0]);
            for (int i = 0; i < camps.Count && destinations.Any(); i++)
            {
                Destinations.SetCamp(camps[i].Key, camps[i].Value, destinations[i]);
            }
        }

        /// <summary>
        /// Where everyone went, one sentence per group.
        /// </summary>
        public string GetFleeDescription()
        {
            if (Destinations == null)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();
            foreach (var camp in Destinations.Camps.Where(c => c.Value.Any()))
            {
                var destination = Destinations.CampFocus[camp.Key];
                if (destination == null)
                {
                    sb.Append(camp.Value.FirstNames() + " had nowhere to run. ");
                    continue;
                }
                sb.Append(camp.Value.FirstNames() + " fled to the " + destination.NameLowerAndAddress + ". ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The candidates safest first (fewest zombies inside and around), then nearest to from.
        /// </summary>
        public static List<Location> GetPrioritisedLocations(Location from, IEnumerable<Location> candidates)
        {
            var zombies = from.Town.Zombies;
            return candidates
                .Select(c => new
                {
                    c,
                    danger = c.Hierarchy.Children.Cast<Partition>().Sum(r => zombies.GetSleepers(r, false)) + zombies.GetZombieBorderCounts(c, false).Values.Sum(),
                    distance = Math.Abs(c.Spatial.X - from.Spatial.X) + Math.Abs(c.Spatial.Y - from.Spatial.Y)
                })
                .OrderBy(a => a.danger)
                .ThenBy(a => a.distance)
                .Select(a => a.c)
                .ToList();
        }
    }
}
