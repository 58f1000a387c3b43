/*
 * Slides a floor-plan overlay along a list of local positions between hidden and visible, and
 * feeds the map material a snapshot texture of the selected location. Snapshots are cached per
 * location. Option changes and the end of watch time acceleration mark every entry stale and
 * re-request the selected one. ShowMap and HideMap refuse while transitions run or a tween is in
 * flight. Animated moves register a running transition that lasts until the tween completes. While
 * the plan is visible, Escape is queued to close it, and domain unload hides it immediately and
 * destroys the cached textures.
 */
using System.Collections.Generic;
using DG.Tweening;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
    public class FloorPlanWorldControl : WorldControl
    {
        [SerializeField]
        private Material                        mapMaterial;
        [SerializeField]
        private DalrolinImage                   questionMark;
        [SerializeField]
        private List<Vector3>                   hiddenToVisiblePath;

        /// <summary>
        /// Owns its snapshot texture; Dispose destroys that texture and drops both references.
        /// </summary>
        class LocationSnapshotCacheEntry : System.IDisposable
        {
            public LocationWorldControl Location;
            public Texture2D Texture;
            public bool IsStale;
            
            public void Dispose()
            {
                if (Texture != null)
                {
                    Object.Destroy(Texture);
                }

                Location = null;
                Texture = null;
            }
        }

        private bool cacheIsStale;
        private Dictionary<LocationWorldControl, LocationSnapshotCacheEntry> cachedLocationSnapshots = new Dictionary<LocationWorldControl, LocationSnapshotCacheEntry>();

        /// <summary>
        /// Becomes true at the start of showing. When hiding, it becomes false at once for an
        /// immediate hide, but only after the tween for an animated one.
        /// </summary>
        public static bool              IsMapVisible { get; private set; }
        private Sequence                mapTween;
        private Vector3[]               revealPath;
        private Vector3[]               hidePath;

        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();
            // The first path point is the hidden position.
            transform.localPosition = hiddenToVisiblePath[0];
            
            DomainGameEntity.OnPostDomainUnload.AddListener(OnDomainUnload);

            LocationWorldControl.OnLocationSelected.AddListener(OnLocationSelected);
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);
            GameStateManager.OnGameStateActivation      += GameStateManager_OnGameStateActivation;
            // Reactivation goes to the same handler.
            GameStateManager.OnGameStateReactivation    += GameStateManager_OnGameStateActivation;
            GameOptionsManager.OnGameOptionsChanged     += GameOptionsManager_OnGameOptionsChanged;
        }

        private void GameOptionsManager_OnGameOptionsChanged()
        {
            foreach (var locationCachePair in cachedLocationSnapshots)
            {
                // Only the flags change here; other locations retake their snapshot lazily the
                // next time they are selected.
                locationCachePair.Value.IsStale = true;
            }
            
            if (MapWorldControl.IsLocationSelected)
            {
                OnLocationSelected(MapWorldControl.SelectedLocation);
            }
        }

        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            // Removing the handler before adding it keeps it from being queued twice when the map
            // state reactivates while the plan is open.
            if (gameState is MapWorldGameState && IsMapVisible)
            {
                UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CancelFloorPlan);
                UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CancelFloorPlan);
            }
        }

        void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
        {
            foreach (var locationCachePair in cachedLocationSnapshots)
            {
                locationCachePair.Value.IsStale = true;
            }
            
            if (MapWorldControl.IsLocationSelected)
            {
                OnLocationSelected(MapWorldControl.SelectedLocation);
            }
        }

        void OnLocationSelected(LocationWorldControl location)
        {
            // While the plan is hidden nothing is captured, so snapshots are only requested while
            // it is visible.
            if (!IsMapVisible)
                return;

            UpdateSnapshotForLocation(location, true);
            // The question mark appears when the location summary does not allow its floorplan to
            // be shown.
            GameObjects.SetActiveChecked(questionMark.gameObject, !location.Entity.WorldData.Summary.ShowFloorplan);
        }

        /// <summary>
        /// A cache miss creates a stale entry. A stale entry requests an async snapshot, and a
        /// fresh one reuses its texture. IsStale is cleared as soon as the request is issued, so a
        /// repeat call before the callback arrives takes the cached branch with whatever Texture
        /// the entry holds then.
        /// </summary>
        void UpdateSnapshotForLocation(LocationWorldControl location, bool setAsActive)
        {
            LocationSnapshotCacheEntry entry;
            if (!cachedLocationSnapshots.TryGetValue(location, out entry))
            {
                entry = new LocationSnapshotCacheEntry();
                entry.Location = location;
                entry.IsStale = true;
                cachedLocationSnapshots.Add(location, entry);
            }
            
            if (entry.IsStale)
            {
                if (setAsActive)
                {
                    // On arrival, the new texture goes on the material, any previous texture of
                    // this entry is destroyed, and the new one is kept.
                    System.Action<Texture2D> setLocationMapTexture = x => 
                        {
                            mapMaterial.SetTexture("_MapTex", x);
                            if (entry.Texture != null)
                            {
                                Object.Destroy(entry.Texture);
                                entry.Texture = null;
                            }
                            
                            entry.Texture = x;
                        };
                    
                    MapCamera.Instance.TakeLocationMapSnapshotAsync(setLocationMapTexture, location, useBlackListedObjectLayers: true, whiteListAgentsAndBlackListOthers:true);
                }
                else
                {
                    // When the entry is not the active one, the texture is only stored and the
                    // material is left alone.
                    MapCamera.Instance.TakeLocationMapSnapshotAsync(x => entry.Texture = x, location, useBlackListedObjectLayers: true, whiteListAgentsAndBlackListOthers:true);
                }
                entry.IsStale = false;
            }
            else if (setAsActive)
            {
                mapMaterial.SetTexture("_MapTex", entry.Texture);
            }
        }

        public static void ShowMap(bool immediate)
        {
            // Both static entry points go through the registered controller instance.
            UserInterfaceManager.Controller<FloorPlanWorldControl>.Instance.ShowMapInternal(immediate);
        }

        public static void HideMap(bool immediate)
        {
            UserInterfaceManager.Controller<FloorPlanWorldControl>.Instance.HideMapInternal(immediate);
        }
        
        private void ShowMapInternal(bool immediate)
        {
            // Each guard returns silently: a running transition, a tween in flight, an already
            // visible plan or a state other than the map.
            if (TransitionManager.AreTransitionsRunning)
                return;

            if (mapTween != null)
                return;

            if (IsMapVisible)
                return;

            if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
                return;
            
            IsMapVisible = true;
            
            // The path is copied to an array once, on the first show.
            if (revealPath == null)
                revealPath = hiddenToVisiblePath.ToArray();
            
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CancelFloorPlan);
            // Runs after IsMapVisible is set, because OnLocationSelected returns early while the
            // plan is hidden.
            OnLocationSelected(MapWorldControl.SelectedLocation);

            if (immediate)
            {
                GameObjects.Deactivate(gameObject);
                // An immediate show jumps straight to the last path point, the visible position.
                transform.localPosition = revealPath[revealPath.Length - 1];
                GameObjects.Activate(gameObject);
            }
            else
            {
                Singleton<WorldCamera>.Instance.GetComponent<SoundEmitter>()
                    .PlayAttachedSound("FloorplanOpen", 0f, 0.5f, Singleton<WorldCamera>.Instance.transform, false, 0f, 0f);
                // A 0.5 second linear walk along the path with InOutSine easing. OnComplete clears
                // mapTween, which ends the registered transition and unblocks the next show or
                // hide.
                mapTween = DOTween.Sequence();
                mapTween
                    .Append(transform.DOLocalPath(revealPath, 0.5f, PathType.Linear, PathMode.TopDown2D))
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => { mapTween = null; });
                TransitionManager.AddRunningTransition(() => mapTween == null);
            }
        }
        
        /// <summary>
        /// The bool reaches the Escape key queue: false when one of the hide guards refused.
        /// </summary>
        private bool CancelFloorPlan()
        {
            return HideMapInternal(false);
        }
        
        /// <summary>
        /// Refuses the same way as showing, and also while watch time acceleration is running.
        /// </summary>
        private bool HideMapInternal(bool immediate)
        {
            if (TransitionManager.AreTransitionsRunning)
                return false;

            if (mapTween != null)
                return false;

            if (!IsMapVisible)
                return false;
            
            if (WatchGameEntity.TimeAccelerationState != WatchGameEntity.TimeAccelerationStates.NotAccelerating)
                return false;
            
            if (hidePath == null)
            {
                // The reversed copy runs from visible to hidden, so its last element is the first
                // point of hiddenToVisiblePath.
                hidePath = hiddenToVisiblePath.ToArray();
                System.Array.Reverse(hidePath);
            }
            
            
            // Escape is released before the move starts, so it cannot trigger a second hide.
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CancelFloorPlan);
            
            if (immediate)
            {
                IsMapVisible = false;
                
                GameObjects.Deactivate(gameObject);
                transform.localPosition = hidePath[hidePath.Length - 1];
                GameObjects.Activate(gameObject);
            }
            else
            {
                Singleton<WorldCamera>.Instance.GetComponent<SoundEmitter>()
                    .PlayAttachedSound("FloorplanClose", 0f, 0.5f, Singleton<WorldCamera>.Instance.transform, false, 0f, 0f);
                mapTween = DOTween.Sequence();
                mapTween
                    .Append(transform.DOLocalPath(hidePath, immediate ? 0f : 0.5f, PathType.Linear, PathMode.TopDown2D))
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() =>
                    {
                        // Staying visible until the tween ends keeps selection updates and
                        // snapshots going during the slide.
                        IsMapVisible = false;
                        mapTween = null;
                    });
                TransitionManager.AddRunningTransition(() => mapTween == null);
            }

            return true;
        }

        private void OnDomainUnload()
        {
            // The hide result is ignored; every cached texture is destroyed even if a guard kept
            // the plan from hiding.
            HideMapInternal(true);
            foreach (var entry in cachedLocationSnapshots)
            {
                entry.Value.Dispose();
            }
            // Clearing the cache means later selections start with new stale entries.
            cachedLocationSnapshots.Clear();
        }
    }
}
