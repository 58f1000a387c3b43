using System;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using UnityEngine;

/// <summary>
/// The game's clocks. GameWorldTime is the date and hour inside the game world, moved on by the
/// game's own rules. Time is a running clock in seconds that stands still while time is paused;
/// entities and sounds read it through <see cref="ITimeProvider"/> so pausing stops them.
/// </summary>
public class TimeManager : Singleton<TimeManager>, ITimeProvider
{
	private static bool paused;
	private static float time;

	public static DateTime GameWorldTime { get; set; }

	/// <summary>
	/// Seconds of unpaused play.
	/// </summary>
	public static float Time
	{
		get { return time; }
	}

	/// <summary>
	/// The frame's length in seconds, or zero while paused.
	/// </summary>
	public static float DeltaTime
	{
		get { return paused ? 0f : UnityEngine.Time.deltaTime; }
	}

	public bool TimePaused
	{
		get { return paused; }
	}

	/// <summary>
	/// Stops time until play goes on (see <see cref="Update"/>): a load or a new game pauses it,
	/// and so does the world's hand-over, so that the frame it takes isn't counted.
	/// </summary>
	public static void PauseTime()
	{
		paused = true;
	}

	/// <summary>
	/// A pause holds while the game isn't being played (loading, menus: an
	/// <see cref="INonPlayableGameState"/> on top); the first frame with a playable state on top
	/// lets time run again, counting from the next frame.
	/// </summary>
	private void Update()
	{
		if (!paused)
			time += UnityEngine.Time.deltaTime;
		else if (!(GameStateManager.GetActiveGameState() is INonPlayableGameState))
			paused = false;
	}

	float ITimeProvider.GetTime()
	{
		return Time;
	}

	float ITimeProvider.GetDeltaTime()
	{
		return DeltaTime;
	}

	bool ITimeProvider.Paused
	{
		get { return paused; }
	}
}
