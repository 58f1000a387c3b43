using System;
using DG.Tweening;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.Events;
using ZafehouseDiaries.GameStates;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// The map board of the mission planner: a virtual screen showing the destination's floor
	/// plan. It rests out of the way (Default) until the planner opens, lies on the table while
	/// planning (Initial), and is lifted up to the view when clicked (Planning), where survivor
	/// tokens can be placed in its rooms; the planner's Done button puts it back.
	/// </summary>
	public class MissionPlanningMapWorldControl : WorldControl
	{
		public enum MissionMapPositions
		{
			Default,
			Initial,
			Planning
		}

		[Serializable]
		public class MissionMapPositionEvent : UnityEvent<MissionMapPositions> { }

		/// <summary>
		/// Raised when the board starts moving to a position, and when it has arrived.
		/// </summary>
		public static MissionMapPositionEvent OnPreMissionMapPositionChange = new MissionMapPositionEvent();
		public static MissionMapPositionEvent OnPostMissionMapPositionChange = new MissionMapPositionEvent();

		/// <summary>
		/// Raised after the board has moved, since what the planner offers depends on where the
		/// board is.
		/// </summary>
		public static UnityEvent OnMissionOptionsChanged = new UnityEvent();

		public static MissionMapPositions CurrentMissionMapPosition { get; private set; }

		public static MissionPlanningMapWorldControl Instance
		{
			get { return UserInterfaceManager.Controller<MissionPlanningMapWorldControl>.Instance; }
		}

		[SerializeField]
		private VirtualScreenWorldControl virtualScreen;

		[SerializeField]
		private Transform initialPosition;

		[SerializeField]
		private Transform planningPosition;

		[SerializeField]
		private float moveDuration = 0.4f;

		private Vector3 defaultPosition;
		private Quaternion defaultRotation;
		private Sequence moveTween;
		private bool initialised;

		public VirtualScreenWorldControl VirtualScreen
		{
			get { return virtualScreen; }
		}

		/// <summary>
		/// Remembers the resting place and follows the planner: the board comes onto the table
		/// when the planner opens and goes back when it closes.
		/// </summary>
		public void Initialise()
		{
			if (initialised)
			{
				return;
			}

			initialised = true;
			defaultPosition = transform.position;
			defaultRotation = transform.rotation;
			CurrentMissionMapPosition = MissionMapPositions.Default;

			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
			GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
		}

		/// <summary>
		/// The board can only be lifted from the table, with a mission being planned; it glows
		/// on hover only then.
		/// </summary>
		public void ConfigureUI()
		{
			GlowOnHover = CurrentMissionMapPosition == MissionMapPositions.Initial && MissionPlanningWorldControl.SelectedMission != null;
		}

		/// <summary>
		/// Puts the board back on the table.
		/// </summary>
		public void MoveToDefaultPosition(bool immediate)
		{
			MoveTo(MissionMapPositions.Initial, immediate);
		}

		protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
		{
			base.OnUserInterfaceObjectMouseButtonDown(inputState);

			if (!inputState.LeftMouseButton || moveTween != null)
			{
				return;
			}

			if (CurrentMissionMapPosition != MissionMapPositions.Initial || MissionPlanningWorldControl.SelectedMission == null)
			{
				return;
			}

			UserInterfaceManager.PlayInterfaceClick();
			MoveTo(MissionMapPositions.Planning, false);
		}

		private void GameStateManager_OnGameStateActivation(GameState gameState)
		{
			if (gameState is MissionPlanningWorldGameState)
			{
				MoveTo(MissionMapPositions.Initial, true);
			}
		}

		private void GameStateManager_OnGameStateDeactivation(GameState gameState)
		{
			if (gameState is MissionPlanningWorldGameState)
			{
				MoveTo(MissionMapPositions.Default, true);
			}
		}

		private void MoveTo(MissionMapPositions position, bool immediate)
		{
			if (moveTween != null)
			{
				moveTween.Kill(false);
				moveTween = null;
			}

			OnPreMissionMapPositionChange.Invoke(position);

			Vector3 targetPosition = defaultPosition;
			Quaternion targetRotation = defaultRotation;
			switch (position)
			{
				case MissionMapPositions.Initial:
					targetPosition = initialPosition.position;
					targetRotation = initialPosition.rotation;
					break;
				case MissionMapPositions.Planning:
					targetPosition = planningPosition.position;
					targetRotation = planningPosition.rotation;
					break;
			}

			if (immediate)
			{
				transform.position = targetPosition;
				transform.rotation = targetRotation;
				OnArrived(position);
				return;
			}

			moveTween = DOTween.Sequence()
				.Join(transform.DOMove(targetPosition, moveDuration).SetEase(Ease.InOutSine))
				.Join(transform.DORotate(targetRotation.eulerAngles, moveDuration).SetEase(Ease.InOutSine))
				.OnComplete(() =>
				{
					moveTween = null;
					OnArrived(position);
				});
		}

		private void OnArrived(MissionMapPositions position)
		{
			CurrentMissionMapPosition = position;
			ConfigureUI();

			OnPostMissionMapPositionChange.Invoke(position);
			OnMissionOptionsChanged.Invoke();
		}
	}
}
