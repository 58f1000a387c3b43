/*
 * Binds Escape and Tab to close the mission planner while this child state is active, and unbinds
 * both on deactivation.
 */
using ZafehouseDiaries.Data;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for mission planning.
    /// </summary>
    public class MissionPlanningWorldGameState : GameState, IChildGameState, INodelessGameState
    {
        #region Methods

        #region Gamestate management

        /// <summary>
        /// Called when this gamestate is activated.
        /// </summary>
        public override void OnGameStateActivation()
        {
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CloseMissionPlanning);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, CloseMissionPlanning);
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CloseMissionPlanning);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, CloseMissionPlanning);
        }

        /// <summary>
        /// Hides the planner only while this state is active, but returns true in either case, so
        /// the result does not tell the caller whether anything was hidden.
        /// </summary>
        bool CloseMissionPlanning()
        {
            if (this.IsActive)
            {
                MissionPlanningWorldControl.HideMissionPlanner();
            }
            return true;
        }

        #endregion

        #endregion
    }
}
