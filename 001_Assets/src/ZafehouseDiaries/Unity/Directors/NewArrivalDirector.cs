/*
 * Shows the new-arrival screen for survivors who arrive in the player's town. After a domain
 * loads, it subscribes to the current sector's town events and keeps the latest NewArrival event
 * as pending, along with the game minute it came in. Each watch time-acceleration tick checks
 * whether that minute has been reached. If it has, the tick pauses acceleration and switches to
 * NewArrivalWorldGameState. Activating that state plays an animation coroutine that slides
 * captions, pushes photos forward, and then enables the accept and reject buttons and draws
 * relationship lines. Accepting or rejecting executes the event and leaves the state, whose
 * deactivation closes the UI and resumes acceleration.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Collections;
using Dalrolin;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.UserInterface;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.WorldData.Broadcast;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;

using ZafehouseDiaries.Unity.Cameras;
using Vectrosity;
using ZafehouseDiaries.Unity;

namespace ZafehouseDiaries.Unity.Directors
{
    /// <summary>
    /// The static properties read through the singleton instance, so they can only be used while a
    /// NewArrivalDirector exists in the scene.
    /// </summary>
    public class NewArrivalDirector : Dalrolin.Unity.Singleton<NewArrivalDirector>, IWorldListener, IDisposable
    {
        [SerializeField] private GameObject newArrivalObjects;
        [SerializeField] private CanvasGroup background;
        [SerializeField] private PhotoWorldControl arrivingSurvivorPhoto;
        [SerializeField] private List<PhotoWorldControl> survivorPhotos;
        [SerializeField] private ScrollableTextUIControl arrivalText;
        [SerializeField] private UIButton acceptButton;
        [SerializeField] private UIButton rejectButton; 
        [SerializeField] private Material relationshipLineMaterial;
        [SerializeField] private Texture2D relationshipLineSolid, relationshipLineArrow, relationshipLineDoubleArrow;
        [SerializeField] private Transform envelope, envelopeFlap, paper;
        [SerializeField] private TMPro.TextMeshProUGUI leftSideText, rightSideText;

        /// <summary>
        /// Holds the arrival waiting for a decision, where null means none is pending. A later
        /// event replaces it, and it is cleared on accept, on reject, on domain unload and when the
        /// UI closes.
        /// </summary>
        private Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive.NewArrival pendingNewArrival;
        /// <summary>
        /// Game-world minute at which the pending event was received. It is compared with the
        /// watch's accelerated minute so the screen does not open before the clock reaches the
        /// arrival.
        /// </summary>
        private int newArrivalTimestamp;
        /// <summary>
        /// Set at decision time, before pendingNewArrival is cleared, so the accepted or rejected
        /// agent stays readable through LastArrivingAgent afterwards.
        /// </summary>
        private Assets.Scripts.WorldData.Agents.AgentWorldData lastArrivingAgent;
        private bool debug;
        
        /// <summary>
        /// Non-null only while DoArrivalAnimation runs. ShowNewArrivalUserInterface uses it to
        /// refuse a second start, and the registered transition waits for it to become null.
        /// </summary>
        private IEnumerator arrivalAnimationCoroutine;

        /// <summary>
        /// Pool of relationship lines. Hidden lines are pushed back here and reused, and new ones
        /// are created only when it is empty, so the count grows to the most lines ever shown at
        /// once.
        /// </summary>
        Stack<VectorLine> availableRelationshipLines = new Stack<VectorLine>();
        HashSet<VectorLine> activeRelationshipLines = new HashSet<VectorLine>();

        public static Assets.Scripts.WorldData.Agents.AgentWorldData LastArrivingAgent
        {
            get
            {
                return Singleton<NewArrivalDirector>.Instance.lastArrivingAgent;
            }
        }

        public static bool IsNewArrivalPending
        {
            get
            {
                return Singleton<NewArrivalDirector>.Instance.pendingNewArrival != null;
            }
        }

        private bool colourBlindMode;
        /// <summary>
        /// Wires the director to watch progress, domain load and unload, game-state changes and the
        /// two buttons. All later work in this class runs from these callbacks.
        /// </summary>
        private void Start()
        {
            WatchGameEntity.OnWatchTimeAccelerationProgressChanged.AddListener(OnWatchProgressChanged);
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);

            DomainGameEntity.OnPostDomainLoad.AddListener(OnDomainLoad);
            DomainGameEntity.OnPreDomainUnload.AddListener(OnDomainUnload);

            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;

            acceptButton.OnMouseButtonDown.AddListener(OnAcceptMouseDown);
            rejectButton.OnMouseButtonDown.AddListener(OnRejectMouseDown);
        }

        /// <summary>
        /// Ignores anything but a left click. The arriving agent is captured before the pending
        /// event is cleared, and Execute receives choice 1. With debug set, no event is executed,
        /// but the screen still backs out to the diary camera.
        /// </summary>
        private void OnAcceptMouseDown(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            if (!debug)
            {
                lastArrivingAgent = pendingNewArrival.ArrivingAgent;
                pendingNewArrival.Execute(1);
                pendingNewArrival = null;
            }

            if (Game.Build == Game.Builds.Steam)
            {
                // Only on the Steam build, this sends an IncreaseBy action with the string "1,20",
                // built from the step 1 and the total 20.
                Steam.DoAchievementAction("ZD2_20ACCEPTSURVIVORS", Steam.AchievementActions.IncreaseBy, string.Format("{0},{1}", 1, 20));
            }

            GameStateManager.BackUpGameState(false, true);
            WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Diary, true, true);
        }

        /// <summary>
        /// Mirrors the accept handler, but passes choice 2 to Execute and sends no achievement
        /// action.
        /// </summary>
        private void OnRejectMouseDown(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            if (!debug)
            {
                lastArrivingAgent = pendingNewArrival.ArrivingAgent;
                pendingNewArrival.Execute(2);
                pendingNewArrival = null;
            }

            GameStateManager.BackUpGameState(false, true);
            WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Diary, true, true);
        }

        private void OnWatchProgressChanged(WatchGameEntity.WatchAccelerationData watchData)
        {
            CheckForPendingNewArrivals(watchData);
        }

        private void OnWatchEnd(WatchGameEntity.WatchAccelerationData eventData)
        {
        }

        /// <summary>
        /// Runs on every progress tick. For example, with an event stored at minute 600, a tick at
        /// minute 590 returns and the first tick at 600 or later opens the screen. An already
        /// active NewArrivalWorldGameState returns early, so later ticks don't re-enter. With debug
        /// set, the pending and time checks are skipped.
        /// </summary>
        private void CheckForPendingNewArrivals(WatchGameEntity.WatchAccelerationData watchData)
        {
            if (GameStateManager.IsGameStateActive<NewArrivalWorldGameState>())
                return;

            if (!debug)
            {
                if (!IsNewArrivalPending)
                    return;

                if (watchData.Minute < newArrivalTimestamp)
                    return;
            }

            WatchGameEntity.PauseTimeAcceleration();
            // Key override processing is held back until the new-arrival state is active, so
            // queued key input isn't handled while the state switch is still in progress.
            UserInterfaceManager.DelayKeyOverrideProcessingUntil(() => GameStateManager.IsGameStateActive<NewArrivalWorldGameState>());

            // If the diary view is showing, the camera first moves to the map position, and only
            // then is the new state set.
            if (GameStateManager.IsGameStateActive<DiaryWorldGameState>())
            {
                WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map, true, true);
            }

            GameStateManager.SetGameState<NewArrivalWorldGameState>();
        }

        private void OnDomainLoad()
        {
            // Subscribes with this instance as the key, which is the same key OnDomainUnload
            // passes to UnsubscribeListener on the sector that is current at unload.
            DomainGameEntity.CurrentModel.Player.CurrentSector.Events.Listeners.Subscribe(this, eventData => OnTownEvent(eventData));
        }

        private void OnDomainUnload()
        {
            // Drops every reference into the unloading domain: the pending event, the last agent,
            // and the world data held by each photo slot.
            lastArrivingAgent = null;
            pendingNewArrival = null;
            foreach (var photo in survivorPhotos)
            {
                photo.Entity.WorldData = null;
            }
            arrivingSurvivorPhoto.Entity.WorldData = null;

            DomainGameEntity.CurrentModel.Player.CurrentSector.Events.UnsubscribeListener(this);
        }

        private void OnTownEvent(Assets.Scripts.WorldData.Places.Data.TownEvents.Events.InteractiveEvent eventData)
        {
            // Only NewArrival events are handled, and any other interactive event is ignored.
            var arrivalData = eventData as Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive.NewArrival;
            if (arrivalData == null)
                return;

            // A different arrival replaces the pending one and logs a warning. The same event sent
            // again only refreshes the timestamp.
            if (IsNewArrivalPending && arrivalData != pendingNewArrival)
            {
                Debugging.LogAlways("[NEW ARRIVAL] A new arrival event trigger while a new arrival is already pending! Overwriting...", Debugging.MessageTypes.Warning);
            }

            pendingNewArrival = arrivalData;
            newArrivalTimestamp = TimeManager.GameWorldTime.Minute;
        }

        /// <summary>
        /// Passes ShowNewArrivalUserInterface to a 0.33-second post-process crossfade whenever
        /// NewArrivalWorldGameState becomes active.
        /// </summary>
        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is NewArrivalWorldGameState)
            {
                WorldCamera.PostProcess.DoCrossFade(ShowNewArrivalUserInterface, 0.33f);
            }
        }

        /// <summary>
        /// Closes the UI through a 0.2-second crossfade. Acceleration is resumed only if it is
        /// paused, which matches the pause made in CheckForPendingNewArrivals.
        /// </summary>
        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is NewArrivalWorldGameState)
            {
                WorldCamera.PostProcess.DoCrossFade(CloseNewArrivalUserInterface, 0.2f);
                if (WatchGameEntity.TimeAccelerationState == WatchGameEntity.TimeAccelerationStates.Paused)
                    WatchGameEntity.ResumeTimeAcceleration();
            }
        }

        /// <summary>
        /// Hides the survivor manager photos and both buttons first, so no decision can be made
        /// mid-animation. The background's current alpha is saved so the background fades back to
        /// it rather than to a fixed value.
        /// </summary>
        IEnumerator DoArrivalAnimation()
        {
            foreach (var photo in SurvivorManagerUserInterfaceObject.CurrentSurvivorUIElements.Select(x => x.Photo))
            {
                photo.gameObject.Deactivate();
            }
            
            acceptButton.gameObject.Deactivate();
            rejectButton.gameObject.Deactivate();
            
            var originalAlpha = background.alpha;
            background.alpha = 0f;

            var leftTextCG = leftSideText.GetComponent<CanvasGroup>();
            leftTextCG.alpha = 0f;
            var rightTextCG = rightSideText.GetComponent<CanvasGroup>();
            rightTextCG.alpha = 0f;
            leftSideText.gameObject.Deactivate();
            rightSideText.gameObject.Deactivate();

            CinematicDirector.PlayItemFoundSting();

            // Waits 0.33 seconds after the sting before any of the arrival objects appear.
            yield return new WaitForSeconds(0.33f);

            newArrivalObjects.Activate();
            leftSideText.gameObject.Activate();
            rightSideText.gameObject.Activate();

            // Runs after activation but before caption positions are computed. It sets
            // rightSideText and forces a mesh update, so the bounds used below match the location
            // name.
            Configure(pendingNewArrival);

            background.DOFade(originalAlpha, 0.25f);

            // left text
            Sequence leftTextAnimation = DG.Tweening.DOTween.Sequence();
            // The captions move relative to their parent mask. The left caption starts 55% of its
            // width beyond the mask's right edge, sweeps in to +10% of its width, and drifts to
            // -10% over 1.5 seconds. It then leaves 55% beyond the left edge. With a width of 200
            // and an xMax of 300, the path is x=410, 20, -20, then xMin-110.
            var maskRect = leftSideText.rectTransform.parent.GetComponent<RectTransform>().rect;

            var leftTextPositions = new Vector2[4];
            leftTextPositions[0] = new Vector2(maskRect.xMax + leftSideText.bounds.size.x * 0.55f, leftSideText.rectTransform.anchoredPosition.y);
            leftTextPositions[1] = new Vector2(leftSideText.bounds.size.x * 0.1f, leftTextPositions[0].y);
            leftTextPositions[2] = new Vector2(-leftSideText.bounds.size.x * 0.1f, leftTextPositions[0].y);
            leftTextPositions[3] = new Vector2(maskRect.xMin - leftSideText.bounds.size.x * 0.55f, leftTextPositions[0].y);

            leftSideText.rectTransform.anchoredPosition = leftTextPositions[0];

            // Each move is joined with a fade, so the caption fades in while sweeping in and fades
            // out while leaving. The sequence totals 0.6+1.5+0.6 = 2.7 seconds.
            leftTextAnimation.Append(
                DG.Tweening.ShortcutExtensions46.DOAnchorPos(leftSideText.rectTransform, leftTextPositions[1], 0.6f, false)
                .SetEase(DG.Tweening.Ease.InExpo));
            leftTextAnimation.Join(
                DG.Tweening.ShortcutExtensions46.DOFade(leftTextCG, 1f, 0.6f)
                .SetEase(DG.Tweening.Ease.InExpo));

            leftTextAnimation.Append(
                DG.Tweening.ShortcutExtensions46.DOAnchorPos(leftSideText.rectTransform, leftTextPositions[2], 1.5f, false)
                .SetEase(DG.Tweening.Ease.Linear));

            leftTextAnimation.Append(
                DG.Tweening.ShortcutExtensions46.DOFade(leftTextCG, 0f, 0.6f)
                .SetEase(DG.Tweening.Ease.InExpo));
            leftTextAnimation.Join(
                DG.Tweening.ShortcutExtensions46.DOAnchorPos(leftSideText.rectTransform, leftTextPositions[3], 0.6f, false)
                .SetEase(DG.Tweening.Ease.InExpo));

            // right text
            Sequence rightTextAnimation = DG.Tweening.DOTween.Sequence();
            // The right caption follows the mirror path, entering past the left edge and leaving
            // past the right edge, with the same timings.
            var rightTextPositions = new Vector2[4];
            rightTextPositions[0] = new Vector2(maskRect.xMin - rightSideText.bounds.size.x * 0.55f, rightSideText.rectTransform.anchoredPosition.y);
            rightTextPositions[1] = new Vector2(-rightSideText.bounds.size.x * 0.1f, rightTextPositions[0].y);
            rightTextPositions[2] = new Vector2(rightSideText.bounds.size.x * 0.1f, rightTextPositions[0].y);
            rightTextPositions[3] = new Vector2(maskRect.xMax + rightSideText.bounds.size.x * 0.55f, rightTextPositions[0].y);

            rightSideText.rectTransform.anchoredPosition = rightTextPositions[0];

            rightTextAnimation.Append(
                DG.Tweening.ShortcutExtensions46.DOAnchorPos(rightSideText.rectTransform, rightTextPositions[1], 0.6f, false)
                .SetEase(DG.Tweening.Ease.InExpo));
            rightTextAnimation.Join(
                DG.Tweening.ShortcutExtensions46.DOFade(rightTextCG, 1f, 0.6f)
                .SetEase(DG.Tweening.Ease.InExpo));

            rightTextAnimation.Append(
                DG.Tweening.ShortcutExtensions46.DOAnchorPos(rightSideText.rectTransform, rightTextPositions[2], 1.5f, false)
                .SetEase(DG.Tweening.Ease.Linear));

            rightTextAnimation.Append(
                DG.Tweening.ShortcutExtensions46.DOFade(rightTextCG, 0f, 0.6f)
                .SetEase(DG.Tweening.Ease.InExpo));
            rightTextAnimation.Join(
                DG.Tweening.ShortcutExtensions46.DOAnchorPos(rightSideText.rectTransform, rightTextPositions[3], 0.6f, false)
                .SetEase(DG.Tweening.Ease.InExpo));

            // The loop stops as soon as either sequence stops being active. Both sequences last
            // 2.7 seconds, so they finish together.
            while (leftTextAnimation.IsActive() && rightTextAnimation.IsActive())
            {
                yield return null;
            }

            leftSideText.gameObject.Deactivate();
            rightSideText.gameObject.Deactivate();

            yield return new WaitForSeconds(0.5f);
            
            // photo
            Sequence photoAnimation = DG.Tweening.DOTween.Sequence();

            {
                // paper
                var paperBackwardsPosition = paper.transform.position - paper.transform.forward;
                var paperOriginalPosition = paper.transform.position;

                paper.transform.position = paperBackwardsPosition;

                paper.gameObject.Activate();
                photoAnimation.Join(
                    DG.Tweening.ShortcutExtensions.DOMove(paper.transform, paperOriginalPosition, 0.75f, false));

                // arrived photo
                {
                    var backwardsPosition = arrivingSurvivorPhoto.transform.position - arrivingSurvivorPhoto.transform.forward;
                    var originalPosition = arrivingSurvivorPhoto.transform.position;

                    arrivingSurvivorPhoto.transform.position = backwardsPosition;

                    arrivingSurvivorPhoto.gameObject.Activate();
                    photoAnimation.Join(
                        DG.Tweening.ShortcutExtensions.DOMove(arrivingSurvivorPhoto.transform, originalPosition, 0.75f, false));
                }

                // survivors
                foreach (var photo in survivorPhotos.Where(x => x.Entity.WorldData != null).Consume())
                {
                    var backwardsPosition = photo.transform.position - photo.transform.forward;
                    var originalPosition = photo.transform.position;

                    photo.transform.position = backwardsPosition;

                    photo.gameObject.Activate();
                    photoAnimation.Join(
                        DG.Tweening.ShortcutExtensions.DOMove(photo.transform, originalPosition, 0.75f, false));
                }
            }            

            // Buttons and lines wait for the photo tweens to finish. UpdateRelationshipLines reads
            // the photo positions, so it needs them at their final places.
            while (photoAnimation.IsActive())
            {
                yield return null;
            }

            yield return null;

            acceptButton.gameObject.Activate();
            rejectButton.gameObject.Activate();

            UpdateRelationshipLines();
            // Clearing the field lifts the start guard in ShowNewArrivalUserInterface and lets the
            // transition registered there complete.
            arrivalAnimationCoroutine = null;
        }

        private void ShowNewArrivalUserInterface()
        {
            // Nothing is shown when no arrival is pending, unless debug is set, or when the
            // animation is already running.
            if (!debug && !IsNewArrivalPending)
                return;

            if (arrivalAnimationCoroutine != null)
                return;

            RestartCoroutine(ref arrivalAnimationCoroutine, DoArrivalAnimation());
            // The transition manager treats a transition as running until the animation coroutine
            // clears its field.
            TransitionManager.AddRunningTransition(() => arrivalAnimationCoroutine == null);
        }

        private void CloseNewArrivalUserInterface()
        {
            // Clearing pendingNewArrival here means an arrival left undecided is discarded when
            // the state ends. The debug flag is reset here as well.
            pendingNewArrival = null;
            debug = false;
            // Restores the survivor manager photos that DoArrivalAnimation hid, then returns every
            // drawn line to the pool.
            foreach (var photo in SurvivorManagerUserInterfaceObject.CurrentSurvivorUIElements.Select(x => x.Photo))
            {
                photo.gameObject.Activate();
            }            

            newArrivalObjects.Deactivate();

            HideRelationshipLines();
        }

        void Configure(Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive.NewArrival arrivalData)
        {
            // Every slot is reset first so that slots unused this time keep no stale agent. Slots
            // then fill in order, so survivorPhotos needs at least as many entries as agents, or
            // indexing throws ArgumentOutOfRangeException.
            var i = 0;
            paper.gameObject.Deactivate();
            arrivingSurvivorPhoto.gameObject.Deactivate();
            arrivingSurvivorPhoto.Entity.WorldData = null;
            foreach (var photo in survivorPhotos)
            {
                photo.Entity.WorldData = null;
                photo.gameObject.Deactivate();
            }

            if (debug)
            {
                foreach (var agent in DomainGameEntity.CurrentModel.Survivors)
                {
                    survivorPhotos[i].Entity.WorldData = agent;
                    i++;
                }

                // In debug mode, a random current survivor stands in as the arrival, and every
                // survivor fills the slots.
                var arrival = DomainGameEntity.CurrentModel.Survivors.Random();
                arrivingSurvivorPhoto.Entity.WorldData = arrival;
                rightSideText.text = string.Format("the {0}...", arrival.Place.CurrentLocation.Name.ToLower());
                rightSideText.ForceMeshUpdate();

                arrivalText.Text = Dalrolin.Text.Formatting.LineBreaksToSpaces("This is some debug arrival text.");
            }
            else
            {
                foreach (var agent in arrivalData.AllAgentsInTown)
                {
                    survivorPhotos[i].Entity.WorldData = agent;
                    i++;
                }

                var arrival = arrivalData.ArrivingAgent;
                arrivingSurvivorPhoto.Entity.WorldData = arrival;
                // The caption reads "the" plus the lowercased location name, so a location named
                // "Church" gives "the church...". ForceMeshUpdate refreshes the text bounds right
                // away.
                rightSideText.text = string.Format("the {0}...", arrivalData.Location.Name.ToLower());
                rightSideText.ForceMeshUpdate();

                arrivalText.Text = Dalrolin.Text.Formatting.LineBreaksToSpaces(arrivalData.IntroText);
            }
        }

        /// <summary>
        /// Deactivates each active line, disables its collider and returns it to the pool. The set
        /// is cleared after the loop because changing it inside the foreach would throw.
        /// </summary>
        void HideRelationshipLines()
        {
            foreach (var line in activeRelationshipLines)
            {
                line.active = false;
                line.vectorObject.GetComponent<MeshCollider>().enabled = false;

                availableRelationshipLines.Push(line);
            }
            activeRelationshipLines.Clear();
        }

        /// <summary>
        /// Draws one line per agent in town, from that agent's photo to the arrival's photo,
        /// coloured by the arrival's first impression of that agent.
        /// </summary>
        void UpdateRelationshipLines()
        {
            Func<Assets.Scripts.WorldData.Agents.AgentWorldData, float> getLineWeight = delegate (Assets.Scripts.WorldData.Agents.AgentWorldData agent)
            {
                // First impressions map to weights: FRIENDS gives 1, LIKE 0.75, DISLIKE 0.25 and
                // ENEMIES 0, and any other state gives 0.5. The default label's position among the
                // cases does not change matching.
                var firstImpression = debug ? Dalrolin.Core.EnumExtensions.RandomEnum<Assets.Scripts.WorldData.Player.SocialData.RelationshipStates>() : pendingNewArrival.GetFirstImpression(agent);
                switch (firstImpression)
                {
                    case Assets.Scripts.WorldData.Player.SocialData.RelationshipStates.FRIENDS:
                        return 1;

                    case Assets.Scripts.WorldData.Player.SocialData.RelationshipStates.LIKE:
                        return 0.75f;

                    default:
                        return 0.5f;

                    case Assets.Scripts.WorldData.Player.SocialData.RelationshipStates.DISLIKE:
                        return 0.25f;

                    case Assets.Scripts.WorldData.Player.SocialData.RelationshipStates.ENEMIES:
                        return 0;
                }

            };

            var otherSurvivors = debug ? DomainGameEntity.CurrentModel.Survivors.ToList() : pendingNewArrival.AllAgentsInTown;
            var newArrival = debug ? arrivingSurvivorPhoto.Entity.WorldData : pendingNewArrival.ArrivingAgent;
            
            foreach (var agent in otherSurvivors)
            {
                VectorLine line;
                if (availableRelationshipLines.Count == 0)
                {
                    // A new line gets its own material instance, so per-line colour and
                    // renderQueue changes don't affect the shared material. It also gets a
                    // MeshCollider, the new-arrival layer, and the world camera for rendering.
                    line = new VectorLine("Relationship Line", new Vector3[2], MonoBehaviourBase.Instantiate(relationshipLineMaterial), 1, LineType.Discrete, Joins.None);
                    line.textureScale = 32;
                    line.vectorObject.AddComponent<MeshCollider>();
                    line.AddNormals();
                    line.AddTangents();
                    line.layer = newArrivalObjects.layer;
                    line.renderCamera = Singleton<WorldCamera>.Instance.GetComponent<Camera>();
                }
                else
                {
                    line = availableRelationshipLines.Pop();
                }

                // Slots are matched by the same agent reference that Configure assigned. An agent
                // without a slot gives null here, and the next line then throws.
                var survivorPhotoControl = survivorPhotos.FirstOrDefault(x => x.Entity.WorldData == agent);
                // The agent end is lowered 0.001 on the parent's local y, then converted to world
                // space. The arrival end copies that world y, so the line lies level.
                var agentPoint = survivorPhotoControl.transform.localPosition;
                var newSurvivorPoint = arrivingSurvivorPhoto.transform.position;
                agentPoint.y -= 0.001f;
                agentPoint = survivorPhotoControl.transform.parent.TransformPoint(agentPoint);

                newSurvivorPoint.y = agentPoint.y;

                line.points3[0] = agentPoint;
                line.points3[1] = newSurvivorPoint;

                var lineWeight = getLineWeight(agent);
                Color color;
                const float ALPHA = 1f, SATURATION = 0.8f;
                // The weight picks a colour along red-yellow-green, or blue-white-yellow in
                // colour-blind mode. Multiplying by 0.8 also scales alpha, so alpha is reset:
                // green becomes (0, 0.8, 0, 0.8) and then has alpha 1.
                if (colourBlindMode)
                    color = Dalrolin.Unity.InterpolationUtilities.Lerp3(Color.blue, Color.white, Color.yellow, lineWeight) * SATURATION;
                else
                    color = Dalrolin.Unity.InterpolationUtilities.Lerp3(Color.red, Color.yellow, Color.green, lineWeight) * SATURATION;
                color.a = ALPHA;

                line.SetColor(color);
                // Queue one above the shader's default, so the line renders after geometry that
                // uses this shader at its normal queue.
                line.material.renderQueue = line.material.shader.renderQueue + 1;
                line.active = true;

                const float START_WIDTH = 0.03f;
                const float END_WIDTH = 0.0f;

                line.textureScale = 32;
                line.material.mainTexture = relationshipLineSolid;

                // Drawn with the negated forward of the agent's photo, a width of 0.03 at the
                // start and 0 at the end.
                line.DrawFixed3D(-survivorPhotoControl.transform.forward, START_WIDTH, END_WIDTH);

                var meshCollider = line.vectorObject.GetComponent<MeshCollider>();
                // The collider gets the freshly drawn mesh and is re-enabled, since
                // HideRelationshipLines disabled it.
                meshCollider.sharedMesh = line.mesh;
                meshCollider.enabled = true;

                activeRelationshipLines.Add(line);
            }
        }        

        void IDisposable.Dispose()
        {
        }
    }
}
