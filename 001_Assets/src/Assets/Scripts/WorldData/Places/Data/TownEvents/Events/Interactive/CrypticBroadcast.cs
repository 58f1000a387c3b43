/*
 * Sets up a two-option choice event that splits the focal agents into camps 1 and 2 and backs
 * option 1 with camp 1 and option 2 with camp 2. No titles, descriptions or outcomes are added
 * here, so Execute runs no outcome text of this class and only applies its motivation step to the
 * chosen camp.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using static Assets.Scripts.WorldData.Agents.AgentWorldData;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class CrypticBroadcast : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor => null;
        public MultiCamp Camps { get; set; }

        public CrypticBroadcast(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {

        }

        public override void Initialise()
        {
            Camps = new MultiCamp(FocalAgents, true, false, 1, 2);
            // Using nameof keeps the label in the intro text tied to the class name.
            UpdateIntroText($"[{nameof(CrypticBroadcast)} - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps);

            ConfigureOptions();
        }

        public override void ConfigureOptions()
        {
            // The ContainsKey guards stop a repeated ConfigureOptions call from adding an existing
            // key again.
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption {Supporters = Camps.Camps[1]});
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });
        }
    }
}
