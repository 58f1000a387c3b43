/*
 * An automatic event that applies every template outcome to its location and focal agents, then
 * records the run at the current game time in the town's event data.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events
{
	public class HiddenEvent : AutoEvent
	{
		private List<BaseEventTemplate.SimpleOutcome> Outcomes => (Template as AutoEventTemplate).Outcomes;

		public HiddenEvent(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents) {}

		public override void Execute()
		{
			foreach (var outcome in Outcomes)
				outcome(Location, FocalAgents);

			Events.LogEventRun(this, TimeManager.GameWorldTime);
		}
	}
}
