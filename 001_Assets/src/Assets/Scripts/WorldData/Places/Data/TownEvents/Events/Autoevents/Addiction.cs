/*
 * A silent event with no behaviour of its own beyond the base event. Its constructor throws unless
 * at least one focal agent has a status modifier flagged ADDICTION, so an instance always has an
 * addicted agent to refer to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    public class Addiction : SilentEvent
    {
        public Addiction(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            if (!focalAgents.Any(a => a.Status.Modifiers.GetMods().Any(m => m.Flag == Modifiers.Modifier.Flags.ADDICTION)))
                throw new Exception("Can't do addiction event - no addicted agent in focal agents");
        }
    }
}
