using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Dalrolin.Collections.Generic;
using Dalrolin.Core;
using Dalrolin.Data;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// Defines a map game entity.
	/// </summary>
	[GameEntityManager.ControllerInitialize]
	public class MapGameEntity : GameEntity<Sector, MapWorldControl>, IGameEntityNoPool, IGameEntitySupportsSaveLoad
	{
		/// <summary>
		/// Represents a translation matrix between model and world space.
		/// </summary>
		private ModelEntityTranslationMatrix modelEntityMatrix;

		/// <summary>
		/// Second matrix over the same sector spatial values and scale as modelEntityMatrix, built
		/// after the location entities exist; ModelToDrawingPosition always rounds through it,
		/// while ModelToWorldPosition rounds only on request.
		/// </summary>
		private ModelEntityTranslationMatrix drawingMatrix;

		/// <summary>
		/// A dictionary linking location locations to locations.
		/// </summary>
		private ReadOnlyDictionary<Location, LocationGameEntity> locationToEntity;

		/// <summary>
		/// Indexed [x, y] by whole model coordinates, sized from ModelBounds; cells with no
		/// location stay null.
		/// </summary>
		private Location[,] locationGrid;

		/// <summary>
		/// Same layout as locationGrid, holding the road at each model point or null.
		/// </summary>
		private Road[,] roadGrid;

		/// <summary>
		/// Invoked when the sector is loaded.
		/// </summary>
		public static UnityEvent OnPostSectorLoad = new UnityEvent();

		/// <summary>
		/// Invoked when the sector is unloaded.
		/// </summary>
		public static UnityEvent OnPreSectorUnload = new UnityEvent();

		/// <summary>
		/// Gets the world bounds of the sector. This is simply the canvas bounds.
		/// </summary>
		public Vector3 WorldBounds { get; private set; }

		/// <summary>
		/// Gets the model bounds of the loaded sector.
		/// </summary>
		public Vector3 ModelBounds { get; private set; }

		/// <summary>
		/// Gets the scalar from model to world space.
		/// </summary>
		public float ModelToWorldScale { get; private set; }

		/// <summary>
		/// Invoked when the game entity's domain is loaded.
		/// </summary>
		protected override void OnDomainLoad()
		{
			base.OnDomainLoad();

			// Throws if a sector is already assigned, so the previous one must be unloaded before
			// the domain loads again.
			LoadSector(DomainGameEntity.CurrentModel.Player.CurrentSector);
		}

		/// <summary>
		/// Invoked when the game entity's domain is unloaded.
		/// </summary>
		protected override void OnDomainUnload()
		{
			base.OnDomainUnload();

			UnloadSector();
		}

		/// <summary>
		/// Loads the game entity's world data.
		/// </summary>
		private void LoadSector(Sector sector)
		{
			// WorldData doubles as the "loaded" flag; UnloadSector clears it, which is what allows
			// the next load.
			if (WorldData != null)
				throw new InvalidOperationException("Sector already loaded!");
			else
				WorldData = sector;

			// Calculate model bounds.
			ModelBounds = new Vector3(sector.Spatial.Width, sector.Spatial.Length);

			// Get the world bounds of the map.
			WorldBounds = UserInterface.GetWorldBounds();

			// Calculate the scale from model to world space.
			ModelToWorldScale = Mathf.Min(WorldBounds.x / ModelBounds.x, WorldBounds.y / ModelBounds.y);

			// Create a map model entity transform based on new values.
			modelEntityMatrix = new ModelEntityTranslationMatrix(
				sector.Spatial.X,
				sector.Spatial.Y,
				sector.Spatial.Width,
				sector.Spatial.Length,
				ModelToWorldScale,
				ModelEntityTranslationMatrix.TranslationModes.XY);

			// Check that the scale here isn't NaN or infinity (division of zero).
			if (float.IsInfinity(ModelToWorldScale) || float.IsNaN(ModelToWorldScale))
				throw new Exception("Sector map generation failed, sector appears to have invalid dimensions.");

			// Generate location game entities.
			GenerateLocations();

			// Invoke the post sector load event.
			OnPostSectorLoad.Invoke();
		}

		/// <summary>
		/// Builds one entity per building, then the lookup dictionary and the point grids;
		/// LoadSector must have set ModelToWorldScale and the matrix first.
		/// </summary>
		private void GenerateLocations()
		{
			if (WorldData == null)
				throw new InvalidOperationException("Sector data not assigned.");

			// Get all buildings.
			var buildings = WorldData.TownMap.AllBuildings;

			// Create the map icon bounds.
			Rect mapIconBounds = new Rect();

			// Cache building bounds.
			var boundCache = new Dictionary<Location, Rect>();

			// Calculate map bounds accounting for overlap.
			foreach (var building in buildings)
			{
				// Dictionary.Add throws on a duplicate building, so each location must appear once
				// in AllBuildings.
				var bounds = LocationGameEntity.GetLocationBounds(building);

				// Cache the bounds for faster access later.
				boundCache.Add(building, bounds);

				// Take the maximum bounds.
				mapIconBounds.width = Mathf.Max(bounds.width, mapIconBounds.width);
				// Every icon shares the largest footprint so markers are the same size; for bounds
				// 2x3 and 4x1 the shared size is 4x3, squared below to 4x4.
				mapIconBounds.height = Mathf.Max(bounds.height, mapIconBounds.height);
			}

			// Square up the new bounds.
			mapIconBounds.width = mapIconBounds.height = Mathf.Max(mapIconBounds.width, mapIconBounds.height);

			// Create a dictionary that will link locations to building game entities.
			var locationToEntity = new Dictionary<Location, LocationGameEntity>();

			// Instantiate game entities.
			float scale = 1f;
			// With scale at 1 this is just ModelToWorldScale on both axes.
			var drawingScale = new Vector3(ModelToWorldScale, ModelToWorldScale) * scale;
			foreach (var building in buildings)
			{
				var entity = GameEntityManager.GetNewGameEntityForWorld<LocationGameEntity>(null);
				entity.transform.SetParent(UserInterface.MapAnchor, false);
				entity.transform.localEulerAngles = Vector3.zero;
				entity.transform.localScale = Vector3.one;

				Vector3 p = ModelToWorldPosition(new Vector2(building.Spatial.X, building.Spatial.Y), true);
				// Random jitter of up to 0.15 world units on each axis, applied after rounding to
				// the sector point, so markers do not sit exactly on the grid.
				p += new Vector3(Rng.Range(-1f, 1f), Rng.Range(-1f, 1f), 0f) * 0.15f;

				entity.transform.localPosition = p;

				var uiIconBounds = mapIconBounds;
				// Keeps the shared icon size but moves it to this building's own bounds centre.
				uiIconBounds.center = boundCache[building].center;

				entity.LoadLocation(building, uiIconBounds, boundCache[building], drawingScale);

				locationToEntity.Add(building, entity);
			}

			// Create a read only dictionary.
			this.locationToEntity = new ReadOnlyDictionary<Location, LocationGameEntity>(locationToEntity);

			// Runs only once all entities are registered, so UI updates that look up other
			// locations through WorldDataToEntity can find them.
			foreach (var entity in locationToEntity.Values)
			{
				entity.UserInterface.UpdateLocationUIData();
			}

			drawingMatrix = new ModelEntityTranslationMatrix(
				WorldData.Spatial.X,
				WorldData.Spatial.Y,
				WorldData.Spatial.Width,
				WorldData.Spatial.Length,
				ModelToWorldScale,
				ModelEntityTranslationMatrix.TranslationModes.XY);

			var allLocations = WorldData.Hierarchy.Children;

			// Casting truncates, so a width of 10.7 gives 10 columns; a location at or beyond the
			// truncated bound throws IndexOutOfRangeException.
			locationGrid = new Location[(int)ModelBounds.x, (int)ModelBounds.y];

			// Two locations on the same point leave the last one in the cell.
			foreach (Location location in allLocations)
				locationGrid[(int)location.Spatial.X, (int)location.Spatial.Y] = location;

			roadGrid = new Road[(int)ModelBounds.x, (int)ModelBounds.y];

			foreach (var pair in WorldData.TownMap.Roads.RoadLookup)
				roadGrid[(int)pair.Key.Spatial.X, (int)pair.Key.Spatial.Y] = pair.Value;
		}

		/// <summary>
		/// Converts a world data location to a location game entity.
		/// </summary>
		public static LocationGameEntity WorldDataToEntity(Location location)
		{
			// Goes through the singleton instance, so only the map currently loaded is searched.
			var dict = GameEntityManager.Controller<MapGameEntity>.Instance.locationToEntity;

			if (dict == null)
				throw new InvalidOperationException("Sector is not loaded.");

			// Returns null for a location with no entity instead of throwing.
			dict.TryGetValue(location, out var entity);

			return entity;
		}

		/// <summary>
		/// No bounds check: x and y must lie in [0, ModelBounds) and a sector must be loaded, else
		/// the array access throws.
		/// </summary>
		public Location GetLocationAtPoint(int x, int y)
		{
			return locationGrid[x, y];
		}

		public Road GetRoadAtPoint(int x, int y)
		{
			return roadGrid[x, y];
		}

		private void UnloadSector()
		{
			// Invoke unload event.
			OnPreSectorUnload.Invoke();

			// Reset some fields.
			WorldData = null;
			// Zero scale and identity matrices mean conversions made after unloading no longer
			// reflect the old sector.
			ModelBounds = Vector3.zero;
			WorldBounds = Vector3.zero;
			ModelToWorldScale = 0;
			modelEntityMatrix = ModelEntityTranslationMatrix.Identity;
			drawingMatrix = ModelEntityTranslationMatrix.Identity;
			locationToEntity = null;
			locationGrid = null;
			roadGrid = null;

			// Recycle all entities.
			GameEntityManager.RecycleEntities<LocationGameEntity>();
		}

		public Vector3 ModelToWorldPosition(Vector2 position, bool roundToNearestSectorPoint = false)
		{
			return modelEntityMatrix.ModelVectorToWorldVector(position, roundToNearestSectorPoint);
		}

		public Vector3 ModelToDrawingPosition(Vector2 position)
		{
			return drawingMatrix.ModelVectorToWorldVector(position, true);
		}

		public Rect ModelBoundsToDrawingRect(BoxSpatial modelBox)
		{
			return drawingMatrix.ModelBoundsToWorldBounds(modelBox);
		}

		public static float CalculateMapCellSize()
		{
			if (!DomainGameEntity.IsDomainLoaded)
				throw new InvalidOperationException("Domain must be loaded to calculate cell size.");

			// One map cell is 2.5% of a model unit in world space; with a scale of 40 the cell
			// size is 1.
			return GameEntityManager.Controller<MapGameEntity>.Instance.ModelToWorldScale * 0.025f;
		}

		#region IGameEntity

		protected override void OnGameEntityRecycle()
		{
			UnloadSector();
		}

		#endregion

		#region IGameEntitySupportsSaveLoad

		/// <summary>
		/// Saves states to save file.
		/// </summary>
		void IGameEntitySupportsSaveLoad.SaveState(IDictionary<string, string> saveData)
		{
			// Selection is saved by location hash in invariant culture so LoadState can parse it
			// back under any locale.
			if (MapWorldControl.IsLocationSelected)
				saveData.Add("LastSelectedLocation", ((IHashable)MapWorldControl.SelectedLocation.Entity.WorldData).Hash.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Loads states from save file.
		/// </summary>
		void IGameEntitySupportsSaveLoad.LoadState(IDictionary<string, string> saveData)
		{
			// A missing key or an unreadable hash leaves the selection unchanged.
			if (saveData.TryGetValue("LastSelectedLocation", out var stringHash) && ulong.TryParse(stringHash, NumberStyles.Any, CultureInfo.InvariantCulture, out var hash))
			{
				// Searches the active sector's children, so a hash from another sector finds
				// nothing and nothing gets selected.
				var hashable = Hashing.FindFirstHashableOfType<Location>(DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children, hash);

				if (hashable != null)
				{
					var entity = WorldDataToEntity(hashable);

					if (entity != null)
					{
						LocationWorldControl.InvokeLocationSelectionEvent(entity.UserInterface);
					}
				}
			}
		}

		#endregion
	}
}
