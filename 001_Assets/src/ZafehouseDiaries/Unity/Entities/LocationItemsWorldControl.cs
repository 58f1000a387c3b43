/*
 * Drives the location item page. It lists the selected location's supplies, minus anything in a
 * living survivor's inventory, and fills one equip control per agent present. Mouse hover and
 * clicks on the two text panes go to MissionPlanningWorldControl helpers, each pane with its own
 * link database. Entering ItemDetailWorldGameState switches the order pages to ItemPage, and
 * leaving it switches them back to OrderPage. UpdateItems is the single refresh path, and survivor
 * and order events that arrive while the item state is active are merged into one refresh on the
 * next update frame.
 */
using Assets.Scripts.WorldData.Places;
using Dalrolin.Linq;
using System.Collections.Generic;
using ZafehouseDiaries.Unity.UserInterface;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.Entities;
using ZafehouseDiaries.GameStates;
using UnityEngine.EventSystems;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents;
using Dalrolin.Collections.Generic;
using Dalrolin.Unity;
using Assets.Scripts.WorldData.Artifacts;

namespace ZafehouseDiaries.Unity.Entities
{
    public class LocationItemsWorldControl : WorldControl
    {
        /// <summary>
        /// Supplies pane; its StartingLine/LineCount window is set by UpdateItems and moved one
        /// line at a time by the arrow buttons.
        /// </summary>
        [SerializeField]
        TextMeshProUGUI itemsText;

        [SerializeField]
        TextMeshProUGUI equipText;

        [SerializeField]
        UIButton itemListUpArrow;

        [SerializeField]
        UIButton itemListDownArrow;

        /// <summary>
        /// Hover tint for the item-details icon, swapped with the dimmed normalIconColour by the
        /// Enter/Leave handlers.
        /// </summary>
        Color onHoverIconColour = Color.white;

        Color normalIconColour = new Color(0.75f, 0.75f, 0.75f, 1f);

        /// <summary>
        /// UpdateEquipControls fills these in list order, one agent each; spare controls stay
        /// hidden and agents beyond the list's length get none.
        /// </summary>
        [SerializeField]
        List<AgentEquipUserInterfaceObject> equipControls; //we get these in inspector instead of getcomponents because inspector lets us control their order

        [SerializeField]
        GameObject textCanvas;

        /// <summary>
        /// Link data for the supplies pane, cleared and refilled through GenerateItemList on each
        /// refresh; the supplies mouse handlers resolve hovered or clicked links here.
        /// </summary>
        Dictionary<int, MissionPlanningWorldControl.ItemLinkData> itemLinkDatabase = new Dictionary<int, MissionPlanningWorldControl.ItemLinkData>();
        /// <summary>
        /// Link data for the equip pane, cleared on every refresh and used only by the equip pane's
        /// mouse handlers.
        /// </summary>
        Dictionary<int, MissionPlanningWorldControl.ItemLinkData> equipLinkDatabase = new Dictionary<int, MissionPlanningWorldControl.ItemLinkData>();

        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();

            // Switching location refreshes the list and scrolls it back to the top.
            LocationWorldControl.OnLocationSelected.AddListener(OnLocationSelected);

