using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    /// <summary>
    /// A zombie attack on a building: the breaches at its borders, then the zombies that got in
    /// moving through it and fighting the survivors room by room.
    /// </summary>
    public class ZombieDefenseResult : DefenseResult
    {
        /// <summary>
        /// Zombies that came in through each breached entrance.
        /// </summary>
        public Dictionary<ExternalEntrance, int> TotalZsThroughBreach { get; private set; }

        public ZombieDefenseResult(Location loc) : base(loc, Antagonist.Flags.ZOMBIE)
        {
            TotalZsThroughBreach = new Dictionary<ExternalEntrance, int>();
        }

        /// <summary>
        /// Before the zombies get in: the walkers now at each border wait outside, nobody is in yet,
        /// and every breached entrance starts with nobody through it.
        /// </summary>
        public void SetupInvasion()
        {
            var atBorders = (Location.Hierarchy.Parent as Sector).Zombies.GetZombieBorderCounts(Location, false);
            foreach (var border in AntagsAtBorder.Keys.ToList())
            {
                int count;
                AntagsAtBorder[border] = atBorders.TryGetValue(border, out count) ? count : 0;
            }
            foreach (var room in InsideAntags.Keys.ToList())
            {
                InsideAntags[room] = 0f;
            }
            foreach (var entrance in Breaches.SelectMany(b => b.BreachedEntrances.Keys))
            {
                if (!TotalZsThroughBreach.ContainsKey(entrance))
                {
                    TotalZsThroughBreach.Add(entrance, 0);
                }
            }
        }

        /// <summary>
        /// The attack as the diary tells it: the entrances, the fights inside, and whether anyone
        /// inside was left alive.
        /// </summary>
        public string GenerateReport()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Zombies attacked the " + Location.NameLowerAndAddress + ". ");
            sb.Append(GenerateBreachReport("The zombies"));
            sb.Append(GenerateRoomFightReport());
            if (!Location.Agents.AgentsHere.Living().Any())
            {
                sb.Append("The zombies killed everyone inside the " + Location.Name.ToLower() + ". ");
            }
            return sb.ToString();
        }
    }
}
