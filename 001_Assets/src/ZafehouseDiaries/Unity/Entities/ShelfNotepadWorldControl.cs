using System;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// The notepad beside the map that leads to the shelf of found items: clicking it (or the
	/// shelf key on the map) turns the view to the shelf.
	/// </summary>
	public class ShelfNotepadWorldControl : WorldControl
	{
		/// <summary>
		/// Turns the view to the shelf from the map; false when that can't happen now.
		/// </summary>
		public static bool TryShowShelf()
		{
			if (TransitionManager.AreTransitionsRunning)
			{
				return false;
			}

			if (UserInterfaceManager.IsKeyOverrideProcessingDelayed)
			{
				return false;
			}

			if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
			{
				return false;
			}

			// The camera moves inside the cross-fade, as when leaving the shelf.
			Action action = () => WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Shelf, postProcess: false);
			WorldCamera.PostProcess.DoCrossFade(action, 0.2f);
			return true;
		}

		protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
		{
			base.OnUserInterfaceObjectMouseButtonDown(inputState);

			if (!inputState.LeftMouseButton)
			{
				return;
			}

			if (TryShowShelf())
			{
				GenericTooltip.Hide(true);
				UserInterfaceManager.PlayInterfaceClick();
			}
		}

		protected override void OnUserInterfaceObjectMouseEnter()
		{
			base.OnUserInterfaceObjectMouseEnter();

			if (GameStateManager.IsGameStateActive<MapWorldGameState>())
			{
				GenericTooltip.Show("Shelf", "Look over the items and notes your survivors have found.");
			}
		}

		protected override void OnUserInterfaceObjectMouseExit()
		{
			base.OnUserInterfaceObjectMouseExit();

			GenericTooltip.Hide(false);
		}
	}
}