            //item list pane
            var itemsTextPointer = itemsText.GetComponent<UnityUIMouseInputHandler>();
            itemsTextPointer.OnMouseButtonDown.AddListener(OnItemListMouseDown);
            itemsTextPointer.OnMouseOver.AddListener(OnItemListMouseOver);
            itemsTextPointer.OnMouseLeave.AddListener(OnItemListMouseLeave);
            //equip list pane
            var equipTextPointer = equipText.GetComponent<UnityUIMouseInputHandler>();
            equipTextPointer.OnMouseButtonDown.AddListener(OnEquipListMouseDown);
            equipTextPointer.OnMouseOver.AddListener(OnEquipListMouseOver);
            // The equip pane shares the supplies pane's leave handler, which only hides the
            // tooltip.
            equipTextPointer.OnMouseLeave.AddListener(OnItemListMouseLeave);
            //item list up and down arrows
            itemListUpArrow.OnMouseButtonDown.AddListener(OnItemListUpArrowClick);
            itemListDownArrow.OnMouseButtonDown.AddListener(OnItemListDownArrowClick);

            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
            OrderPagesUserInterfaceObject.OnPrePageAnimation.AddListener(OnPrePageAnimation);
            OrderPagesUserInterfaceObject.OnPostPageAnimation.AddListener(OnPostPageAnimation);
            MissionPlanningWorldControl.OnEquipModeCancellation.AddListener(OnEquipModeCancel);
            SurvivorManagerGameEntity.OnAgentAddedToOrder.AddListener(OnAgentOrderEvent);
            SurvivorManagerGameEntity.OnAgentRemovedFromOrder.AddListener(OnAgentOrderEvent);
            SurvivorManagerGameEntity.OnAgentMissionChanged.AddListener(OnAgentOrderEvent);
            // Equipment changes carry no order, so null is passed to reuse the same merged
            // refresh.
            SurvivorManagerGameEntity.OnAgentEquipmentChanged.AddListener((agent) => { OnAgentOrderEvent(agent, null); });

            foreach (var control in equipControls)
            {
                control.OnStartEquippingAgent.AddListener(OnStartEquip);
                control.OnEndEquippingAgent.AddListener(OnEndEquip);
            }
        }

        //to update our item detail page if it's open
        void OnAgentOrderEvent(AgentWorldData agent, Order order)
        {
            // Refreshes only while the item state is active; the flag stays set until the
            // scheduled action runs, so several events in one frame queue a single refresh.
            if (GameStateManager.IsGameStateActive<ItemDetailWorldGameState>())
            {
                if (itemTextUpdateQueued == false)
                {
                    itemTextUpdateQueued = true;
                    Events.ScheduleActionForNextUpdateFrame(() => { UpdateItems(true); itemTextUpdateQueued = false; });
                }
            }
        }

        /// <summary>
        /// True from when a refresh is scheduled until it has run.
        /// </summary>
        bool itemTextUpdateQueued = false;

        void OnStartEquip(AgentEquipUserInterfaceObject control, AgentWorldData agent, ArtifactWorldData artifact, InventoryData.Slots slot)
        {
            // Refreshes without resetting the scroll line, so the list keeps its position while
            // equipping.
            ItemDetailsTooltip.Hide();
            UpdateItems(false);
        }

        void OnEndEquip(AgentEquipUserInterfaceObject control, AgentWorldData agent, ArtifactWorldData artifact, InventoryData.Slots slot)
        {
            ItemDetailsTooltip.Hide();
            UpdateItems(false);
        }

        void OnEquipModeCancel()
        {
            // Refreshes only if the item page is still the active state after equip mode is
            // cancelled.
            if(GameStateManager.IsGameStateActive<ItemDetailWorldGameState>())
                UpdateItems(false);
        }

        void OnPrePageAnimation(OrderPagesUserInterfaceObject.PageLayers newLayer, OrderPagesUserInterfaceObject.PageLayers oldLayer)
        {
            // Pointer input on the supplies pane is off during the page animation;
            // OnPostPageAnimation turns it back on only when the new layer is ItemPage.
            itemsText.GetComponent<UnityUIMouseInputHandler>().enabled = false;
            ItemDetailsTooltip.Hide();

            if (newLayer == OrderPagesUserInterfaceObject.PageLayers.ItemPage)
            {
                // Refreshes and scrolls to the top before the item page animates in, so it appears
                // with current contents.
                UpdateItems(true);
                textCanvas.Activate();
            }
            else if (newLayer == OrderPagesUserInterfaceObject.PageLayers.OrderDetailPage)
                textCanvas.Deactivate();
        }

        void OnPostPageAnimation(OrderPagesUserInterfaceObject.PageLayers newLayer, OrderPagesUserInterfaceObject.PageLayers oldLayer)
        {
            // Any layer other than ItemPage hides the text canvas once the animation ends.
            if (newLayer == OrderPagesUserInterfaceObject.PageLayers.ItemPage)
                itemsText.GetComponent<UnityUIMouseInputHandler>().enabled = true;
            else
                textCanvas.Deactivate();
        }

