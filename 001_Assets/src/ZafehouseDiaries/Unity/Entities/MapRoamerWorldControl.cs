/*
 * Shows the roamers of the player's current map sector as pooled 3D markers, each fading in and
 * out and moving between locations. The first marker to start becomes a deactivated template;
 * later markers are popped from a free stack or cloned from that template, and a static dictionary
 * keys each one by its roamer. UpdateRoamers runs when the map game state activates or
 * reactivates, or when watch acceleration finishes. It returns markers for departed roamers to the
 * pool, gives new roamers a marker, queues target positions for moved ones and records visibility
 * changes. Each marker's late update then plays those pending changes as tweens, and a domain
 * unload returns every marker to the pool.
 */
#region Using Directives

using DG.Tweening;
using Dalrolin.Collections;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.UserInterface;

#endregion

namespace ZafehouseDiaries.Unity.Entities
{
    using System;
    using System.Collections.Generic;
    using Assets.Scripts.WorldData.Places;
    using Assets.Scripts.WorldData.Places.Data;
    using Dalrolin;
    using UnityEngine;

    public class MapRoamerWorldControl : WorldControl, IUnityLateUpdate
    {
        #region Protected Variables

        /// <summary>
        /// One entry per roamer category; only the entry whose category matches the assigned roamer
        /// has its child object active.
        /// </summary>
        [SerializeField] private List<RoamerData> roamerObjectData;
        /// <summary>
        /// alphaShader is used while a marker is transparent or fading; deferredShader is used once
        /// it is fully visible.
        /// </summary>
        [SerializeField] private Shader alphaShader, deferredShader;

        #endregion

        #region Private Variables

        /// <summary>
        /// Shared by all instances; a roamer is present only while a marker is showing it, and
        /// CleanUp removes the entry.
        /// </summary>
        private static Dictionary<Roamer, MapRoamerWorldControl> activeRoamers = new Dictionary<Roamer, MapRoamerWorldControl>();
        /// <summary>
        /// Deactivated markers waiting for reuse, pushed by CleanUp and popped by GetFreeRoamer.
        /// </summary>
        private static Stack<MapRoamerWorldControl> freeRoamers = new Stack<MapRoamerWorldControl>();

        private Roamer roamerWorldData;
        /// <summary>
        /// Null means the marker has not been placed yet, so the next update snaps it into position
        /// instead of queuing a move.
        /// </summary>
        private Location lastLocation;
        /// <summary>
        /// World positions queued oldest first; late update removes them from the front.
        /// </summary>
        private List<Vector3> movePositions = new List<Vector3>();
        /// <summary>
        /// The roamer's visibility as of the last UpdateRoamers call, compared with the model to
        /// detect a change.
        /// </summary>
        private bool isVisible;
        private ChangeVisibilityStates visState = ChangeVisibilityStates.None;
        /// <summary>
        /// Non-null while a move or fade is playing; late update waits for it so queued steps play
        /// one after another.
        /// </summary>
        private DG.Tweening.Sequence moveTween;

        #endregion

        #region Private Static Variables

        private static MapRoamerWorldControl templateRoamer;
        private static bool roamerManagementInitialised;

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns null when no roamer is assigned, otherwise the object of the first entry whose
        /// category matches the roamer's category.
        /// </summary>
        private GameObject roamerObject
        {
            get
            {
                if (roamerWorldData == null)
                {
                    return null;
                }

                return roamerObjectData.FirstOrDefault(x => x.Category == this.roamerWorldData.Category, true).RoamerObject;
            }
        }

        /// <summary>
        /// Only called for a roamer without a marker, because Dictionary.Add throws on a duplicate
        /// key.
        /// </summary>
        private static MapRoamerWorldControl GetFreeRoamer(Roamer modelData)
        {
            MapRoamerWorldControl roamer;

            if (freeRoamers.Count > 0)
            {
                roamer = freeRoamers.Pop();
            }
            else
            {
                roamer = MonoBehaviourBase.Instantiate(templateRoamer, true);
            }

            GameObjects.Activate(roamer.gameObject);
            activeRoamers.Add(modelData, roamer);

            for (int i = 0; i < roamer.roamerObjectData.Count; i++)
            {
                GameObjects.SetActiveChecked(roamer.roamerObjectData[i].RoamerObject, roamer.roamerObjectData[i].Category == modelData.Category);
            }

            roamer.roamerWorldData = modelData;

            // Starting fully transparent with the alpha shader and the collider off matches
            // isVisible being false, so a visible roamer gets MakeVisible on this same update and
            // fades in.
            Material m = roamer.roamerObject.GetComponentsInChildren<MeshRenderer>(true)[0].material;
            m.shader = roamer.alphaShader;
            m.color = Rendering.WithAlpha(Color.white, 0);
            roamer.GetComponent<Collider>().enabled = false;

            return roamer;
        }

