/*
 * Records how an attack on one border of a location played out. It keeps a count of the
 * antagonists involved and, per external entrance, who guarded it, how many got through, whether
 * it held, and which agent defended it. ToString renders all of it as a multi-line log entry.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using static Dalrolin.Data.BoxSpatial;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Orders.Combat
{
	public class BreachResult : Moment
	{
		public Directions Border { get; private set; }
		public int AntagonistsAtBorder { get; private set; }
		/// <summary>
		/// The constructor leaves these collections empty; they are filled through the public
		/// fields.
		/// </summary>
		public Dictionary<ExternalEntrance, HashSet<AgentWorldData>> EntranceGuards = new Dictionary<ExternalEntrance, HashSet<AgentWorldData>>();
		public Dictionary<ExternalEntrance, int> BreachedEntrances = new Dictionary<ExternalEntrance, int>();
		public HashSet<ExternalEntrance> StandStrongEntrances = new HashSet<ExternalEntrance>();
		public Dictionary<ExternalEntrance, AgentWorldData> DefendedEntrances = new Dictionary<ExternalEntrance, AgentWorldData>();
        public BreachResult(Location location, Directions border, int antagonistsAtBorder) : base(location)
		{
            Border = border;
            AntagonistsAtBorder = antagonistsAtBorder;
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            // The "made it" figure sums the breach counts over all entrances, so counts of 3 and 2
            // print as 5.
            builder.AppendLine("[BREACH] " + Border + "; " + AntagonistsAtBorder + " antags involved (" + BreachedEntrances.Values.Sum() + " made it)");
			// An entrance found in several collections is printed once per collection, each time
			// with all of its lines.
			foreach (var entrance in EntranceGuards.Keys.Concat(BreachedEntrances.Keys).Concat(StandStrongEntrances).Concat(DefendedEntrances.Keys))
			{
				builder.AppendLine("Entrance: " + entrance.GetInnerRoom().NameWithCoord);
				if(EntranceGuards.ContainsKey(entrance))
					builder.AppendLine("... guards: " + EntranceGuards[entrance].FullNames(true));
				if(BreachedEntrances.ContainsKey(entrance))
					builder.AppendLine("... breached! " + BreachedEntrances[entrance] + " came through");
				if (StandStrongEntrances.Contains(entrance))
					builder.AppendLine("... held strong! ");
				if (DefendedEntrances.ContainsKey(entrance))
					builder.AppendLine("... defended by " + DefendedEntrances[entrance].Identity.FullName + "!");
			}

            return builder.ToString();
        }
	}
}
