/*
 * Runs a barricading order: each work step targets the first entry of Unfinished, and the grade of
 * the roll sets how much strength that entrance gains. Successful steps are tallied per inner room
 * and per builder. Report turns the tallies into a diary entry, and ResetOrEnd then clears them.
 * Priority only changes which kind of entrance sorts first. Options offers the choices, and the
 * chosen Priority is saved and restored through GetOptionSettings and LoadOptionSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Orders
{
    /// <summary>
    /// Order that has assigned survivors strengthen the weakest entrances of their building, of
    /// the kind chosen in Priority first, up to fortified.
    /// </summary>
    public class Barricade : Order
    {
        public enum Priorities
        {
            ANY,
            DOORS,
            WINDOWS
        }

        /// <summary>
        /// These are the player-facing labels. GetOptionSummary reuses them in lowercase, for
        /// example "the weakest doors".
        /// </summary>
        private readonly Dictionary<string, Priorities> _options = new Dictionary<string, Priorities>
        {
            { "Any entrance", Priorities.ANY },
            { "Doors", Priorities.DOORS },
            { "Windows", Priorities.WINDOWS }
        };

        /// <summary>
        /// Strength added to an entrance per roll by grade, as a share of the full scale.
        /// </summary>
        private static readonly Dictionary<Results, float> StrengthPerRoll = new Dictionary<Results, float>
        {
            { Results.TERRIBLE, 0f },
            { Results.POOR, 0.05f },
            { Results.AVERAGE, 0.1f },
            { Results.GOOD, 0.15f },
            { Results.EXCELLENT, 0.25f }
        };

        public Priorities Priority { get; set; }

        /// <summary>
        /// Entrances improved since the last reset, counted by the room they open into.
        /// </summary>
        public Dictionary<Partition, int> RecentlyImproved = new Dictionary<Partition, int>();
        private readonly HashSet<AgentWorldData> _recentBuilders = new HashSet<AgentWorldData>();

        public Barricade(OrderTemplate template, Location loc) : base(template, loc)
        {
        }

        /// <summary>
        /// Entrances that can still be made stronger, weakest first, the priority kind ahead.
        /// </summary>
        private List<ExternalEntrance> Unfinished
        {
            get
            {
                // Sorting descending on a bool puts matching entrances first. Under ANY nothing
                // matches, so the order is by strength alone. The list is rebuilt on every read,
                // so it reflects strength already added earlier in the same step.
                return Location.EntranceInfo.OuterEntrances
                    .Where(e => e.CanBarricade && e.Status < Entrance.Statuses.FORTIFIED)
                    .OrderByDescending(e => Matches(e, Priority))
                    .ThenBy(e => e.Strength)
                    .ToList();
            }
        }

        private static bool Matches(ExternalEntrance entrance, Priorities priority)
        {
            // ANY matches no entrance, so it gives no kind an advantage.
            return (priority == Priorities.DOORS && entrance is Outerdoor) || (priority == Priorities.WINDOWS && entrance is Window);
        }

        public override bool IsAvailable()
        {
            return base.IsAvailable() && AvailableIf(Unfinished.Any(), "Every entrance is already fortified. ");
        }

        public override void Execute()
        {
            WorkOnNextTarget(() => Unfinished.FirstOrDefault(), (agent, entrance, result) =>
            {
                float added = StrengthPerRoll[result];
                // A TERRIBLE roll adds nothing and is not tallied, so that survivor is not named
                // as a builder.
                if (added <= 0f)
                {
                    return;
                }
                // The added amount is the grade's share, for example 0.1 for AVERAGE, with
                // FORTIFIED passed as the status limit.
                entrance.AdjustStrength(added, Entrance.Statuses.FORTIFIED);
                var room = entrance.GetInnerRoom();
                // This counts successful rolls, not distinct entrances: two good rolls on one
                // kitchen window give the kitchen 2.
                if (!RecentlyImproved.ContainsKey(room))
                {
                    RecentlyImproved.Add(room, 0);
                }
                RecentlyImproved[room]++;
                _recentBuilders.Add(agent);
            });
        }

        public override void Report()
        {
            if (!RecentlyImproved.Any())
            {
                // When no work succeeded since the last reset, no diary entry is sent, but the
                // order is still reset or ended.
                ResetOrEnd();
                return;
            }
            var report = new StringBuilder();
            // Room names are deduplicated, so two rooms with the same template name are listed
            // once.
            report.AppendLine(_recentBuilders.FirstNames() + " barricaded entrances to the " + RecentlyImproved.Keys.Select(r => r.Template.Name.ToLower()).Distinct().JoinAsString(",", "and") + ". ");
            if (!Unfinished.Any())
            {
                report.Append("Every entrance is now fortified. ");
            }
            // The tally is copied because ResetOrEnd clears RecentlyImproved straight after.
            var entry = new BarricadeEntry(RecentlyImproved.ToDictionary(x => x.Key, x => x.Value), Location, report.ToString());
            SendWorkEntryToDiary(entry);
            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            RecentlyImproved.Clear();
            _recentBuilders.Clear();
        }

        /// <summary>
        /// "Any entrance" and the kinds that still need work; null while the order is unavailable.
        /// </summary>
        public Dictionary<string, Priorities> Options()
        {
            if (!IsAvailable())
            {
                return null;
            }
            var unfinished = Unfinished;
            // Kinds with no unfinished entrance are dropped. For example, if only windows remain,
            // the result is "Any entrance" and "Windows".
            return _options.Where(o => o.Value == Priorities.ANY || unfinished.Any(e => Matches(e, o.Value))).ToDictionary(o => o.Key, o => o.Value);
        }

        public override string GetOptionSummary()
        {
            var focus = Priority == Priorities.ANY ? "the weakest entrances" : "the weakest " + _options.First(o => o.Value == Priority).Key.ToLower();
            return Assigned.FirstNames() + " will barricade " + focus + " of the " + Location.Name.ToLower() + ". ";
        }

        public override Dictionary<int, string> GetOptionSettings()
        {
            // Priority is saved as its enum name under key 1. LoadOptionSettings reads it back
            // from the first setting, ignoring case.
            return new Dictionary<int, string> { { 1, Priority.ToString() } };
        }

        public override void LoadOptionSettings(string[] settings)
        {
            Priority = (Priorities)Enum.Parse(typeof(Priorities), settings[0], true);
        }
    }
}
