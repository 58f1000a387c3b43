/*
 * Runs the end-of-game sequence, from the scenario's ending event to the epilogue screen and then
 * to the main menu or back to the diary. A WIN or LOSE event from the scenario listener is stored
 * in the static EndGameData, which moves GameOverState to PreEpilogue. When watch time
 * acceleration finishes in that state, DoPreEndGameAction waits for diary entries to finish and
 * fades to the ending colour; the fade's callback sets up the win or lose scene, raises
 * OnGameOver, recreates the session database in retail builds and starts DoEndGameActions. That
 * coroutine shows epilogue lines one by one and then waits for the button choice recorded in
 * currentFinishGameAction and cancelled. The endGameCoroutine field is also the guard that stops
 * EndGameAndGoToMainMenuFromDiary from starting while another end-game transition is running.
 */
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Templates.Misc;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Scenarios;
using DG.Tweening;
using Dalrolin.Core;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using static Dalrolin.Unity.Components;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;

namespace ZafehouseDiaries.Unity.Entities
{
	public class GameOverManager : Singleton<GameOverManager>, IWorldListener, IDisposable
	{
		[Serializable]
		public class OnGameOverEvent : UnityEvent<EndingEventTemplate.EndingTypes> {}

		/// <summary>
		/// Raised once per epilogue with the ending type, before the end-game coroutine starts and
		/// before the save is recreated.
		/// </summary>
		public static OnGameOverEvent OnGameOver = new OnGameOverEvent();

		private static EndingEventTemplate endGameData;
		/// <summary>
		/// Every assignment resets GameOverState: non-null gives PreEpilogue and null gives None.
		/// Setting it again after the epilogue therefore moves the state back from PostEpilogue.
		/// </summary>
		public static EndingEventTemplate EndGameData
		{
			get
			{
				return endGameData;
			}
			set
			{
				endGameData = value;

				if (endGameData != null)
				{
					GameOverState = GameOverStates.PreEpilogue;
				}
				else
				{
					GameOverState = GameOverStates.None;
				}
			}
		}

		/// <summary>
		/// Moves None, then PreEpilogue when EndGameData is set, then PostEpilogue once the player
		/// picks a finish action, then back to None when the domain unloads.
		/// </summary>
		public static GameOverStates GameOverState
		{
			get;
			private set;
		}

		[SerializeField]
		private GameObject standardSceneObjects;

		[SerializeField]
		private GameObject loseGameOverObjects;

		[SerializeField]
		private GameObject winGameOverObjects;

		/// <summary>
		/// Hidden while either epilogue is shown and reactivated by CleanUp.
		/// </summary>
		[SerializeField]
		private List<GameObject> deskSceneObjects;

		[SerializeField]
		private GameObject rootCanvas;

		[SerializeField]
		private Image epilogueBackground;

		[SerializeField]
		private TextMeshProUGUI epilogueText;

		[SerializeField]
		private Color loseBackgroundColour;

		[SerializeField]
		private Color loseTextColour;

		[SerializeField]
		private Color winBackgroundColour;

		[SerializeField]
		private Color winTextColour;

		[SerializeField]
		private CanvasGroup backToDiaryButton;

		[SerializeField]
		private CanvasGroup mainMenuButton;

		[SerializeField]
		private CanvasGroup rewardStar;

		/// <summary>
		/// Null when not running; DoPreEndGameAction clears this itself before it ends, and
		/// OnWatchEnd relies on that to avoid starting a second run.
		/// </summary>
		private IEnumerator preEndGameCoroutine;

		/// <summary>
		/// Shared by DoEndGameActions and DiaryToMainMenu, and each of them sets it back to null as
		/// its last step.
		/// </summary>
		private IEnumerator endGameCoroutine;

		private enum FinishGameActions
		{
			Undefined,
			BackToDiary,
			MainMenu
		}

		/// <summary>
		/// Undefined means no choice yet. The button handlers ignore clicks once a choice is set,
		/// so the first choice wins until CleanUp resets it.
		/// </summary>
		private FinishGameActions currentFinishGameAction;
		/// <summary>
		/// Set by either button so the epilogue text loop stops on its next frame.
		/// </summary>
		private bool cancelled = false;

