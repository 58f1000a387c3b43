/*
 * Indexes scenario templates and start profiles by id and by label, and separately keeps display
 * names and descriptions for shelf items keyed by shelf flag. Scenarios and profiles come in
 * through their own Register methods instead of RegisterTemplate, so they do not enter the base id
 * table. ResetScenarios calls Reset on every registered scenario. GetAvailableScenarios filters by
 * each scenario's IsAvailable at the moment of the call.
 */
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Assets.Scripts.WorldData.Templates
{
	public class ScenarioTemplateManager : TemplateManager
	{
		private readonly Dictionary<int, ScenarioTemplate> _scenarioTemplateLookupById = new Dictionary<int, ScenarioTemplate>();
		private readonly Dictionary<ScenarioTemplate.Labels, ScenarioTemplate> _scenarioTemplateLookupByFlag = new Dictionary<ScenarioTemplate.Labels, ScenarioTemplate>();
		private readonly Dictionary<int, StartProfile> _startProfileLookupById = new Dictionary<int, StartProfile>();
		private readonly Dictionary<StartProfile.Labels, StartProfile> _startProfileLookupByFlag = new Dictionary<StartProfile.Labels, StartProfile>();
		private readonly Dictionary<ShelfData.ShelfItemFlags, string> _shelfItemNames = new Dictionary<ShelfData.ShelfItemFlags, string>();
		private readonly Dictionary<ShelfData.ShelfItemFlags, string> _shelfItemDescriptions = new Dictionary<ShelfData.ShelfItemFlags, string>();

		public ScenarioTemplateManager(string mainDataTable) : base(mainDataTable)
		{
		}

		public void RegisterScenario(ScenarioTemplate template)
		{
			// Only scenarios get an explicit null check; a null profile fails on profile.Id
			// instead. A duplicate id or label throws from Dictionary.Add, and a duplicate label
			// is found only after the id entry is stored.
			if (template == null)
			{
				throw new Exception("Can't register a null template");
			}
			this._scenarioTemplateLookupById.Add(template.Id, template);
			this._scenarioTemplateLookupByFlag.Add(template.Label, template);
		}

		public HashSet<ScenarioTemplate> GetAvailableScenarios()
		{
			return this._scenarioTemplateLookupById.Values.Where((ScenarioTemplate s) => s.IsAvailable).ToHashSet<ScenarioTemplate>();
		}

		public ScenarioTemplate GetScenario(int id)
		{
			return this._scenarioTemplateLookupById[id];
		}

		public ScenarioTemplate GetScenario(ScenarioTemplate.Labels flag)
		{
			return this._scenarioTemplateLookupByFlag[flag];
		}

		public void RegisterStartProfile(StartProfile profile)
		{
			this._startProfileLookupById.Add(profile.Id, profile);
			this._startProfileLookupByFlag.Add(profile.Label, profile);
		}

		public StartProfile GetProfile(int id)
		{
			return this._startProfileLookupById[id];
		}

		public StartProfile GetProfile(StartProfile.Labels flag)
		{
			return this._startProfileLookupByFlag[flag];
		}

		public void ResetScenarios()
		{
			foreach (ScenarioTemplate scenarioTemplate in this._scenarioTemplateLookupById.Values)
			{
				scenarioTemplate.Reset();
			}
		}

		/// <summary>
		/// The first registration wins and later calls with a known flag are ignored. Name and
		/// description are checked independently, so a flag whose name was stored earlier can still
		/// receive its first description here.
		/// </summary>
		public void RegisterShelfItemNameAndDesc(ShelfData.ShelfItemFlags flag, string name, string desc)
		{
			if (!this._shelfItemNames.ContainsKey(flag))
			{
				this._shelfItemNames.Add(flag, name);
			}
			if (!this._shelfItemDescriptions.ContainsKey(flag))
			{
				this._shelfItemDescriptions.Add(flag, desc);
			}
		}

		public string GetShelfItemName(ShelfData.ShelfItemFlags flag)
		{
			// Throws KeyNotFoundException for a flag never registered.
			return this._shelfItemNames[flag];
		}

		public string GetShelfItemDesc(ShelfData.ShelfItemFlags flag)
		{
			return this._shelfItemDescriptions[flag];
		}
	}
}
