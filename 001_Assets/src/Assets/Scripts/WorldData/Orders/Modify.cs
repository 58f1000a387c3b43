/*
 * Lets assigned agents upgrade artifacts at their location with one bonus from the category picked
 * by Option. Execute sends each agent through TryModify, which rolls a challenge, picks a random
 * candidate artifact and applies the first bonus from the option's shuffled set that the artifact
 * accepts, recording it in RecentMods. RecentMods builds up until Report turns it into a diary
 * entry, adds broken items and frustrated agents, then calls ResetOrEnd, which clears it.
 * IsAvailable, Options and Execute all find candidates through GetItemsModifiableByPriority, and
 * Option is saved and restored as its enum name.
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
using Dalrolin.Core;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Orders
{
    public class Modify : Order
    {
        public enum ModifyOptions
        {
            ANY,
            COOKING_CLEANING,
            CONSTRUCTION,
            COMBAT,
            SEARCHING_AND_SPOTTING
        }

        /// <summary>
        /// Display labels for each option; Options() copies this map and removes labels whose
        /// option finds nothing to modify.
        /// </summary>
        private readonly Dictionary<string, ModifyOptions> _options = new Dictionary<string, ModifyOptions>()
        {
            { "Any", ModifyOptions.ANY },
            { "Combat", ModifyOptions.COMBAT },
            { "Construction", ModifyOptions.CONSTRUCTION },
            { "Cooking and cleaning", ModifyOptions.COOKING_CLEANING },
            { "Searching and spotting", ModifyOptions.SEARCHING_AND_SPOTTING }
        };

        /// <summary>
        /// Per agent, the artifacts modified since the last reset and the bonus each received;
        /// TryModify fills it, Report and GetBrokenItems read it, and ResetOrEnd and RemoveAgent
        /// clear it.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, ArtifactWorldData.FinalBonuses>> RecentMods =
            new Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, ArtifactWorldData.FinalBonuses>>();

        public OrderTemplate.Flags MakeBetterAt;

        public Modify(OrderTemplate template, Location loc) : base(template, loc)
        { }

        /// <summary>
        /// Chooses which bonus set from OptionToBonuses is used; an unset value is ANY, the first
        /// enum member.
        /// </summary>
        public ModifyOptions Option { get; set; }


        public override bool IsAvailable()
        {
            if (!base.IsAvailable())
                return false;
            // ANY is checked because its set contains every bonus listed under the other options.
            if (!GetItemsModifiableByPriority(ModifyOptions.ANY, Location.Artifacts.ArtifactsHere).Any())
            {
                WhyUnavailable = "No modifiable items here";
                return false;
            }
            return true;
        }

        public override void Execute()
        {
            // After the first attempt, each agent repeats only while candidates remain, TryModify
            // succeeded, the agent's latest score is GOOD or better and a 25% roll passes, so
            // every extra item after a good result has a one-in-four chance.
            foreach (var agent in Assigned)
            {
                HashSet<ArtifactWorldData> available;
                do
                {
                    // Candidates are recomputed on each pass because the previous pass may have
                    // modified one of them.
                    available = GetItemsModifiableByPriority(Option, Location.Artifacts.ArtifactsHere);
                    if (!available.Any())
                        break;
                } while (!available.All(x => x.IsModified) &&
                         TryModify(agent, available) &&
                         Scores[agent].Last() >= Results.GOOD &&
                         Rng.Range(0f, 1f) <= 0.25f);
            }
        }

        public override void RemoveAgent(AgentWorldData agent)
        {
            base.RemoveAgent(agent);
            // Dropping the agent's entry stops Report crediting them and stops their items being
            // protected in GetBrokenItems.
            RecentMods.Remove(agent);
        }

        public override void Report()
        {
            var success = RecentMods.Keys;
            // Nothing is written to the diary, not even the frustration report, unless at least
            // one agent modified an item; ResetOrEnd still runs in every case.
            if (success.Any())
            {
                var items = RecentMods.Values.SelectMany(x => x.Keys);
                var sb = new StringBuilder();
                sb.AppendLine(success.FirstNames(true) + " created " + items.GroupsAndCountsAsString(false, false, true) + ". ");
                var entry = new ModifyEntry(RecentMods, Location, sb.ToString());
                entry.AppendText(GetBrokenDescription());
                // Assigned agents with no entry in RecentMods are the ones passed to the
                // frustration report.
                entry.AppendText(GetFrustrateAndRemoveReport(Assigned.Where(a => !RecentMods.ContainsKey(a)).ToList(), this));

                DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
            }
            ResetOrEnd();
        }

        internal override List<ArtifactWorldData> GetBrokenItems()
        {
            // Only used items with a positive corruption chance that were not modified in this
            // round can break.
            var canBreak = RawItemUse.Where(item => item.Key.CorruptionChance > 0 &&
                                                    !RecentMods.Values.Any(v => v.ContainsKey(item.Key)));
            if (!canBreak.Any())
            {
                return new List<ArtifactWorldData>();
            }

            var broken = new List<ArtifactWorldData>();
            // Shuffling before the stable descending sort puts items with equal RawItemUse values
            // in random order; the loop stops at the first break, so at most one item is destroyed
            // per call.
            foreach (var item in canBreak.Shuffle().OrderByDescending(x => x.Value).ToList())
            {
                // For example, an item with CorruptionChance 0.3 breaks when Rng.Value draws 0.2
                // and survives a draw of 0.4.
                if (item.Key.CorruptionChance > Rng.Value)
                {
                    broken.Add(item.Key);
                    item.Key.Destroy();
                    Location.Waste.AddJunk(1);
                    break;
                }
            }

            return broken;
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            // Runs after the base reset so the next round starts with no recorded mods.
            RecentMods.Clear();
        }

        /// <summary>
        /// Bonus sets per option: ANY holds all ten bonuses and each other option holds a subset;
        /// TryModify shuffles the chosen set and GetItemsModifiableByPriority filters by it.
        /// </summary>
        public static Dictionary<ModifyOptions, HashSet<ArtifactWorldData.FinalBonuses>> OptionToBonuses =
            new Dictionary<ModifyOptions, HashSet<ArtifactWorldData.FinalBonuses>>()
            {
                {
                    ModifyOptions.ANY, new HashSet<ArtifactWorldData.FinalBonuses>
                    {
                        ArtifactWorldData.FinalBonuses.COMBAT,
                        ArtifactWorldData.FinalBonuses.BREACHING,
                        ArtifactWorldData.FinalBonuses.SPOTTING,
                        ArtifactWorldData.FinalBonuses.SNIPING,
                        ArtifactWorldData.FinalBonuses.COOKING,
                        ArtifactWorldData.FinalBonuses.SEARCHING,
                        ArtifactWorldData.FinalBonuses.CLEANING,
                        ArtifactWorldData.FinalBonuses.MODIFY,
                        ArtifactWorldData.FinalBonuses.BARRICADE,
                        ArtifactWorldData.FinalBonuses.TRAPS
                    }
                },
                {
                    ModifyOptions.COMBAT,
                    new HashSet<ArtifactWorldData.FinalBonuses>
                    {
                        ArtifactWorldData.FinalBonuses.COMBAT,
                        ArtifactWorldData.FinalBonuses.BREACHING,
                        ArtifactWorldData.FinalBonuses.SNIPING
                    }
                },
                {
                    ModifyOptions.CONSTRUCTION, new HashSet<ArtifactWorldData.FinalBonuses>
                    {
                        ArtifactWorldData.FinalBonuses.BARRICADE,
                        ArtifactWorldData.FinalBonuses.TRAPS,
                        ArtifactWorldData.FinalBonuses.MODIFY
                    }
                },
                {
                    ModifyOptions.COOKING_CLEANING, new HashSet<ArtifactWorldData.FinalBonuses>
                    {
                        ArtifactWorldData.FinalBonuses.COOKING,
                        ArtifactWorldData.FinalBonuses.CLEANING
                    }
                },
                {
                    ModifyOptions.SEARCHING_AND_SPOTTING, new HashSet<ArtifactWorldData.FinalBonuses>
                    {
                        ArtifactWorldData.FinalBonuses.SEARCHING,
                        ArtifactWorldData.FinalBonuses.SPOTTING
                    }
                },
            };

        /// <summary>
        /// Name prefix written to ModifiedPrefix for the bonus that was applied.
        /// </summary>
        private static Dictionary<ArtifactWorldData.FinalBonuses, string> _basePrefixes =
            new Dictionary<ArtifactWorldData.FinalBonuses, string>()
            {
                {ArtifactWorldData.FinalBonuses.COMBAT, "Combat"},
                {ArtifactWorldData.FinalBonuses.BREACHING, "Infiltrating"},
                {ArtifactWorldData.FinalBonuses.SPOTTING, "Long distance"},
                {ArtifactWorldData.FinalBonuses.SNIPING, "Scoped"},
                {ArtifactWorldData.FinalBonuses.COOKING, "Cook's"},
                {ArtifactWorldData.FinalBonuses.SEARCHING, "Investigator's"},
                {ArtifactWorldData.FinalBonuses.CLEANING, "Hygienic"},
                {ArtifactWorldData.FinalBonuses.MODIFY, "Engineer's"},
                {ArtifactWorldData.FinalBonuses.BARRICADE, "Builder's"},
                {ArtifactWorldData.FinalBonuses.TRAPS, "Trapper's"}
            };

        /// <summary>
        /// Returns true when an artifact was modified and false on a failed roll; the caller must
        /// pass a non-empty set, or it throws.
        /// </summary>
        private bool TryModify(AgentWorldData agent, HashSet<ArtifactWorldData> artifacts)
        {
            if (!artifacts.Any())
                throw new Exception("Can't do modify, no modifiable artifacts?");
            var result = RollChallenge(agent, GetAvailableEquipment());

            // Stays 0 for GOOD and EXCELLENT, so only items modified on a weaker roll can later
            // break in GetBrokenItems.
            float corruption = 0;
            switch (result)
            {
                // Weak results can still succeed, at chances of 1/2, 2/6 and 1/6 for TERRIBLE,
                // POOR and AVERAGE; on success, corruption is 1 minus the agent's MODIFY skill
                // score, e.g. a score of 0.7 gives 0.3, and the jump to GOOD reuses the code that
                // applies the bonus.
                case Results.TERRIBLE:
                    //corrupt on a 50%
                    if (Coin.Toss())
                    {
                        corruption = 1 - agent.Personal.GetActualSkillScore(OrderTemplate.Flags.MODIFY);
                        goto case Results.GOOD;
                    }
                    break;
                case Results.POOR:
                    //corrupt on a 1,2
                    if (Dice.RollD6() <= 2)
                    {
                        corruption = 1 - agent.Personal.GetActualSkillScore(OrderTemplate.Flags.MODIFY);
                        goto case Results.GOOD;
                    }
                    break;
                case Results.AVERAGE:
                    //corrupt on a 1
                    if (Dice.RollD6() == 1)
                    {
                        corruption = 1 - agent.Personal.GetActualSkillScore(OrderTemplate.Flags.MODIFY);
                        goto case Results.GOOD;
                    }

                    break;
                case Results.EXCELLENT:
                case Results.GOOD:
                {
                    var artifact = artifacts.Random();
                    // Shuffling picks a random bonus among those the artifact accepts instead of
                    // always the first listed.
                    var bonusSet = OptionToBonuses[Option].ToList().Shuffle().ToList();
                    foreach (var bonus in bonusSet)
                    {
                        if (artifact.CanModify(bonus))
                        {
                            artifact.Modify(bonus, 0.5f);
                            artifact.ModifiedPrefix = _basePrefixes[bonus];
                            artifact.CorruptionChance = corruption;
                            if (!RecentMods.ContainsKey(agent))
                            {
                                RecentMods.Add(agent, new Dictionary<ArtifactWorldData, ArtifactWorldData.FinalBonuses>());
                            }
                            RecentMods[agent].Add(artifact, bonus);
                            break;
                        }
                    }
                    // Candidates were already filtered with CanModify against this option's set,
                    // so reaching this point without a modification is reported as an exception
                    // with the tried bonuses.
                    if (!artifact.IsModified)
                        throw new Exception("Couldn't find a bonus to modify on the selected artifact, which should be impossible. " +
                                artifact.Name + " -> bonuses: " + bonusSet.JoinAsString(","));

                    return true;
                }
                default:
                    // Any result outside the five handled values throws.
                    throw new ArgumentOutOfRangeException();
            }

            return false;
        }

        /// <summary>
        /// The change goes through the player's command system instead of setting Option directly.
        /// </summary>
        public void SetModifyOptions(PlayerController player, ModifyOptions option)
        {
            player.Commands.ChangeModifyOption(this, option);
        }

        public static HashSet<ArtifactWorldData> GetItemsModifiableByPriority(ModifyOptions option,
            IEnumerable<ArtifactWorldData> artifacts)
        {

            var bonuses = OptionToBonuses[option];
            // A candidate must have a Concealment flag of 0, be unmodified, and pass CanModify for
            // the option's bonus set.
            return artifacts.Where(a => a.Concealment.Flag == 0 && !a.IsModified && a.CanModify(bonuses)).ToHashSet();
        }

        public Dictionary<string, ModifyOptions> Options()
        {
            // Returns null instead of an empty map when the order is unavailable.
            if (!IsAvailable())
            {
                return null;
            }
            var options = _options.ToDictionary();
            foreach (var option in _options)
            {
                var artsFound = GetItemsModifiableByPriority(option.Value, Location.Artifacts.ArtifactsHere);
                if (!artsFound.Any())
                {
                    // Option values are unique in _options, so this finds the label of the option
                    // being checked.
                    var key = options.First(x => x.Value == option.Value).Key;
                    options.Remove(key);
                }
            }

            return options;
        }

        public override string GetOptionSummary()
        {
            var sb = new StringBuilder();
            var option = "";
            var requiredEquipment = "";
            // Builds the phrase naming the bonuses the chosen option covers, matching the sets in
            // OptionToBonuses.
            switch (Option)
            {
                case ModifyOptions.ANY:
                    option = "capabilities";
                    break;
                case ModifyOptions.COMBAT:
                    option = "breaching, sniping or combat capabilities";
                    break;
                case ModifyOptions.CONSTRUCTION:
                    option = "barricading, modifying or trapping capabilities";
                    break;
                case ModifyOptions.COOKING_CLEANING:
                    option = "cooking or cleaning capabilities";
                    break;
                case ModifyOptions.SEARCHING_AND_SPOTTING:
                    option = "searching or spotting capabilities";
                    break;
            }
            sb.AppendLine(Assigned.FirstNames(true) + " will try to improve an item's " + option + ". ");
            if (!string.IsNullOrEmpty(requiredEquipment))
            {
                sb.AppendLine(requiredEquipment);
            }
            return sb.ToString();
        }

        public override Dictionary<int, string> GetOptionSettings()
        {
            // Saves the option under key 1 as its enum name, e.g. "COMBAT".
            return new Dictionary<int, string>() { { 1, this.Option.ToString() } };
        }

        public override void LoadOptionSettings(string[] settings)
        {
            // Reads the first setting and parses it case-insensitively; Enum.Parse throws when the
            // text names no ModifyOptions member.
            Option = (ModifyOptions)Enum.Parse(typeof(ModifyOptions), settings[0], true);
        }
    }
}
