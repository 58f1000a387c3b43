using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.TownPlanner;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Data;
using Xunit;
using Core = ZafehouseDiaries.Data.Module.Core;

// What a scenario changes of its game, from the content's scenario override tables.
public class ScenarioOverrideTests
{
    [Fact]
    public void TheScenariosRowsSetItsAttackRateTheEventsItIncludesAndThePlacesOfItsTown()
    {
        using (var town = new TestTown(generate: true))
        {
            var scenario = town.Sector.Scenario.GetTemplate();
            var flag = DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY;
            // The attack rate is the chance of an attack in an hour: easier halves the scenario's
            // base from its row, harder doubles it, and every scenario's base leaves quiet hours.
            var row = DataManager.Rows(Core.GameCoreModule.Databases.Values.First(), "scenario_difficulty_overrides")
                .Single(r => r.GetInt32("scenario_id") == scenario.Id && r.GetString("flag") == flag.ToString());
            var expected = new[] { 0.5, 1, 2 }.Select(m => row.GetInt32("percent") / 100.0 * m).ToList();
            var states = new[] { DiffOption.States.EASIER, DiffOption.States.DEFAULT, DiffOption.States.HARDER };
            for (var i = 0; i < states.Length; i++)
            {
                town.Player.Difficulty.Settings[flag].State = states[i];
                Assert.Equal(expected[i], town.Player.GetDifficulty(flag), 4);
            }
            Assert.All(TestTown.Data.AvailableScenarios, s => Assert.InRange(s.ScenDifficulties[flag], 0.01f, 0.49f));

            // The chopper and the vehicle belong to other scenarios: their rows leave them out of
            // this game's events, while the events with no row are in.
            var events = TestTown.Data.DataTemplates.EventTemplateManager;
            foreach (var label in new[] { BaseEventTemplate.Labels.CHOPPER_APPROACHING, BaseEventTemplate.Labels.REPAIR_VEHICLE })
            {
                Assert.Equal(0f, scenario.EventOverrides[events.GetEventTemplate(label)].InclusionChance);
                Assert.DoesNotContain(events.GetEventTemplate(label), town.Sector.Events.AvailableTemplates);
            }
            Assert.Contains(events.GetEventTemplate(BaseEventTemplate.Labels.DAY_NIGHT_CHANGER), town.Sector.Events.AvailableTemplates);

            // The shops' rule is the scenario's, not the town's: at least three, for the flare's
            // three pins; and a town planned with the rule's weight at nothing has none.
            var (shop, rule) = scenario.LocationOverrides.Single();
            Assert.True(rule.Min > shop.ParentRules[town.Sector.Template].Min);
            Assert.True(town.Sector.TownMap.Buildings.Count(b => b.Template == shop) >= rule.Min);
            var other = new Sector(TestTown.Data.DataTemplates.PlaceTemplates.GetSectorTemplates().First(), town.Domain);
            other.Scenario.AssignScenarioTemplate(scenario);
            rule.Weight = 0;
            new TownPlanner(other, TestTown.Data.DataTemplates).Generate();
            Assert.NotEmpty(other.TownMap.Buildings);
            Assert.DoesNotContain(other.TownMap.Buildings, b => b.Template == shop);
        }
    }
}
