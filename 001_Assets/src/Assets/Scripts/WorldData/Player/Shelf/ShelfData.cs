using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Player.Shelf
{
	/// <summary>
	/// Manages each ShelfItem's availability and discovery.
	/// </summary>
	public class ShelfData : IWorldListener, IDisposable
	{
		public PlayerController Controller { get; private set; }
		public Sector Town { get { return Controller.CurrentSector; } }
		public HashSet<ShelfItem> UndiscoveredShelfItems
		{
			get { return AllShelfItems.Except(DiscoveredShelfItems).ToHashSet(); }
		}

		public enum ShelfItemFlags
		{
			SAFE_AS_HOUSES_NOTE,
			FORTIFY_LOCATIONS,
			FLARE,
			DEADLINE_INTRO_NOTE,
			RADIO_FREQUENCY_NOTE,
			DEADLINE_RADIO,
			TIME_OF_DAY_NOTE,
			DAY_OF_WEEK_NOTE,
			STREET_NOTE,
			STREET_NUMBER_NOTE,
			HOUR_NOTE,
			ROADKILL_INTRO_NOTE,
			VEHICLE_PHOTO,
			VEHICLE_LOCATION_NOTE,
			VEHICLE_PART_TRACKER,
			ROADMAP,
			KEY,
			BATTERY,
			CIRCUIT,
			KILL_SWITCH_INTRO_NOTE,
			AMBUSH_INTRO_NOTE,
			MILITARY_COMPOSITION_NOTE,
			MILITARY_ROUTE_PICTURE,
			SPOTLIGHT_NOTE,
			GREENHOUSE_NOTE,
			POWER_NOTE,
			NIGHT_LIFE_INTRO_NOTE,
			BOMBARD_MAP,
			BOMBARD_DATES,
			BOMBARD_BUILDINGS,
			BOMBARD_STREETS,
			MED_RESOURCE_NOTE,
			AMMO_RESOURCE_NOTE,
			NO_SURVIVORS_INTRO_NOTE,
			KILL_SWITCH_LOCATION_NOTE,
			KILL_SWITCH_POWER_NOTE,
			GREENHOUSE_BOOK
		}

		public HashSet<ShelfItem> AllShelfItems = new HashSet<ShelfItem>();
		public HashSet<ShelfItem> DiscoveredShelfItems = new HashSet<ShelfItem>(); 

		public ShelfData(PlayerController controller)
		{
			Controller = controller;
			// Runs only on the EVENTS phase, which makes it the hourly tick for dynamic updates
			// and automatic discovery.
			DataManager.Instance.PhaseManager.Listeners.Subscribe(this, Trigger, x => x.Flag == Phase.Phases.EVENTS);
		}

		private void Trigger(Phase obj)
		{
			TryUpdateDynamicItems();
			TryDiscover();
		}

		/// <summary>
		/// Shelf items are by default discovered silently - so only use this call
		/// when you don't care if the player knows they have encountered something
		/// new
		/// 
		/// e.g: if you use it when creating objects in intro - that's fine; player
		/// gets a 'please look through your shelf' type logec message anyway
		/// </summary>
		public void Discover(ShelfItem item)
		{
			DiscoveredShelfItems.Add(item);
			item.DiscoveryTime = TimeManager.GameWorldTime;
			Controller.CurrentSector.Scenario.GetTemplate().ActOnDiscovery(Controller.CurrentSector, item);
		}

		/// <summary>
		/// This override will log the entry in player's diary as well,
		/// any agents who find the object on their search are stated as the 
		/// entity that found it
		/// </summary>
		public void Discover(ShelfItem item, Location loc, IEnumerable<AgentWorldData> discoveredBy)
		{
			// The item is added before dynamic items refresh so that other items depending on it
			// see it as discovered. Adding an already discovered item again still logs a diary
			// entry and resets its DiscoveryTime.
			DiscoveredShelfItems.Add(item);
			TryUpdateDynamicItems();
            Controller.Diary.RegisterEntry(item.GetDiaryEntry(loc, discoveredBy));
            item.DiscoveryTime = TimeManager.GameWorldTime;

			// The item was already updated in TryUpdateDynamicItems above, since it is now in the
			// discovered set. This updates it again after the diary entry is registered.
			if (item.IsDynamic)
			{
                item.Update();
            }
			
			Controller.CurrentSector.Scenario.GetTemplate().ActOnDiscovery(Controller.CurrentSector, item);
		}

		/// <summary>
		/// This call will discover an item without logging the new ShelfDiscoverEntry
		/// 
		/// It is a rare bird that will only be used for unnecessary discoveries - i.e. intro items,
		/// or items that are not discovered anonymously
		/// </summary>
		public void SilentDiscover(ShelfItem item)
		{
			// Unlike Discover, this sets no DiscoveryTime and never calls the scenario's
			// ActOnDiscovery.
			DiscoveredShelfItems.Add(item);
			TryUpdateDynamicItems();
		}

		public void Undiscover(ShelfItem item)
		{
			DiscoveredShelfItems.Remove(item);
			TryUpdateDynamicItems();
		}

		public void DiscoverAll(Location loc = null)
		{
			// The loc argument is ignored. Every item goes through the silent Discover(ShelfItem)
			// overload.
			AllShelfItems.ToList().ForEach(Discover);
		}

		public void UndiscoverAll()
		{
			// Clears the set only. DiscoveryTime on the items stays set and dynamic items aren't
			// refreshed.
			DiscoveredShelfItems.Clear();
		}

		/// <summary>
		/// Each hour, try to discover something automatically if there is a surviving search-agent
		/// on a location with undiscovered items
		/// </summary>
		public void TryDiscover()
		{
			// Distinct is needed so that a location holding several living agents is searched only
			// once per tick.
			foreach (Location loc in Town.Agents.AgentsHere.Living().ToList().Select(a => a.Place.CurrentLocation).Distinct())
			{
				// Auto-discovery is skipped while a mission runs at the location or while any
				// sleeping zombies are there.
				if (!loc.MissionController.AgentsOnMissionHere.Any() && Town.Zombies.GetSleepers(loc, false) <= 0)
				{
					TryDiscoverAtLocation(loc);
				}
			}
		}

		/// <summary>
		/// This method determines the agent who discovers the item - usually calls an override,
		/// dependent on target item and the qualities of the agent present
		/// </summary>
		public void TryDiscoverAtLocation(Location loc)
		{
			if (!loc.Agents.AgentsHere.Living().Any()) return;
			// Picks one finder: agents on a SEARCH order first, then the highest search skill. The
			// list is never empty because of the check above.
			var discoveredBy = loc.Agents.AgentsHere.Living().ToList()
				.Select(a => new {a, currentOrder = loc.Orders.GetOrderOfAgentHere(a)})
				.Select(a => new {a, isSearching = a.currentOrder != null && a.currentOrder.Template.Flag == OrderTemplate.Flags.SEARCH})
				.OrderByDescending(a => a.isSearching)
				.ThenByDescending(a => a.a.a.Personal.GetActualSkillScore(OrderTemplate.Flags.SEARCH))
				.Select(a => a.a.a).FirstOrDefault();
			// ToList takes a snapshot because Discover changes the set this query reads from.
			foreach (ShelfItem item in UndiscoveredShelfItems.Where(x => x.StartingLocation == loc).ToList())
			{
				Discover(item, loc, new List<AgentWorldData>() { discoveredBy });
			}
			TryUpdateDynamicItems();
		}

		/// <summary>
		/// This variant is called mostly after a successful mission - can be overridden by specific items,
		/// but will often discover everything at a given location
		/// </summary>
		public void TryDiscoverAtLocation(Location loc, IEnumerable<AgentWorldData> discoveredBy)
		{
			// With no finders nothing is discovered, so an empty list leaves the location's items
			// hidden.
			if (!discoveredBy.Any()) return;
			foreach (ShelfItem item in UndiscoveredShelfItems.Where(x => x.StartingLocation == loc).ToList())
			{
				Discover(item, loc, discoveredBy);
			}
			TryUpdateDynamicItems();
		}

		/// <summary>
		/// Updates all dynamic items - will change their state (e.g. now clickable / talkable)
		/// as well as update their displayed text
		/// </summary>
		public void TryUpdateDynamicItems()
		{
			// The foreach reads the live set, so an Update callback must not discover or
			// undiscover items.
			foreach (ShelfItem item in DiscoveredShelfItems.Where(a => a.IsDynamic))
			{
				item.Update();
			}
		}

		public void Dispose()
		{
			BroadcastRegister.DeregisterListener(this);
		}


		public void RegisterShelfItem(ShelfItem item)
		{
			AllShelfItems.Add(item);
			Debugging.Log("Registering shelf item: " + item.ToString(), Debugging.MessageTypes.Default);
		}
	}
}
