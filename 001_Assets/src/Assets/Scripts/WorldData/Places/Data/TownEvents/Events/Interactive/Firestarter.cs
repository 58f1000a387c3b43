/*
 * Runs an event where the group's best trapper proposes burning fuel to clear zombies, with camp 1
 * for the plan and camp 2 against it. Option 1 runs DoIt and then AngryAtAttempt, in that order.
 * DoIt rolls against the trapper's trapping skill and either clears zombies or burns buildings
 * down. It records a successful roll in _success, which AngryAtAttempt reads to decide whether
 * anyone gets angry. Option 2 aborts the plan and makes everyone angry at the camp that refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Unity;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class Firestarter : ChoiceEvent
    {
        /// <summary>
        /// Set only by DoIt, so it is still false when AngryAtAttempt runs after a failed roll.
        /// </summary>
        private bool _success;
        
        public override AgentWorldData PivotSurvivor => null;

        public MultiCamp Camps { get; set; }

        public Firestarter(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
        }

        private List<Location> _wideArea;
        /// <summary>
        /// Worked out once and cached, so NukeWideAndFar and BurnNeighbouringLocations act on the
        /// same buildings. It is the nearest buildings to this location, with a count drawn from
        /// Rng.Range(2, 5). Shuffling before the sort makes ties in distance break randomly.
        /// </summary>
        public List<Location> WideArea
        {
            get
            {
                if (_wideArea == null)
                {
                    _wideArea = Location.Town.TownMap.Buildings
                            .Shuffle()
                            .ToList()
                            .Select(building => new { building, distance = building.Spatial.DistanceTo(Location.Spatial) })
                            .OrderBy(a => a.distance)
                            .Select(a => a.building).Take(Rng.Range(2, 5))
                        .ToList();
                }
                return _wideArea;
            }
        }

        public AgentWorldData BestTrapper { get; private set; }

        public override void Initialise()
        {
            // The highest trapping score wins; ties go to the earliest focal agent.
            BestTrapper = FocalAgents.OrderByDescending(x => x.Personal.GetActualSkillScore(OrderTemplate.Flags.TRAPPING)).First();

           // The best trapper is passed to MultiCamp first. The intro and diary text treat camp 1
           // as the side for the plan.
           Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x == BestTrapper), true, false, 1, 2);
            UpdateIntroText("[Firestarter - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);
            ConfigureOptions();

            var anti = Camps.Leaders[2];

            var sb = new StringBuilder();

            sb.Append(BestTrapper.Identity.FirstName + " has a plan. "+ BestTrapper.HeSheIt(true) + " wants to burn some of the fuel at the gas station to try and clear away zombies. ");
            sb.Append(anti.Identity.FirstName + " says the plan is too risky. ");

            UpdateIntroText(sb.ToString());

            var db = new StringBuilder();

            db.Append(BestTrapper.Identity.FirstName + " wanted to use some of the fuel at the gas station to try and incinerate nearby zombies. ");
            db.Append(anti.Identity.FirstName + " thought it was too risky. ");

            DiaryEntry.AppendText(db.ToString());
        }

        public override void ConfigureOptions()
        {
            PrepareCinematic();

            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });

            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            Options[1].Title = "DO IT";
            Options[1].Description = "Start a fire";
            // Outcomes run in list order, so AngryAtAttempt sees the _success value that DoIt has
            // just set.
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(DoIt));
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtAttempt));

            Options[2].Title = "LEAVE IT";
            Options[2].Description = "Don't risk it";
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(LeaveIt));
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtRefuse));
        }

        private string DoIt()
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.BONFIRE);

            // Success means a uniform roll lands below the skill score, so a higher score gives
            // both a better chance of success and a better outcome band.
            var trapScore = BestTrapper.Personal.GetActualSkillScore(OrderTemplate.Flags.TRAPPING);
            var success = Rng.Value < trapScore;

            if (success)
                _success = true;

            // The score falls into one of four bands. Below 0.25, success clears this location and
            // failure burns the neighbouring buildings. From 0.25 to 0.5, success clears here and
            // failure burns either the neighbours or this location on a coin toss. From 0.5 to
            // 0.75, success clears here and failure burns this location. At 0.75 or above, even
            // failure clears here and success also clears the wide area. For example, a score of
            // 0.6 with a roll of 0.7 burns this location.
            if (trapScore < 0.25f)
            {
                if (success)
                    return NukeThisLocation();

                return BurnNeighbouringLocations();
            }
            if (trapScore < 0.5f)
            {
                if (success)
                    return NukeThisLocation();
                if (!Coin.Toss())
                    return BurnNeighbouringLocations();

                return BurnThisLocation();
            }
            if (trapScore < 0.75f)
            {
                if (!success)
                    return BurnThisLocation();
                return NukeThisLocation();
            }

            if (!success)
                return NukeThisLocation();

            return NukeWideAndFar();
        }

        private string NukeThisLocation()
        {
            // Walkers at this location are cleared through the town's zombie manager.
            Town.Zombies.NukeWalkers(Location,true);

            return BestTrapper.Identity.FirstName + "'s trap worked. All zombies outside the location were wiped out. ";
        }

        private string NukeWideAndFar()
        {
            // The wider clear-out builds on the local one, so its text replaces the local message.
            NukeThisLocation();

            foreach (var loc in WideArea)
            {
                Town.Zombies.NukeWalkers(loc, true);
            }

            return BestTrapper.Identity.FirstName + "'s trap worked surprisingly well. Not only did it wipe out zombies around the location, the fire spread to other nearby locations. ";
        }

        private string BurnThisLocation()
        {
            // Zombies are still cleared before the location is marked destroyed and everyone here
            // flees.
            NukeThisLocation();
            Location.Accessibility = Location.Accessibilities.DESTROYED;
            Location.MissionController.SimpleFlee();
            var sb = new StringBuilder( BestTrapper.Identity.FirstName + "'s trap was a disaster. The whole place caught fire. "); 
            // When there are exactly two focal agents they are named; any other count gets the
            // generic wording.
            if (FocalAgents.Count == 2)
            {
                sb.Append(FocalAgents.FirstNames() + " are fleeing. ");
            }
            else
            {
                sb.Append("Everyone here is fleeing. ");
            }

            return sb.ToString();
        }

        private string BurnNeighbouringLocations()
        {
            // Zombies are cleared here and across WideArea before those buildings are destroyed.
            NukeWideAndFar();

            // Each wider-area building is destroyed and everyone in it is sent away.
            foreach (var loc in WideArea)
            {
                loc.Accessibility = Location.Accessibilities.DESTROYED;
                loc.MissionController.SimpleFlee();
            }

            var sb = new StringBuilder(BestTrapper.Identity.FirstName + "'s trap was a total disaster. Not only did it burn the place down, but the fire has spread throughout the town. ");
            if (FocalAgents.Count == 2)
            {
                sb.Append(FocalAgents.FirstNames() + " are fleeing. ");
            }
            else
            {
                sb.Append("Everyone here is fleeing to a safe location. ");
            }

            return sb.ToString();
        }

        private string LeaveIt()
        {
            return "The plan was aborted. ";
        }

        private string AngryAtAttempt()
        {
            // No anger after a successful roll; otherwise everyone is angry at camp 1 for pushing
            // the plan.
            return _success ? string.Empty : Camps.AllAngryAtCamp(Camps.Camps[1]);
        }

        private string AngryAtRefuse()
        {
            // Refusing always makes everyone angry at camp 2.
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }
    }
}
