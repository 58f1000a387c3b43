/*
 * Gathers what the game-over screen needs for one town, scenario and ending: text set by the
 * caller, a table of statistics and a cinematic aimed at a building. The stats table starts empty,
 * so GenerateStats must run before GetParsedStats or DumpEpilogue show any figures; DumpEpilogue
 * writes the text and stats to the debug log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Scenarios;
using static Dalrolin.Unity.Debugging;

namespace Assets.Scripts.WorldData.Templates.Places.EndingEvents
{
    /// <summary>
    /// What the game-over screen shows: the scenario's ending text, the group's statistics and the
    /// cinematic played behind them.
    /// </summary>
    public class EpilogueData : ICinematicData
    {
        public Sector Town { get; private set; }
        public ScenarioTemplate Scenario { get; private set; }
        public EndingEventTemplate.EndingTypes Ending { get; private set; }
        public StringBuilder Text { get; private set; }
        public CinematicData Cinematic { get; private set; }

        private readonly Dictionary<string, string> _stats = new Dictionary<string, string>();

        public EpilogueData(Sector town, ScenarioTemplate scenario, EndingEventTemplate.EndingTypes ending)
        {
            Town = town;
            Scenario = scenario;
            Ending = ending;
            Text = new StringBuilder();
            // The cinematic centres on the building holding the most survivors at the end.
            Cinematic = new CinematicData { FocalLocation = town.TownMap.Buildings.OrderByDescending(b => b.Agents.AgentsHere.Count).FirstOrDefault() };
        }

        public void SetText(StringBuilder text)
        {
            // A null text becomes an empty builder, so DumpEpilogue can call Text.ToString()
            // without a null check.
            Text = text ?? new StringBuilder();
        }

        /// <summary>
        /// Collects the end-of-game statistics; calling it again refreshes them.
        /// </summary>
        public void GenerateStats()
        {
            var everyone = Town.Agents.LivingAndDead;
            var killTypes = (ZombieData.ZombieKillTypes[])System.Enum.GetValues(typeof(ZombieData.ZombieKillTypes));

            _stats.Clear();
            _stats["Scenario"] = Scenario.Name;
            _stats["Outcome"] = Ending == EndingEventTemplate.EndingTypes.WIN ? "Survived" : "Lost";
            // Both values are truncated, not rounded, and both measure the same span: 50.5 hours
            // passed gives 2 days and 50 hours, not 2 days and 2 hours.
            _stats["Days survived"] = ((int)Town.Time.TimePassed.TotalDays).ToString();
            _stats["Hours survived"] = ((int)Town.Time.TimePassed.TotalHours).ToString();
            _stats["Survivors alive"] = Town.Agents.AgentsHere.Living().Count().ToString();
            _stats["Survivors lost"] = Town.Agents.Morgue.Count.ToString();
            // Sums the kills of every kill type over every agent, dead ones included, so kills by
            // survivors who later died still count; two agents with 3 and 4 kills give 7.
            _stats["Zombies killed"] = everyone.Sum(a => killTypes.Sum(k => Town.Zombies.GetKillsByType(a, k))).ToString();
        }

        public Dictionary<string, string> GetParsedStats()
        {
            // Returns the live dictionary, not a copy, so a later GenerateStats changes what the
            // caller holds.
            return _stats;
        }

        public void DumpEpilogue()
        {
            var sb = new StringBuilder();
            sb.AppendLine("EPILOGUE: " + Scenario.Label + " - " + Ending);
            sb.AppendLine(Text.ToString());
            foreach (var stat in _stats) sb.AppendLine(stat.Key + ": " + stat.Value);
            Log(sb.ToString());
        }

        public CinematicData TryGetCinematicData()
        {
            return Cinematic;
        }

        public bool HasCinematic()
        {
            // Only null counts as no cinematic; the constructor always sets one, though its focal
            // location stays at its default when the town has no buildings.
            return Cinematic != null;
        }
    }
}
