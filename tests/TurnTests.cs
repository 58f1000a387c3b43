using System.Linq;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using Xunit;
using ZafehouseDiaries.Unity.Entities;

// Turns ended on the watch in a generated town, with orders given as the orders grid gives them.
public class TurnTests : IWorldListener
{
    // A state in which the game is played, as the map's is.
    public class PlayState : GameState, INodelessGameState { }

    private static void RunWatch()
    {
        for (var i = 0; i < 300 && WatchGameEntity.TimeAccelerationState != WatchGameEntity.TimeAccelerationStates.NotAccelerating; i++)
            EngineHost.Step();
    }

    [Fact]
    public void OrdersAtTheBaseRunTurnAfterTurnOnceTimeRunsAndANoticeDoesNotStopThem()
    {
        using (var town = new TestTown(generate: true))
        {
            new GameObject("States").AddComponent<GameStateManager>();
            var watch = new GameObject("Watch").AddComponent<WatchGameEntity>();
            var searcher = town.Player.Survivors.ElementAt(0);
            var builder = town.Player.Survivors.ElementAt(1);
            // A skilled builder adds to the barricade with every roll (a terrible one adds nothing).
            OrderTests.Skilled(builder);
            var search = town.House.Orders.AllOrders.Single(o => o.Template.Flag == OrderTemplate.Flags.SEARCH);
            Assert.True(SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.SEARCH, town.House, searcher));
            Assert.True(SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.BARRICADE, town.House, builder));
            // A house has no broken power to fix: that order is refused, and the searcher keeps searching.
            Assert.False(SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.FIX_POWER, town.House, searcher));
            Assert.Equal(new[] { searcher }, search.Assigned);
            var strength = town.House.EntranceInfo.OuterEntrances.Sum(e => e.Strength);
            // No attack in these hours takes the builder from the barricade.
            town.Player.Difficulty.Settings[Assets.Scripts.WorldData.Player.DiffOptions.DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY].State = Assets.Scripts.WorldData.Player.DiffOptions.DiffOption.States.OFF;

            // As after a new game: time stands still until a playable state is on top, so the
            // watch can't follow the model's hour and no second turn can end.
            var start = TimeManager.GameWorldTime;
            TimeManager.PauseTime();
            Assert.True(watch.EndTurn());
            RunWatch();
            Assert.Equal(start.AddHours(1), TimeManager.GameWorldTime);
            Assert.Equal(start, WatchGameEntity.CurrentTime);
            Assert.False(watch.EndTurn());
            GameStateManager.SetGameState<PlayState>();
            RunWatch();
            Assert.Equal(WatchGameEntity.TimeAccelerationStates.NotAccelerating, WatchGameEntity.TimeAccelerationState);

            // The second turn holds at its events phase for a notice, and the watch stops there;
            // once shown, the notice lets the turn end at the hour, and the third turn follows.
            InteractiveEvent shown = null;
            town.Sector.Events.Listeners.Subscribe(this, e => shown = e);
            town.Sector.Events.QueuedDebugDilemma = TestTown.Data.DataTemplates.EventTemplateManager.GetAllEventTemplates().OfType<NotifyEventTemplate>().First();
            Assert.True(watch.EndTurn());
            RunWatch();
            Assert.InRange(TimeManager.GameWorldTime, start.AddHours(1).AddMinutes(1), start.AddHours(2).AddMinutes(-1));
            Assert.Equal(TimeManager.GameWorldTime, WatchGameEntity.CurrentTime);
            Assert.False(watch.EndTurn());
            shown.Execute();
            Assert.Equal(start.AddHours(2), TimeManager.GameWorldTime);
            Assert.True(watch.EndTurn());
            RunWatch();
            Assert.Equal(start.AddHours(3), WatchGameEntity.CurrentTime);

            // Each hour the barricade went up and was written up; the search emptied the house
            // (the order is no longer offered) and its finds were written up; the notice has its entry.
            var entries = town.Player.Diary.Entries;
            Assert.Equal(3, entries.OfType<BarricadeEntry>().Count(e => e.Text.Contains(builder.Identity.FirstName)));
            Assert.True(town.House.EntranceInfo.OuterEntrances.Sum(e => e.Strength) > strength);
            Assert.Contains(entries.OfType<SearchEntry>(), e => e.Text.Contains(searcher.Identity.FirstName + " searched"));
            Assert.False(search.IsAvailable());
            Assert.Contains(entries.OfType<PostEventEntry>(), e => e.AssociatedEvent == shown);
        }
    }

    [Fact]
    public void FromTheStartTwoOrdersAreGivenAndThreeTurnsEndOneAfterAnother()
    {
        // An attack in the first hours can leave nobody to give orders to (the dice of the
        // defence); such a game is played again.
        using var start = new StartProcess();
        var output = start.Run("--frames 4000 --new-game --job Turns", o => o.Contains("LoseEntry"));

        Assert.Contains("orders: SEARCH True, BARRICADE True, FIX_POWER False", output);
        // Each turn the watch's clock follows the model to the next hour.
        var turns = System.Text.RegularExpressions.Regex.Matches(output, @"Turn (\d) ended: model (\d\d):00, watch (\d\d):00; alive .*; diary: (.*)");
        Assert.Equal(3, turns.Count);
        for (var i = 1; i < 3; i++)
        {
            Assert.Equal(turns[i].Groups[2].Value, turns[i].Groups[3].Value);
            Assert.Equal(int.Parse(turns[i - 1].Groups[2].Value) + 1, int.Parse(turns[i].Groups[2].Value));
        }
        // A search roll that finds nothing writes nothing, and a barricade roll that adds nothing
        // neither, so their entries come within the three turns.
        Assert.Contains("SearchEntry", turns[2].Groups[4].Value);
        Assert.Contains("BarricadeEntry", turns[2].Groups[4].Value);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached", System.StringComparison.Ordinal)));
    }
}
