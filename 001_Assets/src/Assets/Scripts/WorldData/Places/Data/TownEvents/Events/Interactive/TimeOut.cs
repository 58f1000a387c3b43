using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    /// <summary>
    /// Dilemma where the focal agents split into two camps: option 1 scatters them to other
    /// breached buildings, option 2 keeps them together at the risk of injuries or noise.
    /// </summary>
    public class TimeOut : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor => null;

        public MultiCamp Camps { get; set; }

        public TimeOut(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            
        }

        private List<InjuryTemplate> _timeoutInjuries;

        public AgentTemplateManager Templates => Location.Town.Scenario.Data.AgentTemplateManager;


        public override void Initialise()
        {
            // Only concussion and laceration templates are kept, so DoInjuries draws from these
            // two kinds.
            _timeoutInjuries = Templates.GetInjuries().Where(inj =>
                inj.Flag == InjuryTemplate.Flags.CONCUSSION || inj.Flag == InjuryTemplate.Flags.LACERATIONS).ToList();
            // Camp keys 1 and 2 are what the leader lookups and the option supporters below index
            // by.
            Camps = new MultiCamp(FocalAgents, true, false, 1, 2);

            // This placeholder intro is replaced by the narrative intro further down.
            UpdateIntroText($"[TimeOut - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps}");
            ConfigureOptions();

            var leaderA = Camps.Leaders[1];
            var leaderB = Camps.Leaders[2];

            var intro = new StringBuilder();
            intro.AppendLine($"{leaderA.Identity.FirstName} says the fighting is getting out of hand. ");
            intro.AppendLine($"{leaderA.HeSheIt(true)} thinks everyone needs a break from each other. There are enough safe houses for everyone in town. ");
            intro.AppendLine($"{leaderB.Identity.FirstName} wants everyone to stay together. ");
            UpdateIntroText(intro.ToString());

            var diary = new StringBuilder();
            diary.AppendLine($"{leaderA.Identity.FirstName} said the fighting was getting out of hand at the {Location.Name.ToLower()}. ");
            diary.AppendLine($"{leaderA.HeSheIt(true)} wanted everyone to take some time apart, but {leaderB.Identity.FirstName} thought it best for everyone to stick together. ");
            DiaryEntry.AppendText(diary.ToString());
        }

        public override void ConfigureOptions()
        {
            // Options are only added when their key is missing, but titles are reassigned and
            // outcomes appended on every call, so each further call adds another copy of Split and
            // Stay.
            PrepareCinematic();

            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            Options[1].Title = "SCATTER";
            Options[1].Description = "Everyone splits up";
            Options[1].ComplexOutcomes.Add(Split);
            Options[2].Title = "REFUSE";
            Options[2].Description = "Tough it out";
            Options[2].ComplexOutcomes.Add(Stay);
        }

        private string Split()
        {
            NoMotivation = true;
            foreach (var agent in FocalAgents)
            {
                foreach (var other in FocalAgents)
                {
                    // Every ordered pair is reset to neutral, so each relationship is set from
                    // both sides.
                    if (agent != other) FocalAgents.First().Controller.Social.SetRelationship(agent, other, SocialData.RelationshipStates.NEUTRAL);
                }
            }
            // One random living agent is dropped from the flee list and stays at this location, so
            // with a single living agent nobody leaves.
            var list = Location.Agents.AgentsHere.Living().ToList();
            list.Remove(NumericUtilities.Random(list));
            // Destinations come from GetTimeOutLocations.
            var flee = Location.MissionController.SimpleFlee(list, 0f, SocialData.RelationshipStates.ENEMIES, () => GetTimeOutLocations(Location));
            return "The group decided it was safer to split. " + flee.GetFleeDescription();
        }

        public static List<Location> GetTimeOutLocations(Location location)
        {
            // Only accessible, already breached buildings other than the current one qualify, in
            // the order Flee prioritises them.
            return Flee.GetPrioritisedLocations(location, location.Town.TownMap.AllBuildings)
                .Where(loc => loc.Accessibility == Location.Accessibilities.ACCESSIBLE
                                     && loc != location && loc.VisitState == Location.VisitStates.BREACHED).ToList();
        }

        private string Stay()
        {
            NoMotivation = true;
            var controller = FocalAgents.First().Controller;
            // The difficulty modifier is the injury probability, so a modifier of 0.3 sends about
            // 30% of Stay outcomes to DoInjuries; otherwise only noise is made.
            if (Rng.Value < controller.Difficulty.GetModifier(Player.DiffOptions.DiffOption.DiffFlags.SURVIVOR_DISAGREEMENT_INJURY))
            {
                return DoInjuries();
            }
            SimpleEventOutcomeCreator.MakeMassiveNoise(Location, FocalAgents);
            return "They chose to stay and things quickly turned ugly. Fortunately, nobody was injured. But the noise will attract zombies. ";
        }

        private string DoInjuries()
        {
            // Even after an injury roll there is a 10% chance nobody is hurt.
            if (Rng.Value < 0.1f) return "Rather than fight it out, the group pulled themselves together. Fortunately, nobody was injured. ";

            const string chance = "It went as expected. The group continued to argue until things got bloody. ";
            var injured = new List<AgentWorldData>();
            var injuries = new List<Injury>();
            // Half the time every focal agent is injured, otherwise TakePercent(0.6f) picks a
            // subset, for example 6 of 10.
            injured = Coin.Toss() ? FocalAgents.ToList() : FocalAgents.TakePercent(0.6f).ToList();
            foreach (var agent in injured)
            {
                var inj = agent.Status.CauseInjury(NumericUtilities.Random(_timeoutInjuries));
                // CauseInjury can return null, so the cinematic only gets injuries that actually
                // happened, while the text still names every picked agent.
                if (inj != null) injuries.Add(inj);
            }
            string result;
            // Comparing counts tells the whole-group branch apart from the subset branch.
            if (injured.Count == FocalAgents.Count)
            {
                result = chance + "Nobody walked away unscathed. ";
            }
            else
            {
                result = chance + injured.FirstNames(true) + " " + injured.WasWere() + " injured in the scuffle. ";
            }
            Cinematic.Injuries = Breach.GetInjuryCinematics(injuries);

            return result;
        }
    }
}
