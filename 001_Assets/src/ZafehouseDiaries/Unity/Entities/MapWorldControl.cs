using System.Collections.Generic;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// The town map on the table: the virtual screen it is drawn on, the anchors the location
	/// entities and map objects hang from, the selected location and the overlay mode the
	/// locations draw themselves for.
	/// </summary>
	public class MapWorldControl : WorldControl<MapGameEntity>
	{
		public enum MapOverlayModes
		{
			Default,
			LocationInfo,
			Power,
			TrapsAndSnipe
		}

		/// <summary>
		/// What the map is showing: the town, a location during mission planning, or a location
		/// being photographed for a snapshot (no room names).
		/// </summary>
		public enum MapConfigurations
		{
			Town,
			LocationMission,
			LocationSnapshot
		}

		/// <summary>
		/// Parent of the location entities; model positions are drawn in its local space.
		/// </summary>
		[SerializeField]
		private RectTransform mapAnchor;

		/// <summary>
		/// Parent of the objects that stand on the map, such as survivor tokens.
		/// </summary>
		[SerializeField]
		private Transform worldMapObjectsAnchor;

		/// <summary>
		/// Canvas that takes the pointer over map icons.
		/// </summary>
		[SerializeField]
		private Canvas mapRaycastCanvas;

		/// <summary>
		/// The curved screen the map camera renders onto.
		/// </summary>
		[SerializeField]
		private VirtualScreenWorldControl virtualScreen;

		[SerializeField]
		private Color zombieSpriteColour = Color.red;

		/// <summary>
		/// The sprites of the zombies the locations draw: the sleepers in their rooms and the
		/// walkers at their borders.
		/// </summary>
		[SerializeField]
		private ParticleSprites zombieSprites;

		private readonly List<ParticleSprites.SpriteData> zombieSpriteData = new List<ParticleSprites.SpriteData>();

		public RectTransform MapAnchor { get { return mapAnchor; } }

		public Transform WorldMapObjectsAnchor { get { return worldMapObjectsAnchor; } }

		public Canvas MapRaycastCanvas { get { return mapRaycastCanvas; } }

		public VirtualScreenWorldControl VirtualScreen { get { return virtualScreen; } }

		public static MapWorldControl Instance
		{
			get { return UserInterfaceManager.Controller<MapWorldControl>.Instance; }
		}

		public static Color ZombieSpriteColour
		{
			get { return Instance.zombieSpriteColour; }
		}

		/// <summary>
		/// Null while no location is selected.
		/// </summary>
		public static LocationWorldControl SelectedLocation { get; private set; }

		public static bool IsLocationSelected
		{
			get { return SelectedLocation != null; }
		}

		public static MapOverlayModes MapOverlayMode { get; private set; }

		public static MapConfigurations MapConfiguration { get; private set; }

		public static void SetMapConfiguration(MapConfigurations configuration)
		{
			MapConfiguration = configuration;
		}

		/// <summary>
		/// Changes the overlay and has every location redraw its summary, sniping arc and
		/// symbols for it.
		/// </summary>
		public static void SetMapOverlayMode(MapOverlayModes mode)
		{
			MapOverlayMode = mode;

			if (!DomainGameEntity.IsDomainLoaded)
				return;

			foreach (var location in GameEntityManager.GetEntitiesOfType<LocationGameEntity>())
			{
				if (location.WorldData == null)
					continue;

				var ui = location.UserInterface;
				ui.ShowLocationSummary();
				ui.ShowSnipingArc();
				ui.UpdateLocationSymbolsAndUtilities();
			}
		}

		/// <summary>
		/// Returns to the default overlay and dims the overlay tabs to match.
		/// </summary>
		public void CancelMapOverlay()
		{
			SetMapOverlayMode(MapOverlayModes.Default);
			MapOverlayTabWorldControl.UpdateAllTabs();
		}

		/// <summary>
		/// The size of the drawing area in the map anchor's space: the bounds the sector is scaled
		/// into.
		/// </summary>
		public Vector3 GetWorldBounds()
		{
			var rect = mapAnchor.rect;
			return new Vector3(rect.width, rect.height, 0f);
		}

		/// <summary>
		/// Brings the map up for the town view with the overlay it was left in.
		/// </summary>
		public void Show()
		{
			gameObject.SetActive(true);
			SetMapOverlayMode(MapOverlayMode);
			MapOverlayTabWorldControl.UpdateAllTabs();
			UpdateZombies();
		}

		/// <summary>
		/// Gathers the zombies every location draws into the map's sprites.
		/// </summary>
		public void UpdateZombies()
		{
			zombieSpriteData.Clear();
			foreach (var location in GameEntityManager.GetEntitiesOfType<LocationGameEntity>())
			{
				if (location.WorldData != null)
					location.UserInterface.UpdateZombies(zombieSpriteData);
			}
			zombieSprites.SetSpriteData(zombieSpriteData.ToArray(), zombieSpriteData.Count);
		}

		protected override void OnWorldControlStart()
		{
			base.OnWorldControlStart();

			// Set before the other selection listeners run, so they read the new location.
			LocationWorldControl.OnPreLocationSelected.AddListener(OnPreLocationSelected);
			DomainGameEntity.OnPreDomainUnload.AddListener(OnDomainUnload);
			WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);
		}

		/// <summary>
		/// Once the watch has caught up with the turn, the zombies are drawn where they now are.
		/// </summary>
		private void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
		{
			if (watchData.IsAccelerationFinished)
				UpdateZombies();
		}

		private void OnPreLocationSelected(LocationWorldControl location)
		{
			SelectedLocation = location;
		}

		private void OnDomainUnload()
		{
			SelectedLocation = null;
			MapOverlayMode = MapOverlayModes.Default;
			MapConfiguration = MapConfigurations.Town;
		}
	}
}
