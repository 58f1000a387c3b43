using System.Linq;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// Fighting at a building: its plan against zombies (where each defender starts) and the
    /// outcome of the last or ongoing zombie attack.
    /// </summary>
    public class LocationCombat
    {
        /// <summary>
        /// Rounds of the zombies inside moving through the building and fighting, as for the mob
        /// that storms a building.
        /// </summary>
        private const int InvasionRounds = 5;

        public readonly Location Location;

        public LocationCombat(Location location)
        {
            Location = location;
        }

        public ZombieDefensePlan ZombieDefensePlan
        {
            get { return Location.Orders.AllOrders.OfType<ZombieDefensePlan>().FirstOrDefault(); }
        }

        /// <summary>
        /// Set by the attack as it starts, and kept once it is over; null until the building is
        /// first attacked.
        /// </summary>
        public ZombieDefenseResult LastOrActiveZombieDefenseResult { get; set; }

        /// <summary>
        /// The walkers at the borders try the entrances by the defence plan; when some break in,
        /// they move through the building and fight the survivors in its rooms, round by round.
        /// The defenders' kills count as defence kills, and the attack goes to the diary. Null
        /// when no walker came near enough to try an entrance.
        /// </summary>
        public ZombieDefenseResult TryZombieAttack()
        {
            var plan = ZombieDefensePlan;
            var result = new ZombieDefenseResult(Location);
            plan.TryLocationBreach(result);
            if (!result.Breaches.Any())
            {
                return null;
            }
            LastOrActiveZombieDefenseResult = result;

            if (result.Breaches.Any(b => b.BreachedEntrances.Any()))
            {
                plan.TryZombieInvasion(result);
                for (int round = 0; round < InvasionRounds; round++)
                {
                    plan.MoveZombiesThroughBuilding(result);
                    plan.TryRoomFights(result);
                }
            }

            foreach (var killer in result.Fights.SelectMany(f => f.Kills))
            {
                Location.Town.Zombies.LogKill(killer.Key, ZombieData.ZombieKillTypes.DEFEND, killer.Value.Values.Sum());
            }
            var entry = new ZombieDefenseEntry(result, Location, result.GenerateReport(), null, result.AgentsInvolved);
            entry.AttachCinematicData(result.GetCinematic());
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
            return result;
        }
    }
}
