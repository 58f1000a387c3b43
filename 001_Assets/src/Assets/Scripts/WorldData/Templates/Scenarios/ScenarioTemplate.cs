/*
 * Defines the shared base for game scenarios: a template built from one database row, which
 * collects win and lose conditions, event, location and difficulty overrides, shelf items and
 * objective lines, and turns the town's starting state into diary text. Derived scenarios register
 * their conditions and overrides through the Register methods. Before play, PrepareForNewGame
 * binds the scenario to a Domain, and Domain and Flags can't be read until then. At the start of a
 * game, GenerateStartingEntry joins the start, body and end texts into one diary entry, and the
 * protected helpers place intro and clue notes and build the epilogue with win or lose text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;
using JetBrains.Annotations;
using Dalrolin.Core;
using Dalrolin.Data;
using Dalrolin.Unity.Entities;
using UnityEngine;

namespace Assets.Scripts.WorldData.Templates.Scenarios
{
    public abstract class ScenarioTemplate : DataTemplate
    {
        /// <summary>
        /// Scenario identifiers, parsed in the constructor from the row's "short_name" column; the
        /// parse uses the enum member names, so renaming a member breaks rows that use it.
        /// </summary>
        public enum Labels
        {
            SAFE_AS_HOUSES,
            DEADLINE,
            ROADKILL,
            NO_SURVIVORS,
            AMBUSH,
            KILL_SWITCH,
            NIGHT_LIFE,
            TUTORIAL,
            NONE
        }

        public enum ScenarioDifficulties
        {
            TUTORIAL,
            EASY,
            NORMAL,
            HARD,
        }

        /// <summary>
        /// Maps each shelf flag to the kind of item (ShelfNote or ShelfObject) that
        /// AssociateShelfItem chose for it.
        /// </summary>
        public Dictionary<ShelfData.ShelfItemFlags, Type> ShelfItems = new Dictionary<ShelfData.ShelfItemFlags, Type>();

        public HashSet<OrderTemplate> ManualOrders = new HashSet<OrderTemplate>();

        [CanBeNull]
        private Domain _assignedDomain;

        /// <summary>
        /// Throws unless PrepareForNewGame has assigned a domain. While no domain entity is loaded
        /// the assigned one is returned as is; once one is loaded, it must be the same object as
        /// the assigned one, or the getter throws.
        /// </summary>
        public Domain Domain
        {
            get
            {
                if (_assignedDomain == null)
                {
                    throw new Exception("Can't find assigned domain on scenario template. ");
                }

                if (!DomainGameEntity.IsDomainLoaded)
                {
                    return _assignedDomain;
                }

                if (DomainGameEntity.CurrentModel == _assignedDomain)
                {
                    return _assignedDomain;
                }

                throw new Exception("Trying to get a Domain, but there's a mismatch between the scenario's assigned domain and the entity's domain. ");
            }
        }

        public Labels Label { get; private set; }

        /// <summary>
        /// Goes through Domain, so it throws under the same conditions as Domain.
        /// </summary>
        public GlobalData Flags
        {
            get { return Domain.GlobalFlags; }
        }

        public bool IsAvailable { get; private set; }
        public StartProfile Startup { get; private set; }
        public EndingEventTemplate LoseCondition { get; private set; }
        public EndingEventTemplate WinCondition { get; private set; }
        public Dictionary<BaseEventTemplate, EventOverride> EventOverrides = new Dictionary<BaseEventTemplate, EventOverride>();
        public Dictionary<PlaceTemplate, MinMaxWeight> LocationOverrides = new Dictionary<PlaceTemplate, MinMaxWeight>();
        public List<string> BulletPoints = new List<string>();
        public StringBuilder ObjectiveText = new StringBuilder();
        public ScenarioDifficulties Difficulty;
        /// <summary>
        /// Filled in the constructor with every DiffFlags value; RegisterDifficultyOverride
        /// replaces entries, so each flag always has a value and lookups never miss.
        /// </summary>
        public Dictionary<DiffOption.DiffFlags, float> ScenDifficulties;

        /// <summary>
        /// Each hint starts in lower case because GetHintText appends it straight after
        /// "&lt;name&gt; says ".
        /// </summary>
        readonly List<string> _hintTextOptions = new List<string>
                                                 {
                                                     "zombies will gradually fill the town. " + "They will enter from the borders, so the town centre may be safest. ",
                                                     "barricading is a good way to stop zombies from breaking into a location, but no defense is perfect - or permanent. ",
                                                     "the group should pay attention to the weather. " + "Rain makes it harder to spot zombies and storms can unsettle them. ",
                                                     "someone should be spotting at all times. Also, zombies will sometimes gather around a particular border of the building - that could be useful information when prioritising where to start barricading. ",
                                                     "it might be dangerous to start breaching other buildings. Instead, start with an investigation to see which rooms can be easily breached. "
                                                 };
        
        protected ScenarioTemplate([NotNull] StartProfile startProfile, DataRow r, Database db) : base(r, db)
        {
            // Parses the row's "short_name" text into Labels, so the column must hold one of the
            // enum's member names.
            Label = (Labels) r.GetEnum(typeof(Labels), "short_name");
            IsAvailable = r.GetBool("is_available");
            Startup = startProfile;

            // Every difficulty multiplier starts at 1f, that is 100% in GetReport, until a
            // scenario overrides it.
            ScenDifficulties = ((DiffOption.DiffFlags[]) Enum.GetValues(typeof(DiffOption.DiffFlags))).Select((diff) => diff).ToDictionary((x) => x, (x) => 1f);
        }

        public virtual void CheckValidity()
        {
            // Returns quietly only when both endings exist and are valid and a start profile is
            // set; otherwise it goes on to assemble a status report.
            if (LoseCondition != null && LoseCondition.IsValid() &&
                WinCondition != null && WinCondition.IsValid() &&
                Startup != null)
            {
                return;
            }

            var report = new StringBuilder();
            report.AppendLine("HAS LOSE CONDITION: " + (LoseCondition != null));
            if (LoseCondition != null) report.AppendLine("LOSE CONDITION VALID: " + LoseCondition.IsValid());
            report.AppendLine("HAS WIN CONDITION: " + (WinCondition != null));
            if (WinCondition != null) report.AppendLine("WIN CONDITION VALID: " + WinCondition.IsValid());
        }

        public abstract void InitialiseGlobals();

        /// <summary>
        /// Creates each ending template on first use. Any ending other than LOSE is routed to
        /// WinCondition. Custom conditions are kept apart from regular ones, so that Reset can
        /// clear only the custom ones between games.
        /// </summary>
        public virtual void RegisterCondition(EndingEventTemplate.EndingTypes ending, ICondition cond, bool isCustom)
        {
            if (ending == EndingEventTemplate.EndingTypes.LOSE)
            {
                if (LoseCondition == null)
                {
                    LoseCondition = new EndingEventTemplate(ending);
                }

                if (isCustom)
                {
                    LoseCondition.RegisterCustomCondition(cond);
                }
                else
                {
                    LoseCondition.RegisterCondition(cond);
                }
            }
            else
            {
                if (WinCondition == null)
                {
                    WinCondition = new EndingEventTemplate(ending);
                }

                if (isCustom)
                {
                    WinCondition.RegisterCustomCondition(cond);
                }
                else
                {
                    WinCondition.RegisterCondition(cond);
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws if the same event is registered twice for one scenario.
        /// </summary>
        public void RegisterEventOverride(BaseEventTemplate ev, float inclusion, float chance)
        {
            EventOverrides.Add(ev, new EventOverride(ev, inclusion, chance));
        }

        public void RegisterDifficultyOverride(DiffOption.DiffFlags flag, float diff)
        {
            ScenDifficulties[flag] = diff;
        }

        /// <summary>
        /// Null is rejected explicitly, and registering a location twice throws from
        /// Dictionary.Add.
        /// </summary>
        public void RegisterLocationOverride([CanBeNull] LocationTemplate place, MinMaxWeight rule)
        {
            if (place == null) throw new Exception("Can't override null location template");
            LocationOverrides.Add(place, rule);
        }

        public abstract void ConfigureCustomConditions(Domain domain);

        public abstract void GenerateShelfItems(ShelfData shelf);

        public abstract EpilogueData GenerateEpilogue(Sector town, EndingEventTemplate.EndingTypes ending);

        /// <summary>
        /// The epilogue with its stats and the win or lose text; only a win plays the given effect.
        /// </summary>
        protected EpilogueData GenerateEpilogue(Sector town, EndingEventTemplate.EndingTypes ending, CinematicData.CustomEffectTypes winEffect)
        {
            // Stats are generated before the text is set, so text built by GetWinText or
            // GetLoseText works on a fully prepared epilogue object.
            var result = new EpilogueData(town, this, ending);
            result.GenerateStats();
            result.SetText(ending == EndingEventTemplate.EndingTypes.WIN ? GetWinText(town) : GetLoseText(town));
            if (ending == EndingEventTemplate.EndingTypes.WIN)
                result.Cinematic.CustomEffects.Add(winEffect);
            return result;
        }

        /// <summary>
        /// The building holding the most survivors, where the group starts.
        /// </summary>
        protected static Location StartBuilding(ShelfData shelf)
        {
            // OrderByDescending is a stable sort, so among buildings with equal head counts the
            // first one in map order wins; First throws if the map has no buildings.
            return shelf.Town.TownMap.Buildings.OrderByDescending(b => b.Agents.AgentsHere.Count).First();
        }

        /// <summary>
        /// The intro note lies in the start building and starts discovered, so the objective is
        /// known from the start. Its diary line follows the discoverers' first names.
        /// </summary>
        protected static void RegisterIntroNote(ShelfData shelf, ShelfData.ShelfItemFlags flag, string text, string diaryText)
        {
            // The diary line is built lazily from whoever discovers the note, so diaryText should
            // read as a predicate that follows their first names.
            var intro = new ShelfNote(flag, StartBuilding(shelf), text)
            {
                DiaryString = (l, discoverers) => discoverers.FirstNames(true) + diaryText
            };
            shelf.RegisterShelfItem(intro);
            // Registering comes first, so that Discover acts on an item the shelf already tracks.
            shelf.Discover(intro);
        }

        /// <summary>
        /// An empty building that holds no other shelf item and isn't the objective's location.
        /// </summary>
        protected static Location CluePlace(ShelfData shelf, Location objective)
        {
            // Collects the starting location of every shelf item registered so far; clue placement
            // therefore depends on the order in which items are registered.
            var used = shelf.AllShelfItems.Select(x => x.StartingLocation).ToHashSet();
            // Excludes used buildings, buildings with agents in them, and the objective itself,
            // then picks one of the remaining buildings at random.
            return shelf.Town.TownMap.Buildings.Where(b => !used.Contains(b) && !b.Agents.AgentsHere.Any() && b != objective).ToList().Random();
        }

        public virtual void ForceGameOverConditions(EndingEventTemplate.EndingTypes ending)
        {
            // A forced win only moves the world clock forward seven days; it relies on the win
            // condition being driven by elapsed time.
            if (ending == EndingEventTemplate.EndingTypes.WIN)
            {
                TimeManager.GameWorldTime += TimeSpan.FromDays(7);
                return;
            }

            // Iterates over a ToList snapshot, so that killing a survivor doesn't change the
            // collection being looped over; each death is recorded with a DEBUG obituary.
            foreach (var survivor in Dalrolin.Unity.Entities.DomainGameEntity.CurrentModel.Survivors.ToList())
            {
                survivor.Status.Kill(new Obituary(Obituary.Flags.DEBUG, survivor));
            }
        }

        /// <summary>
        /// Dictionary.Add: associating the same flag twice throws.
        /// </summary>
        public void AssociateShelfItem(ShelfData.ShelfItemFlags flag, bool isNote)
        {
            ShelfItems.Add(flag, isNote ? typeof (ShelfNote) : typeof (ShelfObject));
        }

        public virtual void PrepareForNewGame(Domain domain)
        {
            // Reset clears the domain, so it must run before the new domain is assigned, not
            // after.
            Reset();
            _assignedDomain = domain;
        }

        public virtual void Reset()
        {
            _assignedDomain = null;
            if (LoseCondition != null) LoseCondition.ResetCustomConditions();
            if (WinCondition != null) WinCondition.ResetCustomConditions();
        }

        public virtual void GenerateStartingEntry(Sector town)
        {
            var text = new StringBuilder();

            var buildingIntro = new List<string>
                                {
                                    GenerateStartText(town),
                                    GenerateBodyText(town),
                                    GenerateEndText(town)
                                };
            // Sections that return an empty string are skipped, so derived scenarios may leave any
            // section blank without adding an empty line.
            foreach (var report in buildingIntro.Where((report) => report.Length > 0))
            {
                text.AppendLine(report);
            }

            // Anchors the entry to the building with the most agents, chosen in the same way as
            // StartBuilding.
            town.Players.ActivePlayer.Diary.RegisterEntry(new StartingEntry((from building in town.TownMap.Buildings orderby building.Agents.AgentsHere.Count descending select building).First(), text.ToString()));

            // Runs after the entry is registered, so items that can already be found are
            // discovered once the start entry exists.
            town.Players.ActivePlayer.Shelf.TryDiscover();
        }

        public virtual string GenerateBodyText(Sector town)
        {
            var survivors = town.Agents.AgentsHere.ToList();
            // Takes the building from the first survivor, so this throws if the town has no
            // agents.
            var playerBuilding = survivors.First().Place.CurrentLocation;

            var text = new StringBuilder();
            // A lone survivor gets only the supplies sentence: no relationship text, hint or build
            // note.
            if (survivors.Count == 1)
            {
                text.AppendLine(survivors.HeSheItThey(true) + " arrived with " + StartingItemDescriber(playerBuilding) + ". ");
                return text.ToString();
            }

            // The three impressions depend on how the group's average relationship state compares
            // with NEUTRAL: below gives "suspicious", above gives "getting along", and exactly
            // NEUTRAL keeps "wary".
            var averageRelationships = town.Players.ActivePlayer.Social.GetAverageRelationshipsAsState(survivors);

            var relationshipImpression = "wary of one another";
            if (averageRelationships < SocialData.RelationshipStates.NEUTRAL)
            {
                relationshipImpression = "suspicious of one another";
            }
            else if (averageRelationships > SocialData.RelationshipStates.NEUTRAL)
            {
                relationshipImpression = "getting along with each other";
            }

            // For a pair, GetGroupDescription returns a whole sentence; for three or more it
            // returns a list that is placed inside "The fragile group consists of ...".
            if (survivors.Count == 2)
            {
                text.AppendLine("They are " + relationshipImpression + ". " + GetGroupDescription(survivors));
            }
            else
            {
                var groupWarning = new StringBuilder();
                groupWarning.Append("The fragile group consists of " + GetGroupDescription(survivors) + ". ");

                // Only the first agent returned is named, and the line is left out when there is
                // none.
                var mostPrejudiced = SocialData.MostPrejudicedAgainst(survivors).FirstOrDefault();
                if (mostPrejudiced != null)
                {
                    groupWarning.Append(mostPrejudiced.Identity.FirstName + " isn't adjusting well to the group. ");
                }

                var mostPopular = SocialData.MostPopular(survivors);
                groupWarning.Append("Hopefully, " + mostPopular.Identity.FirstName + " can hold things together. ");

                text.AppendLine(groupWarning.ToString());
            }

            text.AppendLine(survivors.HeSheItThey(true) + " arrived with " + StartingItemDescriber(playerBuilding) + ". ");

            // The hint comes from a random survivor and can change relationships as a side effect
            // (see GetHintText).
            var hintText = GetHintText(survivors.Random(), town);
            if (hintText != null) text.AppendLine(hintText);

            if (Game.Build == Game.Builds.TechDemo)
            {
                text.AppendLine("Note: tech demo is limited to 3 days. ");
            }

            return text.ToString();
        }

        /// <summary>
        /// Lists food, medical, weapon and tool items at the location and ignores every other
        /// category. A single weapon or tool is named through AorAn; two or more become "some
        /// weapons" or "some tools". Example: three food items and one tool give "some food" and
        /// the tool's name joined. With nothing listed it returns "nothing".
        /// </summary>
        string StartingItemDescriber(Location location)
        {
            var info = location.Summary.GetItems();
            var descriptions = new List<string>();
            foreach (var cat in info)
            {
                var qty = cat.Value.Count;
                if (qty == 0)
                {
                    continue;
                }

                switch (cat.Key)
                {
                    case ArtifactCategory.Flags.FOOD:
                        descriptions.Add("some food");
                        break;
                    case ArtifactCategory.Flags.MEDICAL:
                        descriptions.Add("medical supplies");
                        break;
                    case ArtifactCategory.Flags.WEAPON:
                        descriptions.Add(qty == 1 ? cat.Value.First().Name.AorAn().ToLower() : "some weapons");
                        break;
                    case ArtifactCategory.Flags.TOOL:
                        descriptions.Add(qty == 1 ? cat.Value.First().Name.AorAn().ToLower() : "some tools");
                        break;
                    default:
                        break;
                }
            }

            if (descriptions.Any())
            {
                return descriptions.JoinAsString(",", "and", true);
            }

            return "nothing";
        }

        string GetGroupDescription(IEnumerable<AgentWorldData> agents)
        {
            // Groups the agents by occupation. The query runs lazily, so each Count and First
            // below enumerates the agents again.
            var agentTypes = from agent in agents
                             group agent by agent.Personal.Occupation
                             into grp
                             select new {occupation = grp.Key, count = grp.Count()};

            // A pair with one shared occupation gives "They are both <plural>. ", and a mixed pair
            // names each agent with their occupation. Other sizes fall through to the counted
            // list.
            if (agents.Count() == 2)
            {
                if (agentTypes.Count() == 1)
                {
                    return "They are both " + agentTypes.First().occupation.PluralName.ToLower() + ". ";
                }

                var first = agents.First();
                var next = agents.ElementAt(1);
                return first.Identity.FirstName + " was " + first.Personal.Occupation.Name.AorAn().ToLower() + " and " + next.Identity.FirstName + " was " + next.Personal.Occupation.Name.AorAn().ToLower() + ". ";
            }

            var members = new List<string>();
            // Example: three doctors and one nurse give "three" plus the plural name for the
            // doctors and AorAn of "nurse" for the nurse, joined into one list in the order the
            // groups were first met.
            foreach (var ag in agentTypes)
            {
                var qty = ag.count;
                if (qty == 1)
                {
                    members.Add(ag.occupation.Name.AorAn().ToLower());
                }
                else
                {
                    members.Add(qty.DigitToWord() + " " + (ag.occupation.PluralName.ToLower()));
                }
            }

            return members.JoinAsString(",", "and", true);
        }

        public virtual string GenerateEndText(Sector town)
        {
            return new StringBuilder().ToString();
        }

        public virtual StringBuilder GetWinText(Sector town)
        {
            return new StringBuilder();
        }

        public virtual StringBuilder GetLoseText(Sector town)
        {
            return new StringBuilder();
        }

        public virtual string GetReport()
        {
            var report = new StringBuilder();
            report.AppendLine("SCENARIO: " + Name + " - " + Desc + " - " + Label + " - " + Id);
            report.AppendLine("START UP: " + Startup);
            if (!EventOverrides.Any())
            {
                report.AppendLine("NO EVENT OVERRIDES");
            }
            else
            {
                report.AppendLine("EVENT OVERRIDES: ");
                foreach (var ev in EventOverrides.Values)
                {
                    report.AppendLine(" - " + ev);
                }
            }

            report.AppendLine("SCENARIO DIFFS: ");
            foreach (var diff in ScenDifficulties)
            {
                // The "P0" format prints the multiplier as a whole percentage, so 1f appears as
                // 100%.
                report.AppendLine(" - " + diff.Key + " = " + diff.Value.ToString("P0"));
            }

            return report.ToString();
        }

        public virtual string GetHintText(AgentWorldData reporter, Sector town)
        {
            // Half of all calls give no hint and return an empty string.
            if (Coin.Toss())
            {
                return String.Empty;
            }

            var text = new StringBuilder();
            text.Append(reporter.Identity.FirstName + " has some advice. " + reporter.HeSheIt(true) + " says " + _hintTextOptions.Random());

            // A second coin toss, or a town with one agent, stops after the hint itself; otherwise
            // the method looks for an agent who is prejudiced against the reporter.
            if (Coin.Toss() || town.Agents.AgentsHere.Count == 1)
            {
                return text.ToString();
            }

            // Only agents other than the reporter whose PrejudiceAgainst contains the reporter
            // qualify; with none, the plain hint is returned.
            var contrarian = town.Agents.AgentsHere.Where((a) => a != reporter && a.Personal.PrejudiceAgainst.Contains(reporter)).Random();
            if (contrarian == null)
            {
                return text.ToString();
            }

            text.Append(contrarian.Identity.FirstName + " is already annoyed at " + reporter.HimHerIt(false) + ". ");
            // Writing the hint lowers the relationship by 2, so every call that reaches this point
            // changes social state, not only the text.
            reporter.Controller.Social.AdjustRelationship(reporter, contrarian, -2);
            return text.ToString();
        }

        public StringBuilder SoftCheck(Sector town)
        {
            var report = new StringBuilder();
            report.AppendLine("SOFT CHECK: " + Label);
            report.AppendLine("GLOBAL TIME: " + TimeManager.GameWorldTime);
            report.AppendLine("GLOBAL DURATION: " + town.Time.TimePassed);
            report.AppendLine("GLOBAL LIVING: " + town.Agents.AgentsHere.Living().FullNames() + " " + town.Agents.AgentsHere.Living().Count());
            report.AppendLine("GLOBAL DEAD: " + town.Agents.Morgue.FullNames() + " " + town.Agents.Morgue.Count);

            string winReport = null;
            // The win condition is optional here; when it is missing the report prints "NO WIN
            // CONDITION" in its place.
            if (WinCondition != null) WinCondition.SoftConditionCheck(town, out winReport);

            string lossReport;
            LoseCondition.SoftConditionCheck(town, out lossReport);

            report.AppendLine("--");
            report.AppendLine(WinCondition == null ? "NO WIN CONDITION" : winReport);
            report.AppendLine("--");
            report.AppendLine(lossReport);

            return report;
        }

        /// <summary>
        /// Evaluates the delegate once, at registration, so the line shows the completion state of
        /// that moment and isn't updated later.
        /// </summary>
        public void RegisterObjectiveNoteLine(string line, Func<bool> isCompleted)
        {
            RegisterObjectiveNoteLine(line, isCompleted.Invoke());
        }

        /// <summary>
        /// Lines accumulate in ObjectiveText; completed ones are wrapped in &lt;s&gt; tags before
        /// being appended.
        /// </summary>
        public void RegisterObjectiveNoteLine(string line, bool isCompleted)
        {
            if (isCompleted)
            {
                ObjectiveText.AppendLine("- " + line.ToWrappedString("<s>", "</s>", true));
            }
            else
            {
                ObjectiveText.AppendLine("- " + line);
            }
        }

        public abstract void DebugForce();

        public abstract string ObjectiveNoteText();

        /// <summary>
        /// No-op by default; scenarios override this to react when a shelf item is discovered.
        /// </summary>
        public virtual void ActOnDiscovery(Sector town, ShelfItem discovered)
        {
        }

        public virtual string GenerateStartText(Sector town)
        {
            var survivors = town.Agents.AgentsHere.ToList();
            var text = new StringBuilder();
            text.AppendLine(survivors.FirstNames(true) + " made it to " + town.TownMap.TownName + ". ");
            return text.ToString();
        }
    }

    /// <summary>
    /// Pairs an event with an inclusion chance and a base run chance; ToString prints both as whole
    /// percentages for GetReport.
    /// </summary>
    public class EventOverride
    {
        public BaseEventTemplate Event { get; private set; }
        public float InclusionChance { get; private set; }
        public float BaseChance { get; private set; }

        public EventOverride(BaseEventTemplate ev, float inclusion, float chance)
        {
            Event = ev;
            InclusionChance = inclusion;
            BaseChance = chance;
        }

        public override string ToString()
        {
            return Event.Label + "; inclusion: " + InclusionChance.ToString("P0") + "; run chance " + BaseChance.ToString("P0");
        }
    }
}
