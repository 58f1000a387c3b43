/*
 * Sets up and runs an ambush scenario in which a military patrol crosses town along a road route
 * from a set time, and the player wins by bringing down its three elements before it reaches the
 * route's end. InitialiseGlobals must run first: it stores the route, start time, composition and
 * two outcome flags as global flags, and every property and later method reads them back from
 * there rather than from fields. ConfigureCustomConditions then ties win and lose to the two
 * outcome flags and subscribes MovePatrol to the phase manager, which spawns the patrol at its
 * start time and removes it at the route's end. TryKillPassingElement is the kill hook for
 * ambushes, shelf notes reveal start time, composition and route, and the epilogue and objective
 * text read the same flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.GlobalFlags;
using static Assets.Scripts.WorldData.Orders.Ambush;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;
using Dalrolin.Core;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Templates.Scenarios
{
    public class AmbushScenarioTemplate : ScenarioTemplate, IWorldListener
    {
        #region Properties

        /// <summary>
        /// Alias for the base Domain. The properties below go through it, so each access reads the
        /// current global flags and the class keeps no copy of its own.
        /// </summary>
        private Domain _domain { get { return Domain; } }

        /// <summary>
        /// Road steps stored by InitialiseGlobals; the patrol spawns on the first and finishes its
        /// patrol on the last.
        /// </summary>
        public List<Location> MilitaryRoute
        {
            get { return _domain.GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS).Associations; }
        }

        public DateTime MilitaryStartTime
        {
            // Unwraps the timestamp that InitialiseGlobals always sets, so that flag must be
            // registered before this is read.
            get { return _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.TARGET_DATETIME).Timestamp.Value; }
        }

        public List<AmbushTargets> MilitaryComposition
        {
            get
            {
                // Parsed afresh from the three text flags on every access, in lead, follow, rear
                // order, into a new list, so changing the returned list leaves the flags
                // untouched; Enum.Parse throws if a flag's text is not an AmbushTargets name.
                return new List<AmbushTargets>
                {
                   (AmbushTargets) Enum.Parse(typeof(AmbushTargets), _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_1).Text),
                   (AmbushTargets) Enum.Parse(typeof(AmbushTargets), _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_2).Text),
                   (AmbushTargets) Enum.Parse(typeof(AmbushTargets), _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_3).Text),
                };
            }
        }

        /// <summary>
        /// The patrol on the map while it has elements left: the military roamer, from its start
        /// time.
        /// </summary>
        public Roamer Patrol
        {
            // Excluding roamers marked ToDestroy makes a patrol on its way out count as gone; null
            // when none is left.
            get { return _domain.ActiveSector.Roamers.ActiveRoamers.FirstOrDefault(r => r.Category == Roamer.Categories.MILITARY && !r.ToDestroy()); }
        }

        #endregion

        public AmbushScenarioTemplate(StartProfile startProfile, DataRow r, Database db) : base(startProfile, r, db)
        {
            // Assigned after the base constructor has run, so it replaces any difficulty the base
            // set from the data row.
            Difficulty = ScenarioTemplate.ScenarioDifficulties.NORMAL;
        }

        /// <summary>
        /// Registers every core flag the rest of the class reads; ConfigureCustomConditions fetches
        /// the outcome flags, so this must run before it.
        /// </summary>
        public override void InitialiseGlobals()
        {
            Domain domain = Domain;

            TownMapData map = domain.ActiveSector.TownMap;

            List<Location> route = GetMilitaryRoute(map);

            // The route is copied into a new list, so the flag does not share the list that
            // GetRoadRoute returned.
            GlobalFlag<Location> militaryRoute = new GlobalFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS, false, new List<Location>(route));
            domain.GlobalFlags.RegisterCoreFlag(militaryRoute);

            // Start time is a whole number of days from Rng.Range(4, 6) plus an hour offset from
            // Rng.Range(0, 24), for example 5 days and 13 hours after the current game time.
            DateTime deadline = TimeManager.GameWorldTime.AddDays(Rng.Range(4, 6));
            deadline = deadline.AddHours(Rng.Range(0, 24));

            GlobalFlag militaryDate = new GlobalFlag(GlobalData.CoreFlags.TARGET_DATETIME, false)
            {
                Timestamp = deadline,
            };

            domain.GlobalFlags.RegisterCoreFlag(militaryDate);

            // Each element is drawn on its own from every AmbushTargets value, so repeats are
            // allowed, for example ARMOUR, ARMOUR, SOLDIERS; it is stored as the enum name and
            // parsed back by MilitaryComposition.
            GlobalFlag militaryComp1 = new GlobalFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_1, false)
            {
                Text = NumericUtilities.Random((AmbushTargets[])Enum.GetValues(typeof (AmbushTargets))).ToString()
            };

            GlobalFlag militaryComp2 = new GlobalFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_2, false)
            {
                Text = NumericUtilities.Random((AmbushTargets[])Enum.GetValues(typeof(AmbushTargets))).ToString()
            };

            GlobalFlag militaryComp3 = new GlobalFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_3, false)
            {
                Text = NumericUtilities.Random((AmbushTargets[])Enum.GetValues(typeof(AmbushTargets))).ToString()
            };

            domain.GlobalFlags.RegisterCoreFlag(militaryComp1);
            domain.GlobalFlags.RegisterCoreFlag(militaryComp2);
            domain.GlobalFlags.RegisterCoreFlag(militaryComp3);

            // Both outcome flags start false; MovePatrol sets the finished one and
            // TryKillPassingElement the killed one.
            GlobalFlag militaryPatrolComplete = new GlobalFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_FINISHED_PATROL, false) {Boolean = false};
            domain.GlobalFlags.RegisterCoreFlag(militaryPatrolComplete);

            GlobalFlag militaryKilled = new GlobalFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_KILLED, false) { Boolean = false };
            domain.GlobalFlags.RegisterCoreFlag(militaryKilled);

            Debugging.Log("Registered route: " + route.Select(x => x.NameAndCoord).JoinAsString(", "));
            Debugging.Log("Registered deadline: " + militaryDate.Timestamp);
            Debugging.Log("Registered composition: " + militaryComp1 + " " + militaryComp2 + " " + militaryComp3);
        }

        /// <summary>
        /// Builds the patrol's road route between two far-apart road locations, so the patrol
        /// enters near the town's edge and crosses to the other side.
        /// </summary>
        public List<Location> GetMilitaryRoute(TownMapData townMap)
        {
            // Road locations are ranked by the distance from their spatial centre to TownCentre,
            // and the start is drawn from the four farthest, or from fewer if the map has fewer
            // road locations.
            Location startLocation = NumericUtilities.Random(townMap.RoadLocations.Select(loc => new
            {
                loc,
                point = new Point(loc.Spatial.GetCentre().x, loc.Spatial.GetCentre().y)
            }).OrderByDescending(a => Point.Distance(a.point, townMap.TownCentre)).Select(a => a.loc).Take(4));

            // The end is drawn from the two road locations farthest from the chosen start,
            // measured with Spatial.DistanceTo; the start itself is excluded from the candidates.
            Location endLocation = NumericUtilities.Random(townMap.RoadLocations.Where(loc => loc != startLocation).Select(loc => new
            {
                loc,
                dist = loc.Spatial.DistanceTo(startLocation.Spatial)
            }).OrderByDescending(a => a.dist).Select(a => a.loc).Take(2));

            List<Location> result = townMap.GetRoadRoute(startLocation, endLocation);

            return result;
        }

        public override void ConfigureCustomConditions(Domain domain)
        {
            // Each flag object is fetched once and captured by its lambda, so the condition sees
            // later writes to that same object.
            GlobalFlag milDead = domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_KILLED);

            CustomLogicCondition win = new CustomLogicCondition("Is military dead", (sector, datas) => milDead.Boolean == true);
            RegisterCondition(EndingEventTemplate.EndingTypes.WIN, win, true);

            GlobalFlag milFinished = domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_FINISHED_PATROL);

            CustomLogicCondition lose = new CustomLogicCondition("Did military finish patrol?", (sector, datas) => milFinished.Boolean == true);
            RegisterCondition(EndingEventTemplate.EndingTypes.LOSE, lose, true);

            // The patrol's course is looked at each hour: after the orders, and once the roamers have
            // moved.
            BroadcastRegister.DeregisterListener(this);
            // Only the EVENTS and TRAP_UPDATE phases reach MovePatrol, which branches on which of
            // the two it was handed.
            DataManager.Instance.PhaseManager.Listeners.Subscribe(this, MovePatrol, x => x.Flag == Phase.Phases.EVENTS || x.Flag == Phase.Phases.TRAP_UPDATE);
        }

        /// <summary>
        /// From its start time, once the roamers have moved, the patrol is a military roamer at the
        /// route's first step, routed to its last. It moves on a step each hour, and the hour after
        /// it came to the last step it has passed it once the orders are done: it has finished its
        /// patrol and leaves town.
        /// </summary>
        private void MovePatrol(Phase phase)
        {
            RoamingData roamers = _domain.ActiveSector.Roamers;
            Roamer patrol = Patrol;
            GlobalFlag finished = _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_FINISHED_PATROL);

            if (phase.Flag == Phase.Phases.EVENTS)
            {
                // In the EVENTS phase nothing happens until a live patrol stands on the route's
                // last step.
                if (patrol == null || patrol.CurrentLocation != MilitaryRoute.Last()) return;
                // Setting the flag before the removal both meets the LOSE condition and stops the
                // TRAP_UPDATE branch from spawning a new patrol once Patrol returns null.
                finished.Boolean = true;
                roamers.RemoveRoamer(patrol);
            }
            else if (patrol == null && TimeManager.GameWorldTime >= MilitaryStartTime && finished.Boolean != true && _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_KILLED).Boolean != true)
            {
                // A patrol spawns only when none is live, the start time has passed and neither
                // outcome flag is set; the two flags keep a finished or killed patrol from coming
                // back in a later hour.
                patrol = new RoadRoamer(MilitaryRoute.First());
                patrol.SetRoute(MilitaryRoute.Last());
                roamers.RegisterRoamer(patrol);
                patrol.SetMapVisibility();
            }
        }

        /// <summary>
        /// A kill on the patrol. Its elements pass in order (lead, follow, rear), its health the
        /// share of them still up; the passing one goes down only when the ambush targets its kind,
        /// and with the last the patrol is dead. True when an element went down.
        /// </summary>
        public bool TryKillPassingElement(AmbushTargets target)
        {
            // Needs a patrol on the map with health above zero: at zero, left is 0 and the index
            // below equals Count, which is past the end of the list.
            Roamer patrol = Patrol;
            List<AmbushTargets> composition = MilitaryComposition;
            // Health is the fraction of elements still up. With three elements, health 1 gives
            // left 3 and index 0 (lead), then 2/3 gives 2 and index 1, then 1/3 gives 1 and index
            // 2 (rear); Round absorbs float error such as 2/3 × 3 coming out just under 2.
            int left = (int)Math.Round(patrol.Health * composition.Count);

            // A target of the wrong kind leaves health and flags untouched.
            if (composition[composition.Count - left] != target) return false;

            patrol.Health = (left - 1f) / composition.Count;
            // Health reaches 0 only when the rear goes down; the killed flag then meets the WIN
            // condition and blocks any respawn in MovePatrol.
            _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_KILLED).Boolean = patrol.Health <= 0;
            return true;
        }

        /// <summary>
        /// Each ShelfItems key maps to one generator. Order matters, because
        /// GetLocationForShelfItem skips buildings that hold items already registered.
        /// </summary>
        public override void GenerateShelfItems(ShelfData shelf)
        {
            foreach (var kvp in ShelfItems)
            {
                ShelfData.ShelfItemFlags flags = kvp.Key;

                switch (flags)
                {
                    case ShelfData.ShelfItemFlags.AMBUSH_INTRO_NOTE:
                        ShelfNote ambushIntro = GenerateAmbushIntroNote(shelf);
                        shelf.RegisterShelfItem(ambushIntro);
                        break;
                    case ShelfData.ShelfItemFlags.MILITARY_COMPOSITION_NOTE:
                        ShelfNote compNote = GenerateCompositionNote(shelf);
                        shelf.RegisterShelfItem(compNote);
                        break;
                    case ShelfData.ShelfItemFlags.MILITARY_ROUTE_PICTURE:
                        ShelfNote pictureNote = GenerateRoutePicture(shelf);
                        shelf.RegisterShelfItem(pictureNote);
                        break;
                    default:
                        // A key with no generator here throws rather than being skipped.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override EpilogueData GenerateEpilogue(Sector town, EndingEventTemplate.EndingTypes ending)
        {
            EpilogueData result = new EpilogueData(town, this, ending);
            result.GenerateStats();

            // Every ending other than WIN gets the lose text.
            StringBuilder builder = ending == EndingEventTemplate.EndingTypes.WIN ? GetWinText(town) : GetLoseText(town);

            result.SetText(builder);
            return result;
        }

        private StringBuilder GetWinText(Sector town)
        {
            StringBuilder builder = new StringBuilder();

            // The win text names only the living agents present, while the lose text below names
            // all agents, living and dead.
            List<AgentWorldData> survivors = town.Agents.AgentsHere.Living().ToList();
            builder.AppendLine(survivors.FirstNames(true) + " fired a flare high into the sky. ");
            builder.AppendLine(survivors.HeSheItThey(true) + " waited for hours as zombies gathered at all sides. ");
            builder.AppendLine("If it weren't for the barricades, " + survivors.HeSheItThey() + " would never have lasted. ");
            builder.AppendLine("An armoured rescue truck backed up close to the windows and " + survivors.NamePairEveryone(3, "everyone") + " rushed inside the back door. ");
            builder.AppendLine(town.TownMap.TownName + " was now just a memory. ");

            return builder;
        }

        private StringBuilder GetLoseText(Sector town)
        {
            StringBuilder builder = new StringBuilder();

            List<AgentWorldData> survivors = town.Agents.LivingAndDead.ToList();
            builder.AppendLine(survivors.FirstNames(true) + " never made it out of " + town.TownMap.TownName + ". ");

            return builder;
        }

        private ShelfNote GenerateAmbushIntroNote(ShelfData shelf)
        {
            // The intro note goes in the building with the most agents; OrderByDescending is
            // stable, so a tie goes to the building listed earlier, and First throws when the map
            // has no buildings.
            Location location = shelf.Town.TownMap.Buildings.OrderByDescending(x => x.Agents.AgentsHere.Count).First();

            StringBuilder noteString = new StringBuilder();
            noteString.AppendLine("... we'll move through " + shelf.Town.TownMap.TownName + " and exterminate anything we see... ");
            // 24-hour hour without a leading zero, minutes, full weekday name, day without a
            // leading zero and full month name, with names in the current culture.
            const string dateFormat = "H:mm dddd d MMMM";
            noteString.AppendLine("... patrol is due to start " + MilitaryStartTime.ToString(dateFormat));

            StringBuilder diaryString = new StringBuilder();
            diaryString.AppendLine("A quarantine patrol is coming to the town. They will kill anything in their path, including survivors. ");
            diaryString.AppendLine("But if we can find their exact route, we can ambush them, take their gear and leave town. ");
            diaryString.AppendLine("And if we knew who or what they were sending, we could improve our chances. ");

            ShelfNote note = new ShelfNote(ShelfData.ShelfItemFlags.AMBUSH_INTRO_NOTE, location, noteString.ToString())
            {
                DiaryString = (l, discoverers) => diaryString.ToString()
            };

            return note;
        }

        private ShelfNote GenerateCompositionNote(ShelfData shelf)
        {
            // Parsed the same way as MilitaryComposition, and first, second, third follow the
            // lead, follow, rear order in which TryKillPassingElement expects the kills.
            AmbushTargets first = (AmbushTargets)Enum.Parse(typeof(AmbushTargets), _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_1).Text);
            AmbushTargets second = (AmbushTargets)Enum.Parse(typeof(AmbushTargets), _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_2).Text);
            AmbushTargets third = (AmbushTargets)Enum.Parse(typeof(AmbushTargets), _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_3).Text);

            StringBuilder noteString = new StringBuilder();
            noteString.AppendLine("We've confirmed our force composition for the patrol through " + shelf.Town.TownMap.TownName + ". ");
            noteString.AppendLine("It'll be lead by " + MilitaryTypeToDescription(first) + ", followed by " + MilitaryTypeToDescription(second) + " with " + MilitaryTypeToDescription(third) + " guarding the rear. ");

            ShelfNote note = new ShelfNote(ShelfData.ShelfItemFlags.MILITARY_COMPOSITION_NOTE, GetLocationForShelfItem(shelf), noteString.ToString())
            {
                DiaryString = (l, discoverers) => discoverers.FirstNames(true) + " found a note about the composition of the military patrol. Any ambushes should be placed according to this sequence. "
            };

            return note;
        }

        /// <summary>
        /// Flag values are drawn from every AmbushTargets value, so a value added to the enum
        /// without a case here makes the composition note throw.
        /// </summary>
        private string MilitaryTypeToDescription(AmbushTargets type)
        {
            switch (type)
            {
                case AmbushTargets.SOLDIERS:
                    return "infantry";
                case AmbushTargets.ARMOUR:
                    return "armour";
                case AmbushTargets.VEHICLES:
                    return "light vehicles";
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// The route item is placed in a building chosen by GetLocationForShelfItem and carries
        /// only its flag, location and diary line.
        /// </summary>
        private ShelfNote GenerateRoutePicture(ShelfData shelf)
        {
            StringBuilder noteString = new StringBuilder();

            ShelfNote note = new ShelfNote(ShelfData.ShelfItemFlags.MILITARY_ROUTE_PICTURE, GetLocationForShelfItem(shelf), noteString.ToString())
            {
                DiaryString = (l, discoverers) => discoverers.FirstNames(true) + " found a battery for one of the switches. "
            };

            return note;
        }

        /// <summary>
        /// Picks at random a building that holds no shelf item yet, has no living agents in it and
        /// is not a step of the patrol route.
        /// </summary>
        private Location GetLocationForShelfItem(ShelfData shelf)
        {
            var occupiedBuildings = shelf.AllShelfItems.Select(x => x.StartingLocation).ToHashSet();

            return NumericUtilities.Random(shelf.Town.TownMap.Buildings.Where(b =>
                !occupiedBuildings.Contains(b) &&
                !b.Agents.AgentsHere.Living().Any() &&
                !MilitaryRoute.Contains(b)
                ));
        }

        /// <summary>
        /// Rebuilds the objective text from a fresh builder on every call, ticking each line from
        /// the current state: three from discovered shelf items and the last from the killed flag.
        /// </summary>
        public override string ObjectiveNoteText()
        {
            var discovered = _domain.Player.Shelf.DiscoveredShelfItems;

            ObjectiveText = new StringBuilder();

            RegisterObjectiveNoteLine("Find out when the patrol starts", discovered.Any(i => i.Flag == ShelfData.ShelfItemFlags.AMBUSH_INTRO_NOTE));
            RegisterObjectiveNoteLine("Find out what the patrol is made of", discovered.Any(i => i.Flag == ShelfData.ShelfItemFlags.MILITARY_COMPOSITION_NOTE));
            RegisterObjectiveNoteLine("Find the patrol's route", discovered.Any(i => i.Flag == ShelfData.ShelfItemFlags.MILITARY_ROUTE_PICTURE));
            RegisterObjectiveNoteLine("Ambush the patrol before it leaves town", _domain.GlobalFlags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_KILLED).Boolean == true);

            return ObjectiveText.ToString();
        }

        /// <summary>
        /// Debug shortcut that reveals every shelf item and moves survivors onto the route.
        /// </summary>
        public override void DebugForce()
        {
            _domain.Player.Shelf.DiscoverAll();
            var survivors = _domain.ActiveSector.Agents.AgentsHere.Living().ToList();
            var militaryRoute = MilitaryRoute.ToList();

            foreach (var step in militaryRoute)
            {
                _domain.ActiveSector.Zombies.NukeSleepers(step);
                // Survivor i goes to the route step found by IndexOf, after the sleeping zombies
                // there are cleared; ElementAt throws when there are fewer living survivors than
                // route steps.
                survivors.ElementAt(militaryRoute.IndexOf(step)).Place.MoveTo(step);
            }
        }
    }
}
