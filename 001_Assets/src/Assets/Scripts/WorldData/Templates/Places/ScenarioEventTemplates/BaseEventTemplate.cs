/*
 * Decides whether a scenario event may fire in a sector, using tuning read from a database row.
 * The constructor reads chance, run limits, delays and flags from the row. RegisterCondition (fed
 * by ConfigureSimpleConditions) sorts each condition into the time-window set, the single
 * survivor-count snapshot, or the general condition set. CanEventRun checks the gates in a fixed
 * order: chance, run history and delay first, then time windows, then candidate survivor groups. A
 * group is chosen only if it satisfies every general condition. SurvivorSnapshot must be
 * registered before CanEventRun or GetDebugDetails, since both read it directly.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Core;
using Dalrolin.Data;
using Dalrolin.Unity.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Dalrolin.Unity.Debugging;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    public abstract class BaseEventTemplate : DataTemplate
    {
        #region Constants

        #region Delegates

        public delegate string SimpleOutcome(Location loc, IEnumerable<AgentWorldData> focalAgents);
        public delegate string ComplexOutcome();

        #endregion
        #region Types

        public enum DisplayTypes
        {
            HIDDEN,
            SILENT,
            NOTIFY,
            CHOICE
        }

        /// <summary>
        /// The constructor maps the row's "short_name" column onto this enum, so a row whose short
        /// name is not a member cannot be loaded.
        /// </summary>
        public enum Labels
        {
            // CUSTOM
            PIPER,
            DEMOTIVATE,
            LUCKY_DIP,
            BATHROOM,
            DAY_NIGHT_CHANGER,
            PAINKILLER,
            ADDICTION,
            BLUEPRINTS,
            TRADER,
            INFECTED,
            HIDDEN_KNOWLEDGE,
            MYSTERY_CARGO,
            INCREDIBLE_MACHINE,
            GOOD_SAMARITAN,
            FIRE_STARTER,
            THE_ALCHEMIST,
            VACCINE,
            ROCK_AND_ROLL,
            WEAPON_VAULT,
            THE_FOG,
            SLAUGHTERHOUSE,
            HANGOVER,
            COLD_STORAGE,
            PRISONER,
            EXPERIMENT,

            // COMBAT
            CARAVAN,
            GIRL_SCOUT,
            THE_FAMILY,
            LYNCH_MOB,
            HUNTER,
            MOBY_DICK,
            OUTPOST,
            POISONED,

            // ACTIONS
            SCAVENGERS_CHOICE,
            SCAVENGERS_SWAP,

            // SURVIVOR
            TIME_OUT,
            THE_FORGOTTEN,

            // MISC
            CRYPTIC_BROADCAST,
            BOMBARD,
            SABOTEUR,
            ESPIONAGE,
            
            // EMPIRICAL
            LOCATION_EVENT,
            SCHOOL_EVENTS,
            RELATIONSHIP_EVENTS,
            WEATHER_CHANGE,
            SPECIAL_MODIFIER_EVENTS,
            REDEMPTION,
            REPAIR_VEHICLE,
            CHOPPER_APPROACHING,
            NEW_ARRIVAL,
            POWER_HANDLING,
            WASTE_EVENTS,
            PLAY_EVENTS,
            SAMARITAN_HELP,
            REJECTED_SURVIVOR
        }

        #endregion
        #endregion
        #region Properties

        public Labels Label { get; private set; }
        public bool IsAggressive { get; private set; }
        public bool HasSurvivorInFightViolence { get; private set; }
        public float ScenarioChance { get; private set; }
        public int RunLevel { get; private set; }
        /// <summary>
        /// Any positive RunLevel counts as blocking; zero or a negative value does not.
        /// </summary>
        public bool BlocksFurtherEvents { get { return RunLevel > 0; } }
        public TimeSpan DelayFromStart { get; private set; }
        public TimeSpan MinDelaySinceLastRun { get; private set; }
        public int HardRunCountStop { get; private set; }
        public float HardPercentChancePerHour { get; private set; }
        public SurvivorCountTemplate SurvivorSnapshot { get; private set; }
        public HashSet<ICondition> Conditions { get; private set; }
        /// <summary>
        /// Filled only through RegisterCondition. CanEventRun passes this gate only when at least
        /// one window matches, so an event with no registered window never runs.
        /// </summary>
        public HashSet<TimeWindowTemplate> TimeWindows = new HashSet<TimeWindowTemplate>();
        public string PhotoFilename { get; private set; }

        #endregion

        /// <summary>
        /// When set to a label, only the event carrying that label writes diagnostic logs. Left
        /// null, the lifted comparison against Label is always false and logging stays off.
        /// </summary>
        public static Labels? TestingFlag;

        protected BaseEventTemplate(DataRow data, Database db) : base(data, db)
        {
            try
            {
                // Any failure here, including a short name missing from Labels, is rethrown as
                // NotImplementedException, and the original exception is dropped.
                Label = (BaseEventTemplate.Labels)data.GetEnum(typeof(BaseEventTemplate.Labels), "short_name");
            }
            catch
            {
                throw new NotImplementedException("Custom events not yet implemented");
            }

            ScenarioChance = data.GetAsPercent("percent_chance_included_in_game");
            RunLevel = data.GetInt32("startup_run_level");
            // Hour columns become TimeSpans; for example, a value of 12 yields a 12-hour delay
            // used by IsDelayed.
            DelayFromStart = TimeSpan.FromHours(data.GetInt32("min_hours_since_start"));
            MinDelaySinceLastRun = TimeSpan.FromHours(data.GetInt32("min_hour_delay_since_last_run"));
            // A negative value means unlimited runs and zero means the event never passes
            // CheckHistory.
            HardRunCountStop = data.GetInt32("max_run_count");
            HardPercentChancePerHour = data.GetAsPercent("hard_percent_chance");
            IsAggressive = data.GetBool("is_aggressive");
            HasSurvivorInFightViolence = data.GetBool("is_violent_argument");
            // GetDebugDetails prints "NOT SET" when this is null.
            PhotoFilename = data.GetString("photo_filename", null);

            // Starts empty; an empty set passes every snapshot, because All over no items is true.
            Conditions = new HashSet<ICondition>();
        }

        /// <summary>
        /// Replaces the per-hour chance. CheckChances reads it only when the scenario has no
        /// override entry for this event.
        /// </summary>
        public void ForceSetChance(float chance)
        {
            HardPercentChancePerHour = chance;
        }

        public void RegisterCondition(ICondition condition)
        {
            // Routing is by runtime type. A later SurvivorCountTemplate replaces an earlier one,
            // while time windows and other conditions accumulate in hash sets, so equal duplicates
            // are kept once.
            if (condition is TimeWindowTemplate)
                TimeWindows.Add((TimeWindowTemplate)condition);
            else if (condition is SurvivorCountTemplate)
                SurvivorSnapshot = (SurvivorCountTemplate)condition;
            else
                Conditions.Add(condition);
        }

        /// <summary>
        /// The cheap gates run before the time windows and survivor groups are checked. focalAgents
        /// is null on every false return and holds the chosen agent group on success.
        /// </summary>
        public virtual bool CanEventRun(Sector town, out HashSet<AgentWorldData> focalAgents, float chanceModifier = 1)
        {
            // Short-circuiting means the chance roll happens first. The logging branch below calls
            // each check again, so the chance check rolls anew and its message reflects that
            // second roll.
            if (!CheckChances(town.Scenario.GetTemplate(), chanceModifier) || !CheckHistory(town) || IsDelayed(town))
            {
                focalAgents = null;

                if (Label == TestingFlag)
                {
                    if (!CheckChances(town.Scenario.GetTemplate(), chanceModifier)) Log("Failed chance check");
                    if (!CheckHistory(town)) Log("Failed history check");
                    if (IsDelayed(town)) Log("Failed delay check");
                }

                return false;
            }

            // Ensure time window matches before checking survivor counts or other general conditions.
            if (TimeWindows.All(tw => !tw.ConditionsMet(town, null)))
            {
                focalAgents = null;

                if (Label == TestingFlag)
                {
                    Log($"Failed time window check: {TimeManager.GameWorldTime}; {town.Time.ActiveTimeWindows().JoinAsString(",", true)}");
                    foreach (var tw in TimeWindows) Log($"{tw.ToString()}: {tw.TimeWindow.IsInWindow(TimeManager.GameWorldTime)}");
                }

                return false;
            }

            // The groups come from GetRelatedSnapshots; an empty list means no survivor group met
            // the survivor-count condition.
            var focalAgentsSets = GetRelatedSnapshots(town);
            if (!focalAgentsSets.Any())
            {
                focalAgents = null;
                return false;
            }

            // Shuffling varies which group is picked when several qualify; the first one that
            // satisfies all general conditions wins.
            foreach (var snapshot in focalAgentsSets.Shuffle().ToList())
            {
                if (Conditions.All(c => c.ConditionsMet(town, snapshot)))
                {
                    focalAgents = snapshot;
                    if (Label == TestingFlag) Log("Snapshot condition check passed: " + snapshot.FirstNames(true));

                    return true;
                }
            }

            if (Label == TestingFlag) Log("Snapshot condition check failed");

            focalAgents = null;
            return false;
        }

        /// <summary>
        /// A modifier of zero or less skips the roll and passes. Example: modifier 0.5 with a
        /// scenario override BaseChance of 0.4 gives 0.2. With no override and a hard chance of
        /// 0.1, it gives 0.05. Interactive events are then scaled by the player's DILEMMA_CHANCE
        /// difficulty.
        /// </summary>
        private bool CheckChances(ScenarioTemplate scenario, float chanceModifier)
        {
            if (chanceModifier <= 0) return true;

            float chance = chanceModifier;

            if (scenario.EventOverrides.ContainsKey(this))
            {
                chance *= scenario.EventOverrides[this].BaseChance;
            }
            else
            {
                chance = HardPercentChancePerHour * chanceModifier;
            }

            if (Label == TestingFlag) Log("MOD CHANCE: " + chance + " (from chance modifier: " + chanceModifier + ")");

            // NEW_ARRIVAL is exempt from the difficulty scaling even though it is interactive.
            if (this is InteractiveEventTemplate && Label != Labels.NEW_ARRIVAL)
            {
                chance *= DomainGameEntity.CurrentModel.Player.GetDifficulty(DiffOption.DiffFlags.DILEMMA_CHANCE);
            }

            if (chance <= 0)
            {
                if (Label == TestingFlag) Log("Failed (0 or less chance): " + chance);
                return false;
            }

            // A chance of 1 or more passes without rolling; otherwise a uniform roll in [0, 1)
            // must fall below the chance.
            if (chance >= 1)
            {
                if (Label == TestingFlag) Log("Success (1 or more chance): " + chance);
                return true;
            }

            if (Rng.Range(0f, 1f) < chance)
            {
                if (Label == TestingFlag) Log("Success (rolled under chance): " + chance);
                return true;
            }
            else
            {
                if (Label == TestingFlag) Log("Failed (rolled over chance): " + chance);
                return false;
            }
        }
        /// <summary>
        /// Example: with a limit of 3, an event already run 3 times in this town fails, and one run
        /// twice passes.
        /// </summary>
        private bool CheckHistory(Sector town)
        {
            if (HardRunCountStop < 0) return true;
            return town.Events.GetRunCount(this) < HardRunCountStop;
        }
        /// <summary>
        /// Returns true while the event is still blocked. Example: with DelayFromStart at 24 hours
        /// and 10 hours elapsed since the town's start, it stays delayed. An event that never ran
        /// is limited only by the start delay; otherwise MinDelaySinceLastRun must also have passed
        /// since its last occurrence.
        /// </summary>
        private bool IsDelayed(Sector town)
        {
            if (!TimeManager.GameWorldTime.HasDurationPassed(town.Time.StartTime, DelayFromStart)) return true;
            var lastOccurance = town.Events.GetLastOccuranceOfEvent(this);
            if (!lastOccurance.HasValue)
            {
                return false;
            }
            if (TimeManager.GameWorldTime.HasDurationPassed(lastOccurance.Value, MinDelaySinceLastRun)) return false;
            return true;
        }

        /// <summary>
        /// When no survivor condition is registered, this fetches the AT_LEAST_ONE condition from
        /// the scenario's event manager and stores it in SurvivorSnapshot. It then yields a single
        /// agent group: either the first matching location, or the whole town.
        /// </summary>
        private bool CheckSurvivorSnapshot(Sector town, out HashSet<AgentWorldData> focalAgents)
        {
            if (SurvivorSnapshot == null)
                SurvivorSnapshot = town.Scenario.Data.EventTemplateManager.GetCondition<SurvivorCountTemplate>(Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates.ConditionTemplate.Flags.AT_LEAST_ONE);

            HashSet<AgentWorldData> survivors = new HashSet<AgentWorldData>();

            if (SurvivorSnapshot.MustBeInSameLocation)
            {
                // Locations occupied by the active player's survivors are deduplicated after
                // shuffling, so each location is tested once in random order.
                foreach (Location loc in town.Players.ActivePlayer.Survivors.Select(a => a.Place.CurrentLocation).Shuffle().ToHashSet())
                {
                    if (Label == TestingFlag) Log("Checking survivor snapshot (same loc): " + loc.NameAndCoord + " -> " + loc.Agents.AgentsHere.ToList().FirstNames(true));
                    if (SurvivorSnapshot.ConditionsMet(town, loc.Agents.AgentsHere.ToList()))
                    {
                        survivors = loc.Agents.AgentsHere.ToHashSet();
                        break;
                    }
                }
                // An empty set here means no visited location satisfied the condition.
                if (survivors == null || !survivors.Any())
                {
                    if (Label == TestingFlag) Log("Failed snapshot, returning false");
                    focalAgents = null; return false;
                }
            }
            else if (SurvivorSnapshot.ConditionsMet(town, town.Agents.AgentsHere))
            {
                Log("Checking survivor snapshot (in town): " + town.Agents.AgentsHere.ToList().FirstNames(true));
                survivors = town.Agents.AgentsHere.ToHashSet();
            }
            else
            {
                focalAgents = null; return false;
            }

            focalAgents = survivors;
            if (Label == TestingFlag) Log("Passing focal survivors to special condition checks: " + focalAgents.FirstNames(true));
            return true;
        }

        /// <summary>
        /// Unlike CheckSurvivorSnapshot, this collects every qualifying group. When the condition
        /// does not need co-location and the town's living agents satisfy it, a single town-wide
        /// group is returned. Otherwise there is one group per survivor-occupied location that
        /// passes.
        /// </summary>
        private List<HashSet<AgentWorldData>> GetRelatedSnapshots(Sector town)
        {
            List<HashSet<AgentWorldData>> snapshots = new List<HashSet<AgentWorldData>>();

            if (!SurvivorSnapshot.MustBeInSameLocation && SurvivorSnapshot.ConditionsMet(town, town.Agents.AgentsHere.Living()))
            {
                // The test above uses only living agents, but the stored group takes every agent
                // in the town.
                snapshots.Add(town.Agents.AgentsHere.ToHashSet());
                return snapshots;
            }

            foreach (Location loc in town.Players.ActivePlayer.Survivors.Select(a => a.Place.CurrentLocation).Shuffle().ToHashSet())
            {
                if (Label == TestingFlag) Log("Checking survivor snapshot (same loc): " + loc.NameAndCoord + " -> " + loc.Agents.AgentsHere.ToList().FirstNames(true));
                if (SurvivorSnapshot.ConditionsMet(town, loc.Agents.AgentsHere.ToList()))
                {
                    snapshots.Add(loc.Agents.AgentsHere.ToHashSet());
                }
            }

            return snapshots;
        }

        /// <summary>
        /// Goes through RegisterCondition, so generated conditions are routed by type like any
        /// other.
        /// </summary>
        public void ConfigureSimpleConditions()
        {
            SimpleEventConditionCreator.GetConditions(this).ForEach(RegisterCondition);
        }

        /// <summary>
        /// Each subclass supplies its own outcome setup.
        /// </summary>
        public abstract void ConfigureSimpleOutcomes();

        #region Logic/Debugging

        /// <summary>
        /// Builds a multi-line text dump of the event's settings and conditions. It reads
        /// SurvivorSnapshot without a null check.
        /// </summary>
        public virtual string GetDebugDetails()
        {
            var strb = new System.Text.StringBuilder();

            strb.AppendLine("EVENT: " + Label);
            strb.AppendLine("DETAILS: " + Name + " - " + Desc);
            strb.AppendLine("TYPE: " + this.GetType().Name);

            strb.AppendLine("IS AGGRESSIVE: " + IsAggressive);
            strb.AppendLine("IS SURVIVOR FIGHT: " + HasSurvivorInFightViolence);

            strb.AppendLine("RUN LEVEL: " + RunLevel);
            strb.AppendLine("DELAY (START): " + DelayFromStart);
            strb.AppendLine("DELAY (LAST): " + MinDelaySinceLastRun);
            strb.AppendLine("HARD RUN STOP: " + HardRunCountStop);
            // "P2" formats the fraction as a percentage with two decimals, for example 0.05 as
            // 5.00 %, subject to the current culture.
            strb.AppendLine("HARD CHANCE: " + HardPercentChancePerHour.ToString("P2"));
            strb.AppendLine("PHOTO: " + (PhotoFilename ?? "NOT SET"));

            strb.AppendLine(SurvivorSnapshot.ToString());

            if (!TimeWindows.Any())
            {
                strb.AppendLine("TIME WINDOWS: NONE");
            }
            else
            {
                strb.AppendLine("TIME WINDOWS: ");
                foreach (var tw in TimeWindows) strb.AppendLine("- " + tw.ToString());

            }

            strb.AppendLine("CUSTOM CONDITIONS:");

            foreach (var condition in Conditions)
            {
                // Each general condition is listed with its Flag so conditions of the same type
                // can be told apart.
                strb.AppendLine("- " + condition.Flag + ": " + condition.ToString());
            }

            return strb.ToString();
        }

        #endregion
    }
}