		public enum GameOverStates
		{
			None,
			PreEpilogue,
			PostEpilogue
		}

		private void Start()
		{
			DomainGameEntity.OnPostDomainLoad.AddListener(OnDomainLoad);
			DomainGameEntity.OnPreDomainUnload.AddListener(OnDomainUnload);

			WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);

			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
		}

		private void GameStateManager_OnGameStateActivation(GameState gameState)
		{
		}

		/// <summary>
		/// Starts the pre-end sequence only when an ending is pending, acceleration has fully
		/// finished and no pre-end run is in progress.
		/// </summary>
		private void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
		{
			if (GameOverState != GameOverStates.PreEpilogue)
			{
				return;
			}

			if (!watchData.IsAccelerationFinished)
			{
				return;
			}

			if (preEndGameCoroutine != null)
			{
				return;
			}

			RestartCoroutine(ref preEndGameCoroutine, DoPreEndGameAction());
		}

		/// <summary>
		/// In retail builds only, recreates the session database, with flags to destroy and back up
		/// the existing one.
		/// </summary>
		public static void DeleteSave()
		{
			if (!Game.IsRetail)
			{
				return;
			}

			DatabaseManager.CreateDatabase
			(
				DatabaseManager.Databases.Session,
				destroyExistingDatabase: true,
				backupExistingDatabase: true,
				justReplaceExistingFiles: true
			);
		}

		/// <summary>
		/// EndGameData must be non-null here. Any ending type other than WIN or LOSE plays no music
		/// and starts no fade, so no epilogue follows.
		/// </summary>
		private IEnumerator DoPreEndGameAction()
		{
			if (EndGameData.EndingType == EndingEventTemplate.EndingTypes.WIN)
			{
				CinematicDirector.PlayWinMusic();
			}
			else if (EndGameData.EndingType == EndingEventTemplate.EndingTypes.LOSE)
			{
				CinematicDirector.PlayLoseMusic();
			}

			yield return new WaitForSeconds(0.1f);

			// Polls every 0.1 s so the epilogue does not cover diary entries that are still being
			// shown.
			while (DiaryWorldControl.AreDiaryEntriesBeingPresented)
			{
				yield return new WaitForSeconds(0.1f);
			}

			yield return new WaitForSeconds(0.5f);

			if (EndGameData.EndingType == EndingEventTemplate.EndingTypes.WIN)
			{
				// The epilogue method runs as the fade callback, so the scene swap happens once
				// the screen is covered.
				WorldCamera.FadeToColour(winBackgroundColour, DoWinEpilogue, 1);
			}
			else if (EndGameData.EndingType == EndingEventTemplate.EndingTypes.LOSE)
			{
				WorldCamera.FadeToColour(loseBackgroundColour, DoLoseEpilogue, 1);
			}

			preEndGameCoroutine = null;

			yield return null;
		}

		private void OnDomainLoad()
		{
			// Subscribes to the scenario of the sector the player is in when the domain loads;
			// OnDomainUnload removes the same subscription.
			DomainGameEntity.CurrentModel.Player.CurrentSector.Scenario.Listeners.Subscribe(this, OnScenarioEvent);
		}

		private void OnDomainUnload()
		{
			// Clearing the ending first also resets GameOverState to None.
			EndGameData = null;

			DomainGameEntity.CurrentModel.Player.CurrentSector.Scenario.Listeners.Unsubscribe(this);
		}

		private void OnScenarioEvent(EndingEventTemplate eventData)
		{
			// Only WIN and LOSE endings are stored; other ending types are ignored.
			if (eventData.EndingType == EndingEventTemplate.EndingTypes.LOSE || eventData.EndingType == EndingEventTemplate.EndingTypes.WIN)
			{
				EndGameData = eventData;
			}
		}

		/// <summary>
		/// Reverses what either epilogue method set up and resets the choice flags, so a later game
		/// starts with no choice recorded.
		/// </summary>
		private void CleanUp()
		{
			GameObjects.Activate(standardSceneObjects);
			GameObjects.Deactivate(loseGameOverObjects);
			GameObjects.Deactivate(winGameOverObjects);

			LightDirector.ConfigureForBackToDiary();
			GameObjects.Deactivate(rootCanvas);

			currentFinishGameAction = FinishGameActions.Undefined;
			cancelled = false;

			foreach (var nextObject in deskSceneObjects)
			{
				GameObjects.Activate(nextObject);
			}
		}

