/*
 * Reads a walker-count range from a data row and tests whether a town's walkers, counted town-wide
 * or around the first focal agent's location, fall within it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class WalkerCountTemplate : ConditionTemplate
    {
        public bool TownWide { get; private set; }
        private int MinWalkers { get; set; }
        private int MaxWalkers { get; set; }

        public WalkerCountTemplate(String flagString, DataRow data, Database db) : base(flagString, data, db)
        {
            TownWide = data.GetBool("is_town_wide");
            MinWalkers = data.GetInt32("at_least_walkers");
            MaxWalkers = data.GetInt32("at_most_walkers");
        }

        public override Boolean ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            // Only the first focal agent's location is used, so an empty sequence throws here; its
            // border counts are summed.
            int walkerCount = TownWide ? town.Zombies.WalkerCount :
                town.Zombies.GetZombieBorderCounts(focalAgents.First().Place.CurrentLocation, false).Values.Sum();

            // A negative bound disables that side: min 3, max -1 accepts 3 or more.
            if (MinWalkers >= 0 && walkerCount < MinWalkers)
            {
                return false;
            }
            if (MaxWalkers >= 0 && walkerCount > MaxWalkers)
            {
                return false;
            }
            return true;
        }
    }
}
