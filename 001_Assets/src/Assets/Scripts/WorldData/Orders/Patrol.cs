/*
 * Each execution sends every living assigned survivor to one random border of the building that
 * still has walkers. The survivor rolls a challenge using everything they carry, and walkers there
 * are removed by the grade's rate times the risk multiplier, capped at the number present. A
 * terrible roll may also cause a minor injury. Kills and injuries build up in RecentKills and
 * _recentlyHurt until Report writes them to the diary and ResetOrEnd clears both. The risk setting
 * comes from the player through the Commands layer and is saved and restored by its enum name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Dalrolin.Core;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Orders
{
    /// <summary>
    /// Order that sends assigned survivors round the borders of their building to thin out the
    /// walkers there. The less risk-averse they are told to be, the more they kill, and the more
    /// often a bad round leaves them hurt.
    /// </summary>
    public class Patrol : Order
    {
        /// <summary>
        /// Labels shown to the player for each risk setting. GetOptionSummary also searches this
        /// backwards to turn the current risk into a word, so every value Risk can return must
        /// appear here.
        /// </summary>
        private readonly Dictionary<string, Mission.RiskAversions> _options = new Dictionary<string, Mission.RiskAversions>
        {
            { "Cautious", Mission.RiskAversions.HIGH },
            { "Careful", Mission.RiskAversions.MEDIUM },
            { "Bold", Mission.RiskAversions.LOW },
            { "Reckless", Mission.RiskAversions.NONE }
        };

        /// <summary>
        /// Kills per border by grade, before the risk multiplier.
        /// </summary>
        private static readonly Dictionary<Results, float> KillsPerRoll = new Dictionary<Results, float>
        {
            { Results.TERRIBLE, 0f },
            { Results.POOR, 0.5f },
            { Results.AVERAGE, 1f },
            { Results.GOOD, 1.5f },
            { Results.EXCELLENT, 2.5f }
        };

        /// <summary>
        /// How much harder each risk setting hits, and the chance a terrible round wounds.
        /// </summary>
        private static readonly Dictionary<Mission.RiskAversions, float> RiskKillMultiplier = new Dictionary<Mission.RiskAversions, float>
        {
            { Mission.RiskAversions.NONE, 2f },
            { Mission.RiskAversions.LOW, 1.5f },
            { Mission.RiskAversions.MEDIUM, 1f },
            { Mission.RiskAversions.HIGH, 0.5f }
        };
        /// <summary>
        /// Looked up only after a terrible roll: on Careful such a round wounds with probability
        /// 0.15, and any other grade never wounds.
        /// </summary>
        private static readonly Dictionary<Mission.RiskAversions, float> RiskWoundChance = new Dictionary<Mission.RiskAversions, float>
        {
            { Mission.RiskAversions.NONE, 0.5f },
            { Mission.RiskAversions.LOW, 0.3f },
            { Mission.RiskAversions.MEDIUM, 0.15f },
            { Mission.RiskAversions.HIGH, 0.05f }
        };

        /// <summary>
        /// Stays UNSET until the player picks a setting or one is loaded. The table lookups go
        /// through Risk, so UNSET is never used as a key.
        /// </summary>
        public Mission.RiskAversions RiskAversion { get; set; } = Mission.RiskAversions.UNSET;

        /// <summary>
        /// Walkers each survivor killed at each border since the last reset.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<Directions, int>> RecentKills = new Dictionary<AgentWorldData, Dictionary<Directions, int>>();
        /// <summary>
        /// Survivors whose terrible round actually produced an injury since the last reset.
        /// </summary>
        private readonly List<AgentWorldData> _recentlyHurt = new List<AgentWorldData>();

        public Patrol(OrderTemplate template, Location loc) : base(template, loc)
        {
        }

        private Mission.RiskAversions Risk
        {
            // An unset choice patrols as Bold (LOW), so the multiplier and wound tables, which
            // have no UNSET entry, always find a key.
            get { return RiskAversion == Mission.RiskAversions.UNSET ? Mission.RiskAversions.LOW : RiskAversion; }
        }

        public override void Execute()
        {
            var zombies = Location.Town.Zombies;
            var antag = Location.Town.Scenario.Data.MiscTemplates.GetAntagonist(Antagonist.Flags.ZOMBIE);
            foreach (var agent in Assigned.Living().ToList())
            {
                // Recomputed for each survivor because earlier kills in the same execution may
                // have emptied a border.
                var borders = Location.Borders.BorderLocations.Where(b => zombies.GetWalkersHere(b.Value) > 0).Select(b => b.Key).ToList();
                if (!borders.Any())
                {
                    // With no border holding walkers this returns from Execute, so the remaining
                    // survivors do not patrol this round either.
                    return;
                }
                var border = borders.Random();
                var result = RollChallenge(agent, agent.Inventory.All, 1f);
                // Kills are the grade's rate times the risk multiplier, rounded half to even and
                // capped at the walkers on that border. Good on Bold gives 1.5 × 1.5 = 2.25, so 2.
                // Poor on Careful gives 0.5, which rounds to 0. Excellent on Reckless gives 5, but
                // only 3 if 3 walkers are there.
                int kills = Math.Min(zombies.GetWalkersHere(Location.Borders.BorderLocations[border]),
                    (int)Math.Round(KillsPerRoll[result] * RiskKillMultiplier[Risk]));
                if (kills > 0)
                {
                    zombies.AdjustWalkerCountAtBorderLocation(Location, border, -kills);
                    if (!RecentKills.ContainsKey(agent))
                    {
                        RecentKills.Add(agent, new Dictionary<Directions, int>());
                    }
                    // Adds to any earlier count for the same survivor and border, so repeated
                    // rounds accumulate until the reset.
                    RecentKills[agent][border] = (RecentKills[agent].TryGetValue(border, out var before) ? before : 0) + kills;
                }
                // Only a terrible grade can wound, and the survivor is listed as hurt only when
                // CauseInjury returns an injury.
                if (result == Results.TERRIBLE && Rng.Value < RiskWoundChance[Risk] && agent.Status.CauseInjury(Severity.Flags.MINOR, antag) != null)
                {
                    _recentlyHurt.Add(agent);
                }
            }
        }

        public override void Report()
        {
            // With nothing to report the order still resets or ends, but no diary entry is sent.
            if (!RecentKills.Any() && !_recentlyHurt.Any())
            {
                ResetOrEnd();
                return;
            }
            var report = new StringBuilder();
            foreach (var killer in RecentKills)
            {
                // One sentence per survivor: their total over all borders, then the borders they
                // hit, joined into a readable list.
                report.Append(killer.Key.Identity.FirstName + " killed " + killer.Value.Values.Sum() + " zombies to the "
                              + killer.Value.Keys.Select(d => d.ToString().ToLower()).JoinAsString(",", "and") + ". ");
            }
            if (_recentlyHurt.Any())
            {
                report.Append(_recentlyHurt.FirstNames() + " " + _recentlyHurt.WasWere() + " hurt while patrolling. ");
            }
            var entry = new PatrolEntry(RecentKills, Location, report.ToString());
            entry.AppendText(GetBrokenDescription());
            SendEntryToDiary(entry);
            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            // The base reset runs first, then both accumulators are emptied so the next report
            // starts from zero.
            base.ResetOrEnd();
            RecentKills.Clear();
            _recentlyHurt.Clear();
        }

        public void SetPatrolOption(PlayerController player, Mission.RiskAversions option)
        {
            // The change goes through the player's command layer instead of setting RiskAversion
            // here.
            player.Commands.ChangePatrolOptions(this, option);
        }

        /// <summary>
        /// The risk settings by label; null while the order is unavailable.
        /// </summary>
        public Dictionary<string, Mission.RiskAversions> Options()
        {
            // Returns a fresh copy, so callers can change it without touching _options.
            return IsAvailable() ? _options.ToDictionary(o => o.Key, o => o.Value) : null;
        }

        public override string GetOptionSummary()
        {
            // Risk never yields UNSET, so First always finds one of the four labels; an unset
            // choice is shown as "bold".
            var setting = _options.First(o => o.Value == Risk).Key.ToLower();
            return Assigned.FirstNames() + " will patrol around the " + Location.Name.ToLower() + ", being " + setting + ". ";
        }

        public override Dictionary<int, string> GetOptionSettings()
        {
            // Saves RiskAversion itself, so an unset choice is stored as UNSET rather than as the
            // LOW it plays as.
            return new Dictionary<int, string> { { 1, RiskAversion.ToString() } };
        }

        public override void LoadOptionSettings(string[] settings)
        {
            // Parses the first saved value, ignoring case; a name that is not a RiskAversions
            // member makes Enum.Parse throw.
            RiskAversion = (Mission.RiskAversions)Enum.Parse(typeof(Mission.RiskAversions), settings[0], true);
        }
    }
}