		/// <summary>
		/// Only a left click counts, and only while no finish action has been chosen.
		/// </summary>
		public void OnBackToDiaryClick(PointerEventData eventData)
		{
			if (!eventData.WasLeftClicked())
			{
				return;
			}

			if (currentFinishGameAction != FinishGameActions.Undefined)
			{
				return;
			}

			UserInterfaceManager.PlayInterfaceClick();

			cancelled = true;

			currentFinishGameAction = FinishGameActions.BackToDiary;
		}

		public void OnMainMenuClick(PointerEventData eventData)
		{
			if (!eventData.WasLeftClicked())
			{
				return;
			}

			if (currentFinishGameAction != FinishGameActions.Undefined)
			{
				return;
			}

			UserInterfaceManager.PlayInterfaceClick();

			cancelled = true;

			currentFinishGameAction = FinishGameActions.MainMenu;
		}

		/// <summary>
		/// Hovering dims the button image to alpha 0.4 and OnButtonExit restores it to 1.
		/// DoEndGameActions sets both images back to white when it starts.
		/// </summary>
		public void OnButtonEnter(PointerEventData eventData)
		{
			Image image = eventData.GetTargetComponent<Image>();

			if (image != null)
			{
				image.color = image.color.WithAlpha(0.4f);
			}
		}

		public void OnButtonExit(PointerEventData eventData)
		{
			Image image = eventData.GetTargetComponent<Image>();

			if (image != null)
			{
				image.color = image.color.WithAlpha(1);
			}
		}

		/// <summary>
		/// Unlike the win path, this also hides the standard scene objects.
		/// </summary>
		private void DoLoseEpilogue()
		{
			GameObjects.Deactivate(standardSceneObjects);
			GameObjects.Activate(loseGameOverObjects);

			epilogueBackground.color = loseBackgroundColour;
			epilogueText.text = string.Empty;
			epilogueText.color = loseTextColour;

			foreach (var nextObject in deskSceneObjects)
			{
				GameObjects.Deactivate(nextObject);
			}

			GameObjects.Activate(rootCanvas);
			GameObjects.Activate(gameObject);

			WorldCamera.PostProcess.SetDepthBlackEffect(false);

			LightDirector.ConfigureForEpilogue(EndingEventTemplate.EndingTypes.LOSE);

			OnGameOver.Invoke(EndingEventTemplate.EndingTypes.LOSE);

			// Camera movement and text display run in the coroutine, so the save is recreated
			// straight away rather than after the epilogue.
			RestartCoroutine(ref endGameCoroutine, DoEndGameActions(WorldCamera.WorldCameraPositions.Lose));

			DeleteSave();
		}

		private void DoWinEpilogue()
		{
			GameObjects.Activate(winGameOverObjects);

			epilogueBackground.color = winBackgroundColour;
			epilogueText.text = string.Empty;
			epilogueText.color = winTextColour;

			foreach (var nextObject in deskSceneObjects)
			{
				GameObjects.Deactivate(nextObject);
			}

			GameObjects.Activate(rootCanvas);
			GameObjects.Activate(gameObject);

			WorldCamera.PostProcess.SetDepthBlackEffect(false);

			LightDirector.ConfigureForEpilogue(EndingEventTemplate.EndingTypes.WIN);

			OnGameOver.Invoke(EndingEventTemplate.EndingTypes.WIN);

			RestartCoroutine(ref endGameCoroutine, DoEndGameActions(WorldCamera.WorldCameraPositions.Win));

			if (Game.Build == Game.Builds.Steam)
			{
				// The achievement is granted only on Steam builds and only for the tutorial
				// scenario.
				if (DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label == ScenarioTemplate.Labels.TUTORIAL)
				{
					Steam.DoAchievementAction("ZD2_COMPLETETUTORIAL", Steam.AchievementActions.Complete);
				}
			}

			DeleteSave();
		}

