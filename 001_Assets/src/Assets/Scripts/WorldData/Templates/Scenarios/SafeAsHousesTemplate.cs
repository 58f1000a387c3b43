/*
 * Sets up and judges a tutorial-difficulty scenario in which the survivors must fortify one
 * building, find a flare gun and gather at that building. InitialiseGlobals runs at game start and
 * registers the target, exit and flare buildings as core global flags, and it pins them on the
 * town map. The condition, shelf-item, objective, epilogue and debug methods all read those flags
 * back, so InitialiseGlobals must run before any of them. ConfigureCustomConditions registers
 * three win checks, plus a three-day lose check in the tech demo build. ActOnDiscovery clears the
 * flare pins once the flare is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;
using DG.Tweening;
using Dalrolin.Data;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using UnityEngine;

namespace Assets.Scripts.WorldData.Templates.Scenarios
{
    public class SafeAsHousesTemplate : ScenarioTemplate
    {
        /// <summary>
        /// Reads TARGET_LOCATIONS, the flag InitialiseGlobals registers; every other
        /// lookup in this class uses the same plural flag.
        /// </summary>
        public Location LocationToSecure => DomainGameEntity.CurrentModel.GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS).Association;
        
        public SafeAsHousesTemplate(StartProfile startProfile, System.Data.DataRow r, Database db) : base(startProfile, r, db)
        {
            // Difficulty is fixed to TUTORIAL here, whatever the data row holds.
            Difficulty = ScenarioDifficulties.TUTORIAL;
        }
        
        /// <summary>
        ///  Initialised on start of game
        /// </summary>
        public override void InitialiseGlobals()
        {
            var domain = Domain;
            var map = domain.ActiveSector.TownMap;
            // Takes the first building on the road that has the most buildings. For example, roads
            // holding 3, 7 and 5 buildings give the first building of the 7. OrderByDescending is
            // stable, so a tie goes to the road enumerated first. First throws if there are no
            // roads or if the winning road's list is empty.
            var targetLocation = map.Roads.RoadToBuildings.OrderByDescending(x => x.Value.Count).First().Value.First();
            
            var targetLocationGlobal = new GlobalFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS, false, new List<Location> {targetLocation});
            // The BuildingToRoad lookup is only used for this log line.
            Debugging.Log($"Registered {targetLocation.NameAndCoord} on {map.Roads.BuildingToRoad[targetLocation].Name}");
            domain.GlobalFlags.RegisterCoreFlag(targetLocationGlobal);

            // The exit is the same building as the target, so the place to secure and the place to
            // escape from are one building.
            var escapeLocation = new GlobalFlag<Location>(GlobalData.CoreFlags.EXIT_LOCATION, false, new List<Location> { targetLocation });
            domain.GlobalFlags.RegisterCoreFlag(escapeLocation);

            // Picks a random building with flag NONE and no agents present. First throws if no
            // building qualifies.
            var flareRandomLocation = domain.ActiveSector.TownMap.Buildings.Shuffle().ToList().Where(b => b.Flag == Places.LocationTemplate.Flags.NONE && !b.Agents.AgentsHere.Any()).First();
            var flareLocationGlobal = new GlobalFlag<Location>(GlobalData.CoreFlags.FLARE_LOCATION, false, new List<Location> { flareRandomLocation });
            domain.GlobalFlags.RegisterCoreFlag(flareLocationGlobal);
            
            var shelf = domain.Player.Shelf;
            var sector = domain.ActiveSector;

            // Routes every pin below through the sector's map notes, so all pins share one
            // registry.
            void AddLocationPin(PointOfInterest pointOfInterest)
            {
                sector.TownMap.MapNotes.RegisterMapNote(pointOfInterest);
            }
            
            // A second, independent shuffle of the same filtered buildings. It is ordered
            // descending on "is the flare building", and true sorts after false, so a true key
            // comes first. When the flare building still passes the filter, it is always the first
            // of the three pins and the rest are decoys.
            var possibleLocations = sector.TownMap.Buildings
                .Shuffle()
                .ToList()
                .Where(b => b.Flag == Places.LocationTemplate.Flags.NONE && !b.Agents.AgentsHere.Any())
                .OrderByDescending(b => b == flareLocationGlobal.Association);

            // If fewer than three buildings qualify, fewer pins are made, with no error.
            foreach (var possibleLocation in possibleLocations.Take(3))
            {
                // ActOnDiscovery removes pins whose text contains "flare gun" in any case, so
                // rewording this text would stop those pins from being cleared.
                var pointOfInterest = new PointOfInterest(
                    possibleLocation,
                    "Possible flare gun location",
                    WorldNote.Symbols.QUESTION_MARK,
                    TimeManager.GameWorldTime,
                    true
                );
                
                AddLocationPin(pointOfInterest);
            }
            
            // Reads the target back through the shelf town's parent Domain rather than using
            // targetLocation. This resolves to the flag registered a few lines above, and it needs
            // the parent to cast to Domain.
            var targetLocationPin = new PointOfInterest(
                (shelf.Town.Hierarchy.Parent as Domain).GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS).Association,
                "Fortify location",
                WorldNote.Symbols.CIRCLE,
                TimeManager.GameWorldTime,
                false
            );
            
            AddLocationPin(targetLocationPin);
        }


        public override void ConfigureCustomConditions(Domain domain)
        {
            // Have we fortified the target location?
            var locFlag = domain.GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS);
            
            // Compares the enums as ints, so any status whose value is at or above FORTIFIED
            // counts as secured.
            bool LocationIsFullySecured(GlobalFlag<Location> flag) =>
                 (int)flag.Association.Summary.GetSecurityLevel() >= (int)Entrance.Statuses.FORTIFIED;
                 
            // The flag object itself is passed to the condition, so the predicate reads the
            // target's security level each time the condition is checked.
            var win_1 = new GlobalConditionTemplate<GlobalFlag<Location>>(locFlag, LocationIsFullySecured, ConditionTemplate.Flags.TARGET_LOCATION_IS_FORTIFIED.ToString());
            RegisterCondition(EndingEventTemplate.EndingTypes.WIN, win_1, true);

            // Did we find a flare
            var win_2 = new CustomLogicCondition("Has flare", (sector, focalAgents) => 
                sector.Players.ActivePlayer.Shelf.DiscoveredShelfItems.Any(x => x.Flag == ShelfData.ShelfItemFlags.FLARE)
            );
            
            RegisterCondition(EndingEventTemplate.EndingTypes.WIN, win_2, true);
            
            // Are all agents at the target location
            var win_3 = new CustomLogicCondition("All living at target loc", 
                (sector, focalAgents) => sector.Agents.AgentsHere.Living().All(a => a.Place.CurrentLocation == locFlag.Association)
            );
            
            RegisterCondition(EndingEventTemplate.EndingTypes.WIN, win_3, true);
            
            
            // Time is up
            if (Game.Build != Game.Builds.TechDemo) return;
            
            // The lambda captures domain and reads ActiveSector's start time when it is evaluated,
            // then tests whether three in-game days have passed since then.
            var condition = new CustomLogicCondition("Tech demo deadline passed", (sector, datas) =>
                TimeManager.GameWorldTime.HasDurationPassed(domain.ActiveSector.Time.StartTime, TimeSpan.FromDays(3))
            );
            
            RegisterCondition(EndingEventTemplate.EndingTypes.LOSE, condition, true);
        }

        /// <summary>
        /// Generate shelf item objects for this scenario using the pre-defined shelf item flags and types
        /// </summary>
        /// <param name="shelf"></param>
        public override void GenerateShelfItems(ShelfData shelf)
        {
            // Each key in ShelfItems must have a case below. An unrecognised flag throws
            // ArgumentOutOfRangeException, so new flags in the scenario data need a matching
            // branch.
            foreach (var kvp in this.ShelfItems)
            {
                var flag = kvp.Key;
                switch (flag)
                {
                    case ShelfData.ShelfItemFlags.SAFE_AS_HOUSES_NOTE:
                        var journalNote = this.GenerateSafeAsHousesNote(shelf);
                        shelf.RegisterShelfItem(journalNote);
                        break;
                    case ShelfData.ShelfItemFlags.FORTIFY_LOCATIONS:
                        var fortifyNote = this.GenerateFortifyNote(shelf);
                        shelf.RegisterShelfItem(fortifyNote);
                        // Only the fortify note is discovered at once; the other note and the
                        // flare stay undiscovered until found in the world.
                        shelf.Discover(fortifyNote);
                        break;
                    case ShelfData.ShelfItemFlags.FLARE:
                        var flare = GenerateFlare(shelf);
                        shelf.RegisterShelfItem(flare);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Create epilogue object
        /// </summary>
        /// <param name="town"></param>
        /// <param name="ending"></param>
        /// <returns></returns>
        public override EpilogueData GenerateEpilogue(Sector town, EndingEventTemplate.EndingTypes ending)
        {
            var stats = new EpilogueData(town, this, ending);
            // Stats are generated before the text is set on the same EpilogueData.
            stats.GenerateStats();
            
            var endText = ending == EndingEventTemplate.EndingTypes.WIN ? GetWinText(town) : GetLoseText(town);

            stats.SetText(endText);
            
            if (ending == EndingEventTemplate.EndingTypes.WIN)
            {
                // The flare-firing cinematic effect is added only on a win, matching the win
                // text's opening line.
                stats.Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FLARE_FIRE);
            }
            
            return stats;
        }

        public override StringBuilder GetWinText(Sector town)
        {
            var sb = new StringBuilder();

            // In the tech demo build this returns a fixed closing message and ignores the
            // survivors.
            if (Game.Build == Game.Builds.TechDemo)
            {
                sb.AppendLine("Tech demo complete");
                sb.AppendLine("Thank you for testing Zafehouse Diaries 2");
                sb.AppendLine("Please send feedback to forums.studio.example");
                sb.AppendLine("Or contact support@studio.example");
                
                return sb;
            }
            
            // Only living agents feed the name and pronoun helpers, so dead agents are left out of
            // the rescue story.
            var alive = town.Agents.AgentsHere.Living().ToList();
            
            sb.AppendLine($"{alive.FirstNames()} fired a flare high into the sky. ");
            sb.AppendLine($"{alive.HeSheItThey()} waited for hours as zombies gathered at all sides. ");
            sb.AppendLine($"If it weren't for the barricades, {alive.HeSheItThey(false)} would never have lasted. ");
            sb.AppendLine($"An armoured rescue truck backed up close to the windows and {alive.NamePairEveryone()} rushed inside the back door. ");
            sb.AppendLine($"{town.TownMap.TownName} was now just a memory. ");
            
            return sb;
        }
        
        public override StringBuilder GetLoseText(Sector town)
        {
            var sb = new StringBuilder();

            if (Game.Build == Game.Builds.TechDemo)
            {
                sb.AppendLine("Tech demo complete");
                sb.AppendLine("Thank you for testing Zafehouse Diaries 2");
                sb.AppendLine("Please send feedback to forums.studio.example");
                sb.AppendLine("Or contact support@studio.example");
                
                return sb;
            }
            
            // Living and dead agents are both named, since this text covers everyone who failed to
            // escape.
            var everyone = town.Agents.LivingAndDead.ToList();
            
            sb.AppendLine($"{everyone.FirstNames()} never made it out of {town.TownMap.TownName}. ");
            
            // Recomputes the same int-based "at or above FORTIFIED" test as the first win
            // condition, reaching the target through the shelf town's parent Domain.
            var locationFortified = (int) (town.Players.ActivePlayer.Shelf.Town.Hierarchy.Parent as Domain).GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS).Association.Summary.GetSecurityLevel() >= (int) Entrance.Statuses.FORTIFIED;
            var foundFlare = town.Players.ActivePlayer.Shelf.DiscoveredShelfItems.Any(s => s.Flag == ShelfData.ShelfItemFlags.FLARE);
            
            // The four branches cover each combination of fortified and found-flare. For example,
            // fortified with no flare reaches the third branch.
            if (!locationFortified && !foundFlare)
            {
                sb.AppendLine($"{everyone.HeSheItThey()} didn't find the flare or fortify a rescue location. ");
                sb.AppendLine($"{everyone.HeSheItThey()} had no hope of signalling for help. ");
            }
            else if (!locationFortified & foundFlare)
            {
                sb.AppendLine($"{everyone.HeSheItThey()} found the flare, but died before they could get to a fortified rescue location. ");
                sb.AppendLine("Even if they fired the flare, they would not have lasted until help arrived. ");
            }
            else if (locationFortified && !foundFlare)
            {
                sb.AppendLine($"{everyone.HeSheItThey()} fortified the rescue location, but couldn't find the flare. ");
                sb.AppendLine("The rescue team had no hope of finding them. ");
            }
            else
            {
                sb.AppendLine($"{everyone.HeSheItThey()} fortified the rescue location and found the flare, but died before they could fire it. ");
                sb.AppendLine("The rescue team had no hope of finding them. ");
            }
            
            return sb;
        }

        private ShelfNote GenerateSafeAsHousesNote(ShelfData shelf)
        {
            // The note is placed in the building with the most agents present when shelf items are
            // generated. Ties go to the earliest building in AllBuildings, and First throws if the
            // town has no buildings.
            var location = shelf.Town.TownMap.AllBuildings.OrderByDescending(x => x.Agents.AgentsHere.Count).First();
            
            var effectText = new StringBuilder();
            effectText.AppendLine(
                "We're patrolling on the outskirts of town picking up survivors. " +
                "If you can find a flare, fire it high in the sky and we'll come and get you. " +
                "It'll attract zombies from all of the town, so make sure you've fortified the location. "
            );

            // DiaryString resolves the target building when it is invoked, not when the note is
            // made. discoverers.First() throws if the list of discoverers is empty.
            var shelfItem = new ShelfNote(ShelfData.ShelfItemFlags.SAFE_AS_HOUSES_NOTE, location, effectText.ToString())
            {
                DiaryString = (loc, discoverers) =>
                    $"{discoverers.FirstNames()} discovered a note. There might be a way out of here. " +
                    $"{discoverers.First().HeSheIt()} thinks the best place to fortify is the {(shelf.Town.Hierarchy.Parent as Domain).GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS).Association.NameLowerAndAddress}. ",
            };
            
            return shelfItem;
        }

        private ShelfNote GenerateFortifyNote(ShelfData shelf)
        {
            var globalFLag = (shelf.Town.Hierarchy.Parent as Domain).GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS);
            var targetLocation = globalFLag.Association;
            // Uses the same placement rule as the other note, so both notes start in the same
            // most-populated building.
            var discoveryLocation = shelf.Town.TownMap.AllBuildings.OrderByDescending(x => x.Agents.AgentsHere.Count).First();
            
            var effectText = new StringBuilder();
            
            effectText.AppendLine(
                $"Fortify the {targetLocation.NameLowerAndAddress}. "
            );

            var shelfItem = new ShelfNote(ShelfData.ShelfItemFlags.FORTIFY_LOCATIONS, discoveryLocation, effectText.ToString())
            {
                TextUpdater = () =>
                    $"Fortify the {targetLocation.NameLowerAndAddress}. " + 
                    $"Progress: {targetLocation.Summary.GetFortificationPercent():P0}"
            };
            
            return shelfItem;
        }
        
        private ShelfObject GenerateFlare(ShelfData shelf)
        {
            // Expects FLARE_LOCATION to be readable through Flags. The flag is registered in
            // InitialiseGlobals, so shelf generation has to follow it.
            var startLoc = Flags.GetFlag<Location>(GlobalData.CoreFlags.FLARE_LOCATION).Association;
            Debugging.Log("Starting location for flare gun: " + startLoc.NameAndCoord);
             
            var effectText = new StringBuilder();
            effectText.AppendLine("Flare gun");

            // The flare's state flag starts false.
            var shelfItem = new ShelfObject(ShelfData.ShelfItemFlags.FLARE, startLoc, effectText.ToString())
            {
                State = new SimpleFlag("Flare")
                {
                    Boolean = false
                },
                DiaryString = (loc, discoverers) => 
                    $"{discoverers.FirstNames()} discovered a flare gun. " +
                    $"This can be used to call for rescue once the target building has been fortified. "
            };
            
            return shelfItem;
        }

        public override void DebugForce()
        {
            var shelf = DomainGameEntity.CurrentModel.Player.Shelf;
            // First throws unless a FLARE item was registered, which needs GenerateShelfItems to
            // have run with FLARE among ShelfItems.
            var item = shelf.AllShelfItems.First(i => i.Flag == ShelfData.ShelfItemFlags.FLARE);
            shelf.Discover(item);

            (shelf.Town.Hierarchy.Parent as Domain).GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS).Association.EntranceInfo.SetAllToSecurityLevel(Entrance.Statuses.FORTIFIED);
        }

        public override string ObjectiveNoteText()
        {
            var shelf = DomainGameEntity.CurrentModel.Player.Shelf;
            var globalFlag = (shelf.Town.Hierarchy.Parent as Domain).GlobalFlags.GetFlag<Location>(GlobalData.CoreFlags.TARGET_LOCATIONS);
            var targetLocations = globalFlag.Associations;

            // A fresh builder on each call keeps objective lines from piling up across refreshes.
            ObjectiveText = new StringBuilder();

            if (Game.Build == Game.Builds.TechDemo)
            {
                RegisterObjectiveNoteLine("Tech demo ends on day 3", false);
            }

            // Ticks only when every associated target's security level equals FORTIFIED exactly,
            // checked across all Associations.
            RegisterObjectiveNoteLine("Fortify the rescue location", targetLocations.All(x => x.Summary.GetSecurityLevel() == Entrance.Statuses.FORTIFIED));
            RegisterObjectiveNoteLine("Find a flare gun", shelf.DiscoveredShelfItems.Any(i => i.Flag == ShelfData.ShelfItemFlags.FLARE));
            // Like the win check, this is true when no agent is living. Membership is tested
            // against the whole list of target locations.
            RegisterObjectiveNoteLine("All survivors at rescue location", shelf.Town.Agents.AgentsHere.Living().All(sLoc => targetLocations.Contains(sLoc.Place.CurrentLocation)));
            // Always registered as not done, because nothing in this class tracks calling for
            // help.
            RegisterObjectiveNoteLine("Call for help from rescue location", false);

            return this.ObjectiveText.ToString();
        }
        
        public override void ActOnDiscovery(Sector town, ShelfItem discovered)
        {
            // Remove position notes of flare, removes multiple notes in edge case of other notes not being discovered and then more added
            var flag = discovered.Flag;
            switch (flag)
            {
                case ShelfData.ShelfItemFlags.FLARE:
                    // The notes are copied to a list first, so that removing notes inside the loop
                    // does not modify the collection being enumerated.
                    foreach (var note in town.TownMap.MapNotes.GetMapNotes<PointOfInterest>().ToList())
                    {
                        // Lower-casing the text before the match catches the "Possible flare gun
                        // location" pins made in InitialiseGlobals. The fortify pin does not
                        // contain the phrase and is kept.
                        if (note.Text.ToLower().Contains("flare gun")) town.TownMap.MapNotes.RemoveMapNote(note);
                    }
                    break;
            }
        }
    }
}
