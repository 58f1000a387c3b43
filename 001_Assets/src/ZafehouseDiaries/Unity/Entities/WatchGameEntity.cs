using System;
using System.Collections;
using System.Globalization;
using Assets.Scripts.Managers;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using UnityEngine;
using UnityEngine.Events;
using ZafehouseDiaries.Unity.Directors;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// The watch at the Zafehouse: ending a turn runs the model through one hour of phases at once,
	/// then the watch's clock (CurrentTime) runs after the model's time minute by minute, so the
	/// world on screen catches up with the model. In continuous mode the turns follow each other
	/// until something needs the player.
	/// </summary>
	public class WatchGameEntity : GameEntityWithUI<WatchWorldControl>, IGameEntityNoPool
	{
		public enum TimeAccelerationStates
		{
			NotAccelerating,
			Accelerating,
			Paused
		}

		/// <summary>
		/// What the watch's events report: the clock's time, whether the run goes on after this
		/// event, and whether the whole run has ended.
		/// </summary>
		public class WatchAccelerationData
		{
			public readonly DateTime Time;
			public readonly bool ContinuousAcceleration;
			public readonly bool IsAccelerationFinished;

			public WatchAccelerationData(DateTime time, bool continuousAcceleration, bool isAccelerationFinished)
			{
				Time = time;
				ContinuousAcceleration = continuousAcceleration;
				IsAccelerationFinished = isAccelerationFinished;
			}

			public int Minute
			{
				get { return Time.Minute; }
			}
		}

		[Serializable]
		public class WatchAccelerationEvent : UnityEvent<WatchAccelerationData> { }

		/// <summary>
		/// Raised when each turn's run starts, after the model has moved on.
		/// </summary>
		public static WatchAccelerationEvent OnWatchStartTimeAcceleration = new WatchAccelerationEvent();
		/// <summary>
		/// Raised each time the clock moves on by a minute.
		/// </summary>
		public static WatchAccelerationEvent OnWatchTimeAccelerationProgressChanged = new WatchAccelerationEvent();
		/// <summary>
		/// Raised when the clock reaches the model's time: with IsAccelerationFinished only when no
		/// further turn follows.
		/// </summary>
		public static WatchAccelerationEvent OnWatchEndTimeAcceleration = new WatchAccelerationEvent();

		/// <summary>
		/// Set by the watch (right-click) to run turn after turn; cleared to stop after the
		/// current one.
		/// </summary>
		public static bool ContinuousMode { get; set; }

		public static TimeAccelerationStates TimeAccelerationState { get; private set; }

		private static DateTime clockTime;

		/// <summary>
		/// The time the watch shows: the model's time, except while a run is catching up with it.
		/// </summary>
		public static DateTime CurrentTime
		{
			get
			{
				return TimeAccelerationState == TimeAccelerationStates.NotAccelerating ? TimeManager.GameWorldTime : clockTime;
			}
		}

		/// <summary>
		/// Game minutes the clock runs through per second.
		/// </summary>
		[SerializeField]
		private float minutesPerSecond = 30f;

		private IEnumerator accelerationCoroutine;

		public static void PauseTimeAcceleration()
		{
			if (TimeAccelerationState == TimeAccelerationStates.Accelerating)
				TimeAccelerationState = TimeAccelerationStates.Paused;
		}

		public static void ResumeTimeAcceleration()
		{
			if (TimeAccelerationState == TimeAccelerationStates.Paused)
				TimeAccelerationState = TimeAccelerationStates.Accelerating;
		}

		/// <summary>
		/// Ends the player's turn: the model moves to the next hour's first phase and the clock
		/// starts running after it. False when no turn can end now.
		/// </summary>
		public bool EndTurn()
		{
			if (!CanEndTurn())
				return false;

			clockTime = TimeManager.GameWorldTime;
			RunModelTurn();
			RestartCoroutine(ref accelerationCoroutine, AccelerateTime());
			return true;
		}

		public string GetSimulationTimeAsText()
		{
			return CurrentTime.ToString("HH:mm", CultureInfo.InvariantCulture);
		}

		public string GetSimulationDateAsText()
		{
			return CurrentTime.ToString("ddd d", CultureInfo.InvariantCulture).ToUpperInvariant();
		}

		/// <summary>
		/// A turn needs a loaded world, a still clock, a running game and no event waiting for the
		/// player's choice (the phase manager is paused until it is made).
		/// </summary>
		private bool CanEndTurn()
		{
			if (!DomainGameEntity.IsDomainLoaded)
				return false;

			if (TimeAccelerationState != TimeAccelerationStates.NotAccelerating)
				return false;

			if (GameOverManager.GameOverState != GameOverManager.GameOverStates.None)
				return false;

			return !DataManager.Instance.PhaseManager.IsPaused;
		}

		private void RunModelTurn()
		{
			DomainGameEntity.CurrentModel.Player.Commands.EndTurn();

			TimeAccelerationState = TimeAccelerationStates.Accelerating;
			OnWatchStartTimeAcceleration.Invoke(new WatchAccelerationData(clockTime, ContinuousMode, false));
		}

		/// <summary>
		/// Runs the clock up to the model's time (which may move on again while the run is paused,
		/// e.g. by a new arrival's choice), then either starts the next turn in continuous mode or
		/// ends the run.
		/// </summary>
		private IEnumerator AccelerateTime()
		{
			float minutes = 0f;

			while (true)
			{
				yield return null;

				if (TimeAccelerationState == TimeAccelerationStates.Paused)
					continue;

				if (clockTime < TimeManager.GameWorldTime)
				{
					minutes += TimeManager.DeltaTime * minutesPerSecond;

					if (minutes < 1f)
						continue;

					var step = TimeSpan.FromMinutes(Mathf.Floor(minutes));
					minutes -= (float)step.TotalMinutes;

					clockTime = clockTime + step > TimeManager.GameWorldTime ? TimeManager.GameWorldTime : clockTime + step;
					OnWatchTimeAccelerationProgressChanged.Invoke(new WatchAccelerationData(clockTime, ContinuousMode, false));
					continue;
				}

				if (ContinuousMode && CanContinue())
				{
					OnWatchEndTimeAcceleration.Invoke(new WatchAccelerationData(clockTime, true, false));
					RunModelTurn();
					continue;
				}

				ContinuousMode = false;
				TimeAccelerationState = TimeAccelerationStates.NotAccelerating;
				accelerationCoroutine = null;
				OnWatchEndTimeAcceleration.Invoke(new WatchAccelerationData(clockTime, false, true));
				yield break;
			}
		}

		/// <summary>
		/// A continuous run stops at anything the player must see: the end of the game, a waiting
		/// event choice or a new arrival.
		/// </summary>
		private bool CanContinue()
		{
			if (!DomainGameEntity.IsDomainLoaded)
				return false;

			if (GameOverManager.GameOverState != GameOverManager.GameOverStates.None)
				return false;

			if (NewArrivalDirector.IsNewArrivalPending)
				return false;

			return !DataManager.Instance.PhaseManager.IsPaused;
		}

		protected override void OnDomainUnload()
		{
			StopAndNullCoroutine(ref accelerationCoroutine);
			ContinuousMode = false;
			TimeAccelerationState = TimeAccelerationStates.NotAccelerating;
		}
	}
}
