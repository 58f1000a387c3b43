/*
 * Fills a map tooltip for an order with its name and description. Below these it shows either why
 * the order is unavailable, or two aligned columns of survivors and their star ratings for the
 * order's skill. `Show` works only while the map state is active. It positions the tooltip at the
 * mouse and starts the fade, then `ConfigureFromOrder` builds the text and resizes the box. Any
 * game-state deactivation hides the tooltip.
 */
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class OrderDetailsTooltip : Tooltip<OrderDetailsTooltip>
    {
        #region Fields

        [SerializeField]
        private TextMeshProUGUI orderTitle;

        [SerializeField]
        private TextMeshProUGUI nameLines;

        [SerializeField]
        private TextMeshProUGUI starLines;

        [SerializeField]
        private Color disabledColour;

        [SerializeField]
        private Color busyColour;

        [SerializeField]
        private float minHeight;

        /// <summary>
        /// Hex forms of the two serialized colours, computed on the first configure and reused in
        /// colour tags.
        /// </summary>
        private string cachedDisabledColour;

        private string cachedBusyColour;
        #endregion

        #region Internal Logic

        protected override void Start()
        {
            base.Start();
            // Subscribed once at start; every game-state deactivation hides the tooltip
            // immediately.
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
        }

        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            Hide(true);
        }
        #endregion

        #region Public Methods

        public static void Show(Order activeOrder)
        {
            if(!GameStateManager.IsGameStateActive<MapWorldGameState>())
            {
                return;
            }

            Instance.PositionOverMouse();
            Instance.ShowTooltip(0f, 0.1f);
            Instance.ConfigureFromOrder(activeOrder);
        }

        public static void Hide(bool immediate = false)
        {
            if (immediate)
            {
                Instance.HideTooltip(0f, 0f);
                return;
            }
            Instance.HideTooltip(0.1f, 0.1f);
        }

        /// <summary>
        /// Exit-town orders get their own tooltip text in the name column and skip the description
        /// and survivor lists, leaving the star column empty.
        /// </summary>
        private bool HandleSpecialOrder(Order activeOrder, TextMeshProUGUI nameText, TextMeshProUGUI starText)
        {
            if (!(activeOrder is ExitTown))
            {
                return false;
            }
            nameText.text = ((ExitTown)activeOrder).GetTooltip();
            return true;
        }

        private bool ConfigureFromOrder(Order activeOrder)
        {
            if (cachedDisabledColour == null)
            {
                cachedDisabledColour = disabledColour.ToHex();
            }
            if (cachedBusyColour == null)
            {
                cachedBusyColour = busyColour.ToHex();
            }

            bool available = activeOrder.IsAvailable();
            orderTitle.text = activeOrder.Template.Name;
            // Cleared first so text from a previously shown order never remains, which matters for
            // the special-order path that writes only the name column.
            nameLines.text = "";
            starLines.text = "";

            float heightOfMainBox = 0f;

            if (!HandleSpecialOrder(activeOrder, nameLines, starLines))
            {
                SharedStringBuilder nameColumn = SharedStringBuilder.GetSharedStringBuilder();
                SharedStringBuilder starColumn = SharedStringBuilder.GetSharedStringBuilder();
                nameColumn.Append(activeOrder.Template.Desc);
                nameColumn.TrimEnd();
                nameLines.text = nameColumn.ToString();
                // Forces layout so `lineCount` reflects how the description wraps. With a 3-line
                // description the star column receives 4 line breaks, so its first rating lands on
                // the same line as the first name after the two breaks added below, assuming each
                // `AppendLines` count is one break per unit.
                nameLines.ForceMeshUpdate(false);
                starColumn.AppendLines(nameLines.textInfo.lineCount + 1);
                if (!available)
                {
                    string text = activeOrder.WhyUnavailable;
                    // A missing reason is replaced by visible placeholder text and logged as an
                    // error rather than leaving the line blank.
                    if (string.IsNullOrEmpty(text))
                    {
                        text = "!! ERROR - Unavailable text undefined !!";
                        Dalrolin.Unity.Debugging.Log("[TOOLTIP] Unavailable text is undefined for order " + activeOrder.GetType(), Dalrolin.Unity.Debugging.MessageTypes.Error);
                    }
                    nameColumn.AppendLines(2);
                    nameColumn.Append("Unavailable: ");
                    nameColumn.Append(text);
                    nameColumn.TrimEnd();
                    // Ensures the reason ends in a full stop without doubling one already present.
                    if (!text.EndsWith("."))
                    {
                        nameColumn.Append(".");
                    }
                }
                else if (activeOrder.Template.ShowStars)
                {
                    // Agents already assigned to this order, best first by their ideal skill score
                    // for the order's flag.
                    var aboutToWork = activeOrder.Assigned.OrderByDescending(x => x.Personal.GetIdealSkillScore(activeOrder.Template.Flag));

                    bool showUnassigned = aboutToWork.Count > 0;

                    // Busy means any agent assigned to an order of another flag at this location,
                    // any resting agent here, or any agent on a mission here, also sorted best
                    // first.
                    var busyAgents = activeOrder.Location.Orders.AllOrders.ToQuery()
                        .Where(x => x.Template.Flag != activeOrder.Template.Flag)
                        .SelectMany(x => x.Assigned).Union(
                            activeOrder.Location.Agents.AgentsHere.Where(x => x.Status.IsResting)).Union(activeOrder.Location.MissionController.AgentsOnMissionHere).OrderByDescending(x => x.Personal.GetIdealSkillScore(activeOrder.Template.Flag));

                    bool showBusy = busyAgents.Count > 0;
                    // Free agents are those here who are neither assigned to this order nor busy.
                    var available_workers = activeOrder.Location.Agents.AgentsHere.Where(x => !activeOrder.Assigned.Contains(x) && !busyAgents.Contains(x, false)).OrderByDescending(x => x.Personal.GetIdealSkillScore(activeOrder.Template.Flag));

                    bool showAvailable = available_workers.Count > 0;

                    nameColumn.AppendLines(2);

                    foreach (var x in aboutToWork.Consume())
                    {
                        nameColumn.StringBuilder.AppendFormat("{0}\n", x.Identity.FirstName);
                        string starRating = SurvivorManagerUserInterfaceObject.GenerateStarRatingText(x.Personal.GetIdealSkillScore(activeOrder.Template.Flag));
                        starColumn.StringBuilder.AppendFormat("{0}\n", starRating);
                    }

                    // The header appears only when assigned agents sit above it. It reads
                    // Unassigned if free agents follow, otherwise Busy / resting. A blank line is
                    // added to the star column to keep rows aligned.
                    if(showUnassigned && (showAvailable || showBusy))
                    {
                        nameColumn.Append(showAvailable ? "<size=11><#EEE8AA><u><smallcaps>Unassigned</smallcaps>                                         </u><alpha=0>.</alpha></size>" : "<size=11><#EEE8AA><u><smallcaps>Busy / resting</smallcaps>                                      </u><alpha=0>.</alpha></size>");
                        nameColumn.AppendLine();
                        starColumn.AppendLine();
                    }

                    foreach (var x in available_workers.Consume())
                    {
                        nameColumn.StringBuilder.AppendFormat("<#{0}>{1}</color>\n", cachedDisabledColour, x.Identity.FirstName);
                        string starRating = SurvivorManagerUserInterfaceObject.GenerateStarRatingText(x.Personal.GetIdealSkillScore(activeOrder.Template.Flag));
                        starColumn.StringBuilder.AppendFormat("<#{0}>{1}</color>\n", cachedDisabledColour, starRating);
                    }

                    // A second header separates free from busy agents only when both groups exist.
                    // With no assigned agents, the groups are listed without any header.
                    if(showAvailable && showBusy)
                    {
                        nameColumn.Append("<size=11><#EEE8AA><u><smallcaps>Busy / resting</smallcaps>                                      </u><alpha=0>.</alpha></size>");
                        nameColumn.AppendLine();
                        starColumn.AppendLine();
                    }

                    foreach (var x in busyAgents.Consume())
                    {
                        nameColumn.StringBuilder.AppendFormat("<#{0}>{1}</color>\n", cachedBusyColour, x.Identity.FirstName);
                        string starRating = SurvivorManagerUserInterfaceObject.GenerateStarRatingText(x.Personal.GetIdealSkillScore(activeOrder.Template.Flag));
                        starColumn.StringBuilder.AppendFormat("<#{0}>{1}</color>\n", cachedBusyColour, starRating);
                    }
                }
                nameLines.text = nameColumn.ToString();
                starLines.text = starColumn.ToString();
                // The shared builders are disposed only after their text has been copied into the
                // labels.
                nameColumn.Dispose();
                starColumn.Dispose();
            }
            orderTitle.ForceMeshUpdate(false);
            nameLines.ForceMeshUpdate(false);
            starLines.ForceMeshUpdate(false);

            // The height is `minHeight` plus the taller of the two columns, read from bounds
            // refreshed by the forced mesh updates just above.
            heightOfMainBox = minHeight + Mathf.Max(nameLines.bounds.size.y, starLines.bounds.size.y);

            RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, heightOfMainBox);
            return true;
        }
        #endregion
    }
}