        public void OnItemDetailsButtonClick(PointerEventData eventData)
        {
            if (eventData.WasLeftClicked() == false)
                return;

            TryShowLocationSupplies();
        }

        /// <summary>
        /// Returns false and leaves the state as it is when already in the item state, during
        /// transitions, while key override processing is delayed, or when the floor-plan map is
        /// visible; otherwise enters the item state and returns true.
        /// </summary>
        public static bool TryShowLocationSupplies()
        {
            if (GameStateManager.IsGameStateActive<ItemDetailWorldGameState>())
                return false;
            if (TransitionManager.AreTransitionsRunning)
                return false;
            if (Dalrolin.Unity.UserInterface.UserInterfaceManager.IsKeyOverrideProcessingDelayed)
                return false;
            if (FloorPlanWorldControl.IsMapVisible)
                return false;

            GameStateManager.SetGameState<ItemDetailWorldGameState>();
            return true;
        }

        void OnItemListUpArrowClick(PointerEventData eventData)
        {
            itemsText.StartingLine -= 1;
            itemListUpArrow.gameObject.SetActiveChecked(itemsText.StartingLine > 0);
            itemListDownArrow.gameObject.SetActiveChecked(itemsText.AreMoreLinesAvailable);
        }

        void OnItemListDownArrowClick(PointerEventData eventData)
        {
            itemsText.StartingLine += 1;
            itemListUpArrow.gameObject.SetActiveChecked(itemsText.StartingLine > 0);
            itemListDownArrow.gameObject.SetActiveChecked(itemsText.AreMoreLinesAvailable);
        }

        //Zafehouse specific
        public void OnItemDetailsButtonEnter(PointerEventData eventData)
        {
            // Clicks or hovers whose target has no Image are ignored.
            var image = eventData.GetTargetComponent<Image>();
            if (image == null)
                return;
            image.color = onHoverIconColour;
        }

        //Zafehouse specific
        public void OnItemDetailsButtonLeave(PointerEventData eventData)
        {
            var image = eventData.GetTargetComponent<Image>();
            if (image == null)
                return;
            image.color = normalIconColour;
        }

        public void OnBackClicked(PointerEventData eventData)
        {
            if (eventData.WasLeftClicked() == false)
                return;

            if (GameStateManager.IsGameStateActive<ItemDetailWorldGameState>() == false)
                return;

            // Leaving the item state this way triggers the deactivation handler, which returns the
            // pages to OrderPage.
            GameStateManager.BackUpGameState();
        }

