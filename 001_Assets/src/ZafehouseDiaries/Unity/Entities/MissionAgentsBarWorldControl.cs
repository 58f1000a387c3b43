/*
 * Drives the row of agent elements shown while a mission is being planned from a location.
 * ConfigureForMission ranks the agents at the mission's origin by ideal skill score for the
 * mission's order type and binds the best ones to the serialized row elements. Each row is enabled
 * or disabled by whether its agent is already assigned. It then calls UpdateOrderIcons, which
 * rates how well the assigned agents get on and stores the tooltip text read on hover, and
 * UpdateTokens, which shows or hides the mission tokens. Configure does its work once, whether
 * reached from start or from an earlier direct call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Dalrolin.Unity.UserInterface;
using ZafehouseDiaries.Unity.UserInterface;
using Dalrolin.Unity.GameStates;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using UnityEngine.EventSystems;
using System;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Unity;

namespace ZafehouseDiaries.Unity.Entities
{
    public class MissionAgentsBarWorldControl : WorldControl
    {
        #region Fields

        [SerializeField]
        List<OrderAgentElementGameEntity> orderAgentElements;

        [SerializeField]
        List<MissionAgentTokenWorldControl> missionTokens;

        [SerializeField]
        Image relationshipIcon;

        [SerializeField]
        TextMeshProUGUI relationshipRating;

        [SerializeField]
        TextMeshProUGUI orderBarTitle;

        /// <summary>
        /// Set by the first Configure call so later calls return early and the game state handlers
        /// are not subscribed a second time.
        /// </summary>
        bool configured;

        /// <summary>
        /// Relationship tooltip text rebuilt by UpdateOrderIcons; it is reset to null on every
        /// update, so a mission with no assignees shows no tooltip on hover.
        /// </summary>
        string reloTooltipTitle;
        string reloTooltipText;

        #endregion // Fields

        #region Configuration

        public void Configure()
        {
            if (configured)
            {
                return;
            }

            configured = true;

            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;

            // Add relationship tooltip
            UIInteraction.OnEnter(relationshipIcon, OnRelationshipIconEnter);
            UIInteraction.OnLeave(relationshipIcon, OnRelationshipIconLeave);

            // Configure order element tokens
            foreach (OrderAgentElementGameEntity agentElement in orderAgentElements)
            {
                // Reading TokenPosition makes each element look up and store its child token's
                // local position now, so later reads return the configuration-time position even
                // if the token is moved afterwards.
                Vector3 tokenPosition = agentElement.UserInterface.TokenPosition; // Cache the position
            }

        }

        void OnRelationshipIconEnter(PointerEventData eventData)
        {
            if (string.IsNullOrEmpty(reloTooltipTitle))
            {
                return;
            }

            GenericTooltip.Show(reloTooltipTitle, reloTooltipText);
        }

        void OnRelationshipIconLeave(PointerEventData eventData)
        {
            GenericTooltip.Hide(false);
        }

        #endregion // Configuration

        #region Static Utility

        public static OrderAgentElementWorldControl GetOrderElementForAgent(AgentWorldData agent)
        {
            // Reaches the bar through its registered controller instance, so any caller can use
            // it; returns null when no row is bound to the agent.
            OrderAgentElementGameEntity agentElement = UserInterfaceManager.Controller<MissionAgentsBarWorldControl>.Instance.orderAgentElements.FirstOrDefault(x => x.WorldData == agent);
            return agentElement == null ? null : agentElement.UserInterface;
        }

        #endregion // Static Utility

        #region WorldControl Events

        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();

            Configure();
        }

        #endregion // WorldControl Events

        #region Game State Management Events

        void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
        }

        void GameStateManager_OnGameStateActivation(GameState gameState)
        {
        }

        #endregion // Game State Management Events

        public void ConfigureForMission(Assets.Scripts.WorldData.Orders.Missions.Mission mission)
        {
            OrderTemplate.Flags orderFlag = mission.Template.Flag;

            Assets.Scripts.WorldData.Orders.Missions.Investigate investigateMission = mission as Assets.Scripts.WorldData.Orders.Missions.Investigate;

            // Assault investigations rank agents by sniping skill instead of the template's flag,
            // matching the skill stars each row shows.
            if (investigateMission != null && investigateMission.IsAssault)
            {
                orderFlag = OrderTemplate.Flags.SNIPE;
            }

            // Highest score first; the pooled list is released when the using block ends. Example:
            // with 4 rows and 6 agents here, the top 4 are shown and the rest are left out; with 2
            // agents, rows 3 and 4 are cleared.
            using (var agents = mission.Origin.Agents.AgentsHere.ToQuery().OrderByDescending(x => x.Personal.GetIdealSkillScore(orderFlag)).ToPooledList())
            {
                for (int i = 0; i < orderAgentElements.Count; i++)
                {
                    OrderAgentElementGameEntity agentElement = orderAgentElements[i];
                    if (i < agents.Count)
                    {
                        var agent = agents[i];

                        agentElement.WorldData = agent;
                        if (mission.Assigned.Contains(agent))
                        {
                            agentElement.UserInterface.EnableElement();
                        }
                        else
                        {
                            agentElement.UserInterface.DisableElement();
                        }
                    }
                    else
                    {
                        // A row with null world data is deactivated by the row control's
                        // OnWorldDataChanged.
                        agentElement.WorldData = null;
                    }
                }
            }

            UpdateOrderIcons(mission);
            UpdateTokens(mission);
        }

        public void UpdateTokens(Assets.Scripts.WorldData.Orders.Missions.Mission mission)
        {
            // Tokens are hidden only for a Breach mission while the planning map is away from its
            // default position; every other case shows them.
            bool hideTokens = mission is Assets.Scripts.WorldData.Orders.Missions.Breach;
            hideTokens &= MissionPlanningMapWorldControl.CurrentMissionMapPosition != MissionPlanningMapWorldControl.MissionMapPositions.Default;

            foreach (var missionToken in missionTokens)
            {
                missionToken.UpdateToken(!hideTokens);
            }
        }

        public void UpdateOrderIcons(Assets.Scripts.WorldData.Orders.Missions.Mission mission)
        {
            if (relationshipIcon != null && mission != null)
            {
                // Look used when nobody is assigned: half-transparent black with the text N/A.
                Color iconColour = Color.black;
                iconColour.a = 0.5f;

                string ratingText = "N/A";
                reloTooltipTitle = null;
                reloTooltipText = null;

                if (mission.Assigned.Count > 0)
                {
                    // A single agent has no one to get on with, so it counts as a perfect 1; the
                    // blended colour is scaled to a quarter and then made fully opaque.
                    float relationship = mission.Assigned.Count == 1 ? 1f : mission.GetRelationshipScore();
                    iconColour = InterpolationUtilities.Lerp3(Color.red, Color.yellow, Color.green, relationship) * 0.25f;
                    iconColour.a = 1f;

                    // Buckets by upper bound, e.g. 0.6 passes the 0.5 test and lands on Good; a
                    // score above 1 matches no bucket and keeps N/A.
                    if (relationship <= 0.25f)
                    {
                        ratingText = "Poor";
                    }
                    else if (relationship <= 0.5f)
                    {
                        ratingText = "Average";
                    }
                    else if (relationship <= 0.75f)
                    {
                        ratingText = "Good";
                    }
                    else if (relationship <= 1f)
                    {
                        ratingText = "Great";
                    }

                    SurvivorManagerUserInterfaceObject.GenerateTooltipForOrderRelationships(mission.Assigned, out reloTooltipTitle, out reloTooltipText);
                }

                // Rating and icon appear only with two or more assignees, so the forced score of 1
                // for a lone agent is never displayed.
                relationshipRating.gameObject.SetActiveChecked(mission.Assigned.Count > 1);
                relationshipIcon.gameObject.SetActiveChecked(mission.Assigned.Count > 1);

                relationshipRating.text = ratingText;
                relationshipIcon.color = iconColour;
            }
        }
    }
}
