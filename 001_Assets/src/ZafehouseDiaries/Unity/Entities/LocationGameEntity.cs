/*
 * Binds a Location model to its on-screen map. LoadLocation computes one model-to-world scale,
 * sizes the UI collider and selector from it, and spawns a partition entity for each child place
 * and a portal entity for each entrance under the internals anchor. While a location is loaded,
 * the entity listens for phase pre-transitions, so entering DO_ORDERS cancels missions here that
 * have no assigned agents. The mission queries scan the missions held at every location of the
 * active sector. Recycling the entity unloads it: spawned entities go back to the manager, lookups
 * are cleared, and the phase handler is removed, which lets LoadLocation run again.
 */
using Dalrolin.Unity.Entities;
using UnityEngine;

using Dalrolin.Linq;
using Dalrolin.Data;
using Dalrolin.Collections.Generic;
using Dalrolin.Unity;
using System;
using System.Collections.Generic;

using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary> 
	/// Handles the properties for a location - a self-contained part of the world map. 
	/// </summary> 
	public class LocationGameEntity : GameEntity<Location, LocationWorldControl>
	{
		/// <summary>
		/// Maps each child Partition model to the entity spawned for it. GeneratePartitions fills
		/// it, WorldDataToEntity reads it, and UnloadLocation clears it.
		/// </summary>
		Dictionary<Partition, PartitionGameEntity> partitionModelToPartitionEntity = new Dictionary<Partition, PartitionGameEntity>();

        /// <summary>
        /// Converts model-space rects and vectors into world space from the lot bounds and
        /// ModelToWorldScale. It is set in LoadLocation before partitions are generated and reset
        /// to Identity on unload.
        /// </summary>
        private ModelEntityTranslationMatrix modelEntityMatrix;
        public ReadOnlyHashSet<PartitionGameEntity> Partitions { get; private set; }
        public ReadOnlyHashSet<PortalGameEntity> Portals { get; private set; }

        public Vector3 WorldBounds { get; private set; }
        /// <summary>
        /// Built with the two-argument Vector3 constructor, so z is always 0. ModelBounds comes
        /// from the lot bounds and RealModelBounds from the real bounds.
        /// </summary>
        public Vector3 ModelBounds { get; private set; }
        public Vector3 RealModelBounds { get; private set; }

        /// <summary>
        /// The smaller of the per-axis world/model ratios, so the whole model fits inside
        /// WorldBounds without distortion.
        /// </summary>
        public float ModelToWorldScale { get; private set; }

        protected override void OnStart()
        {
            base.OnStart();
        }

        /// <summary>
        /// Registered in LoadLocation and removed in UnloadLocation. Only a transition into
        /// DO_ORDERS cancels missions.
        /// </summary>
        private void OnPhaseTransition(TransitionData data)
        {
            if (data.NextPhase.Flag == Phase.Phases.DO_ORDERS)
            {
                CancelEmptyMissions();
            }
        }

        /// <summary> 
        /// Is a location defined for this entity? 
        /// </summary> 
        public bool IsLocationLoaded
        {
            get
            {
                return WorldData != null;
            }
        }

        public bool IsInvestigated
        {
            get
            {
                return false;
            }
        }

        /// <summary> 
        /// Has to be in a location and accessible to do stuff. 
        /// </summary> 
        public bool IsInaccessible
        {
            get
            {
                // With no location loaded this returns false, so an unloaded entity does not count
                // as inaccessible.
                if (WorldData == null)
                {
                    return false;
                }

                return WorldData.Accessibility != Location.Accessibilities.ACCESSIBLE;
            }
        }

        /// <summary>
        /// Returns the union of the children's spatial rects. With tight, only children whose
        /// IsOutdoor is false are included, which gives the indoor footprint. In tight mode every
        /// child is cast to Partition, so a child of another type would throw InvalidCastException.
        /// </summary>
        public static Rect GetLocationBounds(Location location, bool tight = false)
        {
            Rect re = new Rect();
            HashSet<PlaceData> children = location.Hierarchy.Children;

            if (tight)
            {
                // The list is taken from a pool and disposed when the using block ends, so it can
                // be reused.
                using (PooledList<Rect> children_spatials_pl =
                    PooledList<Rect>.GetFreeCollection())
                {
                    children
                        .Where(x => ((Partition)x).IsOutdoor == false)
                        .Select(x => (Rect)x.Spatial)
                        .CopyTo(children_spatials_pl, true);

                    re = children_spatials_pl.UnionOf();
                }
            }
            else
            {
                using (PooledList<Rect> children_spatials_pl =
                    PooledList<Rect>.GetFreeCollection())
                {
                    children
                        .Select(x => (Rect)x.Spatial)
                        .CopyTo(children_spatials_pl, true);

                    re = children_spatials_pl.UnionOf();
                }
            }

            return re;
        }

        /// <summary>
        /// Loads a location and generates a model transformation toward a specified world bounds. 
        /// </summary> 
        /// <param name="location">The location to load.</param>
        /// <param name="locationBounds"></param>
        /// <param name="realLocationBounds"></param>
        /// <param name="worldBounds"></param>
        public void LoadLocation(Location location, Rect locationBounds, Rect realLocationBounds, Vector3 worldBounds)
        {
            // A second load without an unload throws here, before any state is changed.
            if (this.WorldData != null)
                throw new InvalidOperationException("Location entity already has location data defined. Unload location first.");

            this.WorldData = location;

            HashSet<PlaceData> children = this.WorldData.Hierarchy.Children;

            ModelBounds = new Vector3(locationBounds.width, locationBounds.height);
            RealModelBounds = new Vector3(realLocationBounds.width, realLocationBounds.height);
            WorldBounds = worldBounds;

            // Example: world 10x5 and model 20x20 give min(0.5, 0.25) = 0.25. If both model
            // dimensions are zero, the result is infinite or NaN, and the check below rejects it.
            ModelToWorldScale = Mathf.Min(WorldBounds.x / ModelBounds.x, WorldBounds.y / ModelBounds.y);

            if (float.IsInfinity(ModelToWorldScale) ||
                float.IsNaN(ModelToWorldScale))
            {
                throw new Exception("Location map generation failed, location appears to have invalid dimensions.");
            }

            modelEntityMatrix = new ModelEntityTranslationMatrix(
                locationBounds,
                ModelToWorldScale,
                ModelEntityTranslationMatrix.TranslationModes.XY);

            // The collider is 1.5 times the scaled lot size and has a fixed thin depth. Example: a
            // 20x20 lot at scale 0.25 gives 5x5, then 7.5x7.5.
            Vector3 colliderSize =
                (new Vector3(ModelBounds.x, ModelBounds.y) * ModelToWorldScale) * 1.5f;
            colliderSize.z = 0.04f;
            this.UserInterface.BoxCollider.size = colliderSize;

            // Three UI sizes share the same scale: WorldSize uses the real bounds, WorldSizeLot
            // the lot bounds, and WorldSizeTight the indoor-only union.
            this.UserInterface.WorldSize = new Vector2(
                realLocationBounds.width, realLocationBounds.height) * ModelToWorldScale;

            this.UserInterface.WorldSizeLot = new Vector2(
                locationBounds.width, locationBounds.height) * ModelToWorldScale;

            Rect TIGHT_BOUNDS = GetLocationBounds(location, tight: true);
            this.UserInterface.WorldSizeTight = new Vector2(
                TIGHT_BOUNDS.width, TIGHT_BOUNDS.height) * ModelToWorldScale;

            this.UserInterface.LocationSelector.transform.localScale =
                Vector3.one * ModelToWorldScale * 0.2f;

            // Must run after WorldData and modelEntityMatrix are set, because it reads both. The
            // handler is subscribed last, once the location is fully built.
            GeneratePartitions();

            PhaseInterop.SubscribeToPreTransitions(OnPhaseTransition);
        }

        private void UnloadLocation()
        {
            if (this.WorldData == null)
            {
                return;
            }

            ModelBounds = Vector3.zero;
            WorldBounds = Vector3.zero;
            RealModelBounds = Vector3.zero;
            ModelToWorldScale = 0;

            modelEntityMatrix = ModelEntityTranslationMatrix.Identity;

            // The dictionary values are the same entities that Partitions exposes, so each
            // partition entity is recycled once.
            GameEntityManager.RecycleEntities(
                partitionModelToPartitionEntity.Values,
                eraseDependencies: false);
            GameEntityManager.RecycleEntities(
                Portals,
                eraseDependencies: false);

            // The dictionary is cleared so that the next load's Add calls do not hit keys left
            // from this location.
            Partitions = null;
            partitionModelToPartitionEntity.Clear();
            Portals = null;

            PhaseInterop.UnsubscribeToPreTransitions(OnPhaseTransition);

            // WorldData is cleared last. IsLocationLoaded then reads false, and LoadLocation
            // accepts a new location.
            WorldData = null;
        }

		private void GeneratePartitions()
		{
			// Store a reference to the children so they don't have enumerate each time.
			HashSet<PlaceData> children = WorldData.Hierarchy.Children;
			RectTransform PART_ANCH = UserInterface.InternalsAnchor;

            PartitionGameEntity partitionEntity;
            Rect bounds;
            Vector3 LOCALIZE_MODEL_POSITION;
            // Each child is cast to Partition. The entity is spawned at a zero local position and
            // reparented with worldPositionStays false, so its local transform is kept relative to
            // the anchor. Then its world-space bounds are applied.
            foreach (Partition child in children)
            {
                LOCALIZE_MODEL_POSITION = new Vector3();

                partitionEntity = GameEntityManager.GetNewGameEntityForWorld<PartitionGameEntity>(parent: null, localPosition: LOCALIZE_MODEL_POSITION);
                partitionEntity.WorldData = child;
                bounds = modelEntityMatrix.ModelBoundsToWorldBounds(child.Spatial);

                partitionEntity.transform.SetParent(PART_ANCH, false);
                partitionEntity.transform.localEulerAngles = Vector3.zero;
                partitionEntity.GetComponent<PartitionWorldControl>().SetPositionAndDimensions(bounds);

                partitionModelToPartitionEntity.Add(child, partitionEntity);
            }

            Partitions = new ReadOnlyHashSet<PartitionGameEntity>(
                new HashSet<PartitionGameEntity>(partitionModelToPartitionEntity.Values));

            // Only portals that reach placement are added to this set and exposed through Portals.
            HashSet<PortalGameEntity> portals = new HashSet<PortalGameEntity>();
            foreach (Entrance entrance in WorldData.EntranceInfo.Entrances)
			{
				LOCALIZE_MODEL_POSITION = new Vector3();
				PortalGameEntity portalEntity = GameEntityManager.GetNewGameEntityForWorld<PortalGameEntity>(parent: null, localPosition: LOCALIZE_MODEL_POSITION);
				portalEntity.WorldData = WorldData;
                portalEntity.EntranceWorldData = entrance;

                Partition roomA = entrance.RoomA;
                Partition roomB = entrance.RoomB;

                // An entrance missing either room gets no placement; it is logged as a warning and
                // skipped.
                if (roomA == null || roomB == null)
                {
                    Debugging.Log("[LOCATION ENTITY GENERATION] Skipped portal placement, RoomA or RoomB was null.", Debugging.MessageTypes.Warning);

                    continue;
                }

                Vector3 pos1 = entrance.Position1;
                Vector3 pos2 = entrance.Position2;

                // Swaps the endpoints when RoomA is a corridor and RoomB a room, or when RoomB is
                // outdoor. This reverses pos1 - pos2, which turns the rotation chosen below by 180
                // degrees.
                if ((roomA.IsCorridor && roomB.IsRoom) || roomB.IsOutdoor)
                    GeneralUtilities.Swap(ref pos1, ref pos2);

                pos1 = modelEntityMatrix.ModelVectorToWorldVector((Vector2)pos1, true);
                pos2 = modelEntityMatrix.ModelVectorToWorldVector((Vector2)pos2, true);

				// The portal is a square of one model unit in world size, centred on the midpoint
				// of the two endpoints. Example: at scale 0.25 it is 0.25x0.25.
				Vector3 middle = Vector3.Lerp(pos1, pos2, 0.5f);
				Vector2 posDiff = Vector2.one * ModelToWorldScale;
				Vector3 rotDis = pos1 - pos2;
				Vector3 rotDiffNorm = rotDis.normalized;
				Vector3 rotationOffset = new Vector3(0, 0, 0);
				// The direction is matched by exact equality. For example, pos1 - pos2 = (2,0)
				// normalises to (1,0) and gives 270; -x gives 90, +y gives 0, and -y gives 180. A
				// diagonal or zero-length difference matches nothing, so the rotation stays 0.
				if (rotDiffNorm.x == 1.0f)
				{
					rotationOffset.z = 270.0f;
				}
				else if (rotDiffNorm.x == -1.0f)
				{
					rotationOffset.z = 90.0f;
				}
				else if (rotDiffNorm.y == 1.0f)
				{
					rotationOffset.z = 0.0f;
				}
				else if (rotDiffNorm.y == -1.0f)
				{
					rotationOffset.z = 180.0f;
				}

				Rect portalPlacement = new Rect(0, 0, posDiff.x, posDiff.y);
				portalPlacement.center = middle;

				portalEntity.transform.SetParent(PART_ANCH, false);
				portalEntity.transform.localEulerAngles = rotationOffset;
				portalEntity.GetComponent<PortalWorldControl>().SetPositionAndDimensions(portalPlacement);

				portals.Add(portalEntity);
			}
			this.Portals = new ReadOnlyHashSet<PortalGameEntity>(portals);
		}

        /// <summary>
        /// Indexing the dictionary throws KeyNotFoundException for a partition that is not in the
        /// loaded location, or for any partition when nothing is loaded.
        /// </summary>
        public PartitionGameEntity WorldDataToEntity(Partition partition)
        {
            return partitionModelToPartitionEntity[partition];
        }

        /// <summary> 
        /// Does this location have any missions active for it? 
        /// </summary> 
        public bool IsMissionDestination
        {
            get
            {
                if (DomainGameEntity.IsDomainLoaded == false)
                {
                    return false;
                }

                if (this.WorldData == null)
                {
                    return false;
                }

                // A mission counts only if it targets this location, is ASSIGNED, and has at least
                // one assigned agent. Each place in the active sector is cast to Location.
                foreach (PlaceData place
                    in DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children)
                {
                    foreach (Mission mission in ((Location)place).MissionController.MissionsHere)
                    {
                        if (mission.Destination == WorldData &&
                            mission.Status == Mission.Statuses.ASSIGNED &&
                            mission.Assigned.Count > 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary> 
        /// Performs a quick reconfiguration on an arriving empty mission to discard it. 
        /// </summary> 
        public void CancelEmptyMissions()
        {
            // Filters the missions held at this location, not the missions destined for it, down
            // to those with no assigned agents. Each one has its cargo cleared before it is
            // cancelled.
            Query<Mission> emptyMissions = WorldData.MissionController.MissionsHere.Where(x => x.Assigned.Count == 0);

            if (emptyMissions.Count > 0)
            {
                Debugging.Log($"[ENTITY] Cancelling {emptyMissions.Count} empty missions.");
            }

            foreach (var mission in emptyMissions.Consume())
            {
                mission.ClearCargo(false);
                mission.Cancel();
            }
        }

        // Movement/survivor-related stuff.

        /// <summary>
        /// Determines if survivors are here.
        /// </summary>
        public bool AreSurvivorsHere()
        {
            // Requires a loaded location; with WorldData null this throws NullReferenceException.
            return this.WorldData.Agents.AgentsHere.Count > 0;
        }

        /// <summary>
        /// Determines if a survivor is present at this location.
        /// </summary>
        /// <param name="survivor"></param>
        public bool IsSurvivorHere(AgentWorldData survivor)
        {
            // True when the survivor's current location is this entity's location.
            return survivor.Place.CurrentLocation == this.WorldData;
        }

        /// <summary>
        /// Determines if a survivor has any mission arriving here.
        /// </summary>
        /// <param name="survivor"></param>
        public bool DoesSurvivorHaveMissionToHere(AgentWorldData survivor)
        {
            return GetSurvivorMissionToHere(survivor) != null;
        }

        /// <summary> 
        /// Returns the first assigned mission to here. 
        /// </summary> 
        public Mission GetFirstMissionToHere()
        {
            // Unlike IsMissionDestination, this ignores whether any agents are assigned and does
            // not check that the domain is loaded. It returns null when no mission matches.
            return DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children
                .CastTo<Location>()
                .SelectMany(x => x.MissionController.MissionsHere)
                .FirstOrDefault(x => x.Status == Mission.Statuses.ASSIGNED && x.Destination == WorldData);
        }

        /// <summary> 
        /// If they have a mission here, they will return it. 
        /// </summary> 
        /// <param name="survivor">The survivor to check for the mission for.</param>
        public Mission GetSurvivorMissionToHere(AgentWorldData survivor)
        {
            // Only the first mission at the survivor's current location that lists the survivor is
            // examined. If that mission targets another location or is not ASSIGNED, the result is
            // null, even if a later mission would match.
            Mission targetMission = survivor.Place.CurrentLocation.MissionController.MissionsHere
                .FirstOrDefault(x => x.Assigned.Contains(survivor));

            if (targetMission == null)
            {
                return null;
            }

            if (targetMission.Destination != WorldData)
            {
                return null;
            }

            if (targetMission.Status != Mission.Statuses.ASSIGNED)
            {
                return null;
            }

            return targetMission;
        }

        /// <summary>
        /// Recycling is the only caller of UnloadLocation shown, so the entity is reset every time
        /// it returns to the pool.
        /// </summary>
        protected override void OnGameEntityRecycle()
        {
            UnloadLocation();
        }
    }
}
