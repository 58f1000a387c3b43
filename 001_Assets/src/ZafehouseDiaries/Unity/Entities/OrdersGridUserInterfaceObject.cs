/*
 * Drives a grid of clickable order icons for the location selected on the map. Each icon shows an
 * order's sprite and how many survivors are assigned to it, or a greyed icon when the order is
 * unavailable. On start, the class clones the first cell into a fixed-size grid and builds
 * parallel lists of icons and overlays. It also turns the serialized sprite table into a static
 * lookup and subscribes to game-state, page, location and watch events. Those events call
 * UpdateOrders, which rebuilds the cells and the icon-to-order map that the pointer handlers read.
 * The last few cells are reserved for the mission summary, the loud/quiet toggle, the spotlight
 * toggle and the exit-town order, counted back from the end of the list.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Timelogs;
using DG.Tweening;
using Dalrolin.Data;
using static Dalrolin.Data.BoxSpatial;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// The grid is laid out by position from the end of orderCells: the last cell is the mission
    /// summary, the one before it is loudness, the one before that is spotlight, and the exit-town
    /// order sits at the fourth from the end when the spotlight is shown. Ordinary orders fill
    /// cells from index 0 upward.
    /// </summary>
    public class OrdersGridUserInterfaceObject : UserInterfaceObject
    {
        /// <summary>
        /// Holds the cells set in the Inspector, plus the clones appended in
        /// OnUserInterfaceObjectStart; every index-based lookup in this class reads this list after
        /// that growth.
        /// </summary>
        [SerializeField]
        private List<RectTransform> orderCells;

        /// <summary>
        /// Should have same number as orderCells, but not in Inspector; compiled on start.
        /// </summary>
        private List<DalrolinImage> orderIcons;

        /// <summary>
        /// Should have same number as orderCells, but not in Inspector; compiled on start.
        /// </summary>
        private List<Image> orderNumberOverlays;

        /// <summary>
        /// Should have same number as orderCells, but not in Inspector; compiled on start.
        /// </summary>
        private List<Image> orderNumberOverlaysLong;

        /* Should have one Text for every cell, + 1 more for mission cell, at end of the list. */
        [SerializeField]
        private List<TextMeshProUGUI> orderAssignedLabels;

        /// <summary>
        /// A value of -1 means no spotlight cell yet; GetSpotlightOrderCell then returns null, so
        /// the hover and click comparisons against it fail. UpdateOrders always sets it to the
        /// third-from-last cell.
        /// </summary>
        private int spotlightIndex = -1;
        /// <summary>
        /// Cell index where the exit-town order is drawn. UpdateOrders sets it to the
        /// fourth-from-last cell when the spotlight is shown, and to the same cell as the spotlight
        /// otherwise.
        /// </summary>
        private int exitTownIndex = -1;
        /// <summary>
        /// Hover colour for icons that can be acted on; icons return to normalIconColour when the
        /// pointer leaves.
        /// </summary>
        private Color onHoverIconColour = Color.white;
        private Color normalIconColour = new Color(0.75f, 0.75f, 0.75f);

        /// <summary>
        /// One Inspector row pairing an order flag with its grid sprite; the rows are compiled into
        /// compiledOrderImageData on start.
        /// </summary>
        [Serializable]
        public class OrderImageData
        {
            public OrderTemplate.Flags Order;
            public Sprite Image;
        }

        [SerializeField]
        private List<OrderImageData> orderImageData;
        
        [SerializeField]
        private Sprite emptyOrderSprite;
        [SerializeField]
        private Sprite silentOrderImage;
        [SerializeField]
        private Sprite loudOrderImage;
        [SerializeField]
        private Sprite spotlightOnImage;
        [SerializeField]
        private Sprite spotlightOffImage;
        [SerializeField]
        private CanvasGroup orderGridCanvasGroup;
        [SerializeField]
        private TextMeshProUGUI orderInfoText;

        /// <summary>
        /// Tracks the current fade of orderGridCanvasGroup so that a new fade can replace it; each
        /// completion callback sets it back to null.
        /// </summary>
        private Tween canvasTween;

        /// <summary>
        /// Maps each icon to the order it currently shows, so pointer handlers can find the order
        /// from the icon under the pointer. UpdateOrders refills it only when survivors are
        /// present.
        /// </summary>
        private Dictionary<DalrolinImage, Order> cellToOrder = new Dictionary<DalrolinImage, Order>();

        /// <summary>
        /// Orders with these flags are filtered out before cells are assigned, so they never get a
        /// cell.
        /// </summary>
        private HashSet<OrderTemplate.Flags> ordersToIgnore = new HashSet<OrderTemplate.Flags>()
        {
            OrderTemplate.Flags.REST,
            OrderTemplate.Flags.DEFEND
        };

        /// <summary>
        /// Static, so GetSpriteForOrder can use it without an instance; it is built only in
        /// OnUserInterfaceObjectStart, and the most recent start overwrites it.
        /// </summary>
        private static Dictionary<OrderTemplate.Flags, Sprite> compiledOrderImageData;

        /// <summary>
        /// Always the last entry of orderCells, so it resolves correctly only after the clones have
        /// been appended.
        /// </summary>
        private RectTransform missionOrderCell { get { return orderCells[orderCells.Count - 1]; } }
        /// <summary>
        /// Reads the last label in orderAssignedLabels, which after start is the label appended for
        /// the last cloned cell.
        /// </summary>
        private TextMeshProUGUI missionOrderLabel { get { return orderAssignedLabels[orderAssignedLabels.Count - 1]; } }
        /// <summary>
        /// Set by UpdateOrders when no missions arrive at or depart from the location; while true,
        /// the hover handlers treat the mission cell like any other cell.
        /// </summary>
        private bool missionCellIsDisabled = false;

        /// <summary>
        /// Second-to-last cell; holds the toggle between quiet and loud mode.
        /// </summary>
        private RectTransform loudnessOrderCell { get { return orderCells[orderCells.Count - 2]; } }
        /// <summary>
        /// True when the selected location has no survivors; hover and click then skip the loudness
        /// branch.
        /// </summary>
        private bool loudnessCellIsDisabled = false;

        /// <summary>
        /// Returns null instead of throwing when spotlightIndex is -1 or past the end, which
        /// happens before the first UpdateOrders.
        /// </summary>
        private RectTransform GetSpotlightOrderCell()
        {
            if (spotlightIndex < 0 || spotlightIndex >= orderCells.Count)
                return null;

            return orderCells[spotlightIndex];
        }
        /// <summary>
        /// Set by UpdateOrders when the selected location is not the sector's spotlight building or
        /// has no survivors.
        /// </summary>
        private bool spotlightCellIsDisabled = false;

        /// <summary>
        /// Shared by all instances. OnOrderClick sets it to the clicked order's runtime type before
        /// opening the detail state, and HideOrderDetails clears it.
        /// </summary>
        public static Type ActiveDetailOrderType { get; private set; }

        /// <summary>
        /// Compares the exact runtime type, so a subclass of orderType does not count as active;
        /// returns false while no detail view is open.
        /// </summary>
        public static bool IsOrderTypeActive(Type orderType)
        {
            if (ActiveDetailOrderType == null)
                return false;

            return ActiveDetailOrderType == orderType;
        }

        public static bool IsOrderTypeActive<TOrder>() where TOrder : Order
        {
            return IsOrderTypeActive(typeof(TOrder));
        }

        /// <summary>
        /// Sets up the cell at index together with its icon, both overlays and its label; all the
        /// parallel lists must share that index. When enable is true, the icon shows sprite at
        /// normal colour, and a non-empty text shows the label over the short overlay, or over the
        /// long one if useLongOverlay is set. When enable is false, neverEmpty keeps the sprite
        /// visible but drawn as disabled; otherwise the icon gets emptyOrderSprite and is hidden.
        /// </summary>
        private void ConfigureOrderCell(int index, Sprite sprite, string text, bool enable, bool neverEmpty = false, bool useLongOverlay = false)
        {
            var cell = orderCells[index];
            var orderLabel = orderAssignedLabels[index];
            var icon = orderIcons[index];
            var overlay = orderNumberOverlays[index];
            var longOverlay = orderNumberOverlaysLong[index];

            if (enable)
            {
                icon.sprite = sprite;
                icon.enabled = true;
                icon.color = normalIconColour;
                icon.ShowAsDisabled = false;

                // An empty text hides both overlays and the label, so a cell with no assignments
                // shows only its icon.
                if (!string.IsNullOrEmpty(text))
                {
                    // The long overlay is used for the mission cell's "arriving / departing" text,
                    // which is wider than a single count.
                    if (useLongOverlay)
                    {
                        overlay.enabled = false;
                        longOverlay.enabled = true;
                    }
                    else
                    {
                        overlay.enabled = true;
                        longOverlay.enabled = false;
                    }

                    orderLabel.text = text;
                    orderLabel.enabled = true;
                }
                else
                {
                    longOverlay.enabled = false;
                    overlay.enabled = false;
                    orderLabel.enabled = false;
                }
            }
            else
            {
                // The icon is visible only when neverEmpty is set; unavailable orders and the
                // reserved toggle cells use this to stay visible while greyed out.
                icon.sprite = neverEmpty ? sprite : emptyOrderSprite;
                icon.enabled = neverEmpty;
                icon.ShowAsDisabled = true;

                // This is the only place that checks the label for null, so a cell without a
                // TextMeshProUGUI child can be disabled but not given text.
                if (orderLabel != null)
                    orderLabel.enabled = false;

                longOverlay.enabled = false;
                overlay.enabled = false;
            }
        }

        /// <summary>
        /// Builds the grid and the lists that the rest of the class indexes into. It must finish
        /// before UpdateOrders or any pointer handler runs, since they read orderIcons, the
        /// overlays and compiledOrderImageData.
        /// </summary>
        protected override void OnUserInterfaceObjectStart()
        {
            base.OnUserInterfaceObjectStart();

            // The first Inspector cell is the template for every clone, so it must already contain
            // the "Icon", "Number Overlay" and "Number Overlay - Long" children and a
            // TextMeshProUGUI.
            var firstOrderCell = orderCells[0];
            orderAssignedLabels.Add(firstOrderCell.GetComponentInChildren<TextMeshProUGUI>());

            var parentTransform = firstOrderCell.transform.parent.GetComponent<RectTransform>();

            // The loop adds cellCount - 1 clones, so a list that starts with one cell ends with
            // 20. With 20 cells, the mission cell is 19, loudness is 18, spotlight is 17, and exit
            // town is 16 or 17.
            int cellCount = 20;

            for (int i = 0; i < cellCount-1; i++)
            {
                // Passing false parents the clone without keeping world position, and SetParent
                // then moves it under the grid's layout parent. Each clone's label is appended so
                // that the labels stay in cell order.
                var newCell = Instantiate(firstOrderCell, false);
                newCell.transform.SetParent(parentTransform, false);

                orderCells.Add(newCell);
                orderAssignedLabels.Add(newCell.GetComponentInChildren<TextMeshProUGUI>());
            }

            /* Just merges all these children into one list for easier access. */
            LayoutRebuilder.MarkLayoutForRebuild(parentTransform);
            // Index i of orderIcons, orderNumberOverlays and orderNumberOverlaysLong belongs to
            // orderCells[i]; ConfigureOrderCell and cellToOrder depend on that alignment.
            orderIcons = orderCells.Select(x => x.FindChild("Icon").GetComponent<DalrolinImage>()).ToList(true);
            orderNumberOverlays = orderCells.Select(x => x.FindChild("Number Overlay").GetComponent<Image>()).ToList(true);
            orderNumberOverlaysLong = orderCells.Select(x => x.FindChild("Number Overlay - Long").GetComponent<Image>()).ToList(true);

            // Every icon, including the reserved ones, shares the same three handlers; the
            // handlers tell the cells apart by comparing the icon's parent with the reserved
            // cells.
            foreach (var orderIcon in orderIcons)
            {
                orderIcon.OnClick(OnOrderClick);
                orderIcon.OnEnter(OnOrderEnter);
                orderIcon.OnLeave(OnOrderLeave);
            }

            // Built after the grid because the mission cell below needs the INVESTIGATE sprite;
            // that flag must have a row in orderImageData or the lookup throws.
            compiledOrderImageData = orderImageData.ToDictionary<OrderImageData, OrderTemplate.Flags, Sprite>(x => x.Order, x => x.Image);

            var missionCellIndex = orderCells.Count - 1;
            // The mission cell starts disabled but visible (neverEmpty) until UpdateOrders counts
            // missions.
            ConfigureOrderCell(missionCellIndex, compiledOrderImageData[OrderTemplate.Flags.INVESTIGATE], "", false, true);

            var loudnessCellIndex = orderCells.Count - 2;
            // The loudness cell starts enabled with the loud image; UpdateOrders later sets the
            // image from the location's real noise mode.
            ConfigureOrderCell(loudnessCellIndex, loudOrderImage, "", true, true);

            // Page animations hide and show the grid, game states fade it, and the remaining
            // events trigger a full UpdateOrders.
            OrderPagesUserInterfaceObject.OnPrePageAnimation.AddListener(OnPrePageAnimation);
            OrderPagesUserInterfaceObject.OnPostPageAnimation.AddListener(OnPostPageAnimation);
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
            LocationWorldControl.OnLocationSelected.AddListener(OnLocationSelected);
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);

            WorldGenerationGameState.OnPostAgentItemAssignment.AddListener(OnPostAgentItemAssignment);
        }

        /// <summary>
        /// Re-reads orders after time acceleration ends, since assignments and time of day may have
        /// changed.
        /// </summary>
        private void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
        {
            UpdateOrders();
        }

        private void OnLocationSelected(LocationWorldControl location)
        {
            UpdateOrders();
        }

        private void OnPostAgentItemAssignment()
        {
            UpdateOrders();
        }
        
        /// <summary>
        /// Reverses the fades applied on activation. Leaving the order-detail state re-enables and
        /// fades in the grid and clears the active detail type. Leaving the defense plan fades it
        /// back to full and restores input. Leaving any other state only clears the detail type.
        /// </summary>
        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is OrderDetailWorldGameState)
            {
                // Stops any fade still running from the activation handler, so the two fades do
                // not fight over the alpha.
                TweenUtilities.NullTween(ref canvasTween);

                // The object must be active again before fading, because the activation fade
                // deactivated it when it finished.
                GameObjects.Activate(gameObject);
                // Input is restored only when the fade finishes, so clicks are not taken while the
                // grid is still mostly transparent.
                canvasTween = orderGridCanvasGroup.DOFade(1, 0.25f).OnComplete(() =>
                {
                    canvasTween = null;
                    orderGridCanvasGroup.interactable = true;
                    orderGridCanvasGroup.blocksRaycasts = true;
                });

                // The location-clipboard tutorial is offered only when the selected location has
                // survivors.
                var loc = MapWorldControl.SelectedLocation;
                if (loc != null && loc.Entity.WorldData.Agents.AgentsHere.Count > 0)
                {
                    /* Ask this much later than usual because it is shown when
                     * user closes details. */
                    Events.ScheduleActionWhen(() =>
                    {
                        // The action runs once the condition below becomes true, so the tutorial
                        // waits until no other tutorial message is on screen.
                        TutorialDirector.TriggerTutorial<TutorialDirector.LocationClipboardTutorial0>(false);
                    }, () => !TutorialDirector.IsTutorialMessageVisible);
                }

                HideOrderDetails();
            }
            else if (gameState is DefensePlanWorldGameState)
            {
                // No Activate call here, because the defense-plan fade only dims the grid and
                // never deactivates it.
                TweenUtilities.NullTween(ref canvasTween);

                canvasTween = orderGridCanvasGroup.DOFade(1, 0.25f).OnComplete(() =>
                {
                    canvasTween = null;
                    orderGridCanvasGroup.interactable = true;
                    orderGridCanvasGroup.blocksRaycasts = true;
                });
            }
            else
            {
                HideOrderDetails();
            }
        }

        /// <summary>
        /// Opening the order-detail state fades the grid out completely and deactivates it. Opening
        /// the defense plan dims it to 0.2 alpha and blocks input, while leaving it visible.
        /// </summary>
        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is OrderDetailWorldGameState)
            {
                TweenUtilities.NullTween(ref canvasTween);

                // Deactivation happens in the completion callback, so the object stays active, and
                // its OnEnable does not run again, until the fade ends.
                canvasTween = orderGridCanvasGroup.DOFade(0, 0.25f).OnComplete(() =>
                {
                    canvasTween = null;
                    GameObjects.Deactivate(gameObject);
                });
            }
            else if (gameState is DefensePlanWorldGameState)
            {
                TweenUtilities.NullTween(ref canvasTween);

                // interactable and blocksRaycasts are switched off only after the fade, so the
                // dimmed grid can be seen but not clicked.
                canvasTween = orderGridCanvasGroup.DOFade(0.2f, 0.25f).OnComplete(() =>
                {
                    canvasTween = null;
                    orderGridCanvasGroup.interactable = false;
                    orderGridCanvasGroup.blocksRaycasts = false;
                });
            }
        }

        /// <summary>
        /// Hides the grid and any order tooltip before a page change. OnPostPageAnimation shows it
        /// again only when the new layer is the order page.
        /// </summary>
        private void OnPrePageAnimation(OrderPagesUserInterfaceObject.PageLayers newLayer, OrderPagesUserInterfaceObject.PageLayers oldLayer)
        {
            OrderDetailsTooltip.Hide(false);
            GameObjects.Deactivate(gameObject);
        }
        
        private void OnPostPageAnimation(OrderPagesUserInterfaceObject.PageLayers newLayer, OrderPagesUserInterfaceObject.PageLayers oldLayer)
        {
            if (newLayer == OrderPagesUserInterfaceObject.PageLayers.OrderPage)
                GameObjects.Activate(gameObject);
        }

        /// <summary>
        /// Picks the hover behaviour by which reserved cell the icon's parent is, falling back to
        /// the order mapped in cellToOrder. Hovering is ignored while the floor plan is visible or
        /// a transition runs.
        /// </summary>
        private void OnOrderEnter(PointerEventData eventData)
        {
            if (FloorPlanWorldControl.IsMapVisible)
                return;

            if (TransitionManager.AreTransitionsRunning)
                return;

            var cell = eventData.GetTargetComponent<DalrolinImage>();
            if (cell == null)
                return;

            // A reserved cell is matched only while its disabled flag is false; a disabled
            // reserved cell falls through to the cellToOrder lookup.
            if (!loudnessCellIsDisabled && cell.rectTransform.parent == loudnessOrderCell)
            {
                cell.color = onHoverIconColour;
                ShowAndUpdateLoudnessModeTooltip();
            }
            else if (!spotlightCellIsDisabled && cell.rectTransform.parent == GetSpotlightOrderCell())
            {
                var loc = MapWorldControl.SelectedLocation;
                // The spotlight tooltip is shown even without power, but the highlight is given
                // only when the location is powered. OnOrderLeave resets the colour under the same
                // condition.
                if (loc != null && loc.Entity.WorldData.Power.IsPowered)
                {
                    cell.color = onHoverIconColour;
                }

                ShowAndUpdateSpotlightTooltip();
            }
            else if (!missionCellIsDisabled && cell.rectTransform.parent == missionOrderCell)
            {
                cell.color = onHoverIconColour;
                ShowAndUpdateMissionTooltip();
            }
            else
            {
                Order order;
                // Cells without a mapped order, such as reset empty cells, show nothing.
                if (!cellToOrder.TryGetValue(cell, out order))
                    return;

                // Unavailable orders still get a details tooltip but keep their greyed colour.
                if (order.IsAvailable())
                {
                    cell.color = onHoverIconColour;
                }

                OrderDetailsTooltip.Show(order);
            }
        }

        /// <summary>
        /// Mirrors OnOrderEnter. It always hides the order tooltip first, then hides the generic
        /// tooltip and resets the hover colour for the cell under the pointer.
        /// </summary>
        private void OnOrderLeave(PointerEventData eventData)
        {
            OrderDetailsTooltip.Hide(false);

            var cell = eventData.GetTargetComponent<DalrolinImage>();
            if (cell == null)
                return;

            if (!loudnessCellIsDisabled && cell.rectTransform.parent == loudnessOrderCell)
            {
                GenericTooltip.Hide(false);
                cell.color = normalIconColour;
            }
            else if (!spotlightCellIsDisabled && cell.rectTransform.parent == GetSpotlightOrderCell())
            {
                GenericTooltip.Hide(false);
                // Colour is reset only when powered, matching OnOrderEnter, which highlights only
                // in that case.
                var loc = MapWorldControl.SelectedLocation;
                if (loc != null && loc.Entity.WorldData.Power.IsPowered)
                {
                    /* Reset colour. */
                    cell.color = normalIconColour;
                }
            }
            else if (!missionCellIsDisabled && cell.rectTransform.parent == missionOrderCell)
            {
                GenericTooltip.Hide(false);
                cell.color = normalIconColour;
            }
            else
            {
                Order order;
                if (!cellToOrder.TryGetValue(cell, out order))
                    return;

                if (order.IsAvailable())
                {
                    /* Reset colour. */
                    cell.color = normalIconColour;
                }
            }
        }

        /// <summary>
        /// Handles left clicks only. It does nothing while the order-detail state is open, the
        /// floor plan is visible or a transition runs. Reserved cells toggle location settings in
        /// place; order cells either run a special toggle or open the detail state.
        /// </summary>
        private void OnOrderClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            if (GameStateManager.IsGameStateActive<OrderDetailWorldGameState>())
                return;

            if (FloorPlanWorldControl.IsMapVisible)
                return;

            if (TransitionManager.AreTransitionsRunning)
                return;

            var cell = eventData.GetTargetComponent<DalrolinImage>();
            if (cell == null)
                return;

            if (!loudnessCellIsDisabled && cell.rectTransform.parent == loudnessOrderCell)
            {
                var loc = MapWorldControl.SelectedLocation;
                // Toggling loudness needs survivors at the selected location; the cell is then
                // redrawn with the new mode's image and its tooltip is refreshed.
                if (loc != null && loc.Entity.WorldData.Agents.AgentsHere.Count > 0)
                {
                    UserInterfaceManager.PlayInterfaceClick();

                    /* Toggle. */
                    loc.Entity.WorldData.Noise.ToggleSilentSurvivors();

                    // Index Count - 2 is the loudness cell, the same cell that loudnessOrderCell
                    // returns.
                    if (loc.Entity.WorldData.Noise.IsSilentMode())
                        ConfigureOrderCell(orderCells.Count- 2, silentOrderImage, "", true, true, false);
                    else
                        ConfigureOrderCell(orderCells.Count - 2, loudOrderImage, "", true, true, false);

                    ShowAndUpdateLoudnessModeTooltip();
                }
            }
            else if (!spotlightCellIsDisabled && cell.rectTransform.parent == GetSpotlightOrderCell())
            {
                /* Toggle spotlight. */
                var loc = MapWorldControl.SelectedLocation;
                // Spotlight toggling needs all of these: a selected location, power, a spotlight
                // at that location, and the night time window. Otherwise the click does nothing.
                if (loc != null && loc.Entity.WorldData.Power.IsPowered && loc.Entity.WorldData.Summary.HasSpotlight &&
                    loc.Entity.WorldData.Town.Time.IsInTimeWindow(TimeWindow.Flags.NIGHT))
                {
                    UserInterfaceManager.PlayInterfaceClick();

                    loc.Entity.WorldData.Spotlight.Toggle();

                    // Only MANUAL_ON counts as on; any other manual setting is drawn with the off
                    // image.
                    var manualOn = loc.Entity.WorldData.Spotlight.ManualSetting == ArtifactWorldData.OperationalModes.MANUAL_ON;

                    ConfigureOrderCell(spotlightIndex, manualOn ? spotlightOnImage : spotlightOffImage, "", true, true, false);

                    /* HACK: These can be toggled while paused. */
                    if (manualOn)
                    {
                        CinematicDirector.PlaySpotlightOnSound();
                        CinematicDirector.EnableSpotlight();
                    }
                    else
                    {
                        CinematicDirector.PlaySpotlightOffSound();
                        CinematicDirector.DisableSpotlight();
                    }

                    ShowAndUpdateSpotlightTooltip();
                }
            }
            else
            {
                Order order;
                if (!cellToOrder.TryGetValue(cell, out order))
                    return;

                // Unavailable orders ignore clicks, so their greyed cells cannot open the detail
                // view.
                if (!order.IsAvailable())
                    return;

                UserInterfaceManager.PlayInterfaceClick();

                // ActiveDetailOrderType must be set before ShowOrderDetails, which returns early
                // while it is null.
                if (!HandleSpecialOrder(order))
                {
                    ActiveDetailOrderType = order.GetType();

                    ShowOrderDetails();
                }

                // Runs for both special and normal orders, so the tooltip is gone whether the
                // detail state opens or the grid updates.
                OrderDetailsTooltip.Hide(true);
            }
        }

        /// <summary>
        /// Returns true when the order was handled in place, so no detail view opens. Only ExitTown
        /// is special: it toggles assignment for every survivor at the location and then redraws
        /// the grid.
        /// </summary>
        private bool HandleSpecialOrder(Order order)
        {
            if (order is ExitTown)
            {
                // The check compares counts, not members. For example, with 3 survivors here and 1
                // assigned, the other 2 are assigned; with all 3 assigned, all 3 are unassigned.
                var agents = order.Location.Agents.AgentsHere;

                /* Toggle - if all assigned, unassign all, if not, assign everybody possible. */
                if (order.Assigned.Count == agents.Count)
                {
                    // Unassigning goes through RemoveAgentFromAllMissionsAndOrders, so each
                    // survivor also leaves every other order and mission, not just exit town.
                    foreach (var agent in agents)
                    {
                        SurvivorManagerGameEntity.Orders.RemoveAgentFromAllMissionsAndOrders(agent);
                    }
                }
                else
                {
                    foreach (var agent in agents)
                    {
                        if (!order.Assigned.Contains(agent))
                        {
                            SurvivorManagerGameEntity.Orders.AssignAgentToOrder(order.Template.Flag, order.Location, agent);
                        }
                    }
                }

                // Redrawn at once because assignment counts changed, and no game-state event will
                // trigger an update.
                UpdateOrders();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows nothing when the selected location has no spotlight. Otherwise the text depends,
        /// in order, on power, then night time, then whether the manual setting is MANUAL_ON.
        /// </summary>
        private void ShowAndUpdateSpotlightTooltip()
        {
            var loc = MapWorldControl.SelectedLocation;

            if (loc != null && loc.Entity.WorldData.Summary.HasSpotlight)
            {
                if (!loc.Entity.WorldData.Power.IsPowered)
                {
                    GenericTooltip.Show("Spotlight (unpowered)", "The spotlight has no power and cannot be used. You must fix power connections to this location.");
                }
                else
                {
                    if (loc.Entity.WorldData.Town.Time.IsInTimeWindow(TimeWindow.Flags.NIGHT))
                    {
                        if (loc.Entity.WorldData.Spotlight.ManualSetting == ArtifactWorldData.OperationalModes.MANUAL_ON)
                        {
                            GenericTooltip.Show("Spotlight (on)", "The spotlight is currently on and attracting survivors. Click to turn off.");
                        }
                        else
                        {
                            GenericTooltip.Show("Spotlight (off)", "The spotlight is current off and not attracting survivors. Click to turn on.");
                        }
                    }
                    else
                    {
                        GenericTooltip.Show("Spotlight (off, daytime)", "The spotlight cannot be used during the day. Wait until evening to turn it on.");
                    }
                }
            }
        }

        /// <summary>
        /// The tooltip names the current mode and the click action, which switches to the other
        /// mode.
        /// </summary>
        private void ShowAndUpdateLoudnessModeTooltip()
        {
            var loc = MapWorldControl.SelectedLocation;
            if (loc != null)
            {
                if (loc.Entity.WorldData.Noise.IsSilentMode())
                    GenericTooltip.Show("Quiet Mode (active)", "Survivors are less likely to attract zombies, but are working slower.\n\n<#eee8aa>Click to switch to Loud Mode.</color>");
                else
                    GenericTooltip.Show("Loud Mode (active)", "Survivors are more likely to attract zombies, but are working faster.\n\n<#eee8aa>Click to switch to Quiet Mode.</color>");
            }
        }

        /// <summary>
        /// Builds a readable place phrase and never returns null. A null location or a category
        /// other than building, field or road gives "nowhere". A building named "Shop" gives "the
        /// shop at " followed by its address.
        /// </summary>
        public static string GetLocationNameAndAddressSafe(Location loc)
        {
            if (loc != null)
            {
                switch (loc.Category)
                {
                    case Location.Categories.BUILDING:
                        return string.Format("the {0} at {1}", loc.Name.ToLower(), loc.Address);
                    case Location.Categories.FIELD:
                    case Location.Categories.ROAD:

                        // Uses the first bordering building found. Fields and roads with no
                        // bordering building both read "a field".
                        var border = loc.Borders.BorderLocations.FirstOrDefault(x => x.Value.Category == Location.Categories.BUILDING, true);

                        if (border.Value == null)
                            return "a field";

                        var borderDir = "near";
                        // The direction is flipped because it describes the field relative to the
                        // building: a building on the EAST border makes the field "west of" it.
                        // Any other direction keeps "near".
                        switch (border.Key)
                        {
                            case Directions.EAST:
                                borderDir = "west of";
                                break;
                            case Directions.NORTH:
                                borderDir = "south of";
                                break;
                            case Directions.SOUTH:
                                borderDir = "north of";
                                break;
                            case Directions.WEST:
                                borderDir = "east of";
                                break;
                        }

                        var nameLc = "somewhere";
                        // Buildings whose template flag is NONE are named by address; the others
                        // use "the " plus the lowercased name.
                        if (border.Value.Flag == Assets.Scripts.WorldData.Templates.Places.LocationTemplate.Flags.NONE)
                            nameLc = border.Value.Address;
                        else
                            nameLc = "the " + border.Value.Name.ToLower();
                        return string.Format("the field {0} {1}", borderDir, nameLc);
                }
            }

            return "nowhere";
        }

        /// <summary>
        /// Lists survivors about to leave this location on missions, and survivors heading here
        /// from anywhere in the current sector. No tooltip is shown when nothing matches.
        /// </summary>
        private void ShowAndUpdateMissionTooltip()
        {
            var loc = MapWorldControl.SelectedLocation;
            if (loc == null)
                return;

            var locData = loc.Entity.WorldData;
            // Gathers missions from every child location of the current sector, keeping only those
            // with at least one assigned survivor.
            var missions = DomainGameEntity.CurrentModel.Player.CurrentSector.Hierarchy.Children.CastTo<Location>()
                .SelectMany(x => x.MissionController.MissionsHere)
                .Where(x => x.Assigned.Count > 0);

            using (SharedStringBuilder missionDescs = SharedStringBuilder.GetSharedStringBuilder())
            {
                foreach (var mission in missions.Consume())
                {
                    // Departing missions count only before embarking. The departing check is tried
                    // first, so a mission matching both cases is described as departing.
                    if (mission.Origin == locData && mission.Status == Mission.Statuses.BEFORE_EMBARK)
                    {
                        missionDescs.Append(mission.Assigned.FirstNames(true));
                        missionDescs.Append(" will");
                        // Any flag other than BREACH reads as "investigate".
                        missionDescs.Append(mission.Template.Flag == OrderTemplate.Flags.BREACH ? " breach " : " investigate ");
                        missionDescs.Append(GetLocationNameAndAddressSafe(mission.Destination));
                        missionDescs.Append(".\n\n");
                    }
                    else if (mission.Destination == locData)
                    {
                        missionDescs.Append(mission.Assigned.FirstNames(true));
                        // The verb follows the assigned count: one survivor reads "is", more than
                        // one reads "are".
                        missionDescs.Append(mission.Assigned.Count == 1 ? " is " : " are ");
                        missionDescs.Append("coming here from ");
                        missionDescs.Append(GetLocationNameAndAddressSafe(mission.Origin));
                        missionDescs.Append(".\n\n");
                    }
                }

                if (missionDescs.Length > 0)
                {
                    // TrimEnd drops the trailing blank line added after the last entry.
                    GenericTooltip.Show("Survivors coming and going", missionDescs.TrimEnd().ToString());
                }
            }
        }

        /// <summary>
        /// Switches to the order-detail game state and schedules its tutorial half a second later.
        /// The activation handler then fades the grid out.
        /// </summary>
        private void ShowOrderDetails()
        {
            if (ActiveDetailOrderType == null)
                return;

            GameStateManager.SetGameState<OrderDetailWorldGameState>(true, false);

            Events.ScheduleActionAfterSeconds(() =>
            {
                TutorialDirector.TriggerTutorial<TutorialDirector.OrderDetailTutorial0>(false);
            }, 0.5f);
        }

        /// <summary>
        /// Only clears the shared detail type; the grid fade-in is handled by the game-state
        /// deactivation handler.
        /// </summary>
        public static void HideOrderDetails()
        {
            ActiveDetailOrderType = null;
        }

        /// <summary>
        /// Rebuilds every cell for the selected location and does nothing if none is selected. It
        /// resets the ordinary and spotlight cells, then sets the mission, loudness and spotlight
        /// cells, then either shows the no-survivors text or assigns available orders followed by
        /// unavailable ones.
        /// </summary>
        private void UpdateOrders()
        {
            var loc = MapWorldControl.SelectedLocation;
            if (loc == null)
                return;

            var locationData = loc.Entity.WorldData;

            // Set before any cell is drawn, so the hover and click handlers agree with the
            // loudness cell drawn below.
            loudnessCellIsDisabled = locationData.Agents.AgentsHere.Count == 0;

            /* Reset all order cells. Don't reset mission or loudness cells. */
            for (int i = 0; i < orderCells.Count - 2; i++)
            {
                // The loop stops before the last two cells, so mission and loudness keep their
                // setup until they are redrawn below; the spotlight cell is reset here with the
                // rest.
                ConfigureOrderCell(i, emptyOrderSprite, "", false);
            }

            // Counts survivors, not missions, on every mission in the sector headed here. The
            // arriving count does not look at mission status.
            var arrivingMissionCount = DomainGameEntity.CurrentModel.Player.CurrentSector.Hierarchy.Children.CastTo<Location>()
                .SelectMany(x => x.MissionController.MissionsHere)
                .Where(x => x.Destination == locationData)
                .Sum(x => x.Assigned.Count, true);

            // Departing survivors come only from this location's own missions that have not
            // embarked. For example, 3 arriving and 1 departing shows "3 / 1" on the long overlay.
            var departingMissionCount = locationData.MissionController.MissionsHere
                .Where(x => x.Origin == locationData && x.Status == Mission.Statuses.BEFORE_EMBARK)
                .Sum(x => x.Assigned.Count, true);


            if (arrivingMissionCount > 0 || departingMissionCount > 0)
            {
                ConfigureOrderCell(orderCells.Count - 1, compiledOrderImageData[OrderTemplate.Flags.INVESTIGATE], string.Format("{0} / {1}", arrivingMissionCount, departingMissionCount), true, true, true);
                missionCellIsDisabled = false;
            }
            else
            {
                ConfigureOrderCell(orderCells.Count - 1, compiledOrderImageData[OrderTemplate.Flags.INVESTIGATE], "", false, true, true);
                missionCellIsDisabled = true;
            }

            // Kept visible through neverEmpty, but enabled only while survivors are present,
            // matching loudnessCellIsDisabled.
            ConfigureOrderCell(orderCells.Count - 2, locationData.Noise.IsSilentMode() ? silentOrderImage : loudOrderImage, "", locationData.Agents.AgentsHere.Count > 0, true);

            var sector = DomainGameEntity.CurrentModel.ActiveSector;
            // The spotlight cell belongs only to the first building in the active sector that has
            // a spotlight, and it shows only when that building is selected and has survivors.
            var spotlightLocation = sector.TownMap.AllBuildings.FirstOrDefault(x => x.Summary.HasSpotlight, true);

            spotlightIndex = -1;
            exitTownIndex = -1;
            if (spotlightLocation != null && spotlightLocation == locationData && locationData.Agents.AgentsHere.Count > 0)
            {
                /* The one before order cells. */
                spotlightIndex = orderCells.Count - 3; 
                // Exit town moves one cell further left to make room for the spotlight cell.
                exitTownIndex = orderCells.Count - 4;

                if (spotlightLocation.Power.IsPowered)
                {
                    // At night the image follows the manual setting. In daytime the cell is
                    // enabled but always shows the off image, and clicks are refused by
                    // OnOrderClick.
                    if (locationData.Town.Time.IsInTimeWindow(TimeWindow.Flags.NIGHT))
                    {
                        var manualOn = spotlightLocation.Spotlight.ManualSetting == ArtifactWorldData.OperationalModes.MANUAL_ON;
                        ConfigureOrderCell(spotlightIndex, manualOn ? spotlightOnImage : spotlightOffImage, "", true, true, false);
                    }
                    else
                    {
                        ConfigureOrderCell(spotlightIndex, spotlightOffImage, "", true, true);
                    }                   
                }
                else
                {
                    // Unpowered spotlights stay visible but disabled; spotlightCellIsDisabled
                    // remains false, so hover still shows the unpowered tooltip.
                    ConfigureOrderCell(spotlightIndex, spotlightOffImage, "", false, true);
                }

                spotlightCellIsDisabled = false;
            }
            else
            {
                // Without a spotlight, exit town takes the spotlight's cell, so it stays third
                // from last.
                spotlightIndex = orderCells.Count - 3;
                exitTownIndex = orderCells.Count - 3;
                ConfigureOrderCell(spotlightIndex, emptyOrderSprite, "", false);
                spotlightCellIsDisabled = true;
            }

            if (locationData.Agents.AgentsHere.Count == 0)
            {
                /* Show none message. */
                GameObjects.Activate(orderInfoText.gameObject);

                // The longer text, urging an investigation or breach, is used only while the
                // location's floor plan is not yet shown.
                if (!locationData.Summary.ShowFloorplan)
                {
                    orderInfoText.text = "There are no survivors here to perform orders.\n\n<b><#660000>Send survivors to investigate or breach this location to discover more information about available supplies, zombie numbers and room layout.</color></b>";
                }
                else
                {
                    orderInfoText.text = "There are no survivors here to perform orders.";
                }
            }
            else
            {
                /* Hide none message. */
                GameObjects.Deactivate(orderInfoText.gameObject);

                /* Show orders for display. */
                var availOrders = locationData.Orders.Available
                    .Where(x => !ordersToIgnore.Contains(x.Template.Flag))
                    .OrderBy(x => x.Template.Name)
                    .Consume();

                // Both lists drop ignored flags and sort by template name. Available orders fill
                // cells before unavailable ones.
                var unavailableOrders = locationData.Orders.Unavailable
                    .Where(x => !ordersToIgnore.Contains(x.Template.Flag))
                    .OrderBy(x => x.Template.Name)
                    .Consume();

                // Cleared before refilling, so icons from the previous location no longer map to
                // stale orders.
                cellToOrder.Clear();

                var nextOrderCellIndex = 0;
                foreach (var order in availOrders)
                {
                    Sprite sprite;

                    // Orders without a sprite in the Inspector table are logged and skipped, and
                    // they use no cell.
                    if (!compiledOrderImageData.TryGetValue(order.Template.Flag, out sprite))
                    {
                        Debugging.Log("Could not find cell order image for order " + order.Template.Name, Debugging.MessageTypes.Error);
                        continue;
                    }

                    var assignedCount = order.Assigned.Count;

                    var orderCellIndex = nextOrderCellIndex;

                    // ExitTown goes to its reserved cell. The decrement cancels the increment at
                    // the loop's end, so the next order takes the cell this one would have used.
                    if (order is ExitTown)
                    {
                        orderCellIndex = exitTownIndex;

                        // For example, with orders A, ExitTown and B: A takes cell 0, ExitTown
                        // takes exitTownIndex, and B takes cell 1.
                        nextOrderCellIndex--;
                    }

                    // Available orders show their assigned count as the label text; a count of
                    // zero leaves the label hidden.
                    ConfigureOrderCell(orderCellIndex, sprite, assignedCount > 0 ? assignedCount.ToString() : "", true);

                    // The icon, not the cell, is the key, because the pointer handlers find the
                    // DalrolinImage under the pointer.
                    cellToOrder.Add(orderIcons[orderCellIndex], order);

                    nextOrderCellIndex++;
                }

                foreach (var order in unavailableOrders)
                {
                    Sprite sprite;

                    if (!compiledOrderImageData.TryGetValue(order.Template.Flag, out sprite))
                    {
                        Debugging.Log("Could not find cell order image for order " + order.Template.Name, Debugging.MessageTypes.Error);
                        continue;
                    }

                    /* Find next cell. */
                    var orderCellIndex = nextOrderCellIndex;

                    if (order is ExitTown)
                    {
                        orderCellIndex = exitTownIndex;

                        nextOrderCellIndex--;
                    }

                    // Unavailable orders are drawn greyed with no count, and they are still mapped
                    // so that hovering shows their details.
                    ConfigureOrderCell(orderCellIndex, sprite, "", false, true);

                    cellToOrder.Add(orderIcons[orderCellIndex], order);

                    ++nextOrderCellIndex;
                }
            }
        }

        /// <summary>
        /// Returns null for a flag with no sprite. It depends on compiledOrderImageData, which is
        /// built only when an instance runs OnUserInterfaceObjectStart.
        /// </summary>
        public static Sprite GetSpriteForOrder(OrderTemplate.Flags orderFlag)
        {
            Sprite result;
            compiledOrderImageData.TryGetValue(orderFlag, out result);
            return result;
        }

        private void UpdateItems()
        {
        }

        /// <summary>
        /// Redraws on every activation, so the grid matches the selected location whenever a page
        /// change or game state shows it again.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            UpdateOrders();
        }
    }
}
