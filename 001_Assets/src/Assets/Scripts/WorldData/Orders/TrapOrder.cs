/*
 * Each execution lets every living assigned survivor roll once. Unless the grade is terrible, the
 * survivor places one trap of that grade's quality at the chosen setting and side: a field trap on
 * the open border location, or an entrance trap on the first untrapped outer entrance exposed that
 * way. Field traps are kept per survivor in RecentFieldTraps, while entrance traps are only
 * counted. Report turns both into a diary entry and ResetOrEnd clears them. The option lists
 * filter settings by the chosen side and sides by the chosen setting, and the order is unavailable
 * when no combination has room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Orders
{
    /// <summary>
    /// Order that has assigned survivors set traps on one side of their building: in the open
    /// ground beyond it, or on its outer entrances facing that way. A better roll makes a better
    /// trap; an excellent one an experimental trap.
    /// </summary>
    public class TrapOrder : Order
    {
        /// <summary>
        /// FIELD uses the border location on the chosen side; ENTRANCES uses this building's outer
        /// entrances exposed toward that side.
        /// </summary>
        public enum TrapSettings
        {
            FIELD,
            ENTRANCES
        }

        private readonly Dictionary<string, TrapSettings> _options = new Dictionary<string, TrapSettings>
        {
            { "Open ground", TrapSettings.FIELD },
            { "Entrances", TrapSettings.ENTRANCES }
        };

        /// <summary>
        /// Sides offered to the player. AltOptions filters them, and IsAvailable tries each one
        /// with both settings.
        /// </summary>
        private readonly Dictionary<string, Directions> _altOptions = new Dictionary<string, Directions>
        {
            { "North", Directions.NORTH },
            { "South", Directions.SOUTH },
            { "West", Directions.WEST },
            { "East", Directions.EAST }
        };

        /// <summary>
        /// The quality of trap each grade makes; a terrible roll makes none.
        /// </summary>
        private static readonly Dictionary<Results, ArtifactQualityLevel.Flags> QualityPerRoll = new Dictionary<Results, ArtifactQualityLevel.Flags>
        {
            { Results.POOR, ArtifactQualityLevel.Flags.LOW },
            { Results.AVERAGE, ArtifactQualityLevel.Flags.LOW },
            { Results.GOOD, ArtifactQualityLevel.Flags.MEDIUM },
            { Results.EXCELLENT, ArtifactQualityLevel.Flags.HIGH }
        };

        /// <summary>
        /// TrapSetting defaults to FIELD, the enum's first member, until the player or a load sets
        /// it.
        /// </summary>
        public TrapSettings TrapSetting { get; set; }
        public Directions TrapDirection { get; set; }

        /// <summary>
        /// Field traps each survivor set since the last reset; entrance traps are only counted.
        /// </summary>
        public Dictionary<AgentWorldData, List<FieldTrap>> RecentFieldTraps = new Dictionary<AgentWorldData, List<FieldTrap>>();
        /// <summary>
        /// Number of entrance traps each survivor set since the last reset.
        /// </summary>
        private readonly Dictionary<AgentWorldData, int> _recentEntranceTraps = new Dictionary<AgentWorldData, int>();

        public TrapOrder(OrderTemplate template, Location loc) : base(template, loc)
        {
        }

        /// <summary>
        /// Open ground on that side without a trap yet; null when there is none.
        /// </summary>
        private Location FieldToTrap(Directions direction)
        {
            Location field;
            // A side with no border location cannot take a field trap.
            if (!Location.Borders.BorderLocations.TryGetValue(direction, out field))
            {
                return null;
            }
            // Only ground that is not a building and has no field trap yet qualifies, so each
            // field gets at most one trap this way.
            return field.Category != Location.Categories.BUILDING && field.Traps.FieldTrap == null ? field : null;
        }

        private List<ExternalEntrance> EntrancesToTrap(Directions direction)
        {
            // An entrance qualifies when it has no trap and its vulnerability toward that side is
            // above zero.
            return Location.EntranceInfo.OuterEntrances.Where(e => e.Trap == null && e.GetProximityVulnerability(direction) > 0f).ToList();
        }

        private bool CanTrap(TrapSettings setting, Directions direction)
        {
            return setting == TrapSettings.FIELD ? FieldToTrap(direction) != null : EntrancesToTrap(direction).Any();
        }

        public override bool IsAvailable()
        {
            // Available while either setting works on any of the four sides, even if the currently
            // chosen pair does not.
            return base.IsAvailable() && AvailableIf(_options.Values.Any(s => _altOptions.Values.Any(d => CanTrap(s, d))), "There is nowhere left to set a trap. ");
        }

        public override void Execute()
        {
            foreach (var agent in Assigned.Living().ToList())
            {
                // Checked per survivor because the one before may have taken the last spot. When
                // the chosen spot is full this returns, so no later survivor rolls.
                if (!CanTrap(TrapSetting, TrapDirection))
                {
                    return;
                }
                var result = RollChallenge(agent, GetAvailableEquipment(), 1f, true);
                ArtifactQualityLevel.Flags quality;
                // A terrible grade has no entry, so that survivor sets nothing and the loop moves
                // on.
                if (!QualityPerRoll.TryGetValue(result, out quality))
                {
                    continue;
                }
                // Only Excellent makes an experimental trap, and it is also high quality. Good
                // makes a regular medium trap, and Poor or Average a regular low one.
                var type = result == Results.EXCELLENT ? Trap.TrapOptions.EXPERIMENTAL : Trap.TrapOptions.REGULAR;
                if (TrapSetting == TrapSettings.FIELD)
                {
                    // FieldToTrap is non-null here because CanTrap just passed for the same side.
                    var trap = new FieldTrap(FieldToTrap(TrapDirection), Location, type, quality);
                    RecordFor(RecentFieldTraps, agent, trap);
                }
                else
                {
                    // The trap goes on the first qualifying entrance; the new object is not kept,
                    // only counted for the report.
                    new EntranceTrap(EntrancesToTrap(TrapDirection).First(), type, quality);
                    // Adds one to this survivor's count, starting from zero.
                    _recentEntranceTraps[agent] = (_recentEntranceTraps.TryGetValue(agent, out var before) ? before : 0) + 1;
                }
            }
        }

        public override void Report()
        {
            if (!RecentFieldTraps.Any() && !_recentEntranceTraps.Any())
            {
                ResetOrEnd();
                return;
            }
            var report = new StringBuilder();
            // The side comes from the current TrapDirection, so every sentence names the same
            // side.
            string side = TrapDirection.ToString().ToLower();
            foreach (var setter in RecentFieldTraps)
            {
                report.Append(setter.Key.Identity.FirstName + " set " + setter.Value.Select(t => t.Name.ToLower()).JoinAsString(",", "and") + " to the " + side + ". ");
            }
            foreach (var setter in _recentEntranceTraps)
            {
                // Adds the plural only for more than one, as in "1 entrance" and "2 entrances".
                report.Append(setter.Key.Identity.FirstName + " trapped " + setter.Value + " entrance" + (setter.Value > 1 ? "s" : "") + " on the " + side + " side. ");
            }
            // Only field traps are passed to the entry; entrance traps appear just in the text.
            var entry = new TrapEntry(RecentFieldTraps, Location, report.ToString());
            SendWorkEntryToDiary(entry);
            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            RecentFieldTraps.Clear();
            _recentEntranceTraps.Clear();
        }

        public void SetTrapOption(PlayerController player, Directions direction, TrapSettings setting)
        {
            player.Commands.ChangeTrapOptions(this, direction, setting);
        }

        /// <summary>
        /// Where traps can go on the chosen side; null while the order is unavailable.
        /// </summary>
        public Dictionary<string, TrapSettings> Options()
        {
            return IsAvailable() ? _options.Where(o => CanTrap(o.Value, TrapDirection)).ToDictionary(o => o.Key, o => o.Value) : null;
        }

        /// <summary>
        /// The sides where traps can go for the chosen setting; null while the order is unavailable.
        /// </summary>
        public Dictionary<string, Directions> AltOptions()
        {
            // Sides are filtered for the current setting and settings for the current side, so the
            // two lists together only offer workable pairs.
            return IsAvailable() ? _altOptions.Where(o => CanTrap(TrapSetting, o.Value)).ToDictionary(o => o.Key, o => o.Value) : null;
        }

        public override string GetOptionSummary()
        {
            var where = TrapSetting == TrapSettings.FIELD ? "in the open ground to the " : "on the entrances facing ";
            return Assigned.FirstNames() + " will set traps " + where + TrapDirection.ToString().ToLower() + ". ";
        }

        public override Dictionary<int, string> GetOptionSettings()
        {
            // Saved as setting then side; LoadOptionSettings reads them back in that order from
            // positions 0 and 1.
            return new Dictionary<int, string> { { 1, TrapSetting.ToString() }, { 2, TrapDirection.ToString() } };
        }

        public override void LoadOptionSettings(string[] settings)
        {
            TrapSetting = (TrapSettings)Enum.Parse(typeof(TrapSettings), settings[0], true);
            // Parses the side ignoring case; an unknown name makes Enum.Parse throw.
            TrapDirection = (Directions)Enum.Parse(typeof(Directions), settings[1], true);
        }
    }
}
