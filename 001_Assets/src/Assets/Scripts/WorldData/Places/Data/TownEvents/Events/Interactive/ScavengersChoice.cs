/*
 * Sets up a two-option choice event from the focal agents through MultiCamp, with option 1 backed
 * by camp 1 and option 2 backed by camp 2. The intro text is a bracketed tag carrying the current
 * game time, followed by the camps' ToString summary. The options get supporters but no titles,
 * descriptions or outcomes.
 */
using System.Collections.Generic;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class ScavengersChoice : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor => null;


        public MultiCamp Camps { get; set; }

        public ScavengersChoice(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // Camps must be built here before ConfigureOptions reads Camps.Camps.
            Camps = new MultiCamp(FocalAgents, true, false, 1, 2);
            UpdateIntroText("[Scavengers - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps.ToString());
            ConfigureOptions();
        }

        public override void ConfigureOptions()
        {
            // The guards leave entries that are already present untouched when configuration runs
            // again.
            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });

            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });
        }
    }
}
