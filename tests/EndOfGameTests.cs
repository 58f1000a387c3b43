/*
 * Each test builds a test town with a game-over manager in its scene, puts the survivors into a
 * winning or losing situation, ends the hour and reads the manager's static state. xUnit calls
 * Dispose after each test, and clearing the static end-game data there keeps one test's result out
 * of the next. The deadline tests generate the town and take the rescue time and location from the
 * scenario's deadline template.
 */
using System;
using System.Linq;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Scenarios;
using UnityEngine;
using Xunit;
using ZafehouseDiaries.Unity.Entities;

// The scenario's ending is decided in the hour's last phase and handed to the game-over manager,
// which starts the epilogue once the watch has caught up.
public class EndOfGameTests : IDisposable
{
    /// <summary>
    /// Scene setup handed to TestTown: one object carrying the GameOverManager.
    /// </summary>
    private static void GameOverScene()
    {
        new GameObject("GameOverManager").AddComponent<GameOverManager>();
    }

    // From the hour's trap phase to its last, where the game may end.
    private static void EndHour()
    {
        // Truncates the clock to its hour and sets minute 45 before running phases up to
        // TRY_END_GAME; for example, 14:20 becomes 14:45.
        TimeManager.GameWorldTime = TimeManager.GameWorldTime.Date.AddHours(TimeManager.GameWorldTime.Hour).AddMinutes(45);
        TestTown.Data.PhaseManager.ProcessToPhase(Phase.Phases.TRY_END_GAME);
    }

    public void Dispose()
    {
        GameOverManager.EndGameData = null;
    }

    [Fact]
    public void TheGameIsLostInTheHourTheLastSurvivorDies()
    {
        using (var town = new TestTown(GameOverScene))
        {
            var survivors = town.Player.Survivors.ToList();
            // Every survivor but the first dies, and with one still alive the hour ends with no
            // game over.
            survivors.Skip(1).ToList().ForEach(s => s.Status.Kill(Obituary.Flags.DEBUG));
            EndHour();
            Assert.Equal(GameOverManager.GameOverStates.None, GameOverManager.GameOverState);

            survivors[0].Status.Kill(Obituary.Flags.DEBUG);
            EndHour();
            // The state stops at PreEpilogue here. The LOSE ending is stored both in the manager's
            // data and on the scenario's epilogue, and the epilogue's text becomes the last diary
            // entry.
            Assert.Equal(GameOverManager.GameOverStates.PreEpilogue, GameOverManager.GameOverState);
            Assert.Equal(EndingEventTemplate.EndingTypes.LOSE, GameOverManager.EndGameData.EndingType);
            Assert.Equal(EndingEventTemplate.EndingTypes.LOSE, town.Sector.Scenario.Epilogue.Ending);
            var last = Assert.IsType<LoseEntry>(town.Player.Diary.Entries.Last());
            Assert.Equal(town.Sector.Scenario.Epilogue.Text.ToString(), last.Text);
        }
    }

    [Fact]
    public void TheDeadlineIsWonByEveryoneAtTheRescueWhenTheChopperComes()
    {
        // The deadline's clue notes lie in free buildings, as a town made for a new game has.
        using (var town = new TestTown(GameOverScene, ScenarioTemplate.Labels.DEADLINE, generate: true))
        {
            var deadline = town.Sector.Scenario.GetTemplate<DeadlineTemplate>();
            // At the rescue time, with nobody at the rescue location, the hour ends with no
            // result.
            TimeManager.GameWorldTime = deadline.RescueTime;
            EndHour();
            Assert.Equal(GameOverManager.GameOverStates.None, GameOverManager.GameOverState);

            // Once every survivor stands at the rescue location, the next end of the hour gives a
            // win.
            foreach (var survivor in town.Player.Survivors) survivor.Place.MoveTo(deadline.RescueLocation);
            EndHour();
            Assert.Equal(EndingEventTemplate.EndingTypes.WIN, GameOverManager.EndGameData.EndingType);
            Assert.Equal(EndingEventTemplate.EndingTypes.WIN, town.Sector.Scenario.Epilogue.Ending);
        }
    }

    [Fact]
    public void ADeadlineGroupDeadWhenTheChopperComesLoses()
    {
        using (var town = new TestTown(GameOverScene, ScenarioTemplate.Labels.DEADLINE, generate: true))
        {
            var deadline = town.Sector.Scenario.GetTemplate<DeadlineTemplate>();
            TimeManager.GameWorldTime = deadline.RescueTime;
            foreach (var survivor in town.Player.Survivors.ToList())
            {
                survivor.Place.MoveTo(deadline.RescueLocation);
                // Survivors who are at the rescue location but dead still make the game a loss.
                survivor.Status.Kill(Obituary.Flags.DEBUG);
            }
            EndHour();
            Assert.Equal(EndingEventTemplate.EndingTypes.LOSE, GameOverManager.EndGameData.EndingType);
        }
    }

    [Fact]
    public void TheDeadlineIsLostAnHourAfterTheChopperCameWhoeverLives()
    {
        using (var town = new TestTown(GameOverScene, ScenarioTemplate.Labels.DEADLINE, generate: true))
        {
            // One hour past the rescue time the game is lost, even though survivors are still
            // alive, as the last assertion confirms.
            TimeManager.GameWorldTime = town.Sector.Scenario.GetTemplate<DeadlineTemplate>().RescueTime.AddHours(1);
            EndHour();
            Assert.Equal(EndingEventTemplate.EndingTypes.LOSE, GameOverManager.EndGameData.EndingType);
            Assert.NotEmpty(town.Player.Survivors);
        }
    }
}