        /// <summary>
        /// The static flag makes only the first started marker the template and registers the event
        /// handlers once.
        /// </summary>
        private static void InitialiseRoamerManagement(MapRoamerWorldControl firstRoamer)
        {
            if (roamerManagementInitialised)
            {
                return;
            }

            templateRoamer = firstRoamer;
            // The template is deactivated so it never shows a roamer itself; it is in neither the
            // dictionary nor the free stack.
            GameObjects.Deactivate(templateRoamer.gameObject);

            DomainGameEntity.OnPostDomainUnload.AddListener(OnDomainUnload);
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateReactivation;
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);

            roamerManagementInitialised = true;
        }

        private static void OnDomainUnload()
        {
            CleanUpRoamers();
        }

        /// <summary>
        /// Watch notifications whose acceleration has not finished are ignored.
        /// </summary>
        private static void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
        {
            if (watchData.IsAccelerationFinished)
            {
                UpdateRoamers();
            }
        }

        private static void GameStateManager_OnGameStateReactivation(GameState gameState)
        {
            if (gameState is MapWorldGameState)
            {
                UpdateRoamers();
            }
        }

        private static void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is MapWorldGameState)
            {
                UpdateRoamers();
            }
        }

        /// <summary>
        /// Plays at most one queued step per tween, starting a new step only after the previous
        /// tween has completed.
        /// </summary>
        public override void OnUserInterfaceObjectLateUpdate()
        {
            base.OnUserInterfaceObjectLateUpdate();

            if (moveTween != null)
            {
                return;
            }

            if (movePositions.Count == 0 && visState == ChangeVisibilityStates.None)
            {
                return;
            }

            // No roamer is assigned, so there is no object to render.
            if (roamerObject == null)
            {
                return;
            }

            MeshRenderer renderer = roamerObject.GetComponentsInChildren<MeshRenderer>(true)[0];

            // With a backlog of two or more positions there is no animation: with three queued
            // moves the marker jumps straight to the third, and any visibility change applies
            // instantly.
            if (movePositions.Count >= 2)
            {
                this.transform.position = movePositions[movePositions.Count - 1];
                movePositions.Clear();

                if (visState == ChangeVisibilityStates.MakeInvisible)
                {
                    renderer.material.shader = alphaShader;
                    renderer.material.color = Rendering.WithAlpha(Color.white, 0.0f);
                    GetComponent<Collider>().enabled = false;
                }
                else if (visState == ChangeVisibilityStates.MakeVisible)
                {
                    renderer.material.shader = deferredShader;
                    renderer.material.color = Color.white;
                    GetComponent<Collider>().enabled = true;
                }
                visState = ChangeVisibilityStates.None;

                return;
            }

            // At least one of a move or a fade is added here, since the empty case returned
            // earlier.
            moveTween = DG.Tweening.DOTween.Sequence();

            if (movePositions.Count > 0)
            {
                Vector3 pos = movePositions[0];
                movePositions.RemoveAt(0);

                // Moves to the oldest queued position over half a second; Join below makes the
                // fade run alongside it.
                moveTween.Append(this.transform.DOMove(pos, 0.5f).SetEase(DG.Tweening.Ease.OutSine));
            }

            if (visState == ChangeVisibilityStates.MakeInvisible)
            {
                renderer.material.shader = alphaShader;
                // The collider is turned off at the start of the fade, and the alpha shader stays
                // in place so the marker remains transparent.
                moveTween.Join(renderer.material.DOFade(0.0f, 0.5f));
                GetComponent<Collider>().enabled = false;
            }
            else if (visState == ChangeVisibilityStates.MakeVisible)
            {
                // The fade needs the alpha shader while it plays; the deferred shader is restored
                // only when the fade completes, but the collider is enabled straight away.
                renderer.material.shader = alphaShader;
                moveTween.Join(renderer.material.DOFade(1.0f, 0.5f)
                .OnComplete(() => renderer.material.shader = deferredShader)
                );
                GetComponent<Collider>().enabled = true;
            }

            // Clearing the field when the sequence ends lets the next late update start the next
            // queued step.
            moveTween.OnComplete(() => moveTween = null);
            visState = ChangeVisibilityStates.None;
        }

        #endregion

        #region Public Static Methods

        public static void UpdateRoamers()
        {
            // Does nothing unless a domain is loaded and the map game state is active, so markers
            // only follow the sector while the map is showing.
            if (!DomainGameEntity.IsDomainLoaded)
            {
                return;
            }

            if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
            {
                return;
            }

            List<Roamer> allRoamers = DomainGameEntity.CurrentModel.Player.CurrentSector.Roamers.ActiveRoamers;

            // Markers whose roamer has left the sector's active list are returned to the pool.
            foreach (KeyValuePair<Roamer, MapRoamerWorldControl> kvRoamer in activeRoamers.Where(x => !allRoamers.Contains(x.Key)).Consume())
            {
                kvRoamer.Value.CleanUp();
            }

            // Maps a roamer's location centre to model drawing space, then through the map anchor
            // into world space, then onto the virtual screen's surface.
            Func<Roamer, Vector3> convert = (Roamer roamer) =>
            {
                MapWorldControl map = UserInterfaceManager.Controller<MapWorldControl>.Instance;
                MapGameEntity entity = map.Entity;

                Vector3 roamPos = roamer.CurrentLocation.Spatial.GetCentre();
                Vector3 worldPos = entity.ModelToDrawingPosition(roamPos);
                worldPos = map.MapAnchor.TransformPoint(worldPos);

                return map.VirtualScreen.GetWorldPositionAndNormalForVirtualPosition(worldPos).WorldPosition;
            };

            foreach (Roamer roamer in allRoamers)
            {
                MapRoamerWorldControl control;

                if (!activeRoamers.TryGetValue(roamer, out control))
                {
                    control = GetFreeRoamer(roamer);
                }

                // Existing markers are activated again on every update, not only new ones.
                GameObjects.Activate(control.gameObject);

                // First placement snaps; a changed location queues a move; an unchanged location
                // adds nothing.
                if (control.lastLocation == null)
                {
                    control.transform.position = convert(roamer);
                }
                else if (control.lastLocation != roamer.CurrentLocation)
                {
                    control.movePositions.Add(convert(roamer));
                }
                control.lastLocation = roamer.CurrentLocation;

                // Only a change in visibility sets a pending state; an unchanged value leaves any
                // earlier pending state as it is.
                if (control.isVisible && !roamer.IsVisible)
                {
                    control.visState = ChangeVisibilityStates.MakeInvisible;
                }
                else if (!control.isVisible && roamer.IsVisible)
                {
                    control.visState = ChangeVisibilityStates.MakeVisible;
                }
                control.isVisible = roamer.IsVisible;
            }
        }

        private static void CleanUpRoamers()
        {
            // The values are copied to a pooled list first because CleanUp removes entries from
            // activeRoamers, which would break direct enumeration of the dictionary.
            using (var roamers = activeRoamers.Values.ToPooledList())
            {
                foreach (var roamer in roamers)
                {
                    roamer.CleanUp();
                }
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();
            // Every marker calls this when it starts, but only the first call has any effect.
            InitialiseRoamerManagement(this);
        }

        protected override void OnUserInterfaceObjectMouseEnter()
        {
            base.OnUserInterfaceObjectMouseEnter();

            string text = string.Empty;

            // Categories not listed return without showing a tooltip.
            switch (roamerWorldData.Category)
            {
                case Roamer.Categories.MILITARY:
                    text = "A military unity.";
                    break;
                case Roamer.Categories.MOB:
                    text = "An armed group of people.";
                    break;
                case Roamer.Categories.POWER_ZOMBIE:
                case Roamer.Categories.SUPER_ZOMBIE:
                    text = "A large and dangerous zombie.";
                    break;
                default:
                    return;
            }

            GenericTextTooltip.Show(text);
        }

        protected override void OnUserInterfaceObjectMouseExit()
        {
            base.OnUserInterfaceObjectMouseExit();
            // Hides the tooltip even when entering the marker showed none.
            GenericTextTooltip.Hide();
        }

        #endregion

        #region Private Methods

        private void CleanUp()
        {
            // Returns when the marker is already free, so it is never pushed onto the free stack
            // twice.
            if (roamerWorldData == null)
            {
                return;
            }

            activeRoamers.Remove(roamerWorldData);

            roamerWorldData = null;
            lastLocation = null;
            isVisible = false;
            visState = ChangeVisibilityStates.None;
            TweenUtilities.NullTween(ref moveTween);
            movePositions.Clear();

            freeRoamers.Push(this);
            GameObjects.Deactivate(this.gameObject);
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// A visibility change recorded by UpdateRoamers that the next late update has not yet
        /// played.
        /// </summary>
        private enum ChangeVisibilityStates
        {
            None,
            MakeVisible,
            MakeInvisible
        }

        [Serializable]
        public class RoamerData
        {
            public GameObject RoamerObject;
            public Roamer.Categories Category;
        }

        #endregion
    }
}
