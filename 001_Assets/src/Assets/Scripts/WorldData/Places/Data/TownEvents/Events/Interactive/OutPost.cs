/*
 * Sets up a two-option choice event with no pivot survivor. Initialise splits the focal agents
 * into a MultiCamp keyed 1 and 2 and writes the camps into the intro text. It then gives option 1
 * and option 2 the agents of the camp with the same key.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive {
    public class OutPost : ChoiceEvent {
        public override AgentWorldData PivotSurvivor => null;
        public MultiCamp Camps { get; set; }
        
        public OutPost(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(
            template, location, focalAgents) {
        }

        public override void Initialise() {
            Camps = new MultiCamp(FocalAgents, true, false, new[] {1, 2});
            UpdateIntroText($"[OutPost - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps}");
            ConfigureOptions();
        }

        public override void ConfigureOptions() {
            // Only missing keys are added, so existing options keep their supporters, and Camps
            // must already be set, as Initialise does first.
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption() {Supporters = Camps.Camps[1]});
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption() {Supporters = Camps.Camps[2]});
        }
    }
}
