/*
 * Keeps an agent's map token in step with the agent's mission state. IsMoving reports whether the
 * agent is travelling. UpdateMovingState places the token: on its holder, or at a travel position
 * supplied by the survivor manager's orders. A listener registered at start reruns that update
 * whenever a watch's time acceleration ends, so tokens catch up with missions that advanced during
 * the speed-up.
 */
using Assets.Scripts;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using UnityEngine;
using UnityEngine.Events;

namespace ZafehouseDiaries.Unity.Entities
{
    public class AgentTokenGameEntity : GameEntity<AgentWorldData, AgentTokenBase>, IGameEntityNoPool
    {
        #region Setup

        /// <summary>
        /// The listener is added once per entity start, so each watch-acceleration end triggers one
        /// UpdateMovingState call per started token.
        /// </summary>
        protected override void OnStart()
        {
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);
        }

        #endregion

        #region Properties

        public bool IsMapToken
        {
            get { return UserInterface is AgentTokenWorldControl; }
        }

        public bool IsTokenInUse
        {
            get { return SurvivorManagerGameEntity.IsAgentEntityInUse(this); }
        }

        /// <summary>
        /// Only missions at the agent's current location that list this agent are checked, and any
        /// one of them being EN_ROUTE is enough. With no world data or no current location the
        /// agent counts as stationary.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                if (WorldData == null)
                {
                    return false;
                }

                if (WorldData.Place.CurrentLocation == null)
                {
                    return false;
                }

                foreach (var mission in WorldData.Place.CurrentLocation.MissionController.MissionsHere)
                {
                    if (mission.Assigned.Contains(this.WorldData) == false)
                    {
                        continue;
                    }


                    if (mission.Status == Mission.Statuses.EN_ROUTE)
                    {
                        return true;
                    }
                }

                // Fallback: an agent at a location that is not a building is treated as travelling
                // even without a matching mission.
                if (WorldData.Place.CurrentLocation.Category != Location.Categories.BUILDING)
                {
                    Debugging.Log("[TOKEN] Agent appears to be en-route somewhere (isn't at a building), but doesn't have a mission at their current location. Returning 'true' for moving to the entity.");
                    return true;
                }

                return false;
            }
        }

        #endregion


        public void UpdateMovingState()
        {
            if (IsMapToken == false)
            {
                return;
            }
            if (IsTokenInUse == false)
            {
                return;
            }

            // The IsMapToken check above guarantees this cast succeeds.
            var userInterface = UserInterface as AgentTokenWorldControl;

            // Check, or update state here, get point to put token on
            var mission = WorldData.Place.CurrentLocation.MissionController.MissionsHere.FirstOrDefault(x => x.Assigned.Contains(WorldData), true);
            if (mission != null)
            {
                switch (mission.Status)
                {
                    // Before embarking, the token's position is left as it is; only the map
                    // position below is refreshed.
                    case Mission.Statuses.BEFORE_EMBARK:
                        break;
                    case Mission.Statuses.AT_DESTINATION:
                        Debugging.Log("[TOKEN] Agent is on mission with status 'AT_DESTINATION'. Moving state update shouldn't be called.");
                        userInterface.UpdateTokenHolder();
                        break;
                    case Mission.Statuses.EN_ROUTE:
                        // If no travel position can be found, the exception skips the map-position
                        // refresh at the end.
                        if (SurvivorManagerGameEntity.Orders.GetMovingPositionForMapToken(UserInterface as AgentTokenWorldControl, out var movingPosition))
                        {
                            transform.position = movingPosition;
                        }
                        else
                        {
                            throw new System.Exception("Couldn't get moving position?");
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // With no mission for this agent here, the token goes back to its holder.
                userInterface.UpdateTokenHolder();
            }

            // Reached on every path that did not return early or throw.
            userInterface.UpdateMapPosition();
        }

        private void OnWatchEnd(WatchGameEntity.WatchAccelerationData eventData)
        {
            UpdateMovingState();
        }
    }
}
