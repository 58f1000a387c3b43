/*
 * Keeps the survivor panels of the user interface in line with the model's survivors, and holds
 * static helpers for equipment, infection and orders or missions. OnStart hooks game-state, watch,
 * domain and order-removal events. These call PerformSurvivorUpdate to refresh the panels, and
 * call the Orders helpers to snapshot which survivors are resting and, one late-update frame
 * later, to put back to sleep the survivors who woke with nothing assigned. Orders keeps two
 * pieces of static state, the resting snapshot and a cache of map-token formation positions per
 * origin and destination, and both are cleared on domain unload. The assignment helpers detach an
 * agent through RemoveAgentFromAllMissionsAndOrders before assigning it elsewhere, and they
 * announce changes through the static UnityEvents declared at the top of the class.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using static Assets.Scripts.WorldData.Agents.InventoryData;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Data;
using Dalrolin.Unity;
using Dalrolin.Core;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.UserInterface;
using Dalrolin.Linq;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Text;
using Dalrolin.Collections.Generic;
using Dalrolin.Collections;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// Entity that reacts to game-state, watch and domain events by refreshing survivor panels and
    /// resting states; its nested static classes work without any instance.
    /// </summary>
    public class SurvivorManagerGameEntity : GameEntityWithUI<SurvivorManagerUserInterfaceObject>, IGameEntityNoPool
    {
        /// <summary>
        /// Static events shared by every instance and by any listener; the order helpers below
        /// raise them after the model has already been changed.
        /// </summary>
        public static AgentOrderEvent OnAgentAddedToOrder = new AgentOrderEvent();
        /// <summary>
        /// Raised with the agent and the order it left; RemoveAgentFromAllMissionsAndOrders raises
        /// it once per call with only the last order it changed.
        /// </summary>
        public static AgentOrderEvent OnAgentRemovedFromOrder = new AgentOrderEvent();
        /// <summary>
        /// Raised once per agent by ChangeMissionType, carrying the newly created mission.
        /// </summary>
        public static AgentOrderEvent OnAgentMissionChanged = new AgentOrderEvent();
        /// <summary>
        /// Raised by AssignItemToAgent and UnassignItemFromAgent after the inventory slot has been
        /// updated.
        /// </summary>
        public static AgentEvent OnAgentEquipmentChanged = new AgentEvent();

        /// <summary>
        /// A concrete subclass is needed because Unity's generic UnityEvent types are abstract and
        /// cannot be instantiated directly.
        /// </summary>
        [System.Serializable]
		public class AgentEvent : UnityEngine.Events.UnityEvent<AgentWorldData>
		{

		}

        /// <summary>
        /// Same pattern as AgentEvent, with a second argument for the order involved.
        /// </summary>
        [System.Serializable]
        public class AgentOrderEvent : UnityEngine.Events.UnityEvent<AgentWorldData, Order>
        {

        }

        /// <summary>
        /// Registers the handlers that drive every refresh in this class; base.OnStart runs first
        /// so the entity is set up before events can reach it.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
            WatchGameEntity.OnWatchStartTimeAcceleration.AddListener(this.OnWatchStart);
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(this.OnWatchEnd);
            // Missions are cancelled on the pre-unload event, while the domain is still loaded;
            // CancelAllMissionsForPreDomainUnload does nothing once IsDomainLoaded is false.
            DomainGameEntity.OnPreDomainUnload.AddListener(OnPreDomainUnload);
            // Any removal of an agent from an order schedules a resting check, so an agent freed
            // from work can be put back to sleep.
            OnAgentRemovedFromOrder.AddListener(OnOrderRemoval);
        }

        /// <summary>
        /// Entering the map state schedules a check for survivors who woke but have no work.
        /// </summary>
        void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is MapWorldGameState)
            {
                // The check is deferred to the next late update rather than run here, so it reads
                // the agents' state after the rest of this frame's changes are in place.
                Events.ScheduleActionForNextLateUpdateFrame(Orders.CheckAgentRestingStates);
            }
        }

        /// <summary>
        /// The removal event fires partway through reassignment: AssignAgentToOrder raises it from
        /// RemoveAgentFromAllMissionsAndOrders and only then calls AssignAgent. Deferring the check
        /// keeps it from treating the agent as idle and putting it to sleep in that gap.
        /// </summary>
        void OnOrderRemoval(AgentWorldData agent, Order order)
        {
            Events.ScheduleActionForNextLateUpdateFrame(Orders.CheckAgentRestingStates);
        }

        /// <summary>
        /// On load, panels are rebuilt first, and then the resting snapshot is taken from the
        /// freshly loaded model.
        /// </summary>
        protected override void OnDomainLoad()
        {
            base.OnDomainLoad();
            PerformSurvivorUpdate();
            Orders.UpdateAgentRestingStates();
        }

        /// <summary>
        /// Runs before the model is torn down so that missions can still be reached and cancelled.
        /// </summary>
        void OnPreDomainUnload()
        {
            Orders.CancelAllMissionsForPreDomainUnload();
        }

        /// <summary>
        /// Clears the static caches in Orders, so formations and resting agents from the old domain
        /// are not carried into the next one.
        /// </summary>
        protected override void OnDomainUnload()
        {
            base.OnDomainUnload();
            Orders.OnDomainUnload();
        }

        /// <summary>
        /// Leaving a cinematic or a new-arrival state rebuilds the survivor panels; other states
        /// are ignored here.
        /// </summary>
        void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is CinematicGameState || gameState is NewArrivalWorldGameState)
            {
                PerformSurvivorUpdate();
            }
        }

        /// <summary>
        /// After time acceleration ends, panels are refreshed and the resting snapshot is retaken,
        /// so later checks compare against the post-watch state.
        /// </summary>
        void OnWatchEnd(WatchGameEntity.WatchAccelerationData eventData)
        {
            PerformSurvivorUpdate();
            Orders.UpdateAgentRestingStates();
        }

        /// <summary>
        /// Watch start drops the cached formations so map tokens get new positions computed from
        /// the missions' current progress.
        /// </summary>
        void OnWatchStart(WatchGameEntity.WatchAccelerationData eventData)
        {
            Orders.OnWatchStart(eventData);
        }

        /// <summary>
        /// Works in two passes. The first enables or disables the existing panels by whether their
        /// photo entity still holds a living agent. The second gives a free panel to each model
        /// survivor not yet shown. Finally the survivor UI is redrawn.
        /// </summary>
        public void PerformSurvivorUpdate()
        {
            foreach (SurvivorManagerUserInterfaceObject.PlayerAgentUI x in SurvivorManagerUserInterfaceObject.AllPlayerAgentUIElements)
            {
                bool isAgentEntityInUse = IsAgentEntityInUse(x.Photo.Entity);
                // For example, a panel whose agent has died is cleared and disabled, while a
                // disabled panel whose entity holds a living agent again is re-enabled.
                if (!isAgentEntityInUse && x.IsEnabled)
                {
                    x.Clear();
                    x.Disable();
                }
                else if (isAgentEntityInUse && !x.IsEnabled)
                {
                    x.Enable();
                }
            }

            // Collects the agents already shown in current panels; panels whose photo has no world
            // data are skipped. The pooled set is disposed at the end of the block and must not
            // escape it.
            using (var currentSurvivors = SurvivorManagerUserInterfaceObject
                .CurrentSurvivorUIElements
                .ToQuery()
                .WhereSelect(x => x.Photo.Entity.WorldData != null, x => x.Photo.Entity.WorldData)
                .ToPooledHashSet())
            {
                // Only survivors missing from the set built above get a new panel, so running this
                // twice in a row adds nothing the second time.
                foreach (var survivor in DomainGameEntity.CurrentModel.Survivors.Where(x => !currentSurvivors.Contains(x)).Consume())
                {
                    if (!SurvivorManagerUserInterfaceObject.TryGetFreeSurvivorUIElement(out var robjPlayerAgent))
                    {
                        // Thrown when the UI has fewer free panels than there are new survivors;
                        // panels already filled earlier in this loop stay filled.
                        throw new System.InvalidOperationException("Can't get new UI element for survivor!");
                    }

                    robjPlayerAgent.Set(survivor);
                }
            }

            UserInterface.UpdateSurvivorUI();
        }

        /// <summary>
        /// Builds the display name. A null agent throws. Without line breaks it returns FullName.
        /// Otherwise it returns the first name, then a newline and the second name when one exists:
        /// for example, "Ann" with second name "Lee" gives "Ann", a newline, then "Lee", while an
        /// empty second name gives just "Ann".
        /// </summary>
        public static string ParseSurvivorUIName(AgentWorldData agent, bool lineBreakBetweenNames = true)
        {
            if (agent == null)
            {
                throw new System.ArgumentNullException("Agent is null.");
            }

            if (!lineBreakBetweenNames)
            {
                return agent.Identity.FullName;
            }

            // The string is produced inside the using block, before the shared builder is
            // disposed.
            using (var ssb = SharedStringBuilder.GetSharedStringBuilder())
            {
                ssb.Append(agent.Identity.FirstName);

                if (!string.IsNullOrEmpty(agent.Identity.SecondName))
                {
                    ssb.AppendLine();
                    ssb.Append(agent.Identity.SecondName);
                }

                return ssb.ToString();
            }
        }

        /// <summary>
        /// An entity counts as in use only if it is still registered with GameEntityManager, has
        /// agent data, and that agent is not dead; the generic constraint lets any agent-backed
        /// entity type be checked.
        /// </summary>
        public static bool IsAgentEntityInUse<TEntity>(TEntity entity) where TEntity: GameEntity<AgentWorldData>
        {
            if (!GameEntityManager.DoesEntityExist(entity))
            {
                return false;
            }

            if (entity.WorldData == null)
            {
                return false;
            }

            if (entity.WorldData.Status.IsDead)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a new pooled set of the player's survivors; the caller holds it and decides when
        /// it is disposed.
        /// </summary>
        public static PooledHashSet<AgentWorldData> GetSurvivors()
        {
            DomainGameEntity.ErrorIfNoDomain("Can't get agents without domain.");
            return DomainGameEntity.CurrentModel.Player.Survivors.ToPooledHashSet();
        }

        /// <summary>
        /// Finds the first photo entity that is marked as a survivor photo and shows this agent;
        /// returns null when there is none.
        /// </summary>
        public static PhotoGameEntity GetPhotoEntityForSurvivor(AgentWorldData agent)
        {
            DomainGameEntity.ErrorIfNoDomain("Can't get agent photos without a domain!");
            return GameEntityManager
                .GetEntitiesOfType<PhotoGameEntity>()
                .FirstOrDefault(x => x.IsSurvivorPhoto && x.WorldData == agent, true);
        }

        /// <summary>
        /// Helpers for choosing and changing what a survivor carries in its equipment slots.
        /// </summary>
        public static class Equipment
        {
            /// <summary>
            /// Counts the candidates by filling a temporary pooled set through
            /// GetEquippableItemsAvailableToAgent; the set is disposed before the method returns.
            /// </summary>
            public static int GetEquippableItemCountForAgent(AgentWorldData agent, Slots slot, bool includeCurrentEquipped = false)
            {
                using (var freeArtifactCollection = PooledHashSet<ArtifactWorldData>.GetFreeCollection())
                {
                    GetEquippableItemsAvailableToAgent(agent, slot, freeArtifactCollection, includeCurrentEquipped);
                    return freeArtifactCollection.Count;
                }
            }

            /// <summary>
            /// Adds to the caller's set, without clearing it, the visible artifacts at the agent's
            /// current location that no living survivor carries. PRIMARY takes items with a combat
            /// or sniping bonus; SECONDARY takes items whose category is PROTECTION. With
            /// includeCurrentEquipped, the agent's own item for that slot is added as well.
            /// </summary>
            public static void GetEquippableItemsAvailableToAgent(AgentWorldData agent, Slots slot, HashSet<ArtifactWorldData> artifacts, bool includeCurrentEquipped = false)
            {
                var location = agent.Place.CurrentLocation;
                // The exclusion set covers every living survivor, this agent included, so the
                // agent's own equipped item is left out unless includeCurrentEquipped adds it
                // back.
                using (var equipped = DomainGameEntity
                    .CurrentModel
                    .Survivors
                    .Where(x => x.Status.IsAlive)
                    .SelectMany(x => x.Inventory.All)
                    .ToPooledHashSet())
                {
                    // Slots other than PRIMARY and SECONDARY match no case, and the caller's set
                    // is left unchanged.
                    switch (slot)
                    {
                        case Slots.PRIMARY:
                            {
                                // The item already in the slot is added before the location's
                                // items, so a UI built from the set can keep showing the current
                                // choice.
                                if (includeCurrentEquipped)
                                {
                                    if (agent.Inventory.Primary != null)
                                    {
                                        artifacts.Add(agent.Inventory.Primary);
                                    }
                                }

                                // The filters run in order: visibility, then bonus, then the
                                // exclusion set; the query object is disposed when the using block
                                // ends.
                                using (var combatArtifacts = location.Artifacts.ArtifactsHere
                                    .Where(x => x.Concealment.Flag == ConcealmentState.Flags.VISIBLE)
                                    .Where(x => x.HasFinalBonus(ArtifactWorldData.FinalBonuses.COMBAT) || x.HasFinalBonus(ArtifactWorldData.FinalBonuses.SNIPING))
                                    .Where(x => !equipped.Contains(x)))
                                {
                                    artifacts.UnionWith(combatArtifacts);
                                    // The return ends this case, since C# does not allow falling
                                    // through to the next label; leaving the using blocks disposes
                                    // both the query and the exclusion set.
                                    return;
                                }
                            }
                        // Unlike IsProtectionItem, this slot selects by template category rather
                        // than by protection bonus value.
                        case Slots.SECONDARY:
                            {
                                if (includeCurrentEquipped)
                                {
                                    if (agent.Inventory.Secondary != null)
                                    {
                                        artifacts.Add(agent.Inventory.Secondary);
                                    }
                                }

                                // Same filter chain as PRIMARY, apart from the category test.
                                using (var combatArtifacts = location.Artifacts.ArtifactsHere
                                    .Where(x => x.Concealment.Flag == ConcealmentState.Flags.VISIBLE)
                                    .Where(x => x.Template.Category.Flag == ArtifactCategory.Flags.PROTECTION)
                                    .Where(x => !equipped.Contains(x)))
                                {
                                    artifacts.UnionWith(combatArtifacts);
                                    return;
                                }
                            }
                    }
                }
            }

            /// <summary>
            /// The inventory is changed before the event fires, so listeners read the new
            /// equipment.
            /// </summary>
            public static void AssignItemToAgent(AgentWorldData agent, Slots slot, ArtifactWorldData artifact)
            {
                agent.Inventory.Assign(slot, artifact);
                OnAgentEquipmentChanged.Invoke(agent);
            }

            /// <summary>
            /// Empties the slot, then notifies listeners in the same order as AssignItemToAgent.
            /// </summary>
            public static void UnassignItemFromAgent(AgentWorldData agent, Slots slot)
            {
                agent.Inventory.DumpSlot(slot);
                OnAgentEquipmentChanged.Invoke(agent);
            }

            /// <summary>
            /// Classifies an item by a fixed order of tests. A null item, or a template name
            /// containing "fists" in any letter case, is Unarmed. Any positive sniping bonus is
            /// Ranged. Everything else, including items with no combat bonus at all, is Melee.
            /// </summary>
            public static WeaponTypes GetWeaponTypeForItem(ArtifactWorldData artifact)
            {
                if (artifact == null)
                {
                    return WeaponTypes.Unarmed;
                }

                // The name test comes before the sniping test, so a fists template counts as
                // Unarmed even if it has a sniping bonus.
                if (artifact.Template.Name.ContainsIgnoreCase("fists"))
                {
                    return WeaponTypes.Unarmed;
                }

                if (artifact.GetFinalBonus(ArtifactWorldData.FinalBonuses.SNIPING) > 0)
                {
                    return WeaponTypes.Ranged;
                }

                return WeaponTypes.Melee;
            }

            /// <summary>
            /// Null counts as not protective; otherwise an item counts only if its protection bonus
            /// is above zero.
            /// </summary>
            public static bool IsProtectionItem(ArtifactWorldData artifact)
            {
                if (artifact == null)
                {
                    return false;
                }

                return artifact.GetFinalBonus(ArtifactWorldData.FinalBonuses.PROTECTION) > 0;
            }

            /// <summary>
            /// The three results of GetWeaponTypeForItem.
            /// </summary>
            public enum WeaponTypes
            {
                Unarmed,
                Melee,
                Ranged
            }
        }

        /// <summary>
        /// Status queries on agents.
        /// </summary>
        public static class Status
        {
            /// <summary>
            /// Returns the infection progress unchanged when it is non-zero. When it is exactly
            /// zero, a fever modifier turns the result into a small positive value, so callers
            /// testing for a value above zero treat a feverish agent as showing symptoms.
            /// </summary>
            public static float GetInfectionSeverity(AgentWorldData agent)
            {
                var agentZombieVirusValue = agent.Status.InfectionProgress;
                if (agentZombieVirusValue == 0)
                {
                    // For example, progress 0 with FEVER gives 0.001, and progress 0 without it
                    // gives 0.
                    agentZombieVirusValue = agent.Status.Modifiers.HasMod(Assets.Scripts.WorldData.Modifiers.Modifier.Flags.FEVER) ? 0.001f : 0f;
                }

                return agentZombieVirusValue;
            }
        }

        /// <summary>
        /// Static helpers that assign agents to orders and missions, allocate defense and breach
        /// rooms, and place moving tokens on the map; the two static fields below are shared by all
        /// callers.
        /// </summary>
        public static class Orders
        {
            /// <summary>
            /// Pairs an order with whether an agent was added to it or removed from it.
            /// </summary>
            public struct AgentOrderUpdateData
            {
                public readonly Order Order;
                public readonly OrderUpdateTypes UpdateType;

                public AgentOrderUpdateData(Order order, OrderUpdateTypes updateType)
                {
                    Order = order;
                    UpdateType = updateType;
                }

                public enum OrderUpdateTypes
                {
                    Added,
                    Removed
                }
            }

            /// <summary>
            /// Snapshot of one room used while allocating defense or breach rooms: its entity, its
            /// token capacity, and how many other agents already start there.
            /// </summary>
            private struct PartitionCapacityData
            {
                public PartitionGameEntity PartitionEntity;
                public int MaximumAgents;
                public int CurrentAgents;
                /// <summary>
                /// Full when the count reaches the capacity; a room with capacity 3 and 3 agents is
                /// full, and a capacity of 0 counts as full at once.
                /// </summary>
                public bool IsFull => CurrentAgents >= MaximumAgents;
            }

            /// <summary>
            /// Survivors recorded as resting by the last UpdateAgentRestingStates;
            /// CheckAgentRestingStates compares against this set to spot those who have woken
            /// since.
            /// </summary>
            private static HashSet<AgentWorldData> restingSurvivors = new HashSet<AgentWorldData>();
            /// <summary>
            /// Formation cache keyed by origin and destination; System.Tuple compares by value, so
            /// any tuple built from the same two locations finds the same entry. Each entry maps
            /// agents to world positions and is filled by GetMovingPositionForMapToken.
            /// </summary>
            private static Dictionary<System.Collections.Generic.Tuple<Location, Location>, Dictionary<AgentWorldData, UnityEngine.Vector3>> missionMoveFormations = new Dictionary<System.Collections.Generic.Tuple<Location, Location>, Dictionary<AgentWorldData, UnityEngine.Vector3>>();

            /// <summary>
            /// Called on domain unload so that neither cache holds objects from the unloaded model.
            /// </summary>
            public static void OnDomainUnload()
            {
                missionMoveFormations.Clear();
                restingSurvivors.Clear();
            }

            /// <summary>
            /// Only the formation cache is cleared here; the resting snapshot is kept until the
            /// watch ends and it is retaken.
            /// </summary>
            public static void OnWatchStart(WatchGameEntity.WatchAccelerationData eventData)
            {
                missionMoveFormations.Clear();
            }

            /// <summary>
            /// For each survivor in the snapshot who is no longer resting, it calls TrySleep when
            /// the survivor is inside a building and has no order or mission at that building.
            /// Status controls are refreshed once, and only if at least one sleep was attempted.
            /// </summary>
            public static void CheckAgentRestingStates()
            {
                if (!DomainGameEntity.IsDomainLoaded)
                {
                    return;
                }

                bool changed = false;
                // The snapshot is not updated here, so a survivor who stays awake is considered
                // again on every later check until UpdateAgentRestingStates runs.
                foreach (var survivor in DomainGameEntity.CurrentModel.Player.Survivors.Where(x => restingSurvivors.Contains(x) && !x.Status.IsResting).Consume())
                {
                    Location currLoc = survivor.Place.CurrentLocation;
                    // Survivors outside buildings, or with no current location, are left awake.
                    if (currLoc != null && currLoc.Category == Location.Categories.BUILDING
                        && !currLoc.Orders.AllOrders.Any(x => x.Assigned.Contains(survivor), true)
                        && !currLoc.MissionController.MissionsHere.Any(x => x.Assigned.Contains(survivor), true))
                    {
                        survivor.Status.TrySleep();
                        changed = true;
                    }
                }

                // changed records that TrySleep was attempted, not that it succeeded.
                if (changed)
                {
                    AgentStatus.UpdateAllAgentStatusControls();
                }
            }

            /// <summary>
            /// Rebuilds the snapshot from scratch, so survivors who are awake now drop out of it.
            /// </summary>
            public static void UpdateAgentRestingStates()
            {
                if (!DomainGameEntity.IsDomainLoaded)
                {
                    return;
                }

                var survivors = DomainGameEntity.CurrentModel.Player.Survivors;
                // Cleared before refilling, so no survivor from an earlier snapshot remains.
                restingSurvivors.Clear();
                foreach (var survivor in survivors.Where(x => x.Status.IsResting))
                {
                    restingSurvivors.Add(survivor);
                }
            }

            /// <summary>
            /// For every mission at every location in the active sector, it removes the agents,
            /// drops the cargo and cancels the mission. Unlike CancelMission, it raises no
            /// OnAgentRemovedFromOrder events.
            /// </summary>
            public static void CancelAllMissionsForPreDomainUnload()
            {
                if (!DomainGameEntity.IsDomainLoaded)
                {
                    return;
                }

                foreach (var mission
                    in DomainGameEntity
                        .CurrentModel
                        .ActiveSector
                        .Hierarchy
                        .Children
                        .OfType<Location>()
                        .SelectMany(x => x.MissionController.MissionsHere)
                        .Consume())
                {
                    // ToArray passes a copy, so the agents are not removed from the collection
                    // that is being enumerated.
                    mission.RemoveAgents(mission.Assigned.ToArray());
                    mission.ClearCargo();
                    mission.Cancel();
                }
            }

            /// <summary>
            /// Removes each assigned agent and raises one removal event per agent; after that, the
            /// mission's cargo is cleared and the mission is cancelled.
            /// </summary>
            public static void CancelMission(Mission mission)
            {
                // The agents are copied first because RemoveAgent changes mission.Assigned during
                // the loop.
                using (var agentsOnMission = mission.Assigned.ToPooledHashSet())
                {
                    foreach (var agentBeingRemoved in agentsOnMission)
                    {
                        mission.RemoveAgent(agentBeingRemoved);
                        OnAgentRemovedFromOrder.Invoke(agentBeingRemoved, mission);
                    }
                }

                // Cargo is cleared before Cancel, in the same order as the other cancel paths in
                // this class.
                mission.ClearCargo();
                mission.Cancel();
            }

            /// <summary>
            /// Acts only on the first mission at the agent's current location that has not yet
            /// embarked and lists the agent. Missions elsewhere, or missions already under way, are
            /// left alone.
            /// </summary>
            public static void RemoveAgentFromAllMissions(AgentWorldData agent)
            {
                // The agent's current location is read without a null check here.
                var mission = agent.Place.CurrentLocation.MissionController.MissionsHere.FirstOrDefault(x => x.Status == Mission.Statuses.BEFORE_EMBARK && x.Assigned.Contains(agent), true);
                if (mission == null)
                {
                    return;
                }

                mission.RemoveAgent(agent);
                // A mission left with no agents is emptied and cancelled rather than kept as an
                // empty group.
                if (mission.Assigned.Count == 0)
                {
                    mission.ClearCargo();
                    mission.Cancel();
                }

                // The event is raised even when the mission was just cancelled, so listeners still
                // receive the cancelled mission.
                OnAgentRemovedFromOrder.Invoke(agent, mission);
            }

            /// <summary>
            /// Looks first at missions at the agent's current location, then at every location in
            /// the active sector, and returns the first mission that lists the agent. Returns false
            /// with a null mission when no domain is loaded, the agent has no location, or nothing
            /// matches.
            /// </summary>
            public static bool TryGetMissionForAgent(AgentWorldData agent, out Mission mission)
            {
                mission = null;
                if (!DomainGameEntity.IsDomainLoaded)
                {
                    return false;
                }

                var location = agent.Place.CurrentLocation;
                if (location == null)
                {
                    return false;
                }

                // Missions with no agents are skipped before the membership test.
                foreach (var loc_mission in location.MissionController.MissionsHere)
                {
                    if (loc_mission.Assigned.Count == 0)
                    {
                        continue;
                    }

                    if (!loc_mission.Assigned.Contains(agent))
                    {
                        continue;
                    }

                    mission = loc_mission;
                    return true;
                }

                // This pass checks the current location again as well; it failed above, so it
                // cannot match here.
                foreach (var data in DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children)
                {
                    Location locData = data as Location;
                    if (locData == null || locData.MissionController.MissionsHere.Count == 0)
                    {
                        continue;
                    }

                    foreach (var other_mission in locData.MissionController.MissionsHere)
                    {
                        if (other_mission.Assigned.Count == 0)
                        {
                            continue;
                        }

                        if (!other_mission.Assigned.Contains(agent))
                        {
                            continue;
                        }

                        mission = other_mission;
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Removes the agent from every mission and order at every location in the active
            /// sector. Without resetActions, missions left empty are cleared and cancelled; orders
            /// are never cancelled here. With resetActions, each removal adds an action that
            /// reassigns the agent, and emptied missions are kept so those actions can restore
            /// them.
            /// </summary>
            public static void RemoveAgentFromAllMissionsAndOrders(AgentWorldData agent, List<System.Action> resetActions = null)
            {
                var allLocations = DomainGameEntity.CurrentModel.ActiveSector.Hierarchy.Children.OfType<Location>();
                bool anythingChange = false;
                Order lastChangedOrder = null;
                foreach (var loc in allLocations.Consume())
                {
                    foreach (var mission in loc.MissionController.MissionsHere.Where(x => x.Assigned.Contains(agent)).Consume())
                    {
                        mission.RemoveAgent(agent);
                        anythingChange = true;
                        if (resetActions != null)
                        {
                            // Each foreach iteration has its own variable in C#, so every action
                            // reassigns the agent to the mission from its own iteration.
                            resetActions.Add(new System.Action(() => { mission.AssignAgent(agent); }));
                        }
                        else if (mission.Assigned.Count == 0)
                        {
                            mission.ClearCargo();
                            mission.Cancel();
                        }

                        // Only the last changed order is kept: an agent removed from a mission at
                        // one location and an order at a later one is reported with that later
                        // order.
                        lastChangedOrder = mission;
                    }

                    // Plain orders are checked after the missions at the same location, so an
                    // order there overrides lastChangedOrder.
                    foreach (var order in loc.Orders.AllOrders.Where(x => x.Assigned.Contains(agent)).Consume())
                    {
                        order.RemoveAgent(agent);
                        anythingChange = true;
                        if (resetActions != null)
                        {
                            resetActions.Add(new System.Action(() => { order.AssignAgent(agent); }));
                        }

                        lastChangedOrder = order;
                    }
                }

                // A single removal event is raised per call, however many orders changed, and none
                // is raised when the agent was assigned nowhere.
                if (anythingChange)
                {
                    OnAgentRemovedFromOrder.Invoke(agent, lastChangedOrder);
                }
            }

            /// <summary>
            /// Chooses the agent's start room in the zombie defense plan and returns the room's
            /// entity, or null if nothing has space. The requested room is used if it has space.
            /// Otherwise the agent goes to the room holding the most other agents that still has
            /// space, which packs rooms before opening empty ones.
            /// </summary>
            public static PartitionGameEntity AllocateDefenseRoomForAgent(AgentWorldData agent, Partition defenseRoom)
            {
                if (agent == null)
                {
                    throw new ArgumentNullException("Agent cannot be null.");
                }

                // With no room given, the agent's current location is used; otherwise the location
                // is the room's parent in the hierarchy.
                var location = defenseRoom == null ? agent.Place.CurrentLocation : defenseRoom.Hierarchy.Parent as Location;
                var defensePlan = location.Combat.ZombieDefensePlan;

                if (defenseRoom == null)
                {
                    // The default target is the room the plan already holds for this agent.
                    defenseRoom = defensePlan.GetAgentStartRoom(agent);
                }

                var locationEntity = (LocationGameEntity)MapGameEntity.WorldDataToEntity(location);

                PartitionCapacityData? targetDefenseRoomData = null;
                // Start rooms of every survivor except this agent, so its own current placement
                // does not count against any room's capacity.
                var allAgentStartRooms = DomainGameEntity
                    .CurrentModel
                    .Survivors
                    .Where(x => x != agent)
                    .ToDictionary(x => x, x => defensePlan.GetAgentStartRoom(x), allowOverwriting: true);

                // Only room partitions at this location are candidates.
                using (var allRooms = location.Hierarchy.Children.OfType<Partition>().Where(x => x.IsRoom))
                using (var validRoomData = allRooms
                    .Select(x =>
                        {
                            var d = new PartitionCapacityData();
                            d.PartitionEntity = locationEntity.WorldDataToEntity(x);
                            // Capacity comes from the room UI's token count; rooms without an
                            // entity or with a capacity of zero are dropped by the Where clause
                            // below.
                            d.MaximumAgents = d.PartitionEntity.UserInterface.MaximumTokens;
                            // Counts the other survivors whose start room is this room; for
                            // example, two of them here with capacity 3 leaves one place free.
                            d.CurrentAgents = allAgentStartRooms.CountOf(y => y.Value == x, true);

                            // Recorded before the Where filter, so the target is known even when
                            // it is full and is then filtered out of the candidates.
                            if (x == defenseRoom)
                            {
                                targetDefenseRoomData = d;
                            }

                            return d;
                        }
                    )
                    .Where(x => x.PartitionEntity != null && x.MaximumAgents > 0 && !x.IsFull)
                    .OrderByDescending(x => x.CurrentAgents))
                {
                    // No data was recorded for the target, meaning it is not among the rooms at
                    // this location.
                    if (!targetDefenseRoomData.HasValue)
                    {
                        throw new System.InvalidOperationException("Model supplied a defense room, but that room isn't at this location.");
                    }

                    // The requested room wins whenever it still has space, even if another room is
                    // fuller.
                    if (!targetDefenseRoomData.Value.IsFull)
                    {
                        defensePlan.ClearAgentStartRoom(agent);
                        defensePlan.SetAgentStartRoom(agent, targetDefenseRoomData.Value.PartitionEntity.WorldData);
                        return targetDefenseRoomData.Value.PartitionEntity;
                    }

                    // Candidates are sorted by occupancy, highest first: with rooms holding 2 of 3
                    // and 0 of 4, the first room is chosen.
                    if (validRoomData.Count > 0)
                    {
                        defensePlan.ClearAgentStartRoom(agent);
                        var d = validRoomData[0];
                        defensePlan.SetAgentStartRoom(agent, d.PartitionEntity.WorldData);
                        return d.PartitionEntity;
                    }

                    Debugging.Log("Agent could not be placed in defense room!", Debugging.MessageTypes.Warning);
                    return null;
                }
            }

            /// <summary>
            /// Works like AllocateDefenseRoomForAgent, with three differences: it uses the breach
            /// plan's accessible rooms, counts only the other agents on this mission, and on
            /// overflow marks the agent as delayed instead of leaving it unplaced.
            /// </summary>
            public static PartitionGameEntity AllocateBreachRoomForAgent(Breach mission, AgentWorldData agent, Partition breachRoom)
            {
                if (mission == null || agent == null)
                {
                    throw new ArgumentNullException("Mission and agent cannot be null.");
                }

                var breachPlan = mission.Plan;
                // A null room falls back to the start room the plan already holds for the agent.
                breachRoom = breachRoom == null ? breachPlan.GetAgentStartRoom(agent) : breachRoom;

                // Agents outside this mission do not affect breach room capacity.
                var allAgentStartRooms = mission
                    .Assigned
                    .Where(x => x != agent)
                    .ToDictionary(x => x, x => breachPlan.GetAgentStartRoom(x), allowOverwriting: true);

                // The candidates are the rooms the plan lists as accessible, not every room at the
                // location.
                var allRooms = breachPlan.AccessibleRooms;

                LocationGameEntity locationEntity = MapGameEntity.WorldDataToEntity(breachPlan.Location);

                PartitionCapacityData? targetBreachRoomData = null;
                using (var validRoomData = allRooms
                    .ToQuery()
                    .Select(x =>
                        {
                            var d = new PartitionCapacityData();
                            d.PartitionEntity = locationEntity.WorldDataToEntity(x);
                            d.MaximumAgents = d.PartitionEntity.UserInterface.MaximumTokens;
                            d.CurrentAgents = allAgentStartRooms.CountOf(y => y.Value == x, true);

                            if (x == breachRoom)
                            {
                                targetBreachRoomData = d;
                            }

                            return d;
                        }
                    )
                    .Where(x => x.PartitionEntity != null && x.MaximumAgents > 0 && !x.IsFull)
                    .OrderByDescending(x => x.CurrentAgents))
                {
                    if (!targetBreachRoomData.HasValue)
                    {
                        throw new System.InvalidOperationException("Model supplied a breach room, but that room isn't at this location.");
                    }

                    if (!targetBreachRoomData.Value.IsFull)
                    {
                        breachPlan.ClearAgentStartRoom(agent);
                        breachPlan.SetAgentStartRoom(agent, targetBreachRoomData.Value.PartitionEntity.WorldData);
                        return targetBreachRoomData.Value.PartitionEntity;
                    }

                    if (validRoomData.Count > 0)
                    {
                        breachPlan.ClearAgentStartRoom(agent);
                        var d = validRoomData[0];
                        breachPlan.SetAgentStartRoom(agent, d.PartitionEntity.WorldData);
                        return d.PartitionEntity;
                    }

                    // When no room has space, the old room is cleared and the agent is given a
                    // delayed start; null tells the caller that no room entity applies.
                    breachPlan.ClearAgentStartRoom(agent);
                    breachPlan.SetDelayedAgentStartRoom(agent);
                    Debugging.Log("Agent overflowed when placing breach rooms, placed as delayed instead.");
                    return null;
                }
            }

            /// <summary>
            /// Only INVESTIGATE and BREACH are accepted. When the type already matches and force is
            /// off, the same mission is returned. Otherwise it tears down the old mission, creates
            /// a new one with the same origin and destination, moves the agents across, sets rooms
            /// for a breach, adds recommended cargo and raises OnAgentMissionChanged per agent.
            /// Callers must use the returned mission, because the old one is cancelled.
            /// </summary>
            public static Mission ChangeMissionType(Mission mission, OrderTemplate.Flags newMissionType, bool force = false)
            {
                if (newMissionType != OrderTemplate.Flags.INVESTIGATE
                    && newMissionType != OrderTemplate.Flags.BREACH)
                {
                    throw new System.ArgumentException("Mission type must be investigate or breach.");
                }

                // force rebuilds a mission even when its type is unchanged, which also re-runs
                // room allocation and cargo recommendation.
                if (!force && mission.Template.Flag == newMissionType)
                {
                    return mission;
                }

                // The agents and cargo are copied before the old mission is dismantled, since
                // removing agents and clearing cargo empties the live collections.
                using (var oldMissionAgents = mission.Assigned.ToPooledHashSet())
                using (var oldMissionCargo = mission.Cargo.ToPooledHashSet())
                {
                    mission.RemoveAgents(oldMissionAgents);
                    mission.ClearCargo();
                    mission.Cancel();

                    // The right-hand side still reads Origin and Destination from the cancelled
                    // mission before the variable is pointed at the new one.
                    mission = mission.Origin.MissionController.CreateMission(newMissionType, mission.Destination, false);
                    mission.AssignAgents(oldMissionAgents);

                    if (mission.Template.Flag == OrderTemplate.Flags.BREACH)
                    {
                        var breach = mission as Breach;
                        // The plan first assigns rooms automatically; each agent is then checked
                        // against capacity, keeping its room if there is space there and otherwise
                        // moving to the fullest room with space or a delayed start.
                        breach.Plan.AutoAllocateRooms(oldMissionAgents);

                        foreach (var agent in oldMissionAgents)
                        {
                            AllocateBreachRoomForAgent(breach, agent, null);
                        }
                    }

                    // Cargo is recommended for the new type rather than copied from the old
                    // mission.
                    mission.TryAddRecommendedCargoForMission();

                    foreach (var missionAgent in oldMissionAgents)
                    {
                        OnAgentMissionChanged.Invoke(missionAgent, mission);
                    }

                    return mission;
                }
            }

            /// <summary>
            /// Puts the agent on a not-yet-embarked mission from origin to destination, creating a
            /// REGAIN or BREACH mission when none exists. Returns false if origin equals
            /// destination or the agent is already on that mission. Joining an existing mission
            /// skips the recommended-cargo step.
            /// </summary>
            public static bool CreateMissionAtLocationAndAssignAgent(Location originLocation, Location destinationLocation, AgentWorldData agent, bool makeBreachMission = false, bool skipLoadout = false)
            {
                if (originLocation == destinationLocation)
                {
                    Debugging.Log("[ORDERS] Can't assign agent to order when origin and destination are the same.");
                    return false;
                }

                // An existing mission is matched by origin, destination and BEFORE_EMBARK status
                // only, not by its type.
                var mission = originLocation.MissionController.MissionsHere.FirstOrDefault(x => x.Origin == originLocation && x.Destination == destinationLocation && x.Status == Mission.Statuses.BEFORE_EMBARK, true);
                var missionTemplateType = makeBreachMission ? OrderTemplate.Flags.BREACH : OrderTemplate.Flags.REGAIN;

                // For a new mission the agent is detached from everything first, so its previous
                // group can lose it, and that mission is cancelled if it becomes empty, before the
                // new one takes it.
                if (mission == null)
                {
                    // This call can raise OnAgentRemovedFromOrder before OnAgentAddedToOrder
                    // below, so listeners see the removal first.
                    RemoveAgentFromAllMissionsAndOrders(agent);
                    mission = originLocation.MissionController.CreateMission(missionTemplateType, destinationLocation);
                    mission.AssignAgent(agent);

                    if (!skipLoadout)
                    {
                        mission.TryAddRecommendedCargoForMission();
                    }
                    if (missionTemplateType == OrderTemplate.Flags.BREACH)
                    {
                        AllocateBreachRoomForAgent(mission as Breach, agent, null);
                    }

                    OnAgentAddedToOrder.Invoke(agent, mission);

                    return true;
                }

                // An agent joining an existing group is detached from its other assignments in the
                // same way.
                if (!mission.Assigned.Contains(agent))
                {
                    RemoveAgentFromAllMissionsAndOrders(agent);
                    mission.AssignAgent(agent);
                    if (missionTemplateType == OrderTemplate.Flags.BREACH)
                    {
                        AllocateBreachRoomForAgent(mission as Breach, agent, null);
                    }
                    OnAgentAddedToOrder.Invoke(agent, mission);
                    return true;
                }

                // The agent is already on this mission, so nothing changes and no event fires.
                return false;
            }

            /// <summary>
            /// Takes the first available order of the given type at the location. Returns false
            /// when there is none or the agent already holds it. Otherwise the agent is detached
            /// from all its other work, joins the order and the added event fires.
            /// </summary>
            public static bool AssignAgentToOrder(OrderTemplate.Flags orderType, Location orderLocation, AgentWorldData agent)
            {
                // Attempt to get the corresponding order
                Order order = orderLocation.Orders.Available.FirstOrDefault(x => x.Template.Flag == orderType, true);

                // If there's no order, that's a problem
                if (order == null)
                {
                    return false;
                }

                if (order.Assigned.Contains(agent))
                {
                    return false;
                }

                // Removing first means an agent holds at most one order or mission after this
                // call, and the removal event comes before the added event.
                RemoveAgentFromAllMissionsAndOrders(agent);

                // Set the order to have our agent.
                order.AssignAgent(agent);

                OnAgentAddedToOrder.Invoke(agent, order);

                return true;
            }

            /// <summary>
            /// orderType and orderLocation are not read: the agent is removed from every mission
            /// and order in the active sector.
            /// </summary>
            public static void RemoveAgentFromOrder(OrderTemplate.Flags orderType, Location orderLocation, AgentWorldData agent)
            {
                RemoveAgentFromAllMissionsAndOrders(agent);
            }

            /// <summary>
            /// An awake agent is available for any order; a resting agent is available only for
            /// orders that do not block on rest.
            /// </summary>
            public static bool IsAgentAvailableForOrder(AgentWorldData agent, Order forOrder)
            {
                if (agent.Status.IsResting)
                {
                    return !forOrder.BlockOnRest;
                }

                return true;
            }

            /// <summary>
            /// Finds the order the UI is showing: first the selected location's order whose type
            /// matches the active detail type, else the selected mission; it throws if neither
            /// exists. If the agent belongs to that order, the result is false. Otherwise it
            /// returns whether the agent holds some other order or mission at its current location,
            /// and reports which.
            /// </summary>
            public static bool IsAgentAssignedToNonActiveOrder(AgentWorldData agent, out Order assignedOrder)
            {
                assignedOrder = null;
                Order targetOrder = null;

                // The map selection is tried before mission planning, so an open location detail
                // wins when both exist.
                if (MapWorldControl.SelectedLocation != null)
                {
                    targetOrder = MapWorldControl
                        .SelectedLocation
                        .Entity
                        .WorldData
                        .Orders
                        .AllOrders
                        .FirstOrDefault(x => x.GetType() == OrdersGridUserInterfaceObject.ActiveDetailOrderType, true);
                }

                // Falls back to the mission selected in mission planning.
                if (targetOrder == null)
                {
                    targetOrder = MissionPlanningWorldControl.SelectedMission;
                }

                // Throws when the UI shows neither an order nor a mission, so callers should only
                // use this while one of them is open.
                if (targetOrder == null)
                {
                    throw new System.Exception("Couldn't find active order or active mission.");
                }

                if (targetOrder.Assigned.Contains(agent))
                {
                    return false;
                }

                // Plain orders are searched before missions, and only at the agent's current
                // location; assignments elsewhere are not reported.
                assignedOrder = agent.Place.CurrentLocation.Orders.AllOrders.FirstOrDefault(x => x.Assigned.Contains(agent), true);
                if (assignedOrder == null)
                {
                    assignedOrder = agent
                        .Place
                        .CurrentLocation
                        .MissionController
                        .MissionsHere
                        .FirstOrDefault(x => x.Assigned.Contains(agent), true);
                }

                return assignedOrder != null;
            }

            /// <summary>
            /// Gives the world position of a moving agent's token. The first call for a given
            /// origin and destination computes positions for every agent on the mission, and later
            /// calls read that cache. Returns false when the agent has no mission at its current
            /// location or has no cached entry, such as an agent added after the cache was filled.
            /// </summary>
            public static bool GetMovingPositionForMapToken(AgentTokenWorldControl token, out UnityEngine.Vector3 position)
            {
                position = UnityEngine.Vector3.zero;

                if (token == null)
                {
                    throw new System.ArgumentNullException("Token cannot be null");
                }

                var agent = token.Entity.WorldData;
                if (agent == null)
                {
                    throw new System.ArgumentNullException("Agent cannot be null");
                }

                // Only missions held by the agent's current location are searched.
                var activeMission = agent
                    .Place
                    .CurrentLocation
                    .MissionController
                    .MissionsHere
                    .FirstOrDefault(x => x.Assigned.Contains(agent), true);

                if (activeMission == null)
                {
                    return false;
                }

                var missionLocationsTuple = new System.Collections.Generic.Tuple<Location, Location>(activeMission.Origin, activeMission.Destination);
                // An entry missing for this pair is created empty, so the block below fills it.
                if (!missionMoveFormations.TryGetValue(missionLocationsTuple, out Dictionary<AgentWorldData, UnityEngine.Vector3> positionData))
                {
                    positionData = new Dictionary<AgentWorldData, UnityEngine.Vector3>(5);
                    missionMoveFormations.Add(missionLocationsTuple, positionData);
                }

                // Positions are computed only while the entry is empty; they stay fixed until
                // OnWatchStart or OnDomainUnload clears the cache.
                if (positionData.Count == 0)
                {
                    // Converts map model coordinates to world coordinates in three steps: model to
                    // drawing position, through the map anchor's transform, then onto the virtual
                    // screen's surface.
                    var PositionInMapSpaceToWorldSpaceUsingItsCameras = new System.Func<UnityEngine.Vector2, UnityEngine.Vector3>(positionInModelSpace =>
                    {
                        MapWorldControl mapControl = UserInterfaceManager.Controller<MapWorldControl>.Instance;
                        var positionInWorldSpace = mapControl.Entity.ModelToDrawingPosition(positionInModelSpace);
                        positionInWorldSpace = mapControl.MapAnchor.transform.TransformPoint(positionInWorldSpace);
                        
                        return mapControl.VirtualScreen.GetWorldPositionAndNormalForVirtualPosition(positionInWorldSpace).WorldPosition;
                    });

                    //Grab the current location and determine where it is in the order.
                    var loc = activeMission.Controller.Location;
                    // The segment the group is on runs from the route stop before the controller's
                    // location to the stop after it, with origin and destination at the two ends.
                    // For example, with route [A, B, C] and location B this gives A to C.
                    var adjacents = activeMission.Route;

                    // If the location is not on the route, IndexOf gives -1, so the previous end
                    // is the origin and the next end is the route's first stop.
                    var indexOfloc = adjacents.IndexOf(loc);
                    var prevLoc = indexOfloc - 1 >= 0 ? adjacents[indexOfloc - 1] : activeMission.Origin;
                    var nextLoc = indexOfloc + 1 < adjacents.Count ? adjacents[indexOfloc + 1] : activeMission.Destination;

                    // For any status other than EN_ROUTE the ends are swapped, so the formation
                    // faces the opposite direction along the segment.
                    if (activeMission.Status != Mission.Statuses.EN_ROUTE)
                    {
                        GeneralUtilities.Swap(ref prevLoc, ref nextLoc);
                    }

                    //Prepare our spacings and directions.
                    UnityEngine.Vector2 prevPosition = new UnityEngine.Vector2(prevLoc.Spatial.X, prevLoc.Spatial.Y);
                    UnityEngine.Vector2 nextPosition = new UnityEngine.Vector2(nextLoc.Spatial.X, nextLoc.Spatial.Y);
                    // Unit direction along the segment, from the previous end to the next.
                    UnityEngine.Vector2 difference = (nextPosition - prevPosition).normalized;

                    // Perpendicular to the direction, turned clockwise: a direction of (1, 0)
                    // gives (0, -1). It is used to offset agents sideways.
                    UnityEngine.Vector3 right = new UnityEngine.Vector3(difference.y, -difference.x);
                    int count = 0;

                    //Grab positions formation.
                    List<UnityEngine.Vector3> spawnPositions = new List<UnityEngine.Vector3>();
                    // maxSeparation is a fraction of the segment used by Lerp; side is a sideways
                    // offset of 0.25 map units, since right has unit length.
                    float maxSeparation = 0.2f;

                    // Average relationship among the assigned agents divided by 10 and clamped to
                    // 0 to 1; for example, an average of 6 gives 0.6.
                    float playerReputation = Mathf.Clamp01(DomainGameEntity.CurrentModel.Player.Social.GetAverageRelationships(activeMission.Assigned) / 10f);
                    float side = maxSeparation * 1.25f;
                    // Slot 0 lies furthest toward the next end and receives the most skilled
                    // agent; slots are filled in the order listed for each count.
                    switch (activeMission.Assigned.Count)
                    {
                        // A single agent sits at the segment's midpoint.
                        case 1:
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f));
                            break;
                        // Two agents in single file, at 0.6 and 0.4 of the segment.
                        case 2:
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f + maxSeparation * 0.5f));
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f - maxSeparation * 0.5f));
                            break;
                        // Three agents in a wedge: one at 0.6, then two side by side at 0.4,
                        // offset 0.25 to the right and to the left.
                        case 3:
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f + maxSeparation * 0.5f));
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f - maxSeparation * 0.5f));
                            spawnPositions[1] = spawnPositions[1] + (right * side);
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f - maxSeparation * 0.5f));
                            spawnPositions[2] = spawnPositions[2] - (right * side);
                            break;
                        // Four agents in a diamond: 0.7 in front, two at 0.5 offset 0.25 to each
                        // side, and 0.3 at the back.
                        case 4:
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f + maxSeparation));
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f));
                            spawnPositions[1] = spawnPositions[1] + (right * side);
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f));
                            spawnPositions[2] = spawnPositions[2] - (right * side);
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f - maxSeparation));
                            break;
                        // Five agents: a line at 0.7, 0.5 and 0.3, plus two at 0.4 pushed out 0.4
                        // to each side (0.25 times 1.6).
                        case 5:
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f + maxSeparation));
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f));
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f - maxSeparation));
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f - maxSeparation * 0.5f));
                            spawnPositions[3] = spawnPositions[3] + right * side * 1.6f;
                            spawnPositions.Add(UnityEngine.Vector3.Lerp(prevPosition, nextPosition, 0.5f - maxSeparation * 0.5f));
                            spawnPositions[4] = spawnPositions[4] - right * side * 1.6f;
                            break;
                        default:
                            break;
                    }

                    //Variate the distance between positions slightly.

                    if (playerReputation >= 0.75f)
                    {

                    }
                    else if (playerReputation >= 0.5f)
                    {
                        // These adjustments run after the slots are placed, so they change only
                        // the scatter radius worked out below; for example, reputation 0.6 scales
                        // 0.2 up to between 0.21 and 0.22.
                        maxSeparation *= Rng.Range(1.05f, 1.1f);
                    }
                    else if (playerReputation >= 0.25f)
                    {
                        maxSeparation *= Rng.Range(1.1f, 1.15f);
                    }
                    else
                    {
                        maxSeparation *= Rng.Range(1.15f, 1.2f);
                    }

                    // Distance from prev to the point at fraction maxSeparation, which equals
                    // maxSeparation times the segment length: a 10-unit segment with 0.2 gives 2.
                    var dist = UnityEngine.Vector3.Distance(prevPosition, Vector3.Lerp(prevPosition, nextPosition, maxSeparation));

                    //Distribute them at the supposed position out in the route.
                    foreach (var missionAgent in activeMission
                        .Assigned
                        .OrderByDescending(x => x.Personal.GetActualSkillScore(activeMission.Template.Flag))
                        .Consume())
                    {
                        // Each agent is jittered by up to a fifth of that distance on each axis;
                        // with dist 2 that is within ±0.4.
                        float scatter = dist * 0.2f;

                        // The jitter applies to x and y only; z stays 0 before the conversion to
                        // world space.
                        UnityEngine.Vector3 xyz = spawnPositions[count] + new UnityEngine.Vector3(Rng.Range(-scatter, scatter), Rng.Range(-scatter, scatter), 0f);
                        positionData.Add(missionAgent, PositionInMapSpaceToWorldSpaceUsingItsCameras(xyz));
                        count++;
                    }
                }

                // Agents on the same mission reuse the cached positions, so the whole group is
                // placed by the first token that asks.
                return positionData.TryGetValue(agent, out position);
            }

            /// <summary>
            /// A snapshot of a mission's setup, made by SaveMission and replayed by LoadMission; it
            /// stores references to the locations, agents, artifacts and rooms themselves.
            /// </summary>
            public class MissionData
            {
                public Location Origin;
                public Location Destination;
                public OrderTemplate.Flags MissionType;
                public Mission.RiskAversions Risk;
                /// <summary>
                /// Filled with new sets per instance, so snapshots never share their collections.
                /// </summary>
                public HashSet<AgentWorldData> Agents = new HashSet<AgentWorldData>();
                public HashSet<ArtifactWorldData> Cargo = new HashSet<ArtifactWorldData>();
                public BoxSpatial.Directions InvestigateDirection;
                public Dictionary<AgentWorldData, Partition> BreachRooms = new Dictionary<AgentWorldData, Partition>();
            }

            /// <summary>
            /// Returns null for a mission with no agents or without both endpoints. Otherwise it
            /// records agents, cargo, endpoints, type and risk, plus each agent's start room for a
            /// breach or the start border for an investigation.
            /// </summary>
            public static MissionData SaveMission(Mission mission)
            {
                if (mission.Assigned.Count == 0)
                {
                    return null;
                }

                if (mission.Origin == null)
                {
                    return null;
                }

                if (mission.Destination == null)
                {
                    return null;
                }

                // The sets are copied with UnionWith, so later changes to the mission do not alter
                // the snapshot.
                var missionData = new MissionData();
                missionData.Agents.UnionWith(mission.Assigned);
                missionData.Cargo.UnionWith(mission.Cargo);
                missionData.Origin = mission.Origin;
                missionData.Destination = mission.Destination;
                missionData.MissionType = mission.Template.Flag;
                missionData.Risk = mission.RiskAversion;

                // Agents without a start room in the breach plan are left out of BreachRooms.
                if (mission is Breach)
                {
                    var breach = mission as Breach;
                    foreach (var agent in breach.Assigned)
                    {
                        var roomForAgent = breach.Plan.GetAgentStartRoom(agent);
                        if (roomForAgent != null)
                        {
                            missionData.BreachRooms.Add(agent, roomForAgent);
                        }
                    }
                }
                else if (mission is Investigate)
                {
                    var invest = mission as Investigate;
                    missionData.InvestigateDirection = invest.StartBorder;
                }

                return missionData;
            }

            /// <summary>
            /// Rebuilds a mission by calling CreateMissionAtLocationAndAssignAgent for each agent:
            /// the first call creates the mission and the rest join it, since they match the same
            /// pending origin and destination. Loadout is skipped so that the saved cargo can be
            /// applied instead. A snapshot with no agents does nothing.
            /// </summary>
            public static void LoadMission(MissionData missionData)
            {
                if (missionData.Agents.Count == 0)
                {
                    return;
                }

                // Each call first detaches the agent from its current orders and missions.
                foreach (var agent in missionData.Agents)
                {
                    CreateMissionAtLocationAndAssignAgent(missionData.Origin, missionData.Destination, agent, missionData.MissionType == OrderTemplate.Flags.BREACH, true);
                }

                // Any saved agent leads to the rebuilt mission, because all of them were put on
                // the same one; the first in the set is used.
                TryGetMissionForAgent(missionData.Agents.FirstOrDefault(), out Mission missionToApplyData);
                missionToApplyData.RiskAversion = missionData.Risk;
                missionToApplyData.TryAddCargo(missionData.Cargo, false);

                if (missionToApplyData is Breach)
                {
                    var breach_mission = missionToApplyData as Breach;
                    // Rooms allocated while the agents were assigned are cleared, so only the
                    // saved rooms remain; agents with no saved room are left with no start room
                    // here.
                    breach_mission.Plan.ClearAgentStartRooms();
                    foreach (var agentRoomKVP in missionData.BreachRooms)
                    {
                        breach_mission.Plan.SetAgentStartRoom(agentRoomKVP.Key, agentRoomKVP.Value);
                    }
                }
                else if (missionToApplyData is Investigate)
                {
                    var invest_mission = missionToApplyData as Investigate;
                    invest_mission.StartBorder = missionData.InvestigateDirection;
                }
            }
        }
    }
}