        void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is ItemDetailWorldGameState)
            {
                OrderPagesUserInterfaceObject.SetPageLayer(OrderPagesUserInterfaceObject.PageLayers.ItemPage);
            }
        }

        void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is ItemDetailWorldGameState)
            {
                OrderPagesUserInterfaceObject.SetPageLayer(OrderPagesUserInterfaceObject.PageLayers.OrderPage);
            }
        }

        void OnLocationSelected(LocationWorldControl location)
        {
            //same here, we need to update on location change
            UpdateItems(true);
        }

        void OnItemListMouseOver(PointerEventData eventData)
        {
            // Hover is ignored while pages animate, so the tooltip and arrows are not updated
            // mid-slide.
            if (OrderPagesUserInterfaceObject.IsPageAnimating)
                return;

            MissionPlanningWorldControl.ProcessItemListMouseOver(eventData, itemsText, itemLinkDatabase, RenderCamera);

            itemListUpArrow.gameObject.SetActiveChecked(itemsText.StartingLine > 0);
            itemListDownArrow.gameObject.SetActiveChecked(itemsText.AreMoreLinesAvailable);
        }

        void OnItemListMouseDown(PointerEventData eventData)
        {
            //also update the control if the stored agent changed, used to update tooltip
            if (MissionPlanningWorldControl.OnItemListMouseDown(eventData, itemsText, itemLinkDatabase, RenderCamera))
            {
                // Refreshes without resetting the scroll position.
                ItemDetailsTooltip.Hide();
                UpdateItems(false);
            }
        }

        void OnEquipListMouseOver(PointerEventData eventData)
        {
            if (OrderPagesUserInterfaceObject.IsPageAnimating)
                return;

            MissionPlanningWorldControl.ProcessItemListMouseOver(eventData, equipText, equipLinkDatabase, RenderCamera);
        }

        void OnEquipListMouseDown(PointerEventData eventData)
        {
            //also update the control if the stored agent changed, used to update tooltip
            if (MissionPlanningWorldControl.OnItemListMouseDown(eventData, equipText, equipLinkDatabase, RenderCamera))
            {
                ItemDetailsTooltip.Hide();
                UpdateItems(false);
            }
        }

        void OnItemListMouseLeave(PointerEventData eventData)
        {
            ItemDetailsTooltip.Hide(false);
        }

        void UpdateItems(bool resetTextLine)
        {
            if(itemsText.UseFixedStartLineAndCount == false)
            {
                itemsText.StartingLine = 0;
                itemsText.LineCount = 24;
                itemsText.UseFixedStartLineAndCount = true;
            }
            if (resetTextLine)
                itemsText.StartingLine = 0;

            // Both link databases are cleared before any early return, so the messages below carry
            // no links from the previous contents.
            MissionPlanningWorldControl.CleanLinkDatabase(itemLinkDatabase);
            MissionPlanningWorldControl.CleanLinkDatabase(equipLinkDatabase);

            // Equip controls are reset first and refilled only at the end, so the no-location,
            // unentered-location and no-supplies paths all leave them hidden.
            DisableEquipControls();

            if (MapWorldControl.IsLocationSelected == false)
            {
                itemsText.text = "Nothing.";
                Debugging.Log("No location is currently loaded!", Debugging.MessageTypes.Error);
                return;
            }

            Location locationData = MapWorldControl.SelectedLocation.Entity.WorldData;

            if(locationData.Summary.ShowStatusAndSupplies == false)
            {
                itemsText.text = "No information.\n\nLocation has not been entered.";
                return;
            }

            // Both queries sit in using blocks so they are disposed even on the early return.
            // Example: the location holds A, B and C and a living survivor carries B, so the list
            // shows A and C.
            using(var agents = DomainGameEntity.CurrentModel.Survivors.Where(x => x.Status.IsAlive).SelectMany(x => x.Inventory.All))
            {
                using(var supplies = locationData.Summary.GetItems(true).ToQuery().SelectMany(x => x.Value).Except(agents).ToPooledHashSet())
                {
                    // An empty result also skips the equip controls and arrow updates below.
                    if (supplies.Count == 0)
                    {
                        itemsText.text = "Nothing.";
                        return;
                    }
                    else
                        itemsText.text = MissionPlanningWorldControl.GenerateItemList(supplies, itemLinkDatabase);
                }
            }

            // Reached only when at least one supply is listed.
            UpdateEquipControls(locationData);

            itemListUpArrow.gameObject.SetActiveChecked(itemsText.StartingLine > 0);
            itemListDownArrow.gameObject.SetActiveChecked(itemsText.AreMoreLinesAvailable);
        }

        void DisableEquipControls()
        {
            foreach(var control in equipControls)
            {
                // Clears each control's agent binding before hiding it.
                control.ConfigureFromAgent(null);
                control.gameObject.Deactivate();
            }
        }

        void UpdateEquipControls(Location location)
        {
            //note this won't work in a distributed environment where agents are at a location, but not visibly.
            //we may need to do something different then.
            HashSet<AgentWorldData>.Enumerator agentEnumerator = location.Agents.AgentsHere.GetEnumerator();
            foreach(var control in equipControls)
            {
                if(agentEnumerator.MoveNext() == false)
                {
                    control.gameObject.Deactivate();
                    continue;
                }

                control.gameObject.Activate();
                control.ConfigureFromAgent(agentEnumerator.Current);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            //only necessary in case we entered a location with no text change
            UpdateItems(true); //so we're at the top of list
        }

        static AgentEquipUserInterfaceObject currentEquipControl;
    }
}
