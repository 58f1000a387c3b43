using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    /// <summary>
    /// Outcomes shared by many events, each a SimpleOutcome that acts on the event's location and
    /// returns its diary text. Events name them in the content data by option number.
    /// </summary>
    public static class SimpleEventOutcomeCreator
    {
        public enum OutcomeFlags
        {
            MAKE_MASSIVE_NOISE,
            REDUCE_ZOMBIES,
            STEAL_PAINKILLERS
        }

        private static readonly Dictionary<OutcomeFlags, BaseEventTemplate.SimpleOutcome> _outcomes = new Dictionary<OutcomeFlags, BaseEventTemplate.SimpleOutcome>
        {
            { OutcomeFlags.MAKE_MASSIVE_NOISE, (loc, agents) => MakeMassiveNoise(loc, agents) },
            { OutcomeFlags.REDUCE_ZOMBIES, ReduceZombies },
            { OutcomeFlags.STEAL_PAINKILLERS, StealPainkillers }
        };

        /// <summary>
        /// The outcomes the content data lists for the event, keyed by option number and kept in
        /// row order within an option. An event with no rows gets an empty map.
        /// </summary>
        public static Dictionary<int, List<BaseEventTemplate.SimpleOutcome>> GetOutcomes(BaseEventTemplate template)
        {
            var result = new Dictionary<int, List<BaseEventTemplate.SimpleOutcome>>();
            var table = new DataTable();
            using (var command = new SQLiteCommand("SELECT option_number, outcome FROM event_outcomes WHERE event_id = @id ORDER BY id", template.BackingDb.Connection))
            using (var adapter = new SQLiteDataAdapter(command))
            {
                command.Parameters.AddWithValue("@id", template.Id);
                adapter.Fill(table);
            }

            foreach (DataRow row in table.Rows)
            {
                int option = row.GetInt32("option_number");
                var flag = (OutcomeFlags)row.GetEnum(typeof(OutcomeFlags), "outcome");
                if (!result.ContainsKey(option)) result.Add(option, new List<BaseEventTemplate.SimpleOutcome>());
                result[option].Add(_outcomes[flag]);
            }

            return result;
        }

        /// <summary>
        /// Raises the location's noise to the maximum, drawing zombies from all around.
        /// </summary>
        public static string MakeMassiveNoise(Location loc, IEnumerable<AgentWorldData> focalAgents = null)
        {
            loc.Noise.SetNoise(1f);
            return "The noise echoed around the " + loc.Name.ToLower() + ". Every zombie nearby will have heard it. ";
        }

        /// <summary>
        /// Leaves a quarter of the walkers (rounded up) at each border of the location.
        /// </summary>
        public static string ReduceZombies(Location loc, IEnumerable<AgentWorldData> focalAgents)
        {
            loc.Town.Zombies.AdjustWalkerCountAtBorderLocations(loc, 0.25f);
            return "Most of the zombies around the " + loc.Name.ToLower() + " were drawn away. ";
        }

        /// <summary>
        /// One medical item at the location goes missing; nothing happens when there is none.
        /// </summary>
        public static string StealPainkillers(Location loc, IEnumerable<AgentWorldData> focalAgents)
        {
            ArtifactWorldData supply = loc.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.MEDICAL, true).FirstOrDefault();
            if (supply == null)
            {
                return "There was nothing left in the medical supplies to take. ";
            }

            string name = supply.Template.Name.ToLower();
            supply.Destroy();
            return "Some " + name + " went missing from the medical supplies. ";
        }
    }
}
