using System;
using System.Collections;
using UnityEngine;
using UnityObject = UnityEngine.Object;
using DG.Tweening;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using ZafehouseDiaries.Unity.UserInterface;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Cameras;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using Dalrolin.Linq;
using System.Collections.Generic;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// Controls the world-object watch in world-space present at the Zafehouse.
	/// </summary>
	public class WatchWorldControl : WorldControl<WatchGameEntity>, IUnityLateUpdate
	{
		#region Visual properties - Unity inspector
		/// <summary>
		/// Text used to display in-game time.
		/// </summary>
		[SerializeField]
		private TMPro.TextMeshProUGUI watchTimeText;
		/// <summary>
		/// Text used to display in-game date.
		/// </summary>
		[SerializeField]
		private TMPro.TextMeshProUGUI watchDateText;
		/// <summary>
		/// Reference to watch screen's material, in order to change it depending on the watch's state.
		/// </summary>
		[SerializeField]
		private Material watchFaceBack;
		/// <summary>
		/// Reference to a real-light in the scene that will illuminate the watch (and the table to be fare).
		/// </summary>
		[SerializeField]
		private Light watchLight;
		/// <summary>
		/// Normal watch face color/mood of glowing watch screen.
		/// </summary>
		[SerializeField]
		private Color watchNormalEmissionColour = new Color32(179, 255, 0, 255);
		/// <summary>
		/// Normal color/mood of watch's light.
		/// </summary>
		[SerializeField]
		private Color watchNormalLightColour = new Color32(211, 255, 197, 255);
		/// <summary>
		/// Color/mood of watch screen during end-game state.
		/// </summary>
		[SerializeField]
		private Color watchEndGameEmissionColour = Color.red;
		/// <summary>
		/// Color/mood of watch screen during victory state.
		/// </summary>
		[SerializeField]
		private Color watchWinGameEmissionColour = Color.white;
		/// <summary>
		/// Color/mood of watch screen during continous time acceleration.
		/// </summary>
		[SerializeField]
		private Color watchContinousEmissionColour = new Color32(179, 255, 0, 255);
		#endregion
		#region Visual properties - Unity cache component
		/// <summary>
		/// This game object's sound emitter, used for watch-related sounds.
		/// </summary>
		[CacheComponent]
		private SoundEmitter sfxEmitter;
		#endregion
		#region Runtime state
		/// <summary>
		/// Emission value of the watch face when it is not glowing.
		/// </summary>
		private float watchFaceStartingEmission;
		/// <summary>
		/// Emission value of the watch face when it is glowing.
		/// </summary>
		private float watchFaceGlowingEmission;
		/// <summary>
		/// Tween currently animating the watch's glow, if any.
		/// </summary>
		private Sequence watchGlowTween;
		/// <summary>
		/// Intensity of the watch light when it is not glowing.
		/// </summary>
		private float watchLightStartingIntensity;
		/// <summary>
		/// Intensity of the watch light when it is glowing.
		/// </summary>
		private float watchLightGlowingIntensity;
		/// <summary>
		/// Coroutine running the end-turn actions, if any.
		/// </summary>
		private IEnumerator endTurnCoroutine;
		#endregion

		// Main methods
		#region Unity methods
		/// <summary>
		/// Called by Unity.
		/// </summary>
		protected override void OnWorldControlAwake()
		{
			base.OnWorldControlAwake();

			// The skinned mesh is baked once into a static mesh and the skinned renderer is
			// replaced by a plain MeshRenderer and MeshFilter, so the watch renders as a static
			// object from here on.
			var smr = GetComponent<SkinnedMeshRenderer>();
			var mesh = new Mesh();
			smr.BakeMesh(mesh);

			// The materials are copied before the skinned renderer is destroyed, because they can
			// no longer be read from it afterwards.
			var materials = smr.sharedMaterials.ToArray();

			// DestroyImmediate is used rather than Destroy so the renderer is gone before a
			// MeshRenderer is added to the same game object in this call.
			UnityObject.DestroyImmediate(smr);

			var mr = gameObject.AddComponent<MeshRenderer>();
			gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;

			mr.sharedMaterials = materials;

			// Only add this component if an original exists, because non-production scenes may not contain it.
			var aboOriginal = GetComponent<AmplifyMotionObjectBase>();
			if (aboOriginal != null)
			{
				// Replaces the original component, which can't be replaced in-place because the game object will no longer be skinned.
				UnityObject.DestroyImmediate(aboOriginal);
				// The motion component is re-added after the renderer swap, so it is created
				// against the new static renderer.
				gameObject.AddComponent<AmplifyMotionObjectBase>();
			}
		}

		/// <summary>
		/// Called by Unity.
		/// </summary>
		protected override void OnWorldControlStart()
		{
			// Listeners are added here, so they are registered once per Start of this control.
			base.OnWorldControlStart();

			// Globalise the material emission value to the base controlled-UI object.
			watchFaceStartingEmission = 0.19643f;
			// The glowing emission is half again the resting value, so 0.19643 becomes about
			// 0.29465.
			watchFaceGlowingEmission = watchFaceStartingEmission * 1.5f;
			// Globalise the light intensity value to the base controlled-UI object.
			watchLightStartingIntensity = watchLight.intensity;
			// The light's inspector intensity is taken as the resting value, and glowing is 1.5
			// times it; an intensity of 2 glows at 3.
			watchLightGlowingIntensity = watchLightStartingIntensity * 1.5f;

			// Listen for these events to play SFX.
			WatchGameEntity.OnWatchStartTimeAcceleration.AddListener(OnWatchStartTime);
			WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEndTime);

			DomainGameEntity.OnPostDomainLoad.AddListener(OnDomainLoad);
		}

		/// <summary>
		/// Called by UnityEvent.
		/// </summary>
		private void OnDomainLoad()
		{
			// Reset watch light over New Game
			watchLight.color = watchNormalLightColour;
			watchFaceBack.SetFloat("_Emission", watchFaceStartingEmission);
			watchFaceBack.SetColor("_EmissionColor", watchNormalEmissionColour);

			// Removing before adding keeps exactly one Tab handler registered, however many times
			// a domain is loaded.
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, OnTabPressed);
			UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, OnTabPressed, false);
		}

		#region Time acceleration handlers
		/// <summary>
		/// Called by UnityEvent.
		/// </summary>
		/// <param name="eventData">Data about the time acceleration.</param>
		private void OnWatchStartTime(WatchGameEntity.WatchAccelerationData eventData)
		{
			// Any acceleration brightens the face and the light; only continuous acceleration also
			// swaps the face colour.
			watchFaceBack.SetFloat("_Emission", watchFaceGlowingEmission);
			watchLight.intensity = watchLightGlowingIntensity;

			if (eventData.ContinuousAcceleration)
			{
				watchFaceBack.SetColor("_EmissionColor", watchContinousEmissionColour);
			}
		}

		/// <summary>
		/// Called by UnityEvent.
		/// </summary>
		/// <param name="eventData">Data about the stoppage of time acceleration.</param>
		private void OnWatchEndTime(WatchGameEntity.WatchAccelerationData eventData)
		{
			// A continuous run keeps its glow and colour when it ends, and this handler also
			// returns here without the beep.
			if (eventData.ContinuousAcceleration)
			{
				// Do not visually reset if the acceleration was continuous - simply keep going with the old emission color.
				return;
			}
			// The effects of mouse input over a time acceleration should be stopped.
			OnUserInterfaceObjectMouseExit();
			// On game over the face stays lit in the win or loss colour instead of returning to
			// normal, and the hover handlers stop changing it.
			if (GameOverManager.GameOverState != GameOverManager.GameOverStates.None)
			{
				// Game over does not permit you to mess with time, so display the special game over colour.
				var winLoseColour = (GameOverManager.EndGameData.EndingType == EndingEventTemplate.EndingTypes.WIN)
					? watchWinGameEmissionColour : watchEndGameEmissionColour;
				watchFaceBack.SetFloat("_Emission", watchFaceGlowingEmission);
				watchFaceBack.SetColor("_EmissionColor", winLoseColour);
				// Game over does not permit you to mess with time, so display the special game over light colour.
				watchLight.color = winLoseColour;
				watchLight.intensity = watchLightGlowingIntensity;
			}
			else
			{
				// Game is not over, switch back to normal light and colours by removing the hue overlay.
				watchLight.color = watchNormalLightColour;
				watchFaceBack.SetColor("_EmissionColor", watchNormalEmissionColour);
			}

			// Play a beep when we finish doing a handler action.
			if (!sfxEmitter.IsSpecificSoundPlaying("Beep"))
			{
				sfxEmitter.PlaySound("Beep", 0f, 0.5f, 0f);
			}
		}
		#endregion Time acceleration handlers

		/// <summary>
		/// Called by UnityEvent.
		/// </summary>
		/// <returns>False.</returns>
		private bool OnTabPressed()
		{
			// We want to mirror the behaviour when the watch is clicked (left-click).
			TryEndTurn();
			return false;
		}

		/// <summary>
		/// Called by UIData.
		/// </summary>
		public override void OnUserInterfaceObjectUpdate()
		{
			// Since not all Update-family methods are called, overriding this method is needed to perform the operation.
			CheckForContinuousModeCancellation();
			// The cancellation check runs before the base update, so a key press or click is
			// handled in the same frame it happens.
			base.OnUserInterfaceObjectUpdate();
		}
		/// <summary>
		/// Called by UnityEvent.
		/// </summary>
		public override void OnUserInterfaceObjectLateUpdate()
		{
			UpdateTimeAndDate();
		}

		/// <summary>
		/// Checks whether to stop a continuous time acceleration.
		/// </summary>
		private void CheckForContinuousModeCancellation()
		{
			if (!WatchGameEntity.ContinuousMode)
			{
				// We can skip this because it isn't continuous mode.
				return;
			}

			if (WatchGameEntity.TimeAccelerationState == WatchGameEntity.TimeAccelerationStates.NotAccelerating)
			{
				// We can skip this because there is no time acceleration running.
				return;
			}

			// Left button uses GetMouseButton, so holding it over the watch also cancels, while
			// right button needs a fresh press. Tab counts here as well as in TryEndTurn;
			// TryEndTurn refuses while accelerating, so during a continuous run Tab only stops it.
			if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Tab) ||
				(IsMouseOver && (Input.GetMouseButton(0) || Input.GetMouseButtonDown(1))))
			{
				// Remove the continuous mode - giving the acceleration a cue to stop its operation.
				WatchGameEntity.ContinuousMode = false;

				// The face goes back to the normal colour at once, without waiting for the
				// acceleration to end.
				watchFaceBack.SetColor("_EmissionColor", watchNormalEmissionColour);
			}
		}

		/// <summary>
		/// Updates the in-world time and date texts on the watch, if required.
		/// </summary>
		private void UpdateTimeAndDate()
		{
			var newTime = Entity.GetSimulationTimeAsText();
			// The text is only assigned when it differs, so TextMesh Pro is not made to rebuild
			// the mesh on every late update.
			if (watchTimeText.text != newTime)
			{
				watchTimeText.text = newTime;
			}

			var newDate = Entity.GetSimulationDateAsText();
			if (watchDateText.text != newDate)
			{
				watchDateText.text = newDate;
			}
		}

		/// <summary>
		/// Input event from mouse - attempt an "end-turn", but only if conditions permit it.
		/// </summary>
		private void TryEndTurn()
		{
			// The guards below are checked in order, and any one of them stops the end-turn
			// silently, with no sound and no diary.
			if (!DomainGameEntity.IsDomainLoaded)
			{
				// This handler is irrelevant until the domain is loaded.
				return;
			}

			if (TransitionManager.AreTransitionsRunning)
			{
				// Cannot click on the watch while a transition is running.
				return;
			}

			if (GameStateManager.IsGameStateActive<CinematicGameState, MainMenuGameState,
				WorldGenerationGameState, WorldGameState>())
			{
				// Cannot click on the watch while these game states are active.
				return;
			}

			if (WatchGameEntity.TimeAccelerationState != WatchGameEntity.TimeAccelerationStates.NotAccelerating)
			{
				// Cannot use a mouse while time is accelerating.
				return;
			}

			if (UserInterfaceManager.Controller<DiaryWorldControl>.Instance.IsBusy)
			{
				// Cannot click on the watch while the diary book is being used.
				return;
			}

			if (MissionTabWorldControl.AreMissionsValid() == MissionTabWorldControl.InvalidMissionReasons.Overweight)
			{
				// Cannot click on the watch while a group is overburdened.
				// Nor can we press the Tab key as a backup.
				return;
			}

			if (UserInterfaceManager.IsKeyOverrideProcessingDelayed)
			{
				// Prevent a visual flicker that occurs when making a selection in the Mission Select (using Enter).
				return;
			}

			if (MissionSelectTooltip.Instance.IsVisible)
			{
				// You cannot proceed with Mission Select active.
				return;
			}

			// The tooltip, diary and beep only follow when the entity reports that the turn
			// actually ended.
			if (Entity.EndTurn())
			{
				GenericTooltip.Hide(true);
				TryPresentDiary();

				// Play a beep once we perform watch's actions.
				if (!sfxEmitter.IsSpecificSoundPlaying("Beep"))
				{
					sfxEmitter.PlaySound("Beep", 0f, 0.5f, 0f);
				}
			}
		}

		/// <summary>
		/// If the diary is in range to be shown, move the camera to its position.
		/// </summary>
		public void TryPresentDiary()
		{
			// The diary is not shown while a new arrival is pending or on screen.
			if (NewArrivalDirector.IsNewArrivalPending
				|| GameStateManager.IsGameStateActive<NewArrivalWorldGameState>())
			{
				// Cannot go to the diary when the New Arrival is about to show - or while it is active.
				return;
			}

			// If there is a new diary entry, move the camera to the diary's position - if the diary is not already active.
			var diaryGameEntity = GameEntityManager.Controller<DiaryGameEntity>.Instance;
			// The camera only moves when not already in the diary state and at least one entry
			// waits for layout.
			if (!GameStateManager.IsGameStateActive<DiaryWorldGameState>()
				&& diaryGameEntity.DiaryEntriesAwaitingLayout > 0)
			{
				// The camera moves inside the cross-fade callback, so the jump happens while the
				// screen is faded, over 0.2 seconds.
				WorldCamera.PostProcess.DoCrossFade(() =>
				{
					// Move to the diary position.
					WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Diary, false, false, false);
				}, 0.2f);
			}
		}

		/// <summary>
		/// Once a diary finishes opening, attempt to skip to the next night.
		/// </summary>
		private void OnDiaryFinishedOpening()
		{
			// The listener removes itself, so each subscription triggers at most one end-turn.
			DiaryWorldControl.OnDiaryFinishedOpening.RemoveListener(OnDiaryFinishedOpening);
			// The time will be skipped only if it is possible.
			Events.ScheduleActionForNextUpdateFrame(TryEndTurn);
		}

		/// <summary>
		/// Coroutine that queues up all possible actions required before an end-turn.
		/// </summary>
		/// <returns>Steps in the end-turn process.</returns>
		private IEnumerator EndTurnActions()
		{
			// Each branch leaves the current view and waits until transitions stop, because
			// TryEndTurn refuses to act while any transition runs.
			if (GameStateManager.IsGameStateActive<LocationMapWorldGameState>())
			{
				// Reset the map camera.
				MapCamera.ResetCamera();
				// Move to the other map.
				WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map, false, false, false);

				while (TransitionManager.AreTransitionsRunning)
				{
					yield return null;
				}
			}
			else if (GameStateManager.IsGameStateActive<MissionPlanningWorldGameState>())
			{
				// The Map Room will get away with a leave cue.
				GameStateManager.BackUpGameState(false, true);

				while (TransitionManager.AreTransitionsRunning)
				{
					yield return null;
				}
			}
			else if (GameStateManager.IsGameStateActive<OrderDetailWorldGameState,
				DefensePlanWorldGameState>())
			{
				// The Map Room with a map over it will also get away with a leave cue.
				GameStateManager.BackUpGameState(false, true);

				// Two separate waits are needed here: the state back-up must finish before the map
				// camera move starts.
				while (TransitionManager.AreTransitionsRunning)
				{
					yield return null;
				}

				// Reset the map camera.
				MapCamera.ResetCamera();
				// Move to the other map.
				WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map, false, false, false);
				while (TransitionManager.AreTransitionsRunning)
				{
					yield return null;
				}
			}

			// Proceed as normal.
			endTurnCoroutine = null;
			TryEndTurn();
		}

		/// <summary>
		/// Called by UnityEvent. Actions to perform when the mouse is pressed down (with mouse button arguments).
		/// </summary>
		/// <param name="inputState">State of mouse right and left buttons, for instance, which button is pressed.</param>
		protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
		{
			// Any mouse button other than left or right does nothing.
			if (!inputState.LeftMouseButton && !inputState.RightMouseButton)
			{
				// Ignore this state if no button is being pressed (pointless).
				return;
			}

			if (endTurnCoroutine != null)
			{
				// Already running an end turn action.
				return;
			}

			// Right-click selects continuous mode and left-click clears it, set before the
			// coroutine starts so the end-turn sees the right mode.
			WatchGameEntity.ContinuousMode = inputState.RightMouseButton;
			// RestartCoroutine takes the field by reference, so endTurnCoroutine holds the running
			// coroutine until EndTurnActions clears it.
			RestartCoroutine(ref endTurnCoroutine, EndTurnActions());
		}

		/// <summary>
		/// Called by UnityEvent.
		/// </summary>
		protected override void OnUserInterfaceObjectMouseEnter()
		{
			base.OnUserInterfaceObjectMouseEnter();

			// A running glow tween is killed first so the enter and exit tweens never run on the
			// same values at once.
			if (watchGlowTween != null)
			{
				// Kill(false) does not complete the tween, so its OnComplete never runs and the
				// field must be cleared here by hand.
				watchGlowTween.Kill(false);
				watchGlowTween = null;
			}

			// Do not glow if the watch is currently accelerating.
			if (WatchGameEntity.TimeAccelerationState != WatchGameEntity.TimeAccelerationStates.NotAccelerating)
			{
				// While time accelerates or the game is over, the glow and the tooltip are both
				// left alone.
				return;
			}

			// Do not glow if this is the endgame.
			if (GameOverManager.GameOverState != GameOverManager.GameOverStates.None)
			{
				return;
			}

			// Animate from min->max "one-way"
			watchGlowTween = DOTween.Sequence()
				.Join(watchFaceBack.DOFloat(watchFaceGlowingEmission, "_Emission", 0.1f))
				.Join(watchLight.DOIntensity(watchLightGlowingIntensity, 0.1f))
				.SetEase(Ease.InSine)
				.OnComplete(() => watchGlowTween = null);

			// Is the click-to-trigger usable at this time?
			if (MissionTabWorldControl.AreMissionsValid() == MissionTabWorldControl.InvalidMissionReasons.Overweight)
			{
				// Cannot be clicked on right now.
				GenericTooltip.Show("Watch: Progress blocked!", "One or more groups are overburdened. You will need to remove items from their cargo in order to continue.");
			}
			else if (GameStateManager.IsGameStateActive<MapWorldGameState>())
			{
				GenericTooltip.Show("Watch",
					"Left-click: Advance time one hour.\nRight-click: Advance time until the next event (or Esc is pressed).");
			}
		}

		/// <summary>
		/// Called by UnityEvent.
		/// </summary>
		protected override void OnUserInterfaceObjectMouseExit()
		{
			base.OnUserInterfaceObjectMouseExit();

			// The same kill-and-clear as on enter, so an unfinished enter tween cannot undo this
			// fade.
			if (watchGlowTween != null)
			{
				watchGlowTween.Kill(false);
				watchGlowTween = null;
			}

			// Do not change the glow while time is accelerating.
			if (WatchGameEntity.TimeAccelerationState != WatchGameEntity.TimeAccelerationStates.NotAccelerating)
			{
				return;
			}

			// Do not glow if this is the endgame.
			if (GameOverManager.GameOverState != GameOverManager.GameOverStates.None)
			{
				return;
			}

			// Animate from max->min "one-way"
			watchGlowTween = DOTween.Sequence()
				.Join(watchFaceBack.DOFloat(watchFaceStartingEmission, "_Emission", 0.1f))
				.Join(watchLight.DOIntensity(watchLightStartingIntensity, 0.1f))
				.SetEase(Ease.InSine)
				.OnComplete(() => watchGlowTween = null);

			// The tooltip is only hidden when the fade-out runs, and not while accelerating or
			// after game over.
			GenericTooltip.Hide();
		}

		/// <summary>
		/// Called by Unity.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();

			// The tween is killed before the values are reset, or it would keep writing to them
			// after the object is disabled.
			if (watchGlowTween != null)
			{
				watchGlowTween.Kill(false);
				watchGlowTween = null;
			}

			// A failure to reset the light is logged but still lets the face material be reset
			// below.
			try
			{
				// Restore the normal watch light colour.
				watchLight.color = watchNormalLightColour;
			}
			catch (Exception ex)
			{
				Debugging.LogAlways("[WATCH] Tried to change watch light color, but internal exception stopped it. " + ex.ToString(),
					Debugging.MessageTypes.Error);
			}
			// The shared face material is put back to the resting emission and normal colour
			// whenever the watch is disabled.
			watchFaceBack.SetFloat("_Emission", watchFaceStartingEmission);
			watchFaceBack.SetColor("_EmissionColor", watchNormalEmissionColour);
		}
		#endregion Unity methods
	}
}