		/// <summary>
		/// Returns quietly while an end-game coroutine is running, and throws unless the epilogue
		/// is finished and the diary state is active.
		/// </summary>
		public static void EndGameAndGoToMainMenuFromDiary()
		{
			if (Instance.endGameCoroutine != null)
			{
				return;
			}

			if (GameOverState != GameOverStates.PostEpilogue)
			{
				throw new Exception("Game isn't over.");
			}

			if (!GameStateManager.IsGameStateActive<DiaryWorldGameState>())
			{
				throw new Exception("Must be diary game state.");
			}

			Instance.RestartCoroutine(ref Instance.endGameCoroutine, Instance.DiaryToMainMenu());
		}

		/// <summary>
		/// Same exit as the MainMenu branch of DoEndGameActions, plus a move to the map and
		/// clearing of queued keys. Unloading the domain also clears EndGameData through
		/// OnDomainUnload.
		/// </summary>
		private IEnumerator DiaryToMainMenu()
		{
			// Held key overrides wait until the main menu state is active, so key presses during
			// the transition are not handled early.
			UserInterfaceManager.DelayKeyOverrideProcessingUntil(() => {
				return GameStateManager.IsGameStateActive<MainMenuGameState>();
			});

			WorldCamera.FadeToColour(Color.black, null, 1);

			while (WorldCamera.IsFading)
			{
				yield return null;
			}

			WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map, false, true, false);

			yield return null;

