/*
 * Runs a two-camp choice over escaping in a hotwired school bus. Initialise picks a driver and the
 * farthest safe house, splits the focal agents into camps with the driver sequenced first, and
 * writes both the intro and a past-tense diary summary. Accepting rolls the driver's average
 * relationship against Rng.Value. Success moves all living agents to the safe house. Failure
 * either sends everyone fleeing on foot, or leaves one non-driver fleeing while the rest ride.
 * Each option also has a follow-up outcome that may set NoMotivation and call AllAngryAtCamp, and
 * AngryAtAccept reads the _success flag that DoIt leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Core;
using BaseEventTemplate = Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.BaseEventTemplate;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class RockAndRoll : ChoiceEvent
    {
        /// <summary>
        /// Written by DoIt and read by AngryAtAccept, which relies on DoIt running first;
        /// ConfigureOptions adds the two outcomes in that order.
        /// </summary>
        private bool _success;

        public override AgentWorldData PivotSurvivor { get { return null; } }
        public MultiCamp Camps { get; set; }
        public AgentWorldData Driver { get; private set; }
        public Location SafeLocation { get; private set; }

        public RockAndRoll(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // The driver score is ideal MODIFY skill times Grit; for example, 0.8 × 0.5 = 0.4
            // loses to 0.5 × 1.0 = 0.5.
            Driver = FocalAgents.OrderByDescending(x => x.Personal.GetIdealSkillScore(OrderTemplate.Flags.MODIFY) * x.Personal.Grit).First();
            // Fixed here so that the intro, the diary and every outcome name the same destination.
            SafeLocation = GetSafeLocation();

            // Ordering by x == Driver descending puts the driver first in the sequence handed to
            // MultiCamp, since true sorts above false.
            Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x == Driver), true, false, new int[] { 1, 2 });

            UpdateIntroText("[RockAndRoll - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps.ToString());

            // The camp 2 leader is quoted as the voice against the plan; DoIt names the same
            // leader.
            var betaAgentToQuote = Camps.Leaders[2];

            ConfigureOptions();

            var intro =
                Driver.Identity.FirstName + " says " + Driver.HeSheIt(appendSpace: false) + " can hotwire an old school bus and take everyone straight to the " + SafeLocation.NameLowerAndAddress + ". " +
                betaAgentToQuote.Identity.FirstName + " thinks it's too risky - someone might get left behind. ";

            UpdateIntroText(intro);

            var diarySummary =
                Driver.Identity.FirstName + " said " + Driver.HeSheIt(appendSpace: false) + " could hotwire an old school bus and take everyone straight to the " + SafeLocation.NameLowerAndAddress + ". " +
                betaAgentToQuote.Identity.FirstName + " thought it was too risky - someone might get left behind. ";

            // The diary gets a past-tense version of the intro text.
            DiaryEntry.AppendText(diarySummary);
        }

        public override void ConfigureOptions()
        {
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            // Prepared here, before DoIt adds footsteps and engine effects to Cinematic.
            PrepareCinematic();

            Options[1].Title = "DO IT";
            Options[1].Description = "Run for the bus and drive away";
            // Option 1 pairs DoIt with AngryAtAccept; option 2 pairs Refuse with AngryAtRefuse.
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(DoIt));
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtAccept));

            Options[2].Title = "LEAVE IT";
            Options[2].Description = "Leave it alone, it's too risky";
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Refuse));
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtRefuse));
        }

        private string DoIt()
        {
            var bestAgent = Camps.Leaders[2];

            DiaryEntry.AppendText(Driver.Identity.FirstName + " ignored " + bestAgent.HimHerIt(appendSpace: false) + " and quietly slipped inside the school bus. ");

            // The milestone is recorded whatever the roll gives.
            DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_ROCK_AND_ROLL, true, 1));

            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FOOTSTEPS_RUNNING);
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.CAR_ENGINE_SCREECH);

            // The average relationship divided by 10 is both the success threshold and the failure
            // band. For example, an average of 6 gives 0.6, and the escape succeeds if Rng.Value <
            // 0.6.
            var averageRelationshipScore = Driver.Controller.Social.GetAverageRelationships(FocalAgents) / 10f;

            _success = Rng.Value < averageRelationshipScore;

            if (_success)
            {
                return EveryoneMadeIt();
            }

            // On failure, lower scores make a total rout likelier: below 0.25 everyone flees,
            // below 0.5 it is a coin toss, and below 0.75 a d6 roll of 1 or 2 means everyone
            // flees. From 0.75 up, only one agent is left behind. For 0.6, a roll of 3 gives
            // SomeoneFlees.
            if (averageRelationshipScore < 0.25f)
            {
                return EveryoneFlees();
            }

            if (averageRelationshipScore < 0.5f)
            {
                return Coin.Toss() ? EveryoneFlees() : SomeoneFlees();
            }

            if (averageRelationshipScore < 0.75f)
            {
                return Dice.RollD6() <= 2 ? EveryoneFlees() : SomeoneFlees();
            }

            return SomeoneFlees();
        }

        private string Refuse()
        {
            // The first member of camp 2 is credited with refusing.
            var bestAgent = Camps.Camps[2].First();

            return bestAgent.Identity.FirstName + " refused. " + bestAgent.HeSheIt(true) + " threw away the key. ";
        }

        private string EveryoneMadeIt()
        {
            // Only living focal agents are moved, though the name choice counts all of them: two
            // or fewer are named, and more become "Everyone".
            FleeByBusToSafeLocation(FocalAgents.Living());

            var names = FocalAgents.Count <= 2 ? FocalAgents.FirstNames(andConjunction: true) : "Everyone";

            var text = Driver.HeSheIt(true) + " started the engine. " + names + " made it to the bus and " + Driver.HeSheIt(appendSpace: false) + " drove quickly to the " + SafeLocation.NameLowerAndAddress + ". ";

            return text;
        }

        private string SomeoneFlees()
        {
            // A random agent other than the driver is left behind; First throws if the driver is
            // the only focal agent.
            var fleeingAgent = FocalAgents.Shuffle().First(x => x != Driver);

            // Everyone else, driver included, rides the bus; the exception below fires only if
            // this list is empty.
            var favouriteToMakeIt = FocalAgents.Where(a => a != fleeingAgent).ToList();

            if (!favouriteToMakeIt.Any()) throw new Exception("Trying to do a partial success for rock and roll, but there are no 'safe' survivors - there should be at least one");

            FleeByBusToSafeLocation(favouriteToMakeIt);

            // The left-behind agent flees alone through SimpleFlee.
            Location.MissionController.SimpleFlee(new List<AgentWorldData> { fleeingAgent });

            return "The plan was partially successful. " + favouriteToMakeIt.FirstNames(andConjunction: true) + " made it to the bus and drove to the " + SafeLocation.NameLowerAndAddress + ", but " + fleeingAgent.Identity.FirstName + " didn't make it. " + fleeingAgent.HeSheIt(true) + " is fleeing on foot to a nearby location. ";
        }

        private string EveryoneFlees()
        {
            // SimpleFlee is called with no agent list here.
            Location.MissionController.SimpleFlee();
            return "The plan was a total failure. Nobody made it to the bus. Everyone is fleeing. ";
        }

        private Location GetSafeLocation()
        {
            // Shuffling first lets the stable descending sort break distance ties at random; the
            // farthest safe house other than the current location wins.
            var safeHouse = Town.TownMap.SafeHouses.Shuffle().ToList()
                .Where(b => b != Location)
                .Select(b => new { b, distance = Location.Spatial.DistanceTo(b.Spatial) })
                .OrderByDescending(a => a.distance)
                .Select(a => a.b)
                .FirstOrDefault();

            if (safeHouse == null)
            {
                throw new Exception("Couldn't find a safe house, which should be impossible. Check event condition check");
            }

            return safeHouse;
        }

        private void FleeByBusToSafeLocation(IEnumerable<AgentWorldData> passengers)
        {
            // Sleepers at the destination are nuked and its VisitState is set to BREACHED before
            // any passenger is moved there.
            Location.Town.Zombies.NukeSleepers(SafeLocation);

            SafeLocation.VisitState = Location.VisitStates.BREACHED;

            foreach (var passenger in passengers)
            {
                passenger.Place.MoveTo(SafeLocation);
            }
        }

        private string AngryAtAccept()
        {
            // A successful escape sets NoMotivation and returns no anger text.
            if (_success)
            {
                NoMotivation = true;
                return string.Empty;
            }
            // On failure, a coin toss decides whether camp 1 draws anger with NoMotivation set;
            // otherwise nothing happens.
            if (Coin.Toss())
            {
                NoMotivation = true;
                return Camps.AllAngryAtCamp(Camps.Camps[1]);
            }
            return string.Empty;
        }

        private string AngryAtRefuse()
        {
            // A coin toss decides whether refusing has no fallout; otherwise NoMotivation is set
            // and camp 2 draws anger.
            if (Coin.Toss()) return string.Empty;
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }
    }
}
