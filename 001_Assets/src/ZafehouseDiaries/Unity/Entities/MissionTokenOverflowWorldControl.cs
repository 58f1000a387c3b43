/*
 * Holds overflow agent tokens while a Breach mission is being planned. A dropped token is accepted
 * only when the selected mission is a Breach, the token is not already held here and a slot is
 * free. The agent is then recorded on the breach plan with SetDelayedAgentStartRoom, and the token
 * snaps into one of five slots stacked vertically on the starting transform. The slots are built
 * once, lazily, from that transform's height. The control shows itself with the breach's
 * over-assignment text while any slot is used and hides when none are.
 */
using Assets.Scripts.WorldData.Orders.Missions;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using ZafehouseDiaries.GameStates;

namespace ZafehouseDiaries.Unity.Entities
{


    public class MissionTokenOverflowWorldControl : WorldControl, IAcceptsAgentToken
    {

        [SerializeField]
        Transform tokenStartingPosition;

        [SerializeField]
        TextMeshProUGUI overflowInfoText;

        /// <summary>
        /// Scale recorded from the first token placed here; Vector3.zero means none has been
        /// recorded yet, and removal restores tokens to it.
        /// </summary>
        Vector3 originalTokenScale;

        #region AgentToken Placement Related

        /// <summary>
        /// Built once by GeneratePlacementData and reused; it tracks which token holds which slot.
        /// </summary>
        AgentTokenBase.TokenPlacementData placementData;

        /// <summary>
        /// Reading through this property builds the slot data on demand, so OnEnable's visibility
        /// check works even if it runs before OnWorldControlStart.
        /// </summary>
        private AgentTokenBase.TokenPlacementData TokenPlacement
        {
            get
            {
                GeneratePlacementData();
                return placementData;
            }
        }

        #endregion // AgentToken Placement Related


        #region WorldControl Events

        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();

            GeneratePlacementData();
        }

        #endregion // WorldControl Events


        #region Token Management

        private void GeneratePlacementData()
        {
            if (placementData != null)
            {
                return;
            }

            List<Vertex> vertices = new List<Vertex>();

            RectTransform tokenStartingRectTransform = tokenStartingPosition.GetComponent<RectTransform>();

            Vector3 vertex = Vector3.zero;
            Vector3 normal = Vector3.up;

            // Slot spacing is 85% of a fifth of the start area's height, e.g. height 100 gives 17,
            // so slots sit at 0, +17, -17, +34 and -34 along local up.
            float displacement = tokenStartingRectTransform.rect.height / 5f * 0.85f;
            vertices.Add(new Vertex(vertex, normal));
            vertices.Add(new Vertex(vertex + Vector3.up * displacement, normal));
            vertices.Add(new Vertex(vertex - Vector3.up * displacement, normal));
            vertices.Add(new Vertex(vertex + Vector3.up * displacement * 2, normal));
            vertices.Add(new Vertex(vertex - Vector3.up * displacement * 2, normal));

            placementData = new AgentTokenBase.TokenPlacementData(vertices, true);
        }

        private void UpdateVisibility()
        {
            if (TokenPlacement.UsedPositions > 0)
            {
                Show();

                // The info text is refreshed only for Breach missions; otherwise it keeps whatever
                // it last showed.
                if (MissionPlanningWorldControl.SelectedMission is Assets.Scripts.WorldData.Orders.Missions.Breach)
                {
                    Assets.Scripts.WorldData.Orders.Missions.Breach breach = (Assets.Scripts.WorldData.Orders.Missions.Breach)MissionPlanningWorldControl.SelectedMission;

                    this.overflowInfoText.text = breach.GetOverassignmentDescription();
                }
            }
            else
            {
                Hide();
            }
        }

        public void Show()
        {
            gameObject.Activate();
        }

        public void Hide()
        {
            gameObject.Deactivate();
        }

        #endregion // Token Management


