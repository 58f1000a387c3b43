/*
 * One selectable answer to an interactive event: its text, the agents backing it, and two outcome
 * lists. SimpleOutcomes come from the template, and ComplexOutcomes are parameterless delegates
 * added by event code that return narrative text.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Misc;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Linq;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events
{
	public class EventOption
	{
		public string Title { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// The first supporter speaks for the option; this is null when Supporters is empty.
		/// </summary>
		public AgentWorldData Speaker => Supporters.FirstOrDefault();
		
		public List<BaseEventTemplate.SimpleOutcome> SimpleOutcomes = new List<BaseEventTemplate.SimpleOutcome>();
		public List<BaseEventTemplate.ComplexOutcome> ComplexOutcomes = new List<BaseEventTemplate.ComplexOutcome>();
		public List<AgentWorldData> Supporters = new List<AgentWorldData>();
	}
}
