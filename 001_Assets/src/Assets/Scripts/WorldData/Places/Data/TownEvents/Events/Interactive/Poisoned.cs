/*
 * Builds a two-option choice event that centres on no single survivor. Initialise groups the focal
 * agents into a MultiCamp with keys 1 and 2 and writes the camps into the intro text.
 * ConfigureOptions runs after that, because each option's supporters are read from the camp with
 * the same key.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive {
    public class Poisoned : ChoiceEvent {
        public override AgentWorldData PivotSurvivor => null;
        public MultiCamp Camps { get; set; }
        
        public Poisoned(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(
            template, location, focalAgents) {
        }

        public override void Initialise() {
            Camps = new MultiCamp(FocalAgents, true, false, new[] {1, 2});
            UpdateIntroText($"[Poisoned - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps}");
            ConfigureOptions();
        }

        public override void ConfigureOptions() {
            // An option already present under key 1 or 2 is left unchanged.
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption() {Supporters = Camps.Camps[1]});
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption() {Supporters = Camps.Camps[2]});
        }
    }
}
