/*
 * Sets up and judges the rescue-chopper scenario. InitialiseGlobals picks the landing building and
 * the landing time and stores them as core global flags. RescueTime and RescueLocation read those
 * flags back on every use, so they hold only after InitialiseGlobals has run.
 * ConfigureCustomConditions turns the two values into a win check and a lose check.
 * GenerateShelfItems spreads the day, hour and street clues with CluePlace, and ObjectiveNoteText
 * rebuilds the objective list from the clues the player has discovered.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;
using Dalrolin.Core;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Templates.Scenarios
{
    /// <summary>
    /// A rescue chopper lands at one building at one hour a few days from the start. The group
    /// must find out where and when, and be there: every living survivor at the rescue location
    /// once the time has come wins; still being elsewhere an hour after it loses.
    /// </summary>
    public class DeadlineTemplate : ScenarioTemplate
    {
        public DateTime RescueTime
        {
            get { return Flags.GetFlag(GlobalData.CoreFlags.TARGET_DATETIME).Timestamp.Value; }
        }

        public Location RescueLocation
        {
            // Association of the location flag, which InitialiseGlobals registers with a
            // one-building list.
            get { return Flags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS).Association; }
        }

        public DeadlineTemplate(StartProfile startProfile, DataRow r, Database db) : base(startProfile, r, db)
        {
            Difficulty = ScenarioDifficulties.NORMAL;
        }

        public override void InitialiseGlobals()
        {
            // Survivors must already be placed before this runs, because the empty-building filter
            // below looks at who is in each building at the moment of the call.
            var domain = Domain;

            // The chopper comes to a building nobody starts in, 4 to 5 days ahead on the hour,
            // between 06:00 and 17:00.
            var target = domain.ActiveSector.TownMap.Buildings.Where(b => !b.Agents.AgentsHere.Any()).ToList().Random();
            domain.GlobalFlags.RegisterCoreFlag(new GlobalFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS, false, new List<Location> { target }));

            // Date drops the time of day, so the landing is always on the hour. A start at 14:30
            // on day 1 with draws of 5 and 9 gives 09:00 on day 6.
            var rescue = TimeManager.GameWorldTime.Date.AddDays(Rng.Range(4, 6)).AddHours(Rng.Range(6, 18));
            domain.GlobalFlags.RegisterCoreFlag(new GlobalFlag(GlobalData.CoreFlags.TARGET_DATETIME, false) { Timestamp = rescue });

            Debugging.Log("Registered rescue: " + target.NameAndCoord + " at " + rescue);
        }

        public override void ConfigureCustomConditions(Domain domain)
        {
            // The win needs three things: the time has come, at least one survivor is alive, and
            // every living survivor is in the rescue building. Without the Any check, All would be
            // true for an empty group, so a dead party would win. The agents argument is unused,
            // and survivors are taken from the sector.
            var win = new CustomLogicCondition("Everyone at the rescue when the chopper lands", (sector, agents) =>
                TimeManager.GameWorldTime >= RescueTime && sector.Agents.AgentsHere.Living().Any() && sector.Agents.AgentsHere.Living().All(a => a.Place.CurrentLocation == RescueLocation));
            RegisterCondition(EndingEventTemplate.EndingTypes.WIN, win, true);

            // The comparison is strictly later than an hour after. With a 09:00 rescue the game is
            // not lost at 10:00 and is lost just after it, so the win check above can still pass
            // for that whole hour.
            var lose = new CustomLogicCondition("Missed the chopper", (sector, agents) => TimeManager.GameWorldTime > RescueTime.AddHours(1));
            RegisterCondition(EndingEventTemplate.EndingTypes.LOSE, lose, true);
        }

        public override void GenerateShelfItems(ShelfData shelf)
        {
            // Every key in ShelfItems must be one of the four cases below; any other flag throws
            // and stops generation.
            foreach (var kvp in ShelfItems)
            {
                switch (kvp.Key)
                {
                    case ShelfData.ShelfItemFlags.DEADLINE_INTRO_NOTE:
                        RegisterIntroNote(shelf, kvp.Key, "... evacuation by air for any survivors. The chopper will wait one hour, no longer ... ",
                            " found a note about a rescue chopper. They need to find out where and when it will land. ");
                        break;
                    case ShelfData.ShelfItemFlags.DAY_OF_WEEK_NOTE:
                        // Each clue is placed by CluePlace, given the rescue building. The dddd d
                        // MMMM format writes the weekday name, the day number and the month name
                        // in the current culture.
                        shelf.RegisterShelfItem(new ShelfNote(kvp.Key, CluePlace(shelf, RescueLocation), "... pickup is on " + RescueTime.ToString("dddd d MMMM") + " ... "));
                        break;
                    case ShelfData.ShelfItemFlags.HOUR_NOTE:
                        // H:mm is 24-hour time with no leading zero; since the rescue is on the
                        // hour, a 09:00 landing reads 9:00.
                        shelf.RegisterShelfItem(new ShelfNote(kvp.Key, CluePlace(shelf, RescueLocation), "... landing at " + RescueTime.ToString("H:mm") + " sharp ... "));
                        break;
                    case ShelfData.ShelfItemFlags.STREET_NOTE:
                        shelf.RegisterShelfItem(new ShelfNote(kvp.Key, CluePlace(shelf, RescueLocation), "... the landing zone is the " + RescueLocation.NameLowerAndAddress + " ... "));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public override EpilogueData GenerateEpilogue(Sector town, EndingEventTemplate.EndingTypes ending)
        {
            return GenerateEpilogue(town, ending, Player.Diary.Categories.CinematicData.CustomEffectTypes.HELICOPTER_OVERHEAD);
        }

        public override StringBuilder GetWinText(Sector town)
        {
            var alive = town.Agents.AgentsHere.Living().ToList();
            var sb = new StringBuilder();
            sb.AppendLine(alive.FirstNames(true) + " heard the chopper long before they saw it. ");
            sb.AppendLine("It set down by the " + RescueLocation.NameLowerAndAddress + " and " + alive.HeSheItThey(false) + " scrambled aboard. ");
            sb.AppendLine(town.TownMap.TownName + " was now just a memory. ");
            return sb;
        }

        public override StringBuilder GetLoseText(Sector town)
        {
            // The lose text names the dead too, taken from LivingAndDead rather than the living
            // survivors that GetWinText uses.
            var everyone = town.Agents.LivingAndDead.ToList();
            var sb = new StringBuilder();
            sb.AppendLine(everyone.FirstNames(true) + " never made it out of " + town.TownMap.TownName + ". ");
            sb.AppendLine("The chopper waited an hour at the " + RescueLocation.NameLowerAndAddress + ", then it was gone. ");
            return sb;
        }

        public override void DebugForce()
        {
            // Reveals every clue and jumps the clock to the landing time. The win still needs
            // every living survivor in the rescue building, and the lose check waits more than
            // another hour.
            Domain.Player.Shelf.DiscoverAll();
            TimeManager.GameWorldTime = RescueTime;
        }

        public override string ObjectiveNoteText()
        {
            var discovered = Domain.Player.Shelf.DiscoveredShelfItems;

            // ObjectiveText is rebuilt on each call, so the ticks reflect the clues discovered at
            // that moment.
            ObjectiveText = new StringBuilder();

            RegisterObjectiveNoteLine("Find out which day the chopper comes", discovered.Any(i => i.Flag == ShelfData.ShelfItemFlags.DAY_OF_WEEK_NOTE));
            RegisterObjectiveNoteLine("Find out the hour it lands", discovered.Any(i => i.Flag == ShelfData.ShelfItemFlags.HOUR_NOTE));
            RegisterObjectiveNoteLine("Find out where it lands", discovered.Any(i => i.Flag == ShelfData.ShelfItemFlags.STREET_NOTE));
            // Never marked done, since being there at the landing is the win itself.
            RegisterObjectiveNoteLine("Be at the landing zone when it arrives", false);

            return ObjectiveText.ToString();
        }
    }
}
