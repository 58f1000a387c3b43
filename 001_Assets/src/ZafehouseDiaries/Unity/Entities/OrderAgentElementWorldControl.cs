/*
 * Drives one agent row in either a mission bar or a location order bar, chosen by elementType. The
 * row's entity holds the agent, and when that changes OnWorldDataChanged fills in the name, skill
 * stars for the relevant order and an icon for any other order the agent is on, or deactivates the
 * row when no agent is set. Clicking toggles the agent on the selected mission or on the selected
 * location's open order. It then refreshes the row through EnableElement or DisableElement and
 * redraws the owning bar. Hovering explains why a resting or busy agent is unavailable.
 */
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using UnityEngine;
using UnityEngine.UI;
using Dalrolin.Unity.UserInterface;
using Dalrolin.Linq;
using TMPro;
using Dalrolin.Unity;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
    public class OrderAgentElementWorldControl : WorldControl<OrderAgentElementGameEntity>
    {
        /// <summary>
        /// Decides how the row finds its order and formats the name: Mission rows use the selected
        /// mission, Order rows use the selected location's open order.
        /// </summary>
        public enum ElementTypes
        {
            Order,
            Mission
        }

        [SerializeField]
        TextMeshProUGUI nameText;

        [SerializeField]
        StarRatingUserInterfaceObject skillRating;

        [SerializeField]
        DalrolinImage currentOrderImage;

        [CacheComponent]
        CanvasGroup canvasGroup;

        [CacheComponent]
        AgentEquipUserInterfaceObject equipControl;

        [SerializeField]
        ElementTypes elementType;

        /// <summary>
        /// Cached on the first read of TokenPosition; null until then.
        /// </summary>
        Vector3? tokenPosition;

        public Vector3 TokenPosition
        {
            get
            {
                // Searches inactive children too; with no token child the cached value is
                // Vector3.zero.
                if (!tokenPosition.HasValue)
                {
                    MissionAgentTokenWorldControl token = this.GetComponentInChildren<MissionAgentTokenWorldControl>(true);
                    tokenPosition = token != null ? token.transform.localPosition : Vector3.zero;
                }

                return tokenPosition.Value;
            }
        }

        protected override void OnWorldControlAwake()
        {
            base.OnWorldControlAwake();

            // Keeps the row's display in step with whichever agent is bound to the entity.
            Entity.OnWorldDataChangedEvent.AddListener(OnWorldDataChanged);

            equipControl = GetComponent<AgentEquipUserInterfaceObject>();
        }

        protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
        {
            if (!inputState.LeftMouseButton)
            {
                return;
            }

            // Assignment changes first, then the click sound plays, then any tooltip is dismissed.
            ToggleAssignment();

            UserInterfaceManager.PlayInterfaceClick();

            GenericTooltip.Hide(true);
        }

        protected override void OnUserInterfaceObjectMouseEnter()
        {
            base.OnUserInterfaceObjectMouseEnter();

            // Empty rows show no tooltip.
            if (Entity.WorldData == null)
            {
                return;
            }

            if (Entity.WorldData.Status.IsResting)
            {
                // Resting wins over the busy message; an agent who is neither gets no tooltip.
                GenericTooltip.Show($"Resting: {Entity.WorldData.Identity.FullName}", "Cannot be assigned to orders. Can still move between locations.");
            }
            else if (SurvivorManagerGameEntity.Orders.IsAgentAssignedToNonActiveOrder(Entity.WorldData, out Order order))
            {
                if (order is Mission)
                {
                    Mission mission = (Mission)order;
                    // The mission text gives the template name, the destination name in lower case
                    // and the destination address.
                    GenericTooltip.Show($"Busy: {Entity.WorldData.Identity.FullName}", $"Currently assigned to the following mission: {mission.Template.Name} {mission.Destination.Name.ToLower()} at {mission.Destination.Address}.");
                }
                else
                {
                    GenericTooltip.Show($"Busy: {Entity.WorldData.Identity.FullName}", $"Currently assigned to the following order: {order.Template.Name}.");
                }
            }
        }

        protected override void OnUserInterfaceObjectMouseExit()
        {
            base.OnUserInterfaceObjectMouseExit();

            GenericTooltip.Hide(false);
        }

        public void ToggleAssignment()
        {
            Mission mission = MissionPlanningWorldControl.SelectedMission;
            if (mission != null)
            {
                // An assigned agent is removed only while others remain, so a mission keeps at
                // least one agent: with two assigned, clicking one leaves one, and clicking the
                // last does nothing.
                if (mission.Assigned.Contains(Entity.WorldData))
                {
                    if (mission.Assigned.Count > 1)
                    {
                        // Removal clears the agent from every mission and order, not just this
                        // one.
                        SurvivorManagerGameEntity.Orders.RemoveAgentFromAllMissionsAndOrders(Entity.WorldData);

                        DisableElement();
                    }
                }
                else
                {
                    // Assignment goes through the order manager using the mission's origin and
                    // destination rather than editing the mission's list directly.
                    SurvivorManagerGameEntity.Orders.CreateMissionAtLocationAndAssignAgent(mission.Origin, mission.Destination, Entity.WorldData);

                    EnableElement();
                }

                // After either branch the relationship icon, tokens and planning UI are redrawn,
                // even when nothing changed.
                var missionAgentsBar = UserInterfaceManager.Controller<MissionAgentsBarWorldControl>.Instance;
                missionAgentsBar.UpdateOrderIcons(mission);
                missionAgentsBar.UpdateTokens(mission);

                UserInterfaceManager.Controller<MissionPlanningWorldControl>.Instance.UpdateUI();
            }
            else
            {
                LocationGameEntity locationGameEntity = MapWorldControl.SelectedLocation.Entity;

                Assets.Scripts.WorldData.Places.Location currentLocation = locationGameEntity.WorldData;
                System.Type selectedOrder = OrdersGridUserInterfaceObject.ActiveDetailOrderType;
                // Matches on exact runtime type, so a subclass of the open order type does not
                // count.
                Order order = currentLocation.Orders.AllOrders.FirstOrDefault(x => x.GetType() == selectedOrder);

                if (order == null)
                {
                    return;
                }

                if (order.Assigned.Contains(Entity.WorldData))
                {
                    SurvivorManagerGameEntity.Orders.RemoveAgentFromAllMissionsAndOrders(Entity.WorldData);

                    DisableElement();
                }
                else if (SurvivorManagerGameEntity.Orders.IsAgentAvailableForOrder(Entity.WorldData, order))
                {
                    // Only agents the order manager reports as available get here; others are left
                    // unassigned and the row keeps its look.
                    SurvivorManagerGameEntity.Orders.AssignAgentToOrder(order.Template.Flag, locationGameEntity.WorldData, Entity.WorldData);

                    EnableElement();
                }

                // The order bar's icons are refreshed for this order's flag after any change.
                UserInterfaceManager.Controller<OrderAgentsBarWorldControl>.Instance.UpdateOrderIcons(order.Template.Flag);
            }
        }

        public void EnableElement()
        {
            // Falls back to a component lookup when the cached canvas group is missing.
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }

            canvasGroup.alpha = 1f;

            if (equipControl != null)
            {
                equipControl.Show();
                equipControl.ConfigureFromAgent(Entity.WorldData);
            }

            OnWorldDataChanged();
        }

        public void DisableElement()
        {
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }

            // Unassigned rows dim to 0.66, or to 0.33 when the agent cannot take the open order or
            // is committed to another one, e.g. an agent already on a different order drops to
            // 0.33.
            float inAlpha = 0.66f;
            if (Entity.WorldData != null)
            {
                bool isActiveAgent = true;

                // Only Order rows check availability; Mission rows rely on the busy check alone.
                switch (elementType)
                {
                    case ElementTypes.Order:
                        {
                            Assets.Scripts.WorldData.Places.Location currentLocation = MapWorldControl.SelectedLocation.Entity.WorldData;
                            System.Type selectedOrder = OrdersGridUserInterfaceObject.ActiveDetailOrderType;
                            Order order = currentLocation.Orders.AllOrders.FirstOrDefault(x => x.GetType() == selectedOrder);
                            isActiveAgent = SurvivorManagerGameEntity.Orders.IsAgentAvailableForOrder(Entity.WorldData, order);
                        }
                        break;
                    default:
                        break;
                }

                if (!isActiveAgent || SurvivorManagerGameEntity.Orders.IsAgentAssignedToNonActiveOrder(Entity.WorldData, out _))
                {
                    inAlpha = 0.33f;
                }
            }

            canvasGroup.alpha = inAlpha;

            if (equipControl != null)
            {
                equipControl.Hide();
            }

            OnWorldDataChanged();
        }

        void OnWorldDataChanged()
        {
            // With no agent the row is hidden and nothing else is updated.
            if (Entity.WorldData == null)
            {
                gameObject.Deactivate();
            }
            else
            {
                Order selectedOrder;
                OrderTemplate.Flags orderFlag;

                // Expects a selected mission for Mission rows and a matching order at the selected
                // location for Order rows, since the template is read without a null check.
                if (elementType == ElementTypes.Mission)
                {
                    selectedOrder = MissionPlanningWorldControl.SelectedMission;
                    orderFlag = selectedOrder.Template.Flag;
                }
                else
                {
                    selectedOrder = MapWorldControl.SelectedLocation.Entity.WorldData.Orders.AllOrders.FirstOrDefault(x => x.GetType() == OrdersGridUserInterfaceObject.ActiveDetailOrderType);
                    orderFlag = selectedOrder.Template.Flag;
                }

                switch (elementType)
                {
                    case ElementTypes.Order:
                        // Order rows split the name over two lines; Mission rows put the full name
                        // on one.
                        nameText.text = $"{Entity.WorldData.Identity.FirstName}\n{Entity.WorldData.Identity.SecondName}";
                        break;
                    case ElementTypes.Mission:
                        nameText.text = Entity.WorldData.Identity.FullName;
                        break;
                }

                Assets.Scripts.WorldData.Orders.Missions.Investigate investigateMission = selectedOrder as Assets.Scripts.WorldData.Orders.Missions.Investigate;

                // Same sniping substitution as the bar's ranking, so the stars match the sort
                // order.
                if (investigateMission != null && investigateMission.IsAssault)
                {
                    skillRating.SetValue(Entity.WorldData.Personal.GetIdealSkillScore(OrderTemplate.Flags.SNIPE));
                }
                else
                {
                    skillRating.SetValue(Entity.WorldData.Personal.GetIdealSkillScore(orderFlag));
                }

                if (currentOrderImage != null)
                {
                    bool inAnotherOrder = SurvivorManagerGameEntity.Orders.IsAgentAssignedToNonActiveOrder(Entity.WorldData, out Order agentOrder);
                    // Shows the icon of the other order the agent is committed to, hidden when
                    // that order type has no sprite.
                    if (inAnotherOrder)
                    {
                        Sprite sprite = OrdersGridUserInterfaceObject.GetSpriteForOrder(agentOrder.Template.Flag);
                        currentOrderImage.sprite = sprite;
                        currentOrderImage.gameObject.SetActiveChecked(sprite != null);
                    }
                    else
                    {
                        currentOrderImage.gameObject.Deactivate();
                    }
                }

                // Reactivates a row that was hidden while it had no agent.
                gameObject.SetActive(true);
            }
        }
    }
}