			while (TransitionManager.AreTransitionsRunning)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1);

			CleanUp();

			DomainGameEntity.UnloadDomain();

			UserInterfaceManager.ClearKeyQueue();

			yield return null;

			WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.MainMenu);

			yield return null;

			endGameCoroutine = null;
		}

		private IEnumerator DoEndGameActions(WorldCamera.WorldCameraPositions camPosition)
		{
			// The epilogue is read once at the start, before any waits.
			var epilogue = DomainGameEntity.CurrentModel.Player.CurrentSector.Scenario.Epilogue;

			backToDiaryButton.alpha = 0;
			mainMenuButton.alpha = 0;
			rewardStar.alpha = 0;

			backToDiaryButton.GetComponent<Image>().color = Color.white;
			mainMenuButton.GetComponent<Image>().color = Color.white;

			WorldCamera.MoveCameraToPosition(camPosition);

			yield return null;

			// The cinematic starts after a random 0.5 to 0.75 s delay, while the fade-in below is
			// running.
			Events.ScheduleActionAfterSeconds(() =>
			{
				CinematicDirector.ParseStatelessCinematicImmediate(epilogue);
			}, Rng.Range(0.5f, 0.75f));

			WorldCamera.FadeFromColour(null, 1);

			while (WorldCamera.IsFading)
			{
				yield return null;
			}

			yield return new WaitForSeconds(1.5f);

			// Break it down into substrings by splitting on paragraph breaks.

			var words = new List<string>(epilogue.Text.ToString().Split(Formatting.LineBreakCharacterArray, StringSplitOptions.RemoveEmptyEntries));

			foreach (var nextStat in epilogue.GetParsedStats())
			{
				var calculatedString = $"{nextStat.Key.Trim()}: {nextStat.Value.Trim()}";
				
				words.Add(calculatedString);
			}

			// The buttons fade in before the text starts, so a choice can be made at any point.
			backToDiaryButton.DOFade(1, 1);
			mainMenuButton.DOFade(1, 1);

			Sequence rewardSequence = null;

			// The star fades in for 1 s, holds for 1 s and fades out for 1 s, repeating every 3 s
			// until a finish action is chosen.
			if (ChallengeDirector.WasStarAwardedForScenario(DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label))
			{
				rewardSequence = DOTween.Sequence();
				rewardSequence.Append(rewardStar.DOFade(1, 1).SetEase(Ease.InOutSine));
				rewardSequence.AppendInterval(1);
				rewardSequence.Append(rewardStar.DOFade(0, 1).SetEase(Ease.InOutSine));
				rewardSequence.SetLoops(-1);
			}

			bool finishedEpilogue = false;

			var cg = epilogueText.GetComponent<CanvasGroup>();

			// Each line normally waits 1 s before fading in. A skip sets 0.1 s, and that shorter
			// wait applies only to the next line, because the value is reset to 1 after each
			// sequence is built.
			float textShowDelay = 1;

			foreach (var nextString in words)
			{
				epilogueText.text = nextString;
				epilogueText.ForceMeshUpdate();

				cg.alpha = 0;

				// With the default delay each line takes 4.5 s: 1 s wait, 1 s fade-in, 2 s hold
				// and 0.5 s fade-out. OnComplete clears the local so the wait loop below exits.
				Sequence fadeSequence = DOTween.Sequence();
				fadeSequence
				.AppendInterval(textShowDelay)
				.Append(cg.DOFade(1, 1).SetEase(Ease.OutQuad))
				.AppendInterval(2)
				.Append(cg.DOFade(0, 0.5f).SetEase(Ease.InQuad))
				.OnComplete(() => { fadeSequence = null; });

				textShowDelay = 1;

				while (fadeSequence != null && fadeSequence.IsActive())
				{
					// A button press or Escape ends all remaining text. With no button chosen,
					// Escape counts as MainMenu.
					if (cancelled || Input.GetKeyDown(KeyCode.Escape))
					{
						if (currentFinishGameAction == FinishGameActions.Undefined)
						{
							currentFinishGameAction = FinishGameActions.MainMenu;
						}

						finishedEpilogue = true;

						break;
					}

					// A skip kills the current fade, fades the line out in 0.05 s, and then moves
					// on to the next line.
					if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
					{
						fadeSequence.Kill();
						fadeSequence = DOTween.Sequence();

						fadeSequence
						.Append(cg.DOFade(0, 0.05f).SetEase(Ease.InQuad))
						.OnComplete(() => { fadeSequence = null; });

						textShowDelay = 0.1f;

						while(fadeSequence != null && fadeSequence.IsActive())
						{
							yield return null;
						}

						break;
					}

					yield return null;
				}

				if (finishedEpilogue)
				{
					break;
				}
			}

			// After the last line the coroutine waits here until a button is chosen.
			while (currentFinishGameAction == FinishGameActions.Undefined)
			{
				yield return null;
			}

			// Set before the transition so that, after this coroutine clears endGameCoroutine,
			// EndGameAndGoToMainMenuFromDiary will accept the call.
			GameOverState = GameOverStates.PostEpilogue;

			if (rewardSequence != null)
			{
				TweenUtilities.NullTween(ref rewardSequence);
				rewardStar.DOFade(0, 1);
			}

			if (currentFinishGameAction == FinishGameActions.MainMenu)
			{
				UserInterfaceManager.DelayKeyOverrideProcessingUntil(() => {
					return GameStateManager.IsGameStateActive<MainMenuGameState>();
				});

				WorldCamera.FadeToColour(Color.black, null, 1);

				while (WorldCamera.IsFading)
				{
					yield return null;
				}

				yield return new WaitForSeconds(1);

				CleanUp();

				DomainGameEntity.UnloadDomain();

				WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.MainMenu);
			}
			else if (currentFinishGameAction == FinishGameActions.BackToDiary)
			{
				// The domain stays loaded. The camera goes to the map and then the diary, waiting
				// for transitions each time, and key overrides resume only once the diary state is
				// active and the fade has finished.
				UserInterfaceManager.DelayKeyOverrideProcessingUntil(() => {
					return GameStateManager.IsGameStateActive<DiaryWorldGameState>() && !WorldCamera.IsFading;
				});

				WorldCamera.FadeToColour(Color.black, null, 1);

				while (WorldCamera.IsFading)
				{
					yield return null;
				}

				yield return new WaitForSeconds(1);

				CleanUp();

				WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map, false, true, false);

				while (TransitionManager.AreTransitionsRunning)
				{
					yield return null;
				}

				yield return null;

				WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Diary, false, true, false);

				yield return null;

				while (TransitionManager.AreTransitionsRunning)
				{
					yield return null;
				}

				WorldCamera.FadeFromColour(null, 1);

				while (WorldCamera.IsFading)
				{
					yield return null;
				}
			}

			// Cleared last so EndGameAndGoToMainMenuFromDiary can start only after the whole
			// transition has finished.
			endGameCoroutine = null;
		}

		void IDisposable.Dispose()
		{
		}
	}
}
