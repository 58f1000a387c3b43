/*
 * Wraps the Steamworks API for Unity as static state. Initialise connects to Steam, records a
 * state and error message, and on success creates the achievement queues, registers the stats
 * callback and starts a background worker. Callers queue achievement requests with
 * DoAchievementAction, and ClearAchievements sets a reset flag. The worker pumps Steam callbacks,
 * fetches current stats, applies and clears the queued requests in a batch, then stores the stats.
 * CleanUp cancels the worker and shuts Steam down. Every public action returns early until
 * Initialise has succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Steamworks;
using UnityEngine;

/// <summary>
/// Helper class to work with Steam from Unity.
/// </summary>
public static class Steam
{
  /// <summary>States of the Steam interface.</summary>
  public enum SteamStates
  {
    NOT_RUNNING,
    NOT_CONNECTED,
    UNKNOWN_ERROR,
    OK,
  }

  /// <summary>Possible achievement actions to take with Steam.</summary>
  public enum AchievementActions
  {
    Complete,
    Clear,
    Increase,
    IncreaseBy,
  }

  /// <summary>Get the current state of the Steam interface.</summary>
  public static SteamStates SteamState
  {
    get { return currentSteamState; }
  }

  /// <summary>Get the last encountered Steam error.</summary>
  public static string LastError
  {
    get { return lastError; }
  }

  /// <summary>True if Steam is ready for use.</summary>
  public static bool Initialised { get { return initialised; } }

  /// <summary>Try to initialise Steam.</summary>
  /// <param name="steamAppID">The Steam App ID.</param>
  /// <returns>True if the Steam API initialised correctly.</returns>
  public static bool Initialise(uint steamAppID)
  {
    // A repeated call returns at once, keeping the earlier app ID, game ID, queues and worker.
    if (initialised)
    {
      return true;
    }

    appID = steamAppID;

    // Default state before the checks below, each of which sets its own state on failure.
    currentSteamState = SteamStates.NOT_RUNNING;
    try
    {
      if (SteamAPI.IsSteamRunning())
      {
        initialised = SteamAPI.Init();
        if (!initialised)
        {
          currentSteamState = SteamStates.NOT_CONNECTED;
          lastError = "Could not connect to Steam.";
        }
      }
      else
      {
        initialised = false;
        currentSteamState = SteamStates.NOT_RUNNING;
        lastError = "Steam is not running.";
      }
    }
    catch (Exception e)
    {
      currentSteamState = SteamStates.UNKNOWN_ERROR;
      lastError = e.Message;
      initialised = false;
    }

    if (initialised)
    {
      try
      {
        // OnUserStatsReceived compares incoming callbacks against this ID, so it is set before the
        // callback is registered.
        gameID = new CGameID(SteamUtils.GetAppID());
        // Queued operations.
        queuedAchievements = new List<string>(16);
        queuedAchievementActions = new List<AchievementActions>(16);
        queuedAchievementData = new List<string>(16);

        // The handle is held in a static field so it stays reachable while the class is in use.
        userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

        steamWorker = new BackgroundWorker();
        steamWorker.WorkerSupportsCancellation = true;
        steamWorker.DoWork += steamWorker_DoWork;

        // The state becomes OK only once the worker has been started; an exception here turns the
        // whole initialisation into a failure.
        steamWorker.RunWorkerAsync();
        currentSteamState = SteamStates.OK;
      }
      catch (Exception e)
      {
        currentSteamState = SteamStates.UNKNOWN_ERROR;
        lastError = e.Message;
        initialised = false;
      }
    }

    return initialised;
  }

  /// <summary>Called within a background worker to listen to Steam API callbacks.</summary>
  /// <param name="sender"></param>
  /// <param name="e"></param>
  private static void steamWorker_DoWork(object sender, DoWorkEventArgs e)
  {
    // The loop ends when initialised becomes false or when cancellation has been requested.
    while (initialised)
    {
      if (steamWorker.CancellationPending)
      {
        break;
      }
      SteamAPI.RunCallbacks();

      int numItemsToProcess = 0;
      // The count only decides whether a batch is due. Items added before the locked section below
      // are still handled, because that loop reads the live count.
      lock (queuedAchievements)
      {
        numItemsToProcess = queuedAchievements.Count;
      }

      // A reset takes priority, so queued items wait for a later pass.
      if (doReset)
      {
        doReset = false;
        SteamUserStats.ResetAllStats(true);
        SteamUserStats.StoreStats();
      }
      else if (numItemsToProcess > 0)
      {
        statsReceivedOK = false;
        // If the request fails or the callback reports an error, statsReceivedOK stays false and
        // the queue is left intact, to be retried after a short sleep.
        if (SteamUserStats.RequestCurrentStats())
        {
          WaitForCallback();
        }
        if (!statsReceivedOK)
        {
          Thread.Sleep(10);
          continue;
        }

        // The locks are taken in the same order as in DoAchievementAction, so index i names the
        // same request in all three lists.
        lock (queuedAchievements)
        lock (queuedAchievementActions)
        lock (queuedAchievementData)
        {
          for (int i = 0; i < queuedAchievements.Count; i++)
          {
            string achievement = queuedAchievements[i];
            AchievementActions action = queuedAchievementActions[i];
            string data = queuedAchievementData[i];
            switch (action)
            {
              case AchievementActions.Clear:
                SteamUserStats.ClearAchievement(achievement);
                // Clear also zeroes the companion stat, named with the achievement name followed
                // by "_STAT".
                SteamUserStats.SetStat(string.Format("{0}_STAT", achievement), 0);
                break;
              case AchievementActions.Complete:
                bool complete = false;
                SteamUserStats.GetAchievement(achievement, out complete);
                if (!complete)
                {
                  SteamUserStats.SetAchievement(achievement);
                }
                break;
              case AchievementActions.Increase:
                bool currentlyComplete = false;
                SteamUserStats.GetAchievement(achievement, out currentlyComplete);
                if (!currentlyComplete)
                {
                  string statName = string.Format("{0}_STAT", achievement);
                  int currentStat = 0;
                  SteamUserStats.GetStat(statName, out currentStat);
                  currentStat += 1;
                  SteamUserStats.SetStat(statName, currentStat);

                  // For Increase, data holds the threshold as a decimal integer. Null or empty
                  // data only bumps the stat.
                  if (!string.IsNullOrEmpty(data))
                  {
                    int threshold = Convert.ToInt32(data);
                    if (currentStat >= threshold)
                    {
                      SteamUserStats.SetAchievement(achievement);
                    }
                    else if (currentStat == (int)(threshold * 0.25f)
                      || currentStat == (int)(threshold * 0.5f)
                      || currentStat == (int)(threshold * 0.75f))
                    {
                      // Progress is shown only when the stat lands exactly on a truncated quarter.
                      // For example, a threshold of 10 gives notifications at 2, 5 and 7.
                      SteamUserStats.IndicateAchievementProgress(
                        achievement, (uint)currentStat, (uint)threshold);
                    }
                  }
                }
                break;
              case AchievementActions.IncreaseBy:
                bool currentlyCompleteIncreaseBy = false;
                SteamUserStats.GetAchievement(achievement, out currentlyCompleteIncreaseBy);
                if (!currentlyCompleteIncreaseBy && !string.IsNullOrEmpty(data))
                {
                  // For IncreaseBy, data is "amount,threshold", for example "3,20". A missing
                  // threshold defaults to int.MaxValue - 1. An unparsable part becomes 0 through
                  // TryParse.
                  string[] values = data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                  int valueToAdd = 1;
                  int threshold = int.MaxValue - 1;
                  if (values.Length >= 1)
                  {
                    int.TryParse(values[0], out valueToAdd);
                  }
                  if (values.Length >= 2)
                  {
                    int.TryParse(values[1], out threshold);
                  }

                  string statName = string.Format("{0}_STAT", achievement);
                  int currentStat = 0;
                  SteamUserStats.GetStat(statName, out currentStat);
                  currentStat += valueToAdd;
                  SteamUserStats.SetStat(statName, currentStat);

                  // A threshold of zero or less still updates the stat but skips achievement and
                  // progress handling.
                  if (threshold > 0)
                  {
                    // The clamp affects only the local comparison, not the stored stat. With a
                    // threshold of 20, a stat at 18 plus 3 stores 21, is compared as 20, and
                    // unlocks the achievement. A jump that skips a quarter value shows no
                    // progress.
                    currentStat = Math.Min(currentStat, threshold);
                    
                    if (currentStat >= threshold)
                    {
                      SteamUserStats.SetAchievement(achievement);
                    }
                    else if (currentStat == (int)(threshold * 0.25f)
                      || currentStat == (int)(threshold * 0.5f)
                      || currentStat == (int)(threshold * 0.75f))
                    {
                      SteamUserStats.IndicateAchievementProgress(
                        achievement, (uint)currentStat, (uint)threshold);
                    }
                  }
                }
                break;
            }
          }

          // The whole batch is cleared at once, while the locks are still held.
          queuedAchievementData.Clear();
          queuedAchievementActions.Clear();
          queuedAchievements.Clear();
        }

        // Stats are stored once per processed batch rather than per item.
        SteamUserStats.StoreStats();
      }

      // Sleep for a moment to reduce constant broken pipe calls.
      Thread.Sleep(10);
    }
  }

  /// <summary>Wait until the Steam API triggers a callback before continuing execution.</summary>
  private static void WaitForCallback()
  {
    if (!initialised)
    {
      return;
    }
    // This blocks until a UserStatsReceived for this game arrives, Steam is shut down, or the
    // worker is cancelled; statsReceivedOK records whether the result was successful.
    callbackReceived = false;
    // Blocks the worker thread while pumping callbacks until one for this game arrives, Steam is
    // no longer initialised, or the worker is cancelled.
    while (!callbackReceived && initialised && !steamWorker.CancellationPending)
    {
      SteamAPI.RunCallbacks();
      Thread.Sleep(10);
    }
  }

  /// <summary>Called via a SteamAPI event handler when user stats are received from the Steam servers.</summary>
  /// <param name="pCallback">The callback data.</param>
  private static void OnUserStatsReceived(UserStatsReceived_t pCallback)
  {
    // Any result for this game's ID ends WaitForCallback; only a successful one marks stats as ready.
    if ((ulong)gameID == pCallback.m_nGameID)
    {
      statsReceivedOK = EResult.k_EResultOK == pCallback.m_eResult;
      callbackReceived = true;
    }
  }

  /// <summary>Clear all Steam achievements.</summary>
  public static void ClearAchievements()
  {
    if (!initialised)
    {
      return;
    }
    // The worker consumes this flag on its next pass and resets and stores all stats.
    doReset = true;
  }

  /// <summary>Clean up the Steam interface.</summary>
  public static void CleanUp()
  {
    if (!initialised)
    {
      return;
    }
    // CancelAsync is only a request; the worker exits the next time it checks CancellationPending,
    // at the loop top or inside WaitForCallback.
    steamWorker.CancelAsync();
    steamWorker.Dispose();
    SteamAPI.Shutdown();
  }

  /// <summary>
  /// Queues a request for the worker thread; data is unused by Clear and Complete.
  /// </summary>
  public static void DoAchievementAction(string achievementName, AchievementActions action, string data = null)
  {
    if (!initialised)
    {
      return;
    }
    lock (queuedAchievements)
    lock (queuedAchievementActions)
    lock (queuedAchievementData)
    {
      // The three entries are appended together under all locks so the parallel lists stay the
      // same length.
      queuedAchievements.Add(achievementName);
      queuedAchievementActions.Add(action);
      queuedAchievementData.Add(data);
    }
  }

  private static uint appID = 0;
  private static CGameID gameID;
  private static Callback<UserStatsReceived_t> userStatsReceived;

  private static bool initialised = false;
  private static bool shuttingDown = false;
  private static bool doReset = false;

  private static BackgroundWorker steamWorker;
  private static List<string> queuedAchievements;
  private static List<AchievementActions> queuedAchievementActions;
  private static List<string> queuedAchievementData; 

  private static SteamStates currentSteamState = SteamStates.NOT_RUNNING;
  private static string lastError;

  private static bool callbackReceived = false;
  private static bool statsReceivedOK = false;
}
