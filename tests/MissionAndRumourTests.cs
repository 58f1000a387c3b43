/*
 * Two TestTown tests work directly on the data model. One drops survivor tokens on buildings
 * through the survivor manager's Orders and ends turns to follow the Investigate mission that
 * results. The other builds a CrimeRumour about one survivor, fills its options as the rumour
 * selector does, and checks how the listeners' relationships move.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Assets.Scripts.WorldData.Templates.Agents.Rumours;
using Xunit;
using ZafehouseDiaries.Unity.UserInterface;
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
            // Both drops name the house as origin and the church as target; the second drop joins
            // the mission made by the first, so one mission holds both survivors.
            Assert.True(Orders.CreateMissionAtLocationAndAssignAgent(town.House, town.Church, second, false));
            var mission = Assert.IsType<Investigate>(town.House.MissionController.MissionsHere.Single());
            Assert.Equal(new[] { first, second }, mission.Assigned.ToArray());
            Assert.False(Orders.CreateMissionAtLocationAndAssignAgent(town.House, town.House, first, false));

            // A turn on the street between, a turn to investigate the church and come home.
            town.Player.Commands.EndTurn();
            // After one end of turn the mission is EN_ROUTE and each assigned survivor stands on a
            // road. After the second, the church is investigated, an InvestigateEntry is written
            // and the first survivor is back home.
            Assert.Equal(Mission.Statuses.EN_ROUTE, mission.Status);
            Assert.All(mission.Assigned, s => Assert.Equal(Location.Categories.ROAD, s.Place.CurrentLocation.Category));
            town.Player.Commands.EndTurn();
            Assert.Equal(Location.VisitStates.INVESTIGATED, town.Church.VisitState);
            Assert.Contains(town.Player.Diary.Entries, e => e is InvestigateEntry);
            Assert.Equal(town.House, first.Place.CurrentLocation);
        }
    }

    [Fact]
    public void ARumourAboutOneSurvivorMovesTheListenersAsItsOptionsSay()
    {
        using (var town = new TestTown())
        {
            var social = town.Player.Social;
            var agents = TestTown.Data.DataTemplates.AgentTemplateManager;
            var wealth = agents.GetDemographic<WealthDemographic>();
            var survivors = town.Player.Survivors.ToList();
            var (subject, fan, snob) = (survivors[0], survivors[1], survivors[2]);
            foreach (var s in survivors)
            {
                // Only the fan is POOR and the rest are UPPER_CLASS. Only the snob holds the
                // prejudice against the Poor, and every pair starts at relationship 5.
                s.Personal.Wealth = wealth.First(w => w.Flag == (s == fan ? WealthDemographic.Flags.POOR : WealthDemographic.Flags.UPPER_CLASS));
                s.Personal.Prejudice = s == snob ? agents.GetPrejudices().First(p => p.TargetDemographic.Name == "Poor") : null;
                foreach (var other in survivors.Where(o => o != s)) social.SetRelationship(s, other, 5);
            }

            Assert.True(social.CanApplyRumour());
            var rumour = social.GetNewRumour(social.GetAvailableRumours().Single(k => k == typeof(CrimeRumour)), subject);
            // As the selector's editor does: each link of the text offers its option's settings.
            var links = new Dictionary<int, RumourSelector.LinkData>();
            RumourSelector.ParseDynamicRumour(rumour.GetDynamicString(), links);
            rumour.SetOptionByEmbeddedSymbols(links[0].Key, links[0].Options.Last());
            rumour.SetOptionByEmbeddedSymbols(links[1].Key, links[1].Options.First());
            var text = RumourSelector.ParseDynamicRumour(rumour.GetDynamicString());
            Assert.Equal(subject.Identity.FirstName + " once robbed a bank to help poor people.", text);
            rumour.Execute(text);

            // Robbing a bank weighs 2.5, rounded up: the poor listener warms by 3, the snob cools by 3.
            Assert.Equal(8, social.GetRelationship(fan, subject));
            Assert.Equal(2, social.GetRelationship(snob, subject));
            // Survivors after the first three stay at 5, and the subject's own view of the fan is
            // unchanged, so only the listeners' views of the subject move.
            Assert.All(survivors.Skip(3), s => Assert.Equal(5, social.GetRelationship(s, subject)));
            Assert.Equal(5, social.GetRelationship(subject, fan));
            Assert.Contains(typeof(CrimeRumour), subject.Personal.RumourHistory.Keys);
            Assert.Contains(town.Player.Diary.Entries, e => e is RumourStartEntry && e.Text.StartsWith(text));
            // Once this rumour has been executed, the player can apply no further rumour.
            Assert.False(social.CanApplyRumour());
        }
    }
}
