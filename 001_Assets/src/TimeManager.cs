using System;
using Dalrolin.Unity;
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

	public static void PauseTime()
	{
		paused = true;
	}

	private void Update()
	{
		if (!paused)
			time += UnityEngine.Time.deltaTime;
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
