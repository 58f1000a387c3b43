/*
 * Each tab is a clickable map control that selects one MapWorldControl overlay mode, and the tabs
 * coordinate through two static sets: every started tab, and the modes currently disabled. When a
 * game state is activated or reactivated, each tab shows or hides itself depending on whether its
 * mode is disabled, then dims or brightens its symbol. Clicking an inactive tab switches the
 * overlay mode and refreshes every registered tab, while hovering shows a mode-specific tooltip.
 */
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.UserInterface;
using ZafehouseDiaries.Unity.UserInterface;
using System.Collections.Generic;
using UnityEngine;
using Dalrolin.Unity.GameStates;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// Defines a map overlay tab.
    /// </summary>
    /// <seealso cref="WorldControl" />
    public class MapOverlayTabWorldControl : WorldControl
    {
        /// <summary>
        /// Alpha is 1 when this tab's mode is the current overlay mode and 0.5 otherwise.
        /// </summary>
        [SerializeField]
        private CanvasGroup modeSymbol;

        [SerializeField]
        private MapWorldControl.MapOverlayModes overlayMode;

        /// <summary>
        /// Tabs join this set in OnWorldControlStart, and UpdateAllTabs walks it to refresh every
        /// tab's highlight.
        /// </summary>
        private static HashSet<MapOverlayTabWorldControl> allTabs = new HashSet<MapOverlayTabWorldControl>();

        /// <summary>
        /// Shared by all tabs; as a set, repeated DisableTab calls add nothing and EnableTab on a
        /// mode that is not disabled does nothing.
        /// </summary>
        private static HashSet<MapWorldControl.MapOverlayModes> disabledModes = new HashSet<MapWorldControl.MapOverlayModes>();

		/// <summary>
		/// Allow a tab to be used.
		/// </summary>
		public static void EnableTab(MapWorldControl.MapOverlayModes overlayMode)
        {
            // Only edits the set; a tab's visibility changes at the next game state activation or
            // reactivation.
            disabledModes.Remove(overlayMode);
        }

		public static void DisableTab(MapWorldControl.MapOverlayModes overlayMode)
		{
            disabledModes.Add(overlayMode);
        }

		public static void UpdateAllTabs()
        {
            foreach (var tab in allTabs)
                tab.UpdateTab();
        }

		protected override void OnWorldControlStart()
		{
			base.OnWorldControlStart();

            allTabs.Add(this);
            // Both events use one handler so that returning to a state also reapplies visibility
            // and highlight.
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateActivation;
        }

        private void GameStateManager_OnGameStateActivation(GameState gameState)
		{
            gameObject.SetActiveChecked(!disabledModes.Contains(overlayMode));

            ClearGlowEmission();

            UpdateTab();
        }

		private void UpdateTab()
        {
            modeSymbol.alpha = (MapWorldControl.MapOverlayMode == overlayMode) ? 1f : 0.5f;
        }

        protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
		{
			base.OnUserInterfaceObjectMouseButtonDown(inputState);

            if (!inputState.LeftMouseButton)
                return;

            // Clicking the tab that is already active plays no click and changes nothing.
            if (MapWorldControl.MapOverlayMode == overlayMode)
                return;

            UserInterfaceManager.PlayInterfaceClick();

            MapWorldControl.SetMapOverlayMode(overlayMode);

            // Refreshes every tab so the old mode's tab dims and this one brightens.
            UpdateAllTabs();
        }

        protected override void OnUserInterfaceObjectMouseEnter()
		{
			base.OnUserInterfaceObjectMouseEnter();

            // A mode with no case here shows no tooltip.
            switch (overlayMode)
            {
                case MapWorldControl.MapOverlayModes.Default:
                    GenericTooltip.Show("Map Overlay: Default", "Show the default map state.");
                    break;
                case MapWorldControl.MapOverlayModes.LocationInfo:
                    GenericTooltip.Show("Map Overlay: Information", "Show location summaries, including barricade and search levels.");
                    break;
                case MapWorldControl.MapOverlayModes.Power:
                    GenericTooltip.Show("Map Overlay: Power", "Show power lines and the power state of all locations.");
                    break;
                case MapWorldControl.MapOverlayModes.TrapsAndSnipe:
                    GenericTooltip.Show("Map Overlay: Defenses", "Show traps and sniping arcs for all locations.");
                    break;
            }
        }

        protected override void OnUserInterfaceObjectMouseExit()
		{
			base.OnUserInterfaceObjectMouseExit();

            GenericTooltip.Hide();
        }
    }
}
