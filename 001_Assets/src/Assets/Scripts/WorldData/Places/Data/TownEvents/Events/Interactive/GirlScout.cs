/*
 * Sets up a two-camp choice event. Initialise splits the focal agents into camps 1 and 2 and makes
 * sure an option exists for each camp, with that camp as its supporters. No titles, descriptions
 * or outcomes are assigned to either option.
 */
using System.Collections.Generic;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class GirlScout : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor => null;

        public MultiCamp Camps { get; set; }

        public GirlScout(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // Agents go to MultiCamp in their original FocalAgents order, with no one moved to the
            // front.
            Camps = new MultiCamp(FocalAgents, true, false, 1, 2);
            UpdateIntroText("[GirlScout - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);
            ConfigureOptions();
        }

        /// <summary>
        /// Existing options are left alone, so calling this again does not replace their
        /// supporters.
        /// </summary>
        public override void ConfigureOptions()
        {
            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });

            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });
        }
    }
}
