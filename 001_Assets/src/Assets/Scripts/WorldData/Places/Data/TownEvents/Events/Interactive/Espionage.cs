/*
 * Sets up a two-option choice event that splits the focal agents into camps 1 and 2 and backs each
 * option with one camp's members. Nothing else is attached here, so Execute runs no outcome text
 * of this class and only motivates or demotivates based on the chosen camp.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class Espionage : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor => null;
        public MultiCamp Camps { get; set; }

        public Espionage(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {

        }

        public override void Initialise()
        {
            Camps = new MultiCamp(FocalAgents, true, false, 1, 2);
            UpdateIntroText("[Espionage - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);

            ConfigureOptions();
        }

        public override void ConfigureOptions()
        {
            // The guards stop repeated ConfigureOptions calls from adding the same option key
            // twice.
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });
        }
    }
}