        #region IAcceptsAgentToken Implementation

        IAcceptsAgentToken IAcceptsAgentToken.ActingAgentTokenHolder
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Tokens can only be dropped here during mission planning.
        /// </summary>
        bool IAcceptsAgentToken.IsValidForGameState<TGameState>(TGameState gameState)
        {
            return gameState is MissionPlanningWorldGameState;
        }

        /// <summary>
        /// Pickup is never refused and no failure callback is given.
        /// </summary>
        bool IAcceptsAgentToken.TryPickUpToken(AgentTokenBase agentToken, out Action<AgentTokenBase> onPlacementFailure)
        {
            onPlacementFailure = null;
            return true;
        }

        bool IAcceptsAgentToken.TryPlaceToken(AgentTokenBase agentToken)
        {
            bool tokenAssigned = TokenPlacement.IsAssigned(agentToken);

            // Rejections come in this order: no free slot, token already held here, selected
            // mission not a Breach; none of them touches the plan.
            if (TokenPlacement.IsFull && !tokenAssigned)
            {
                Debugging.Log("[TOKEN] Token not placed on overflow, no spots available.", Debugging.MessageTypes.Default);
                return false;
            }

            if (tokenAssigned)
            {
                return false;
            }

            if (!(MissionPlanningWorldControl.SelectedMission is Assets.Scripts.WorldData.Orders.Missions.Breach))
            {
                return false;
            }

            Assets.Scripts.WorldData.Orders.Missions.Breach breach = (Assets.Scripts.WorldData.Orders.Missions.Breach)MissionPlanningWorldControl.SelectedMission;

            // The plan learns about the agent before the token is reparented and positioned.
            breach.Plan.SetDelayedAgentStartRoom(agentToken.Entity.WorldData);

            RectTransform tokenStartingRectTransform = tokenStartingPosition.GetComponent<RectTransform>();

            // With worldPositionStays false the token keeps its local values, and the world
            // position set below then replaces them.
            agentToken.transform.SetParent(tokenStartingRectTransform, false);

            // Only the first token's scale is recorded, so later tokens are restored to that same
            // value.
            if (originalTokenScale == Vector3.zero)
            {
                originalTokenScale = agentToken.transform.localScale;
            }

            Vertex vertex;
            if (TokenPlacement.AssignTokenToFreePosition(agentToken, out vertex))
            {
                Vector3 localPosition = vertex.Position;
                Quaternion localRotation = Quaternion.FromToRotation(Vector3.zero, vertex.Normal);

                // Slot positions are local to the starting transform and are converted to world
                // space before being applied.
                localPosition = tokenStartingRectTransform.TransformPoint(localPosition);

                agentToken.transform.position = localPosition;
                agentToken.transform.rotation = localRotation;

                // Tokens held here are shown 25% larger than the recorded scale.
                agentToken.transform.localScale = originalTokenScale * 1.25f;
            }

            UpdateVisibility();

            return true;
        }

        void IAcceptsAgentToken.RemoveToken(AgentTokenBase agentToken)
        {
            // Frees the token's slot; if it was the last one, the visibility update below hides
            // the control.
            TokenPlacement.ReleaseFreePosition(agentToken);

            // Move token back to orignal scale once it leaves the missoin.
            if (originalTokenScale != Vector3.zero)
            {
                agentToken.transform.localScale = originalTokenScale;
            }

            UpdateVisibility();
        }

        void IAcceptsAgentToken.OnTokenEnter(AgentTokenBase agentToken)
        {
            // Nothing to do
        }

        void IAcceptsAgentToken.OnTokenLeave(AgentTokenBase agentToken)
        {
            // Nothing to do
        }

        #endregion // IAcceptsAgentToken Implementation

        /// <summary>
        /// Rechecks visibility whenever the object is enabled, so an empty area hides again at
        /// once.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            UpdateVisibility();
        }

    }

}
