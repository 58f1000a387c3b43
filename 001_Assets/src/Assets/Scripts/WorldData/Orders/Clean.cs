/*
 * Runs a cleaning order that destroys waste items at a location, guided by a chosen waste
 * category. Execute loops over the assigned agents. For each agent, TryClean rolls a challenge,
 * turns the result into an item count, destroys that many items and records them per agent in
 * RecentCleaners. Report then groups those items by category through RecentlyCleanedByCategory,
 * writes a diary entry and calls ResetOrEnd, which clears RecentCleaners. The chosen priority is
 * saved and restored as its enum name through GetOptionSettings and LoadOptionSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.Utilities;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Orders
{
    public class Clean : Order
    {
        public enum CleaningPriorities
        {
            ANY,
            CORPSE,
            JUNK,
            SPOILED_FOOD
        }

        /// <summary>
        /// The values are item counts that TryClean takes from the waste list, doubling at each
        /// step from 1 to 16.
        /// </summary>
        private enum CleaningEstimates
        {
            A_LITTLE = 1,
            A_FEW = 2,
            SOME = 4,
            MANY = 8,
            HEAPS = 16
        }

        public CleaningPriorities CleanPriority { get; set; }

        /// <summary>
        /// Rebuilt on every read from RecentCleaners. Every enum value gets a key, even when its
        /// set is empty. An item with several flags lands in several sets, and nothing is ever
        /// added under ANY.
        /// </summary>
        public Dictionary<CleaningPriorities, HashSet<ArtifactWorldData>> RecentlyCleanedByCategory
        {
            get
            {
                var result = ((CleaningPriorities[])Enum.GetValues(typeof(CleaningPriorities))).ToDictionary(x => x, x => new HashSet<ArtifactWorldData>());
                foreach (var artifact in RecentCleaners.SelectMany(x => x.Value))
                {
                    if (artifact.HasProperty(ComponentTemplate.Flags.DEAD_BODY_PART))
                    {
                        result[CleaningPriorities.CORPSE].Add(artifact);
                    }

                    if (artifact.HasProperty(ComponentTemplate.Flags.SPOILED_FOOD))
                    {
                        result[CleaningPriorities.SPOILED_FOOD].Add(artifact);
                    }

                    if (artifact.HasProperty(ComponentTemplate.Flags.JUNK))
                    {
                        result[CleaningPriorities.JUNK].Add(artifact);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Maps each agent to the items it destroyed since the last ResetOrEnd. The set keeps an
        /// item from being counted twice for the same agent.
        /// </summary>
        public Dictionary<AgentWorldData, HashSet<ArtifactWorldData>> RecentCleaners = new Dictionary<AgentWorldData, HashSet<ArtifactWorldData>>();
        /// <summary>
        /// Maps menu labels to priorities. Options removes labels from this for categories with no
        /// waste here.
        /// </summary>
        private Dictionary<string, CleaningPriorities> _options = new Dictionary<string, CleaningPriorities>
        {
            {"Any", CleaningPriorities.ANY},
            {"Corpses", CleaningPriorities.CORPSE},
            {"Spoiled food", CleaningPriorities.SPOILED_FOOD},
            {"Junk", CleaningPriorities.JUNK}
        };

        public Clean(OrderTemplate template, Location loc) : base(template, loc) { }

        public override bool IsAvailable()
        {
            // The base checks run first, so WhyUnavailable is set here only when they pass and the
            // location has no waste.
            if (!base.IsAvailable())
            {
                return false;
            }

            if (Location.Waste.AllWasteHere.Any())
            {
                return true;
            }

            WhyUnavailable = "Nothing to clean up";
            return false;
        }

        public override void Execute()
        {
            foreach (var agent in Assigned)
            {
                // An agent keeps going only while waste remains and both break checks below let it
                // continue.
                while (Location.Waste.AllWasteHere.Any())
                {
                    // Shuffle to have some variety, but sort by priorities of what we want to target first.
                    var propertiesToClean = PriorityToProperty[CleanPriority];
                    // LINQ ordering is stable, so the shuffle still decides the order inside each
                    // group. Items that carry a wanted flag come first, because true sorts before
                    // false in descending order. Example: with JUNK chosen and shuffled waste
                    // [food, junk, corpse], the list becomes [junk, food, corpse].
                    var items = Location.Waste.AllWasteHere.Shuffle().OrderByDescending(a => a.GetAllProperties().Intersect(propertiesToClean).Any()).ToList();
                    // Cleaning is a chain challenge on the off-chance than we don't just clean instantly.
                    // This can create a smooth timeframe over having a dead order.
                    var cleaned = TryClean(agent, items);
                    // TryClean returns true only on an EXCELLENT roll, so any lower result ends
                    // this agent's cleaning.
                    if (!cleaned)
                    {
                        break;
                    }

                    // This reads the agent's latest entry in Scores. After an EXCELLENT roll, the
                    // agent goes on only when the random draw is at most 0.25, a one-in-four
                    // chance.
                    if (Scores[agent].Last() < Results.GOOD || Rng.Range(0f, 1f) > 0.25f)
                    {
                        break; // Quit cleaning only when we feel like it, or if we've done a poor job.
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the first items of the list, up to the count the roll allows, and logs them
        /// against the agent. The return value tells Execute whether to think about another round.
        /// </summary>
        public bool TryClean(AgentWorldData agent, List<ArtifactWorldData> items)
        {
            var outcome = RollChallenge(agent, GetAvailableEquipment(), 1.0f, true);
            CleaningEstimates cleanedResult;
            switch (outcome)
            {
                case Results.TERRIBLE:
                    cleanedResult = CleaningEstimates.A_FEW;
                    break;
                case Results.POOR:
                    cleanedResult = CleaningEstimates.A_LITTLE;
                    break;
                case Results.AVERAGE:
                    cleanedResult = CleaningEstimates.SOME;
                    break;
                case Results.GOOD:
                    cleanedResult = CleaningEstimates.MANY;
                    break;
                case Results.EXCELLENT:
                    cleanedResult = CleaningEstimates.HEAPS;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Take stops at the end of the list, so an EXCELLENT roll (16) with only 3 items left
            // destroys 3.
            var toDestroy = items.Take((int)cleanedResult);
            Dalrolin.Unity.Debugging.Log("Taking " + (int) cleanedResult + " waste items to destroy (from " + items.GroupsAndCountsAsString() +")");
            foreach (var item in toDestroy)
            {
                // Adds the agent's set on its first destroyed item only, so agents who cleaned
                // nothing stay out of RecentCleaners and out of the report.
                if (!RecentCleaners.ContainsKey(agent))
                {
                    RecentCleaners.Add(agent, new HashSet<ArtifactWorldData>());
                }
                RecentCleaners[agent].Add(item);
                item.Destroy();
            }

            return outcome == Results.EXCELLENT;
        }

        /// <summary>
        /// Execute sorts waste by these flags. ANY lists all three, so any flagged waste item
        /// counts as wanted.
        /// </summary>
        private static readonly Dictionary<CleaningPriorities, List<ComponentTemplate.Flags>> PriorityToProperty = new Dictionary<CleaningPriorities, List<ComponentTemplate.Flags>>()
        {
            {CleaningPriorities.ANY, new List<ComponentTemplate.Flags>(){ComponentTemplate.Flags.DEAD_BODY_PART, ComponentTemplate.Flags.JUNK, ComponentTemplate.Flags.SPOILED_FOOD}},
            {CleaningPriorities.SPOILED_FOOD, new List<ComponentTemplate.Flags>(){ComponentTemplate.Flags.SPOILED_FOOD}},
            {CleaningPriorities.JUNK, new List<ComponentTemplate.Flags>(){ComponentTemplate.Flags.JUNK}},
            {CleaningPriorities.CORPSE, new List<ComponentTemplate.Flags>(){ComponentTemplate.Flags.DEAD_BODY_PART}},
        };

        public override void Report()
        {
            // With no cleaners recorded, there is nothing to report, and the order just resets.
            if (!RecentCleaners.Any())
            {
                ResetOrEnd();
                return;
            }

            if (!RecentlyCleanedByCategory.Any())
            {
                throw new Exception("Can't create cleaning report. We have cleaners, but no cleaned items?");
            }

            var report = new StringBuilder();
            // Items with more than one flag appear once for each category here. GetCleanedString
            // only checks whether each kind is present, so the repeats do not change the text.
            var cleanedWaste = RecentlyCleanedByCategory.SelectMany(x => x.Value).ToList();

            report.AppendLine(RecentCleaners.Keys.FirstNames() + " cleaned some " + GetCleanedString(cleanedWaste) + " at the " + Location.Name.ToLower() + ". ");

            if (!Location.Waste.AllWasteHere.Any())
            {
                report.Append("There is nothing left to clean. ");
            }

            // The entry is built before ResetOrEnd runs, because RecentlyCleanedByCategory reads
            // RecentCleaners and ResetOrEnd clears it.
            var entry = new CleanEntry(RecentlyCleanedByCategory, Location, report.ToString(), null, null);
            entry.AppendText(GetBrokenDescription());
            entry.AppendText(AdjustRelationshipsAndGenerateReport());

            SendEntryToDiary(entry);
            ResetOrEnd();
        }

        /// <summary>
        /// Builds the names of the waste kinds in a fixed order: corpses, junk, spoiled food. Only
        /// kinds that occur in the list are included, and they are joined by JoinAsString.
        /// </summary>
        private string GetCleanedString(List<ArtifactWorldData> cleanedWaste)
        {
            var cleaned = new List<string>();
            if (DidCleanCorpses(cleanedWaste))
            {
                cleaned.Add("corpses");
            }

            if (DidCleanJunk(cleanedWaste))
            {
                cleaned.Add("junk");
            }

            if (DidCleanSpoliage(cleanedWaste))
            {
                cleaned.Add("spoiled food");
            }

            return cleaned.JoinAsString(",", "and");
        }

        private bool DidCleanCorpses(List<ArtifactWorldData> cleanedWaste)
        {
            return cleanedWaste.Any(w => w.HasProperty(ComponentTemplate.Flags.DEAD_BODY_PART));
        }

        private bool DidCleanJunk(List<ArtifactWorldData> cleanedWaste)
        {
            return cleanedWaste.Any(w => w.HasProperty(ComponentTemplate.Flags.JUNK));
        }

        private bool DidCleanSpoliage(List<ArtifactWorldData> cleanedWaste)
        {
            return cleanedWaste.Any(w => w.HasProperty(ComponentTemplate.Flags.SPOILED_FOOD));
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            RecentCleaners.Clear();
        }

        /// <summary>
        /// Sends the change through the player's command object rather than assigning CleanPriority
        /// here.
        /// </summary>
        public void SetCleanPriority(PlayerController player, CleaningPriorities priority)
        {
            player.Commands.ChangeCleanPriority(this, priority);
        }

        /// <summary>
        /// Returns null when the order is unavailable. Otherwise it removes each category whose
        /// waste level is zero, so "Any" is always kept.
        /// </summary>
        public Dictionary<string, CleaningPriorities> Options()
        {
            if (!IsAvailable())
            {
                return null;
            }

            var options = _options.ToDictionary();
            if (Location.Waste.CorpseLevel == 0)
            {
                options.Remove("Corpses");
            }

            if (Location.Waste.SpoilageLevel == 0)
            {
                options.Remove("Spoiled food");
            }

            if (Location.Waste.JunkLevel == 0)
            {
                options.Remove("Junk");
            }

            return options;
        }

        public override string GetOptionSummary()
        {
            var summary = new StringBuilder();
            // These defaults cover ANY. For ANY the reason stays empty, and the summary has a
            // single line.
            var priorityMessage = "not prioritise any particular kind of waste. ";
            var reason = string.Empty;
            if (CleanPriority == CleaningPriorities.CORPSE)
            {
                priorityMessage = "focus on corpses. ";
                reason = "Too many corpses can demotivate survivors or spoil food. ";
            } else if (CleanPriority == CleaningPriorities.JUNK)
            {
                priorityMessage = "focus on junk. ";
                reason = "Too much scrap is dangerous to be around, and can affect combat. ";
            } else if (CleanPriority == CleaningPriorities.SPOILED_FOOD)
            {
                priorityMessage = "focus on spoiled food. ";
                reason = "Rotten food can increase the chance of poisoning. ";
            }

            summary.AppendLine(Assigned.FirstNames() + " will clean the " + Location.Name.ToLower() + ". " + Assigned.HeSheItThey()  + " will " + priorityMessage);
            if (!string.IsNullOrEmpty(reason))
            {
                summary.AppendLine(reason);
            }

            return summary.ToString();
        }

        /// <summary>
        /// The key 1 holds the enum name, which LoadOptionSettings reads back.
        /// </summary>
        public override Dictionary<int, string> GetOptionSettings()
        {
            return new Dictionary<int, string>(){{1, CleanPriority.ToString()}};
        }

        public override void LoadOptionSettings(string[] settings)
        {
            // Parsing ignores case. A name that is not in the enum makes Enum.Parse throw.
            CleanPriority = (CleaningPriorities)Enum.Parse(typeof(CleaningPriorities), settings[0], true);
        }
    }
}
