using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Xunit;

// Roadkill's vehicle and Deadline's chopper in the hour's events phase, in towns made as a new game
// makes them.
public class VehicleAndChopperTests
{
    // From the hour's orders phase to its events (a choice that waits there is let go).
    private static void Events(DateTime hour)
    {
        TimeManager.GameWorldTime = hour.Date.AddHours(hour.Hour).AddMinutes(7);
        DataManager.Instance.PhaseManager.ProcessToPhase(Phase.Phases.EVENTS);
        DataManager.Instance.PhaseManager.IsPaused = false;
    }

    private static List<PostEventEntry> Entries<T>(TestTown town)
    {
        return town.Player.Diary.Entries.OfType<PostEventEntry>().Where(e => e.AssociatedEvent is T).ToList();
    }

    [Fact]
    public void TheVehicleIsRepairedByThoseThereWithoutAnOrderUsingAPartEachFifthAndTheChopperCallsAtItsHours()
    {
        using (var town = new TestTown(scenario: ScenarioTemplate.Labels.ROADKILL, generate: true))
        {
            var roadkill = town.Sector.Scenario.GetTemplate<RoadkillTemplate>();
            var vehicle = roadkill.VehicleLocation;
            var parts = new[] { GlobalData.CoreFlags.ENGINE_PART_1, GlobalData.CoreFlags.ENGINE_PART_2, GlobalData.CoreFlags.ENGINE_PART_3, GlobalData.CoreFlags.ENGINE_PART_4, GlobalData.CoreFlags.ENGINE_PART_5 }
                .Select(f => town.Domain.GlobalFlags.GetFlag<ArtifactWorldData>(f).Association).ToList();
            // Five engine parts lie hidden in the empty buildings other than the vehicle's.
            Assert.Equal(5, parts.Distinct().Count());
            Assert.All(parts, p => Assert.True(p.HasProperty(ComponentTemplate.Flags.ENGINE_PART) && p.Concealment.Flag == ConcealmentState.Flags.HIDDEN
                && p.CurrentPartition.Hierarchy.Parent != vehicle && !((Location)p.CurrentPartition.Hierarchy.Parent).Agents.AgentsHere.Any()));

            var repair = TestTown.Data.DataTemplates.EventTemplateManager.GetEventTemplate(BaseEventTemplate.Labels.REPAIR_VEHICLE);
            var survivors = town.Player.Survivors.ToList();
            foreach (var survivor in survivors) survivor.Place.MoveTo(vehicle);
            Assert.False(repair.CanEventRun(town.Sector, out _));
            // The parts brought there, found, with everyone resting: no one to repair it.
            foreach (var part in parts) ArtifactData.MoveArtifact(part, part.CurrentPartition, vehicle.GetRandomIndoorRoom(), false, ConcealmentState.Flags.VISIBLE);
            var rest = vehicle.Orders.AllOrders.First(o => o.Template.Flag == OrderTemplate.Flags.REST);
            rest.AssignAgents(survivors);
            Assert.False(repair.CanEventRun(town.Sector, out _));

            // The one without an order repairs it hour by hour, 5 % a good roll, using up a part as
            // each fifth of the work is done, the fifth part at the end.
            rest.RemoveAgent(survivors[0]);
            Assert.True(repair.CanEventRun(town.Sector, out var repairers));
            Assert.Equal(new[] { survivors[0] }, repairers);
            var hour = TimeManager.GameWorldTime;
            for (var i = 0; i < 200 && roadkill.RepairProgress < 1; i++)
            {
                Events(hour = hour.AddHours(1));
                Assert.Equal((int)Math.Round(roadkill.RepairProgress * 100) / 20, parts.Count(p => p.IsDestroyed));
            }
            Assert.Equal(1f, roadkill.RepairProgress);
            Assert.Equal(5, Entries<RepairVehicle>(town).Count(e => e.Text.Contains(survivors[0].Identity.FirstName + " replaced the vehicle's spark plug")));
            Assert.All(Entries<RepairVehicle>(town), e => Assert.Equal(vehicle, e.Location));
            Assert.False(repair.CanEventRun(town.Sector, out _));
        }

        // The chopper is heard 48 and 24 hours before the rescue, in those hours only.
        using (var town = new TestTown(scenario: ScenarioTemplate.Labels.DEADLINE, generate: true))
        {
            var rescue = town.Sector.Scenario.GetTemplate<DeadlineTemplate>().RescueTime;
            for (var hour = rescue.AddHours(-50); hour < rescue.AddHours(-22); hour = hour.AddHours(1))
                Events(hour);
            var calls = Entries<ChopperApproaching>(town);
            Assert.Equal(new[] { 48, 24 }, calls.Select(e => (int)(rescue - e.Timestamp).TotalHours));
            Assert.Contains("heard a chopper in the distance", calls[0].Text);
            Assert.Contains("thinks the chopper is getting closer", calls[1].Text);
            Assert.Equal(new[] { CinematicData.CustomEffectTypes.HELICOPTER_FAR, CinematicData.CustomEffectTypes.HELICOPTER_CLOSE }, calls.Select(e => e.Cinematic.CustomEffects.Single()));
        }
    }
}
