/*
 * Each execution lets every living assigned survivor roll against the location's undestroyed,
 * still-concealed items. Each roll reveals as many of them as its grade allows, makes them visible
 * and records them under the survivor in RecentFinds. A Good or better roll that found something
 * may earn another try one time in four. The player's priority kind, set through the Commands
 * layer, is taken first. Report turns the finds into a diary entry and ResetOrEnd clears them, and
 * the order becomes unavailable once nothing is concealed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Orders
{
    /// <summary>
    /// Order that has assigned survivors look for the items concealed at its location, the kind
    /// chosen in Priority first. Exposed items are found on any success; hidden ones need a good
    /// roll.
    /// </summary>
    public class Search : Order
    {
        /// <summary>
        /// Matches compares these names as text with an artifact's primary category, so each kind
        /// other than ANY only matches a category spelled the same way.
        /// </summary>
        public enum Priorities
        {
            ANY,
            FOOD,
            INGREDIENT,
            WEAPON,
            AMMUNITION,
            MEDICAL,
            TOOL,
            PROTECTION
        }

        private readonly Dictionary<string, Priorities> _options = new Dictionary<string, Priorities>
        {
            { "Anything", Priorities.ANY },
            { "Food", Priorities.FOOD },
            { "Ingredients", Priorities.INGREDIENT },
            { "Weapons", Priorities.WEAPON },
            { "Ammunition", Priorities.AMMUNITION },
            { "Medical supplies", Priorities.MEDICAL },
            { "Tools", Priorities.TOOL },
            { "Protection", Priorities.PROTECTION }
        };

        /// <summary>
        /// Items found per roll by grade.
        /// </summary>
        private static readonly Dictionary<Results, int> FindsPerRoll = new Dictionary<Results, int>
        {
            { Results.TERRIBLE, 0 },
            { Results.POOR, 1 },
            { Results.AVERAGE, 2 },
            { Results.GOOD, 3 },
            { Results.EXCELLENT, 5 }
        };

        /// <summary>
        /// Defaults to ANY, the enum's first member, until the player sets it or a save is loaded.
        /// </summary>
        public Priorities Priority { get; set; }

        /// <summary>
        /// Items each survivor found since the last reset.
        /// </summary>
        public Dictionary<AgentWorldData, HashSet<ArtifactWorldData>> RecentFinds = new Dictionary<AgentWorldData, HashSet<ArtifactWorldData>>();

        public Search(OrderTemplate template, Location loc) : base(template, loc)
        {
        }

        private List<ArtifactWorldData> Concealed
        {
            // Rebuilt on every access, so it reflects items revealed earlier in the same loop;
            // visible and destroyed items are left out.
            get { return Location.Artifacts.ArtifactsHere.Where(a => !a.IsDestroyed && a.Concealment.Flag != ConcealmentState.Flags.VISIBLE).ToList(); }
        }

        private bool Matches(ArtifactWorldData artifact, Priorities priority)
        {
            // ANY matches nothing, so with no priority the sort by match has no effect and only
            // concealment decides the order.
            return priority != Priorities.ANY && artifact.Template.PrimaryCategory.ToString() == priority.ToString();
        }

        public override bool IsAvailable()
        {
            return base.IsAvailable() && AvailableIf(Concealed.Any(), "There is nothing left to find here. ");
        }

        public override void Execute()
        {
            // Each survivor searches at least once while anything is concealed. Another try
            // follows only if the last try found something, its latest score was Good or better
            // and a 25 percent draw passes, so two extra tries happen about one time in sixteen.
            foreach (var agent in Assigned.Living().ToList())
            {
                // Like cleaning, a survivor keeps going after a good find only now and then.
                while (Concealed.Any() && TrySearch(agent) && Scores[agent].Last() >= Results.GOOD && Rng.Range(0f, 1f) <= 0.25f)
                {
                }
            }
        }

        /// <summary>
        /// One roll; the finds come from the front of the concealed items, priority kind first and
        /// exposed before hidden. Returns whether anything was found.
        /// </summary>
        private bool TrySearch(AgentWorldData agent)
        {
            // The roll comes first because its grade decides both which items qualify and how many
            // are taken.
            var result = RollChallenge(agent, GetAvailableEquipment(), 1f, true);
            // Shuffling first randomises ties, since LINQ ordering keeps the existing order within
            // equal keys. Priority matches come first, then items in concealment flag order.
            // Example: an Average roll with priority Weapons, one exposed food item and two hidden
            // weapons. The weapons sort first but are dropped as hidden, so only the food is
            // found, although Average allows 2.
            var candidates = Concealed.Shuffle()
                .OrderByDescending(a => Matches(a, Priority))
                .ThenBy(a => a.Concealment.Flag)
                .Where(a => a.Concealment.Flag == ConcealmentState.Flags.EXPOSED || result >= Results.GOOD)
                .Take(FindsPerRoll[result])
                .ToList();
            foreach (var item in candidates)
            {
                // Visible items drop out of Concealed, so the next try and IsAvailable no longer
                // see them.
                item.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
                RecordFor(RecentFinds, agent, item);
            }
            // Drives the loop in Execute: an empty find ends that survivor's turn.
            return candidates.Any();
        }

        public override void Report()
        {
            if (!RecentFinds.Any())
            {
                ResetOrEnd();
                return;
            }
            var found = RecentFinds.SelectMany(f => f.Value).ToList();
            // Counts the finds by item name, so two items with the same name become one key with a
            // count of 2.
            var discovered = found.GroupBy(a => a.Name).ToDictionary(g => g.Key, g => g.Count());
            var report = new StringBuilder();
            report.AppendLine(RecentFinds.Keys.FirstNames() + " searched the " + Location.Name.ToLower() + " and found " + found.GroupsAndCountsAsString() + ". ");
            // Checked after the finds were made visible, so finding the last concealed item adds
            // this sentence.
            if (!Concealed.Any())
            {
                report.Append("There is nothing left to find. ");
            }
            var entry = new SearchEntry(discovered, null, Location, report.ToString());
            SendWorkEntryToDiary(entry);
            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            RecentFinds.Clear();
        }

        public void SetSearchPriority(PlayerController player, Priorities priority)
        {
            player.Commands.ChangeSearchPriority(this, priority);
        }

        /// <summary>
        /// "Anything" and the kinds still concealed here; null while the order is unavailable.
        /// </summary>
        public Dictionary<string, Priorities> Options()
        {
            if (!IsAvailable())
            {
                return null;
            }
            var concealed = Concealed;
            // Always offers ANY, and any other kind only while a concealed item matches it; the
            // concealed list is built once rather than once per option.
            return _options.Where(o => o.Value == Priorities.ANY || concealed.Any(a => Matches(a, o.Value))).ToDictionary(o => o.Key, o => o.Value);
        }

        public override string GetOptionSummary()
        {
            var focus = Priority == Priorities.ANY ? "anything useful" : _options.First(o => o.Value == Priority).Key.ToLower();
            return Assigned.FirstNames() + " will search the " + Location.Name.ToLower() + " for " + focus + ". ";
        }

        public override Dictionary<int, string> GetOptionSettings()
        {
            return new Dictionary<int, string> { { 1, Priority.ToString() } };
        }

        public override void LoadOptionSettings(string[] settings)
        {
            // Parses the first saved value, ignoring case; an unknown name makes Enum.Parse throw.
            Priority = (Priorities)Enum.Parse(typeof(Priorities), settings[0], true);
        }
    }
}
