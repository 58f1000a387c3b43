/*
 * Holds the rules for events that give the player numbered options. CanEventRun starts from the
 * base check's agent set and rejects it in some cases: when any of those agents is where a mission
 * runs, and in two cases tied to a single label, TIME_OUT and ROCK_AND_ROLL.
 * ConfigureSimpleOutcomes copies outcomes from SimpleEventOutcomeCreator into the inherited
 * Options map, keyed by option number, through RegisterOutcome. InitialiseEvent picks the concrete
 * InteractiveEvent class from a template's Label, builds it, calls Initialise on it and returns
 * it, so callers always get an event that has already been initialised.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates
{
    public class ChoiceEventTemplate : InteractiveEventTemplate
    {

        public List<Action<ChoiceEvent>> EventInitialisers = new List<Action<ChoiceEvent>>();

        /// <summary>
        /// All column reading, including intro_text, happens in the base constructors; this class
        /// reads no columns of its own.
        /// </summary>
        public ChoiceEventTemplate(DataRow data, Database db)
            : base(data, db)
        {
        }

        /// <summary>
        /// Fails whenever the base check fails, any local agent stands where a mission is active, or
        /// the time out or the bus has nowhere to take the group; on success the focal agents are
        /// the same set the base check returned.
        /// </summary>
        public override bool CanEventRun(Sector town, out HashSet<AgentWorldData> focalAgents, float chanceModifier = 1)
        {
            HashSet<AgentWorldData> localAgents;
            // Every rejecting branch below sets focalAgents to null, because C# requires an out
            // parameter to be assigned on each return path.
            if (!base.CanEventRun(town, out localAgents, chanceModifier))
            {
                focalAgents = null;
                return false;
            }

            // not if there's a mission going on

            if (localAgents.Any(f => f.Place.CurrentLocation.MissionController.IsMissionHere))
            {
                focalAgents = null;
                return false;
            }

            // not if the time out's camps or the bus have nowhere to go

            var here = localAgents.First().Place.CurrentLocation;
            // The location used here is the first agent's. For TIME_OUT at least one place must
            // come back from TimeOut.GetTimeOutLocations for it. For ROCK_AND_ROLL the town must
            // have a safe house other than it, so a town whose only safe house is this location
            // blocks the event. Templates with other labels skip both tests.
            if ((Label == Labels.TIME_OUT && !TimeOut.GetTimeOutLocations(here).Any())
                || (Label == Labels.ROCK_AND_ROLL && !town.TownMap.SafeHouses.Any(b => b != here)))
            {
                focalAgents = null;
                return false;
            }

            focalAgents = localAgents;
            return true;
        }

        /// <summary>
        /// GetOutcomes yields key and value pairs, where the key is the option number and the value
        /// holds that option's outcomes. Each outcome is appended one at a time, so outcomes for
        /// the same option merge into one list. A second call appends every outcome again, because
        /// nothing clears Options first.
        /// </summary>
        public override void ConfigureSimpleOutcomes()
        {
            foreach (var pair in SimpleEventOutcomeCreator.GetOutcomes(this))
            {
                foreach (var outcome in pair.Value)
                {
                    RegisterOutcome(pair.Key, outcome);
                }
            }
        }

        /// <summary>
        /// The list for an option is created the first time that option is seen, then each outcome
        /// is appended. Order is kept and duplicates are not filtered. For example, two calls for
        /// option 2 on an empty map leave Options[2] holding both outcomes in call order, and
        /// Options holds no other key.
        /// </summary>
        public void RegisterOutcome(int option, SimpleOutcome o)
        {
            if (!Options.ContainsKey(option))
                Options.Add(option, new List<SimpleOutcome>());

            Options[option].Add(o);
        }

        /// <summary>
        /// A null template falls back to this one. When a template is passed in, its Label, not
        /// this template's, chooses the class, and that same template is handed to the event's
        /// constructor.
        /// </summary>
        public override InteractiveEvent InitialiseEvent(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
        {
            if (template == null)
                template = this;
            InteractiveEvent iEvent;
            switch (template.Label)
            {
                case Labels.PIPER:
                    iEvent = new Piper(template, location, focalAgents);
                break;
                // LUCKY_DIP is the one label here that is built as a plain NotifyEvent rather than
                // a class of its own.
                case Labels.LUCKY_DIP:
                    iEvent = new NotifyEvent(template, location, focalAgents);
                break;
                case Labels.BATHROOM:
                    iEvent = new Bathroom(template, location, focalAgents);
                break;
                case Labels.PAINKILLER:
                    iEvent = new Painkiller(template, location, focalAgents);
                break;
                case Labels.BLUEPRINTS:
                    iEvent = new Blueprints(template, location, focalAgents);
                break;
                case Labels.CARAVAN:
                    iEvent = new Caravan(template, location, focalAgents);
                break;
                case Labels.GIRL_SCOUT:
                    iEvent = new GirlScout(template, location, focalAgents);
                break;
                case Labels.THE_FAMILY:
                    iEvent = new TheFamily(template, location, focalAgents);
                break;
                case Labels.LYNCH_MOB:
                    iEvent = new TheMob(template, location, focalAgents);
                break;
                case Labels.HUNTER:
                    iEvent = new TheHunter(template, location, focalAgents);
                break;
                case Labels.MOBY_DICK:
                    iEvent = new MobyDick(template, location, focalAgents);
                    break;
                case Labels.OUTPOST:
                    iEvent = new OutPost(template, location, focalAgents);
                break;
                case Labels.POISONED:
                    iEvent = new Poisoned(template, location, focalAgents);
                break;
                case Labels.SCAVENGERS_CHOICE:
                    iEvent = new ScavengersChoice(template, location, focalAgents);
                break;
                case Labels.TIME_OUT:
                    iEvent = new TimeOut(template, location, focalAgents);
                break;
                case Labels.THE_FORGOTTEN:
                    iEvent = new TheForgotten(template, location, focalAgents);
                break;
                case Labels.CRYPTIC_BROADCAST:
                    iEvent = new CrypticBroadcast(template, location, focalAgents);
                break;
                case Labels.BOMBARD:
                    iEvent = new Bombard(template, location, focalAgents);
                break;
                case Labels.SABOTEUR:
                    iEvent = new Saboteur(template, location, focalAgents);
                break;
                case Labels.ESPIONAGE:
                    iEvent = new Espionage(template, location, focalAgents);
                break;
                case Labels.TRADER:
                    iEvent = new Trader(template, location, focalAgents);
                break;
                case Labels.INFECTED:
                    iEvent = new Infected(template, location, focalAgents);
                break;
                case Labels.HIDDEN_KNOWLEDGE:
                    iEvent = new HiddenKnowledge(template, location, focalAgents);
                break;
                case Labels.MYSTERY_CARGO:
                    iEvent = new MysteryCargo(template, location, focalAgents);
                break;
                case Labels.INCREDIBLE_MACHINE:
                    iEvent = new IncredibleMachine(template, location, focalAgents);
                break;
                case Labels.GOOD_SAMARITAN:
                    iEvent = new Samaritan(template, location, focalAgents);
                break;
                case Labels.FIRE_STARTER:
                    iEvent = new Firestarter(template, location, focalAgents);
                break;
                case Labels.THE_ALCHEMIST:
                    iEvent = new Alchemist(template, location, focalAgents);
                break;
                case Labels.VACCINE:
                    iEvent = new Vaccine(template, location, focalAgents);
                break;
                case Labels.ROCK_AND_ROLL:
                    iEvent = new RockAndRoll(template, location, focalAgents);
                break;
                case Labels.WEAPON_VAULT:
                    iEvent = new Vault(template, location, focalAgents);
                break;
                case Labels.THE_FOG:
                    iEvent = new TheFog(template, location, focalAgents);
                break;
                case Labels.SLAUGHTERHOUSE:
                    iEvent = new SlaughterHouse(template, location, focalAgents);
                break;
                case Labels.HANGOVER:
                    iEvent = new Hangover(template, location, focalAgents);
                break;
                case Labels.COLD_STORAGE:
                    iEvent = new ColdStorage(template, location, focalAgents);
                break;
                case Labels.PRISONER:
                    iEvent = new Prisoner(template, location, focalAgents);
                break;
                case Labels.EXPERIMENT:
                    iEvent = new Experiment(template, location, focalAgents);
                    break;
                case Labels.NEW_ARRIVAL:
                    iEvent = new NewArrival(template, location, focalAgents);
                    break;
                default:
                    // A label with no case here throws. A new choice event therefore needs its own
                    // case before any template carrying that label can produce an event.
                    throw new ArgumentOutOfRangeException("Couldn't create interactive event for " + template.Label + " - are you sure this is an interactive event?");
            }

            // Initialise is called once, after the switch has built the event and before it
            // reaches the caller. This matches what NotifyEventTemplate does with its own events.
            iEvent.Initialise();
            return iEvent;
        }
    }
}
