using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    /// <summary>
    /// A lynch mob storming a building, with the texts the event reports it by.
    /// </summary>
    public class MobDefenseResult : CustomDefenseResult
    {
        public MobDefenseResult(Location loc) : base(loc, Antagonist.Flags.LYNCH_MOB)
        {
        }

        /// <summary>
        /// How each entrance fared: broken through, defended by a survivor, or holding.
        /// </summary>
        public string GenerateBreachReport()
        {
            var sb = new StringBuilder();
            var breached = Breaches.SelectMany(b => b.BreachedEntrances.Keys).Distinct().ToList();
            var defended = Breaches.SelectMany(b => b.DefendedEntrances).ToList();
            int held = Breaches.SelectMany(b => b.StandStrongEntrances).Distinct().Count();
            if (breached.Any())
            {
                sb.Append("The mob broke in through " + breached.Count + " entrance" + (breached.Count > 1 ? "s" : "") + ", into the "
                          + breached.Select(e => e.GetInnerRoom().Template.Name.ToLower()).Distinct().JoinAsString(",", "and") + ". ");
            }
            if (defended.Any())
            {
                sb.Append(defended.Select(d => d.Value).Distinct().FirstNames() + " fought them back at the door. ");
            }
            if (held > 0)
            {
                sb.Append(held + " entrance" + (held > 1 ? "s" : "") + " held against them. ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The fights inside, one after the other; empty when there were none.
        /// </summary>
        public string GenerateRoomFightReport()
        {
            return string.Concat(Fights.Select(f => f.ToString()));
        }
    }
}
