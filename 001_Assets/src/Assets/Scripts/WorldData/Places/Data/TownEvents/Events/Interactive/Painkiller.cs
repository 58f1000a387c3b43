/*
 * Builds a two-option choice about a survivor caught stealing painkillers. Initialise orders the
 * focal agents by popularity into SupporterCamps, whose FocalAgent is the pivot, and configures
 * the options. It then writes a present-tense intro and a past-tense diary opening that name the
 * first friend and the first enemy. REFUSE, backed by friends, assigns a withdrawal modifier;
 * ACCEPT, backed by enemies, assigns an addiction modifier and also carries a simple outcome. Both
 * modifiers come from the parent sector's scenario templates, looked up by flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive {

    public class Painkiller : ChoiceEvent {
        public override AgentWorldData PivotSurvivor => Camps.FocalAgent;
        public SupporterCamps Camps { get; set; }
        /// <summary>
        /// Evaluated on each access, and the parent must be a Sector, since the as-cast gives null
        /// otherwise and the member access then throws.
        /// </summary>
        public IEnumerable<Modifier> ModiferTemplates => (Location.Hierarchy.Parent as Sector).Scenario.Data.MiscTemplates.GetModifiers();

        public Painkiller(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(
            template, location, focalAgents) {
        }

        public override void Initialise() {
            Camps = new SupporterCamps(SocialData.GetAgentsOrderedByPopularity(FocalAgents));
            UpdateIntroText($"[PAINKILLER - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps}");
            // Runs before the text is built, once Camps is set, because the option supporters and
            // descriptions read from Camps.
            ConfigureOptions();

            var builder = new StringBuilder();
            builder.AppendLine($"{PivotSurvivor.Identity.FirstName} was caught stealing painkillers. ");
            builder.AppendLine($"If {PivotSurvivor.HeSheIt()} doesn't have them, {PivotSurvivor.HeSheIt()} will go through withdrawals. ");
            builder.AppendLine($"On the other hand, {PivotSurvivor.HeSheIt()} can continue taking them, but painkillers will likely go missing every now and then. ");
            // First throws if a camp is empty, so the event needs at least one friend and one
            // enemy.
            builder.AppendLine($"{ Camps.Friends.First().Identity.FirstName } wants to stop {PivotSurvivor.Identity.FirstName} from taking them. ");
            builder.AppendLine($"{ Camps.Enemies.First().Identity.FirstName } says the group can't afford to have someone go through withdrawals right now. ");
            UpdateIntroText(builder.ToString());
            var outcome = new StringBuilder();
            outcome.AppendLine($"{PivotSurvivor.Identity.FirstName} was caught stealing painkillers. ");
            outcome.AppendLine($"If {PivotSurvivor.HeSheIt()} stopped taking them, {PivotSurvivor.HeSheIt()} would go through withdrawals. ");
            outcome.AppendLine($"On the other hand, {PivotSurvivor.HeSheIt()} could continue taking them, but painkillers would likely go missing every now and then. ");
            DiaryEntry.AppendText(outcome.ToString());
        }

        public override void ConfigureOptions() {
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption() {Supporters = Camps.Friends});
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption() {Supporters = Camps.Enemies});
            // Titles and descriptions are overwritten on every call, whereas outcomes are
            // appended, so another call would attach each outcome again.
            Options[1].Title = "REFUSE";
            Options[1].Description = $"{Camps.FocalAgent.Identity.FirstName} will suffer withdrawal symptoms for a couple of days";
            Options[1].ComplexOutcomes.Add(AddWithdrawal);
            Options[2].Title = "ACCEPT";
            Options[2].Description = $"{Camps.FocalAgent.Identity.FirstName} will periodically take painkillers";
            Options[2].ComplexOutcomes.Add(AddAddiction);
            Options[2].SimpleOutcomes.Add(SimpleEventOutcomeCreator.StealPainkillers);
        }

        private string AddWithdrawal() {
            // First throws InvalidOperationException when the scenario has no template with the
            // WITHDRAWAL flag; AddAddiction has the same rule for ADDICTION.
            var template = ModiferTemplates.First(m => m.Flag == Modifier.Flags.WITHDRAWAL);
            Camps.FocalAgent.Status.Modifiers.AssignModifier(template);
            return $"They decided to stop {PivotSurvivor.Identity.FirstName} from taking the painkillers. {Camps.FocalAgent.Identity.FirstName} is withdrawing. ";
        }

        private string AddAddiction() {
            var template = ModiferTemplates.First(m => m.Flag == Modifier.Flags.ADDICTION);
            Camps.FocalAgent.Status.Modifiers.AssignModifier(template);
            return $"They decided to let {PivotSurvivor.Identity.FirstName} continue taking the painkillers. ";
        }
    }
}
