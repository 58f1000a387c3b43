/*
 * Sets up a two-camp choice event: the focal agents are split into camps 1 and 2, and an intro
 * line is written with the game time and a camp summary. One option per camp is then created, with
 * that camp as its supporters. Neither option gets a title, description or outcome here.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using BaseEventTemplate = Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.BaseEventTemplate;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class Saboteur : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor { get { return null; } }
        public MultiCamp Camps { get; set; }

        public Saboteur(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            Camps = new MultiCamp(FocalAgents, true, false, new int[] { 1, 2 });

            UpdateIntroText("[Saboteur - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps.ToString());

            ConfigureOptions();
        }

        public override void ConfigureOptions()
        {
            // The ContainsKey guards mean a repeat call leaves the existing options in place.
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });
        }
    }
}
