/*
 * Builds a two-way choice about a found radio. The focal agent with the highest FWits is picked
 * first, the agents are split into camps 1 and 2, and the intro and diary text name the leader of
 * each camp. Option 1 rolls the finder's FWits. On success it clears every bombardment plan in the
 * town; on failure it may trigger a strike on this location. Option 2 only reports that the radio
 * was destroyed. Each option also carries an outcome that can turn all camps against the chosen
 * camp and set NoMotivation. Camps and Finder are set in Initialise, so it has to run before
 * Execute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class Bombard : ChoiceEvent
    {
        /// <summary>
        /// A null pivot means the base class's TryDemotivate and TryMotivate exclude nobody.
        /// </summary>
        public override AgentWorldData PivotSurvivor => null;
        public MultiCamp Camps { get; set; }
        /// <summary>
        /// Picked in Initialise and then replaced by the camp-1 leader. DoIt rolls against this
        /// agent's FWits and names them in its text.
        /// </summary>
        private AgentWorldData Finder { get; set; }

        public Bombard(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {

        }

        public override void Initialise()
        {
            // The highest FWits wins, and ties keep FocalAgents order because OrderByDescending is
            // stable. First throws if FocalAgents is empty.
            Finder = FocalAgents.OrderByDescending(x => x.Personal.FWits).First();
            // Sorting descending on the bool puts Finder (true) ahead of everyone else, with the
            // rest in their original order, before the agents reach MultiCamp.
            Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x == Finder), true, false, 1, 2);
            UpdateIntroText("[Bombard - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);

            // ConfigureOptions reads Camps for each option's Supporters, so it has to follow the
            // MultiCamp construction above.
            ConfigureOptions();

            AgentWorldData stopper = Camps.Leaders[1];
            // From here on Finder is the camp-1 leader, so the agent who proposes trying the radio
            // is the one whose FWits DoIt rolls.
            if (Finder != stopper) Finder = stopper;
            AgentWorldData caller = Camps.Leaders[2];

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(stopper.Identity.FirstName + " stumbled on a military supply crate at the " + Location.Name.ToLower() + ". ");
            sb.AppendLine(stopper.HeSheIt(true) + " found a radio inside. " + stopper.HeSheIt(true) + " thinks it can be used to call off the bombardment operation. ");
            sb.AppendLine("If " + stopper.HeSheIt(false) + "'s right, then all bombing will cease. ");
            sb.AppendLine(caller.Identity.FirstName + " wants to leave it alone. If they make a mistake, then who knows what might happen? ");
            
            UpdateIntroText(sb.ToString());

            StringBuilder can = new StringBuilder();
            can.AppendLine(stopper.Identity.FirstName + " found a radio at the " + Location.Name.ToLower() + ". ");
            can.AppendLine(stopper.HeSheIt(true) + " thought it could be used to call off the bombardment. ");
            can.AppendLine(caller.Identity.FirstName + " wanted to leave it alone. ");
            
            DiaryEntry.AppendText(can.ToString());
        }

        public override void ConfigureOptions()
        {
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            PrepareCinematic();

            Options[1].Title = "TRY IT";
            Options[1].Description = "Attempt to call off the bombardment";
            Options[1].ComplexOutcomes.Add(DoIt);
            // Outcomes run in list order, so DoIt's text comes before AngryAtDoIt's. AngryAtDoIt
            // always sets NoMotivation, so choosing option 1 never motivates or demotivates anyone
            // in Execute.
            Options[1].ComplexOutcomes.Add(AngryAtDoIt);

            Options[2].Title = "LEAVE IT";
            Options[2].Description = "Leave it alone";
            Options[2].ComplexOutcomes.Add(IgnoreIt);
            Options[2].ComplexOutcomes.Add(AngryAtBlock);
        }

        public string DoIt()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("They decided to try and call off the bombardment. ");
            sb.AppendLine(Finder.Identity.FirstName + " made contact with the bombardment crew, pretending to be part of the operation. ");

            // Success needs FWits above the roll: with FWits 0.7, a roll of 0.4 succeeds and a
            // roll of 0.8 fails.
            if (Finder.Personal.FWits > Rng.Value)
            {
                sb.AppendLine(Finder.Identity.FirstName + " was convincing. The bombard operation has ended. ");
                Location.Town.Bombardment.ClearAllBombardmentPlans();
                DoMotivate = true;
                return sb.ToString();
            }

            // The destroy effect is added only on the failure path, whether or not the strike
            // later hits.
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.BOMBARD_DESTROY);

            sb.AppendLine("But " + Finder.HeSheIt(false) + " was not convincing. ");
            sb.AppendLine("A bombardment phase started immediately, targeting the " + Location.Name.ToLower() + ". ");

            // The strike misses on a true coin toss, and also whenever every living agent in the
            // town stands at this location. It lands only when the toss is false and at least one
            // living agent is elsewhere.
            if (Coin.Toss() || Location.Town.Agents.AgentsHere.Living().All(a => a.Place.CurrentLocation == Location))
            {
                sb.AppendLine("But it landed in a field nearby. ");
            }
            else
            {
                // The text reported through the out parameter is appended unchanged after the
                // failure lines.
                Town.Bombardment.DoBombardmentNow(Location, out string text, true);
                sb.AppendLine(text);
            }

            return sb.ToString();
        }

        public string IgnoreIt()
        {
            // The leader of camp 2, the one who wanted to leave the radio alone, is named as
            // destroying it.
            return Camps.Leaders[2].Identity.FirstName + " destroyed the radio. The bombardment will continue. ";
        }

        private string AngryAtDoIt()
        {
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[1]);
        }

        private string AngryAtBlock()
        {
            // Half the time, or when the location is already destroyed, nobody gets angry.
            // NoMotivation then stays as it was, so Execute can still motivate or demotivate.
            if (Coin.Toss() || Location.Accessibility == Location.Accessibilities.DESTROYED) return string.Empty;
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }
    }
}
