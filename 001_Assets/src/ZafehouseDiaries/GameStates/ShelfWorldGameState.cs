/*
 * Handles keys while the camera looks at the shelf: Escape, Tab, S and Down go back to the map
 * view, D and Right open the notes, and A and Left open the calendar. All eight bindings are added
 * on activation and removed again on deactivation. Leaving the shelf runs a short cross-fade, and
 * the camera moves back to the map position as part of that fade.
 */
using System;
using ZafehouseDiaries.Data;
using ZafehouseDiaries.Unity;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.GameStates
{
    /// <summary>
    /// Gamestate for viewing the shelf.
    /// </summary>
    public class ShelfWorldGameState : GameState, INodelessGameState
    {
        #region Methods

        #region Gamestate management

        /// <summary>
        /// Called when this gamestate is activated.
        /// </summary>
        public override void OnGameStateActivation()
        {
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, StopLookingAtShelf);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, StopLookingAtShelf);
            UserInterfaceManager.AddToKeyQueue(KeyCode.S, StopLookingAtShelf);
            UserInterfaceManager.AddToKeyQueue(KeyCode.DownArrow, StopLookingAtShelf);
            UserInterfaceManager.AddToKeyQueue(KeyCode.D, TryShowNotes);
            UserInterfaceManager.AddToKeyQueue(KeyCode.RightArrow, TryShowNotes);
            UserInterfaceManager.AddToKeyQueue(KeyCode.A, TryShowCalendar);
            UserInterfaceManager.AddToKeyQueue(KeyCode.LeftArrow, TryShowCalendar);
        }

        public override void OnGameStateDeactivation()
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, StopLookingAtShelf);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, StopLookingAtShelf);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.S, StopLookingAtShelf);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.DownArrow, StopLookingAtShelf);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.D, TryShowNotes);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.RightArrow, TryShowNotes);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.A, TryShowCalendar);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.LeftArrow, TryShowCalendar);
        }

        bool TryShowCalendar()
        {
            CalendarWorldControl.TryShowCalendar();
            return false;
        }

        bool TryShowNotes()
        {
            NotesEnvelopeWorldControl.TryShowNotes();
            return false;
        }

        /// <summary>
        /// Returns false without acting while a transition is running or key override processing is
        /// delayed, so a key pressed mid-transition starts no second cross-fade; otherwise it
        /// starts the fade and returns true.
        /// </summary>
        bool StopLookingAtShelf()
        {
            if (TransitionManager.AreTransitionsRunning)
                return false;

            if (UserInterfaceManager.IsKeyOverrideProcessingDelayed)
                return false;

            // The camera move is not called directly but handed to DoCrossFade as an action, and
            // it is made with postProcess turned off.
            Action action = () => {
                WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map, postProcess: false);
            };
            WorldCamera.PostProcess.DoCrossFade(action, 0.2f);
            
            return true;
        }

        #endregion

        #endregion
    }
}
