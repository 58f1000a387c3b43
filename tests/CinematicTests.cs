/*
 * Checks that a defence entry in the player's diary is played by the scene's defence cinematic
 * once the watch reaches the entry's timestamp, and that play then returns to the map state. The
 * test town's setup builds the scene the director uses: a game-state manager, a disabled
 * user-interface manager, a camera with a world camera, and an inactive defence cinematic parented
 * under a cinematic director. The watch is moved by invoking its static progress event directly.
 * The engine is stepped by hand so the two-frame cinematic can finish.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using Xunit;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Cinematics;
using ZafehouseDiaries.Unity.Directors;

public class CinematicTests
{
    /// <summary>
    /// An empty map state that the test activates, so it can check that play goes back to it after
    /// the cinematic.
    /// </summary>
    public class MapState : GameState, INodelessGameState { }

    // The scene's defence cinematic, noting what it is given to play; it plays for two frames.
    public class DefenceCinematic : CinematicBase
    {
        /// <summary>
        /// Each source the cinematic was run with, in order; the test expects exactly one after the
        /// replay and still one once the watch has moved past.
        /// </summary>
        public readonly List<CinematicDirector.ICinematicSource> Played = new List<CinematicDirector.ICinematicSource>();

        /// <summary>
        /// Records the source before the first yield, so the list is filled as soon as the
        /// coroutine starts; the two null yields keep it running across two engine steps.
        /// </summary>
        public override IEnumerator RunCinematic()
        {
            Played.Add(CinematicSource);
            yield return null;
            yield return null;
        }
    }

    /// <summary>
    /// Raises the watch's acceleration progress event as if the watch had reached the given time;
    /// the two false flags are passed as they stand.
    /// </summary>
    private static void WatchReaches(System.DateTime time)
    {
        ZafehouseDiaries.Unity.Entities.WatchGameEntity.OnWatchTimeAccelerationProgressChanged.Invoke(
            new ZafehouseDiaries.Unity.Entities.WatchGameEntity.WatchAccelerationData(time, false, false));
    }

    [Fact]
    public void ADefenceInTheDiaryIsReplayedOnceTheWatchReachesItsTimeThenPlayGoesBack()
    {
        DefenceCinematic defence = null;
        using (var town = new TestTown(() =>
        {
            new GameObject("Game states").AddComponent<GameStateManager>();
            // Its key queue only: no pointer here.
            new GameObject("User interface").AddComponent<Dalrolin.Unity.UserInterface.UserInterfaceManager>().enabled = false;
            new GameObject("Desk camera").AddComponent<Camera>().gameObject.AddComponent<WorldCamera>();
            var cinematic = new GameObject("Defend cinematic");
            // Starts inactive; the test checks that the director activates it for the replay and
            // deactivates it afterwards.
            cinematic.SetActive(false);
            cinematic.transform.SetParent(new GameObject("Cinematics").AddComponent<CinematicDirector>().transform);
            defence = cinematic.AddComponent<DefenceCinematic>();
            // cinematicType is non-public, so reflection sets it to Defend on the new component.
            typeof(CinematicBase).GetField("cinematicType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(defence, CinematicBase.CinematicTypes.Defend);
        }))
        {
            GameStateManager.SetGameState<MapState>();
            // The entry is 21 minutes after the current world time, so the watch can be moved up
            // to it in steps.
            var entry = new ZombieDefenseEntry(new ZombieDefenseResult(town.House), town.House, "Zombies came.", TimeManager.GameWorldTime.AddMinutes(21));
            town.Player.Diary.RegisterEntry(entry);

            // One minute short of the entry's timestamp, nothing has been played yet.
            WatchReaches(entry.Timestamp.AddMinutes(-1));
            Assert.Empty(defence.Played);
            WatchReaches(entry.Timestamp);
            Assert.True(GameStateManager.IsGameStateActive<CinematicGameState>());
            Assert.True(defence.gameObject.activeSelf);
            Assert.Same(entry, Assert.IsType<CinematicDirector.EntryCinematic>(Assert.Single(defence.Played)).Entry);

            // Two steps let the coroutine's two yields run out, after which the map state is
            // active again and the cinematic is hidden.
            EngineHost.Step();
            EngineHost.Step();
            Assert.True(GameStateManager.IsGameStateActive<MapState>());
            Assert.False(defence.gameObject.activeSelf);
            // Moving the watch past the entry does not play it a second time.
            WatchReaches(entry.Timestamp.AddMinutes(1));
            Assert.Single(defence.Played);
        }
    }
}
