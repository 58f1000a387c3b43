using System.Linq;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Xunit;
using Orders = ZafehouseDiaries.Unity.Entities.SurvivorManagerGameEntity.Orders;

public class MissionAndRumourTests
{
    [Fact]
    public void SurvivorsDroppedOnAnotherBuildingInvestigateItAndADropOnTheirOwnIsRefused()
    {
        using (var town = new TestTown())
        {
            var survivors = town.Player.Survivors.ToList();
            var (first, second) = (survivors[0], survivors[1]);
            // What a token dropped on the empty church asks for; the second joins the first's mission.
            Assert.True(Orders.CreateMissionAtLocationAndAssignAgent(town.House, town.Church, first, false));
            Assert.True(Orders.CreateMissionAtLocationAndAssignAgent(town.House, town.Church, second, false));
            var mission = Assert.IsType<Investigate>(town.House.MissionController.MissionsHere.Single());
            Assert.Equal(new[] { first, second }, mission.Assigned.ToArray());
            Assert.False(Orders.CreateMissionAtLocationAndAssignAgent(town.House, town.House, first, false));

            // A turn on the street between, a turn to investigate the church and come home.
            town.Player.Commands.EndTurn();
            Assert.Equal(Mission.Statuses.EN_ROUTE, mission.Status);
            Assert.All(mission.Assigned, s => Assert.Equal(Location.Categories.ROAD, s.Place.CurrentLocation.Category));
            town.Player.Commands.EndTurn();
            Assert.Equal(Location.VisitStates.INVESTIGATED, town.Church.VisitState);
            Assert.Contains(town.Player.Diary.Entries, e => e is InvestigateEntry);
            Assert.Equal(town.House, first.Place.CurrentLocation);
        }
    }
}
