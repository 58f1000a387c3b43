/*
 * Base for events that resolve without a player choice. Their outcomes come from the template,
 * which must be an AutoEventTemplate, and subclasses apply them in Execute.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events
{
	public abstract class AutoEvent : BaseEvent
	{
		protected AutoEvent(BaseEventTemplate template, Location loc, IEnumerable<AgentWorldData> focalAgents) : base(template, loc, focalAgents) {}

		/// <summary>
		/// The `as` cast gives null for any other template type, so reading this property then
		/// fails.
		/// </summary>
		public List<BaseEventTemplate.SimpleOutcome> SimpleOutcomes => (Template as AutoEventTemplate).Outcomes;
		public List<BaseEventTemplate.ComplexOutcome> ComplexOutcomes = new List<BaseEventTemplate.ComplexOutcome>();

		public abstract void Execute();
	}
}
