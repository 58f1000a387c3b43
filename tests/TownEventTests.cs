/*
 * Town events are driven through the hour's events phase. Each test builds a TestTown, then either
 * forces a dilemma through the sector's debug queue or asks a template directly whether it can
 * run. It then ends the turn or steps the engine, and checks the phase manager's pause, the game
 * clock and the diary.
 */
using System.Linq;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using UnityEngine;
using Xunit;
using ZafehouseDiaries.Unity.Directors;

// Town events through the hour's events phase, with the debug queue the code has to pick one.
public class TownEventTests
{
    /// <summary>
    /// An empty listener, needed only as the subscriber's identity; the lambda passed with it
    /// records the shown event.
    /// </summary>
    private class Screen : IWorldListener { }

    /// <summary>
    /// Setting QueuedDebugDilemma makes the next events phase run this template's dilemma, so the
    /// test does not depend on a random draw.
    /// </summary>
    private static void Queue(TestTown town, BaseEventTemplate.Labels label)
    {
        town.Sector.Events.QueuedDebugDilemma = TestTown.Data.DataTemplates.EventTemplateManager.GetEventTemplate<InteractiveEventTemplate>(label);
    }

    [Fact]
    public void ADilemmaHoldsTheHourUntilItsChoiceWhichTheModelAndTheDiaryKeep()
    {
        using (var town = new TestTown())
        {
            InteractiveEvent shown = null;
            town.Sector.Events.Listeners.Subscribe(new Screen(), e => shown = e);
            Queue(town, BaseEventTemplate.Labels.HANGOVER);
            var hour = TimeManager.GameWorldTime;
            town.Player.Commands.EndTurn();

            var dilemma = Assert.IsType<Hangover>(shown);
            Assert.True(TestTown.Data.PhaseManager.IsPaused);
            // The hour stops 14 minutes in while the dilemma waits for its choice; from the
            // 06:00:01 start that is 06:14:01.
            Assert.Equal(hour.AddMinutes(14), TimeManager.GameWorldTime);

            // The first option, as the dilemma's screen passes a click on it.
            dilemma.Execute(1);
            // Choosing option 1 releases the pause, and the phases finish the hour, so the clock
            // reaches 07:00:01 with the hangover modifier and the diary entry in place.
            Assert.False(TestTown.Data.PhaseManager.IsPaused);
            Assert.Equal(hour.AddHours(1), TimeManager.GameWorldTime);
            Assert.All(dilemma.FocalAgents, a => Assert.True(a.Status.Modifiers.HasMod(Modifier.Flags.HANGOVER)));
            Assert.Contains(town.Player.Diary.Entries, e => e == dilemma.DiaryEntry);
            Assert.Contains("booze", dilemma.DiaryEntry.Text);
        }
    }

    [Fact]
    public void ANewcomerKnocksWhileTheHouseIsNotFull()
    {
        using (var town = new TestTown())
        {
            var arrival = TestTown.Data.DataTemplates.EventTemplateManager.GetEventTemplate<InteractiveEventTemplate>(BaseEventTemplate.Labels.NEW_ARRIVAL);
            TimeManager.GameWorldTime = TimeManager.GameWorldTime.AddDays(1);
            // Survivors are added one at a time, and the arrival must be allowed at every count
            // below five. With a starting group of two, three newcomers are added and checked at
            // counts two, three and four. At five the arrival must refuse.
            while (town.Player.Survivors.Count < 5)
            {
                Assert.True(arrival.CanEventRun(town.Sector, out _, 0f));
                var newcomer = town.Player.CreateHiddenSurvivor();
                town.Player.RegisterSurvivor(newcomer);
                newcomer.Place.MoveTo(town.House);
            }
            Assert.False(arrival.CanEventRun(town.Sector, out _, 0f));
        }
    }

    [Fact]
    public void ANoticeIsWrittenToTheDiaryAndTheHourGoesOn()
    {
        // The scene callback adds a CinematicDirector before the town is built. The notice pauses
        // the phase until one engine step lets it write its diary entry and finish the hour.
        using (var town = new TestTown(() => new GameObject("Cinematics").AddComponent<CinematicDirector>()))
        {
            Queue(town, BaseEventTemplate.Labels.LUCKY_DIP);
            var hour = TimeManager.GameWorldTime;
            town.Player.Commands.EndTurn();
            Assert.True(TestTown.Data.PhaseManager.IsPaused);

            EngineHost.Step();
            Assert.False(TestTown.Data.PhaseManager.IsPaused);
            Assert.Equal(hour.AddHours(1), TimeManager.GameWorldTime);
            var notice = town.Player.Diary.Entries.OfType<PostEventEntry>().Single();
            Assert.IsType<NotifyEvent>(notice.AssociatedEvent);
        }
    }

    [Fact]
    public void EveryChoiceThatCanRunSetsUpForTheSmallestGroupItsSurvivorCountAllows()
    {
        using (var town = new TestTown(generate: true))
        {
            // The events with a time window run; a choice between camps needs the survivors to
            // form them, which its survivor count must ask for (the camps are drawn at random, so
            // each is set up ten times). The church is a safe house the group knows, as the bus
            // needs another one.
            town.Sector.Zombies.NukeSleepers(town.Church);
            town.Church.VisitState = Location.VisitStates.BREACHED;
            town.Church.Knowledge.SetKnowledge(1f, TimeManager.GameWorldTime);
            foreach (var template in TestTown.Data.DataTemplates.EventTemplateManager.GetAllEventTemplates().OfType<ChoiceEventTemplate>().Where(t => t.TimeWindows.Any()))
            {
                // Candidate groups are the first n survivors for n from 1 to the group size. First
                // picks the smallest group meeting the template's snapshot conditions, and throws
                // if no group does.
                var group = Enumerable.Range(1, town.Player.Survivors.Count()).Select(n => town.Player.Survivors.Take(n).ToList())
                    .First(g => template.SurvivorSnapshot.ConditionsMet(town.Sector, g));
                for (var time = 0; time < 10; time++)
                {
                    // Record.Exception keeps a failure from ending the loop unexplained; the
                    // assertion message names the template and the group size.
                    var exception = Record.Exception(() => template.InitialiseEvent(template, null, group));
                    Assert.True(exception == null, template.Label + " with " + group.Count + ": " + exception);
                }
            }
        }
    }

    [Fact]
    public void ALocationEventTakesTheSurvivorsOfOneBuildingFromAGroupSplitOverTwo()
    {
        using (var town = new TestTown())
        {
            town.Player.Survivors.First().Place.MoveTo(town.Church);
            var template = TestTown.Data.DataTemplates.EventTemplateManager.GetEventTemplate(BaseEventTemplate.Labels.LOCATION_EVENT);
            // The buildings are tried in a random order.
            for (var time = 0; time < 10; time++)
                if (template.CanEventRun(town.Sector, out var focal, 0f))
                    Assert.Single(focal.Select(a => a.Place.CurrentLocation).Distinct());
        }
    }
}
