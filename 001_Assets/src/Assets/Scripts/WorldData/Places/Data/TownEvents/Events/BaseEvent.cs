/*
 * Holds what every town event shares: its template, focal agents, location and an optional
 * cinematic. The constructor copies the agents and then resolves a location. It uses the supplied
 * one, then the first focal agent's position, then a busy building in the active sector, and
 * throws if none results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events
{
	public abstract class BaseEvent
	{
		public BaseEventTemplate Template { get; private set; }
		public string PhotoFilename => Template.PhotoFilename;
		/// <summary>
		/// Null when the location's parent is not a Sector, and Events depends on it.
		/// </summary>
		public Sector Town => Location.Hierarchy.Parent as Sector;
		public EventData Events => Town.Events;
		public Location Location { get; private set; }
		public List<AgentWorldData> FocalAgents { get; private set; }
		public CinematicData Cinematic { get; private set; }

		protected BaseEvent(BaseEventTemplate template, Location loc, IEnumerable<AgentWorldData> focalAgents)
		{
			Template = template;
			Location = loc;
			// A null sequence stays null; otherwise ToList makes a new list apart from the
			// caller's sequence.
			FocalAgents = focalAgents?.ToList();

			// Runs after FocalAgents is set, because the fallback reads it.
			ConfigureLocation();
		}

		public void PrepareCinematic()
		{
			// Calling this again keeps the existing cinematic.
			if (Cinematic != null)
				return;

			Cinematic = new CinematicData {FocalLocation = Location};
		}

		private void ConfigureLocation()
		{
			if (Location != null)
				return;

			if (FocalAgents != null && FocalAgents.Any() && FocalAgents.First().Place.CurrentLocation != null)
			{
				Location = FocalAgents.First().Place.CurrentLocation;
			}
			else
			{
				if (!DomainGameEntity.IsDomainLoaded)
					throw new Exception("Can't create an event: domain not attached to domain game entity, or not yet finalised");
				// Buildings are ordered by how many agents are present before Random() picks one.
				Location = DomainGameEntity.CurrentModel.ActiveSector.TownMap.Buildings.OrderByDescending(loc => loc.Agents.AgentsHere.Count).Random();
			}

			if(Location == null)
				throw new Exception("Couldn't configure a location for the event: location not supplied, no focal agents, no locations found in the domain");
		}
	}
}
