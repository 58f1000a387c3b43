/*
 * Shows the system-menu tab only while the map state is active, with a hover tooltip and a left
 * click that opens the in-game menu.
 */
namespace ZafehouseDiaries.Unity.Entities
{
	using Dalrolin.Unity;
	using Dalrolin.Unity.GameStates;
	using Dalrolin.Unity.UserInterface;
	using ZafehouseDiaries.GameStates;
	using ZafehouseDiaries.Unity.UserInterface;
	
	public class SystemTabWorldControl : WorldControl
	{
		protected override void OnWorldControlStart()
		{
			base.OnWorldControlStart();
			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
			// Reactivation uses the same handler as activation, so returning to the map state
			// shows the tab again.
			GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateActivation;
		}
		
		private void GameStateManager_OnGameStateActivation(GameState gameState)
		{
			if (gameState is MapWorldGameState)
			{
				gameObject.Activate();
			}
			else
			{
				gameObject.Deactivate();
			}
			
			// Every state change also closes the tooltip and clears the glow, so neither is left
			// over from hovering before the switch.
			GenericTooltip.Hide(true);
			ClearGlowEmission();
		}
		
		protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
		{
			base.OnUserInterfaceObjectMouseButtonDown(inputState);
			
			if (!inputState.LeftMouseButton)
			{
				return;
			}

			// The click sound plays on any left click, before the menu is requested.
			UserInterfaceManager.PlayInterfaceClick();
			MainMenuManager.TryShowGameInProgressMenu();
		}

		protected override void OnUserInterfaceObjectMouseEnter()
		{
			base.OnUserInterfaceObjectMouseEnter();
			GenericTooltip.Show("System Menu", "Save the game, set options or exit to the desktop.");
		}
		
		protected override void OnUserInterfaceObjectMouseExit()
		{
			base.OnUserInterfaceObjectMouseExit();
			GenericTooltip.Hide(false);
		}
	}
}
