/*
 * Holds the single live domain entity and the static entry points for checking, saving and
 * unloading the loaded domain. Awake claims a static slot that only one instance may hold.
 * FinaliseEntityGeneration marks the domain loaded and fires the post-load event that every
 * GameEntity subscribes to in Awake. String key/value data lives in two stores: per-domain session
 * data, which is cleared on unload and merged into the save, and static user game state data,
 * which outlives unloads. Saving runs as a coroutine on the current domain and reports progress
 * over three phases, and unloading recycles all other entities before the domain itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Dalrolin.Linq;
using Dalrolin.Collections.Generic;

namespace Dalrolin.Unity.Entities
{
    public class DomainGameEntity : GameEntity<Assets.Scripts.WorldData.Places.Domain>, IGameEntityNoPrefab, IGameEntityNoPool, IUnityUpdate
    {

        [SerializeField]
        public static UnityEvent OnPreDomainUnload = new UnityEvent();
        [SerializeField]
        public static UnityEvent OnPostDomainUnload = new UnityEvent();
        [SerializeField]
        public static UnityEvent OnPostDomainLoad = new UnityEvent();

        /// <summary>
        /// Set only by FinaliseEntityGeneration and cleared by both unload paths; IsDomainLoaded
        /// also requires a current domain that still has world data.
        /// </summary>
        private static bool domainLoaded = false;

        private static DomainGameEntity currentDomain;

        private ReadOnlyDictionary<string, string> readOnlySessionData;
        private Dictionary<string, string> sessionData = new Dictionary<string, string>(4, StringComparer.Ordinal);

        /// <summary>
        /// Static, so it is kept across domain unloads; UnloadDomain clears only the session data.
        /// </summary>
        private static Dictionary<string, string> userGameStateData = new Dictionary<string, string>(4, StringComparer.Ordinal);

        protected override void OnGameLogicTick() { }

        protected override void OnAwake()
        {
            // The first entity to wake becomes the current domain, and a second one throws while
            // the slot is filled, so UnloadDomain or UnloadFailedDomain must empty it before a new
            // domain is created.
            if (currentDomain == null)
            {
                currentDomain = this;
            }
            else
            {
                throw new Exception("Only one domain can exist!");
            }
        }

        public void OnUnityUpdate()
        {
            // UpdateEntity returns early while time is paused; otherwise it calls OnGameLogicTick,
            // which is empty here, and then OnGameTick.
            UpdateEntity();
        }

        public static Dictionary<string, string> GetAllUserGameStateData()
        {
            return userGameStateData.ToDictionary(x => x.Key, x => x.Value);
        }

        public static void SetAllUserGameStateData(Dictionary<string, string> data)
        {
            userGameStateData = data.ToDictionary(x => x.Key, x => x.Value);
        }

        public static string GetUserGameStateData(string key)
        {
            var result = string.Empty;
            // TryGetValue overwrites the out value, so a missing key yields null rather than the
            // empty string assigned above.
            userGameStateData.TryGetValue(key, out result);
            return result;
        }

        public static void SetUserGameStateData(string key, string value)
        {
            userGameStateData.ReplaceValue(key, value);
        }

        public ReadOnlyDictionary<string, string> SessionData
        {
            get
            {
                // The read-only wrapper is built on first access, and the same instance is
                // returned afterwards.
                if (readOnlySessionData == null)
                    readOnlySessionData = new ReadOnlyDictionary<string, string>(sessionData);
                return readOnlySessionData;
            }
        }

        public void SetSessionData(string key, string value)
        {
            sessionData.ReplaceValue(key, value);
        }

        public string GetSessionData(string key)
        {
            string result;
            if (sessionData.TryGetValue(key, out result))
                return result;
            return null;
        }

        public void SetSessionData(Dictionary<string, string> data)
        {
            // Replaces the whole store, and a null argument simply leaves it empty.
            sessionData.Clear();

            if (data != null)
            {
                foreach (var kvp in data)
                    sessionData.Add(kvp.Key, kvp.Value);
            }
        }

        public static DomainGameEntity CurrentDomain
        {
            get
            {
                return currentDomain;
            }
        }

        public static bool IsDomainLoaded
        {
            get
            {
                // Loaded means generation was finalised, a current domain exists, and that domain
                // still has world data, which recycling resets to null.
                if (!domainLoaded)
                    return false;

                if (currentDomain == null)
                    return false;

                if (currentDomain.WorldData == null)
                    return false;

                return true;
            }
        }

        public static Assets.Scripts.WorldData.Places.Domain CurrentModel
        {
            get
            {
                // There is no null guard, so callers must make sure a domain exists first, for
                // example through ErrorIfNoDomain.
                return currentDomain.WorldData;
            }
        }

        /// <summary>
        /// This is set per instance, so a newly created domain counts as not from a save until
        /// MarkAsDomainFromSave is called.
        /// </summary>
        private bool isDomainFromSave = false;

        public void MarkAsDomainFromSave()
        {
            isDomainFromSave = true;
        }

        public static bool IsDomainFromSave
        {
            get
            {
                if (!IsDomainLoaded)
                    return false;

                return CurrentDomain.isDomainFromSave;
            }
        }

        public static bool IsSavedDomainAvailable
        {
            get
            {
                return DatabaseManager.DoesDatabaseFileExist(DatabaseManager.Databases.Session);
            }
        }

        public static Game.VersionNumberHistory SavedDomainGameVersion
        {
            get
            {
                // Reads the live session data when a domain is loaded and otherwise loads it from
                // storage; null, empty or missing a GameVersion entry gives VersionUnknown.
                var sessionData = IsDomainLoaded ? CurrentDomain.sessionData : Assets.Scripts.Managers.DataManager.Instance.LoadMiscSessionData();
                if (sessionData == null || sessionData.Count == 0)
                    return Game.VersionNumberHistory.VersionUnknown;

                var verString = string.Empty;
                if (!sessionData.TryGetValue("GameVersion", out verString))
                    return Game.VersionNumberHistory.VersionUnknown;

                return Game.VersionStringToEnum(verString);
            }
        }

        private IEnumerator DoSaveActions(Action<float> onProgressChangedCallback, Action onCompleteCallback)
        {
            var activeSessionData = new Dictionary<string, string>(StringComparer.Ordinal);

            var saveLoadEntities = GameEntityManager.AllEntities.OfType<IGameEntitySupportsSaveLoad>();

            var currentTicks = 0f;
            var increment = saveLoadEntities.Count;
            // Progress has three phases of equal weight: one tick per entity save, then one entity
            // count each for the town save and the session data save. With 4 entities, totalTicks
            // is 12, and progress reads 4/12 after the entity saves, 8/12 after the town save and
            // 12/12 at the end.
            var totalTicks = increment * 3f;

            Action updateProgress = () =>
            {
                onProgressChangedCallback.Invoke(Mathf.Clamp01(currentTicks / totalTicks));
            };

            updateProgress.Invoke();

            yield return null;

            foreach (var saveLoadable in saveLoadEntities.Consume())
            {
                // Each save-capable entity writes into the shared dictionary, and later steps keep
                // these entries over older session values.
                saveLoadable.SaveState(activeSessionData);
                currentTicks++;
                updateProgress.Invoke();

                yield return null;
            }

            yield return null;

            var savedMissions = new HashSet<ZafehouseDiaries.Unity.Entities.SurvivorManagerGameEntity.Orders.MissionData>();

            foreach (var location in CurrentDomain.WorldData.ActiveSector.TownMap.AllLocations)
            {
                if (location.MissionController.MissionsHere.Count == 0)
                    continue;

                // Iterates over a copy, so the loop is unaffected if cancelling changes
                // MissionsHere.
                foreach (var mission in location.MissionController.MissionsHere.ToArray())
                {
                    // Only missions that have assigned survivors and are still waiting to embark
                    // are taken out. They are saved, emptied of cargo and cancelled before
                    // SaveTown, then restored from savedMissions afterwards, so the town snapshot
                    // is written without them.
                    if (mission.Assigned.Count == 0 || mission.Status != Assets.Scripts.WorldData.Orders.Missions.Mission.Statuses.BEFORE_EMBARK)
                        continue;

                    var savedMission = ZafehouseDiaries.Unity.Entities.SurvivorManagerGameEntity.Orders.SaveMission(mission);

                    savedMissions.Add(savedMission);

                    mission.ClearCargo(false);
                    mission.Cancel();
                }
            }

            Assets.Scripts.Managers.DataManager.Instance.SaveTown(CurrentDomain.WorldData.ActiveSector);

            foreach (var mission in savedMissions)
                ZafehouseDiaries.Unity.Entities.SurvivorManagerGameEntity.Orders.LoadMission(mission);

            yield return null;

            currentTicks += increment;
            updateProgress.Invoke();

            yield return null;

            // GameVersion is always the running version. Existing session keys are copied only
            // when no entity wrote them, and OriginalGameVersion is added only if neither source
            // has it, so it keeps the version of the first save.
            activeSessionData.ReplaceValue("GameVersion", Game.Version);

            foreach (var kvp in sessionData)
            {
                if(!activeSessionData.ContainsKey(kvp.Key))
                    activeSessionData.Add(kvp.Key, kvp.Value);
            }

            if(!activeSessionData.ContainsKey("OriginalGameVersion"))
            {
                activeSessionData.Add("OriginalGameVersion", Game.Version);
            }

            Assets.Scripts.Managers.DataManager.Instance.SaveMiscSessionData(activeSessionData, true, true);

            yield return null;

            currentTicks += increment;
            updateProgress.Invoke();

            yield return null;

            // Cleared before the final wait, so IsSaveInProgress already reads false when the
            // completion callback runs.
            saveActionCoroutine = null;

            yield return new WaitForSeconds(0.25f);

            onCompleteCallback.Invoke();

            yield return null;
        }

        private IEnumerator saveActionCoroutine;

        public static bool IsSaveInProgress
        {
            get
            {
                if (CurrentDomain == null)
                    return false;

                return CurrentDomain.saveActionCoroutine != null;
            }
        }

        public static void SaveDomain(Action<float> onProgressChangedCallback, Action onCompleteCallback)
        {
            // Requires a loaded domain and no running save; null callbacks become no-ops so the
            // coroutine can invoke them without checks.
            ErrorIfNoDomain("No domain loaded, cannot save!");

            if (IsSaveInProgress)
                throw new InvalidOperationException("Save already in progess!");

            if (onProgressChangedCallback == null)
                onProgressChangedCallback = (a) => { };

            if (onCompleteCallback == null)
                onCompleteCallback = () => { };

            CurrentDomain.RestartCoroutine(ref CurrentDomain.saveActionCoroutine, CurrentDomain.DoSaveActions(onProgressChangedCallback, onCompleteCallback));
        }

        public static void UnloadFailedDomain()
        {
            // Handles a partly built domain: it needs no loaded flag, recycles without the
            // pre-recycle event, fires no domain events and only resets the static state.
            if (currentDomain != null)
                GameEntityManager.RecycleEntity(currentDomain, firePreRecycleEvent: false);

            currentDomain = null;
            domainLoaded = false;

            Resources.UnloadUnusedAssets();
        }

        public static void UnloadDomain()
        {
            ErrorIfNoDomain("No domain loaded, cannot unload.");

            // Broadcasts and scenarios are reset first, while CurrentModel can still be read.
            Assets.Scripts.WorldData.Broadcast.BroadcastRegister.ClearAll();
            CurrentModel.DataTemplates.ScenarioTemplateManager.ResetScenarios();

            OnPreDomainUnload.Invoke();

            // Iterates a list copy because recycling can change AllEntities; the domain is skipped
            // here and recycled last.
            foreach (var entity in GameEntityManager.AllEntities.ToList())
            {
                if (!(entity is DomainGameEntity))
                    GameEntityManager.RecycleEntity(entity, firePreRecycleEvent: false);
            }

            GameEntityManager.RecycleEntity(currentDomain); //will fire gameentity->preRecycle and this->preRecycle
            // Static references are dropped only after recycling, and the post-unload event fires
            // after unused assets are released, so its listeners find no current domain.
            currentDomain.sessionData.Clear();
            currentDomain = null;
            domainLoaded = false;

            Resources.UnloadUnusedAssets();

            OnPostDomainUnload.Invoke();
        }

        public static void ErrorIfNoDomain(string message)
        {
            if (!IsDomainLoaded)
                throw new NoDomainException(message);
        }

        protected override void FinaliseEntityGeneration()
        {
            // The flag is raised before the event, so the OnDomainLoad handlers that each
            // GameEntity registers in Awake can see IsDomainLoaded as true once world data is set.
            domainLoaded = true;
            OnPostDomainLoad.Invoke();
        }

        void IGameEntityNoPrefab.OnCreation(GameObject parent)
        {
        }
    }
}
