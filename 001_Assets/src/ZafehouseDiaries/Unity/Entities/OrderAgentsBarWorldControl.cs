/*
 * Drives the bar that lists survivors who can be assigned to the order shown in the order detail
 * view. When the detail game state activates, or a location is picked while it is active,
 * ConfigureForOrder fills the slot elements with survivors at the selected location, sorted by
 * skill for the order, and marks the ones already assigned. AssignAll and UnassignAll toggle slots
 * to match, and UpdateOrderIcons refreshes the relationship rating, icon colour and tooltip
 * strings that the icon's hover handlers show. All lookups go through the selected map location
 * and the active detail order type, both read from static members of other classes.
 */
using System;
using System.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Agents;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.UserInterface;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
    public class OrderAgentsBarWorldControl : WorldControl
    {
        /// <summary>
        /// Fixed set of slots; their count caps how many survivors are shown.
        /// </summary>
        [SerializeField]
        List<OrderAgentElementGameEntity> orderAgentElements;
        [SerializeField]
        Image relationshipIcon;
        [SerializeField]
        TextMeshProUGUI relationshipRating;
        [SerializeField]
        TextMeshProUGUI orderBarTitle;

        /// <summary>
        /// Tooltip content cached by UpdateOrderIcons; a null or empty title means no tooltip is
        /// shown on hover.
        /// </summary>
        string reloTooltipTitle;
        string reloTooltipText;

        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();

            // Both subscriptions are to static events, so the bar is reconfigured on state and
            // location changes without polling.
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            LocationWorldControl.OnLocationSelected.AddListener(OnLocationSelected);

            relationshipIcon.OnEnter(
                OnRelationshipIconEnter,
                false);
            relationshipIcon.OnLeave(
                OnRelationshipIconLeave,
                false);
        }

        void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is OrderDetailWorldGameState)
            {
                ConfigureForOrder(OrdersGridUserInterfaceObject.ActiveDetailOrderType);
            }
        }

        void OnLocationSelected(LocationWorldControl location)
        {
            // Location changes only matter while the detail view is open; otherwise the bar is
            // left as it was.
            if (GameStateManager.IsGameStateActive<OrderDetailWorldGameState>())
            {
                ConfigureForOrder(OrdersGridUserInterfaceObject.ActiveDetailOrderType);
            }
        }

        void OnRelationshipIconEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if(string.IsNullOrEmpty(reloTooltipTitle))
            {
                return;
            }

            GenericTooltip.Show(reloTooltipTitle, reloTooltipText);
        }

        void OnRelationshipIconLeave(UnityEngine.EventSystems.PointerEventData eventData)
        {
            GenericTooltip.Hide(false);
        }

        /// <summary>
        /// Matches by template flag rather than by order type as ConfigureForOrder does; returns
        /// null when no location is selected or no order matches.
        /// </summary>
        Order GetCurrentLocationOrderForOrderType(OrderTemplate.Flags orderType)
        {
            if (!MapWorldControl.IsLocationSelected)
            {
                return null;
            }

            var order = MapWorldControl.SelectedLocation.Entity.WorldData.Orders.AllOrders.FirstOrDefault(
                x => x.Template.Flag == orderType,
                true);

            if(order == null)
            {
                return null;
            }

            return order;
        }

        public void ConfigureForOrder(Type orderType)
        {
            var currentLocation = MapWorldControl.SelectedLocation.Entity.WorldData;
            // When the selected location has no order of the active detail type, the slots are
            // cleared and nothing else is built.
            var locationOrder = currentLocation.Orders.AllOrders.FirstOrDefault(x => x.GetType() == orderType, true);
            if (locationOrder == null)
            {
                foreach (var orderAgent in orderAgentElements)
                {
                    orderAgent.WorldData = null;
                    orderAgent.UserInterface.DisableElement();
                }
                return;
            }
            var orderFlag = locationOrder.Template.Flag;

            // Only survivors that have a UI element in the survivor manager and are at this
            // location are candidates; the highest ideal skill score for the order's flag comes
            // first, and the pooled list is released when the using block ends.
            using (var sortedSurvivors = 
                SurvivorManagerUserInterfaceObject.CurrentSurvivorUIElements
                .Select(x => x.Photo.Entity.WorldData)
                .Where(x => x.Place.CurrentLocation == currentLocation)
                .OrderByDescending(x => x.Personal.GetIdealSkillScore(orderFlag))
                .ToPooledList())
            {
                var currentLocationOrder = GetCurrentLocationOrderForOrderType(orderFlag);

                for (int i = 0; i < orderAgentElements.Count; i++)
                {
                    var orderAgent = orderAgentElements[i];

                    // Slot i shows the i-th best survivor; for example three slots and two
                    // survivors fill the first two slots and clear the third.
                    if(i < sortedSurvivors.Count)
                    {
                        var agent = sortedSurvivors[i];

                        orderAgent.WorldData = agent;

                        // An enabled element marks a survivor already assigned to the order;
                        // unassigned ones are shown disabled.
                        if(currentLocationOrder.Assigned.Contains(agent))
                        {
                            orderAgent.UserInterface.EnableElement();
                        }
                        else
                        {
                            orderAgent.UserInterface.DisableElement();
                        }
                    }
                    else
                    {
                        orderAgent.WorldData = null;
                        orderAgent.UserInterface.DisableElement();
                    }
                }

                UpdateOrderIcons(orderFlag);

                var title = currentLocationOrder.Template.Name;
                // Three collection flags get short fixed titles; any other flag keeps the template
                // name.
                switch (currentLocationOrder.Template.Flag)
                {
                    case OrderTemplate.Flags.COLLECT_AMMO:
                        title = "Collect ammo";
                        break;
                    
                    case OrderTemplate.Flags.COLLECT_INGREDIENTS:
                        title = "Collect food";
                        break;

                    case OrderTemplate.Flags.COLLECT_MEDICAL:
                        title = "Collect meds";
                        break;
                }
                
                orderBarTitle.text = $"{title} - Assign survivors";
            }
        }

        public void UnassignAll()
        {
            // A mission chosen in mission planning takes precedence; otherwise the location's
            // order of the active detail type is used, and nothing happens if there is none.
            Order order = MissionPlanningWorldControl.SelectedMission;

            if(order == null)
            {
                var currentLocation = MapWorldControl.SelectedLocation.Entity.WorldData;
                var selectedOrder = OrdersGridUserInterfaceObject.ActiveDetailOrderType;

                order = currentLocation.Orders.AllOrders.FirstOrDefault(x => x.GetType() == selectedOrder, true);

                if(order == null)
                {
                    return;
                }
            }

            // Only survivors currently in slots are touched; each assigned one is toggled off
            // through its UI element.
            foreach (var orderAgent in orderAgentElements)
            {
                var agent = orderAgent.WorldData;

                if (agent == null)
                {
                    continue;
                }

                if (order.Assigned.Contains(agent))
                {
                    orderAgent.UserInterface.ToggleAssignment();
                }
            }
        }

        public void AssignAll()
        {
            Order order = MissionPlanningWorldControl.SelectedMission;

            if(order == null)
            {
                var currentLocation = MapWorldControl.SelectedLocation.Entity.WorldData;
                var selectedOrder = OrdersGridUserInterfaceObject.ActiveDetailOrderType;

                order = currentLocation.Orders.AllOrders.FirstOrDefault(x => x.GetType() == selectedOrder, true);

                if(order == null)
                {
                    return;
                }
            }

            // Mirror of UnassignAll: each slotted survivor not yet assigned is toggled on.
            foreach (var orderAgent in orderAgentElements)
            {
                var agent = orderAgent.WorldData;

                if (agent == null)
                {
                    continue;
                }

                if (!order.Assigned.Contains(agent))
                {
                    orderAgent.UserInterface.ToggleAssignment();
                }
            }

        }

        public void UpdateOrderIcons(OrderTemplate.Flags orderType)
        {
            var order = GetCurrentLocationOrderForOrderType(orderType);

            // Without a matching order or an icon reference the existing display is left
            // unchanged.
            if(relationshipIcon != null && order != null)
            {
                // Defaults for no assignees: half-transparent black and the text N/A, with tooltip
                // text cleared.
                var color = Color.black;
                color.a = .5f;
                var text = "N/A";

                reloTooltipTitle = null;
                reloTooltipText = null;

                if(order.Assigned.Count > 0)
                {
                    // A lone assignee is fixed at 1.0, which maps to Great; two or more use the
                    // order's relationship score.
                    var score = order.Assigned.Count == 1
                        ? 1.0f
                        : order.GetRelationshipScore();

                    // Multiplying by 0.25 also scales alpha, so alpha is set back to fully opaque.
                    color = InterpolationUtilities.Lerp3(Color.red, Color.yellow, Color.green, score) * 0.25f;
                    color.a = 1;

                    // Bands are upper-inclusive: 0.25 is Poor, 0.6 is Good and 0.75 is still Good;
                    // a score above 1.0 matches no band and keeps N/A.
                    if(score <= .25f)
                    {
                        text = "Poor";
                    }
                    else if (score <= .5f)
                    {
                        text = "Average";
                    }
                    else if(score <= .75f)
                    {
                        text = "Good";
                    }
                    else if(score <= 1.0f)
                    {
                        text = "Great";
                    }

                    SurvivorManagerUserInterfaceObject.GenerateTooltipForOrderRelationships((HashSet<AgentWorldData>)order.Assigned, out reloTooltipTitle, out reloTooltipText);
                }

                // Rating and icon are shown only for two or more assignees, so a single assignee's
                // Great rating stays hidden.
                relationshipRating.gameObject.SetActiveChecked(
                    order.Assigned.Count > 1);
                relationshipIcon.gameObject.SetActiveChecked(
                    order.Assigned.Count > 1);

                relationshipRating.text = text;
                relationshipIcon.color = color;
            }
        }

        public void OnBackButtonClicked()
        {
            // Backing up happens only from the detail state, so the button does nothing elsewhere.
            if (GameStateManager.IsGameStateActive<OrderDetailWorldGameState>())
            {
                GameStateManager.BackUpGameState(false, true);
            }
        }
    }
}
