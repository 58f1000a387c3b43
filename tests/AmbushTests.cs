using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Xunit;
using static Assets.Scripts.WorldData.Orders.Ambush;

// Ambush: from its start time the patrol goes its road route a step an hour; ambushes beside its
// way that target each passing element in turn kill it and win, and one left alone finishes its
// route and loses.
public class AmbushTests
{
    [Fact]
    public void ThePatrolAmbushedElementByElementIsKilledAndWinsAndLeftAloneItFinishesItsRouteAndLoses()
    {
        foreach (var ambushing in new[] { true, false })
            using (var town = new TestTown(scenario: ScenarioTemplate.Labels.AMBUSH, generate: true))
            {
                var scenario = town.Sector.Scenario.GetTemplate<AmbushScenarioTemplate>();
                var (route, kinds, flags, map) = (scenario.MilitaryRoute, scenario.MilitaryComposition, town.Domain.GlobalFlags, town.Sector.TownMap);
                // The patrol's route is the road route with the most fields beside a building, where
                // an ambush reaches it (the scenario's own may pass fewer than three).
                var roads = map.RoadLocations.ToList();
                var best = roads.SelectMany(a => roads.Where(b => b != a).Select(b => map.GetRoadRoute(a, b))).OrderByDescending(r => r.Count(f => map.Buildings.Any(b => b.Borders.BorderLocations.ContainsValue(f)))).First();
                route.Clear();
                route.AddRange(best);
                var group = town.Player.Survivors.ToList();
                foreach (var survivor in group)
                {
                    OrderTests.Skilled(survivor);
                    survivor.Inventory.Assign(InventoryData.Slots.PRIMARY, ArtifactData.CreateAndAddNewArtifact(OrderTests.Item("Shotgun"), 1, town.House).Single());
                }
                // No attack or event (a dilemma holds the hours until answered) on the way.
                scenario.RegisterDifficultyOverride(DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY, 0f);
                town.Sector.Events.AvailableTemplates.Clear();
                flags.GetFlag(GlobalData.CoreFlags.TARGET_DATETIME).Timestamp = TimeManager.GameWorldTime;

                // The group goes to a building beside the patrol's field with shells, and ambushes it
                // (the field cleared of walkers, which the shots go at once the patrol is dead).
                Ambush ambush = null;
                bool Lay(Location field, AmbushTargets kind)
                {
                    ambush?.RemoveAll();
                    var building = map.Buildings.FirstOrDefault(b => b.Borders.BorderLocations.ContainsValue(field));
                    if (building == null) return false;
                    ArtifactData.CreateAndAddNewArtifact(OrderTests.Item("Shotgun shells"), 5, building, ConcealmentState.Flags.VISIBLE);
                    town.Sector.Zombies.SetWalkerCount(field, 0);
                    group.ForEach(s => s.Place.MoveTo(building));
                    ambush = building.Orders.AllOrders.OfType<Ambush>().Single();
                    ambush.AmbushDirection = building.Borders.BorderLocations.First(b => b.Value == field).Key;
                    ambush.AmbushTarget = kind;
                    ambush.AssignAgents(group);
                    return true;
                }

                var steps = new List<Location>();
                var wrong = !ambushing;
                do
                {
                    DataManager.Instance.PhaseManager.ProcessToPhase(Phase.Phases.TRY_END_GAME);
                    var patrol = scenario.Patrol;
                    if (patrol == null) break;
                    Assert.Contains(patrol, town.Sector.Roamers.ActiveRoamers);
                    steps.Add(patrol.CurrentLocation);
                    var passing = kinds[3 - (int)Math.Round(patrol.Health * 3)];
                    // A hit on another kind than the passing element's counts for nothing.
                    if (wrong && Lay(patrol.CurrentLocation, Enum.GetValues<AmbushTargets>().First(k => k != passing)))
                    {
                        DataManager.Instance.PhaseManager.ProcessToPhase(Phase.Phases.DO_ORDERS);
                        Assert.Equal(1f, patrol.Health);
                        Assert.Empty(town.Player.Diary.Entries.OfType<AmbushEntry>());
                        wrong = false;
                        ambush.RemoveAll();
                    }
                    else if (ambushing)
                        Lay(patrol.CurrentLocation, passing);
                } while (town.Sector.Scenario.Epilogue == null && steps.Count <= route.Count);

                var sniped = town.Player.Diary.Entries.OfType<AmbushEntry>().SelectMany(e => e.Sniped.Values.SelectMany(k => k)).GroupBy(k => k.Key).ToDictionary(g => g.Key, g => g.Sum(k => k.Value));
                Assert.Equal(route.Take(steps.Count), steps);
                if (ambushing)
                {
                    Assert.Equal(EndingEventTemplate.EndingTypes.WIN, town.Sector.Scenario.Epilogue.Ending);
                    Assert.Equal(kinds.GroupBy(k => k).ToDictionary(g => g.Key, g => g.Count()), sniped);
                }
                else
                {
                    Assert.Equal(route, steps);
                    Assert.Equal(EndingEventTemplate.EndingTypes.LOSE, town.Sector.Scenario.Epilogue.Ending);
                    Assert.True(flags.GetFlag(GlobalData.CoreFlags.AMBUSH_MILITARY_FINISHED_PATROL).Boolean);
                    Assert.Empty(town.Sector.Roamers.ActiveRoamers);
                }
            }
    }

    [Fact]
    public void FromTheStartThePatrolShowsOnTheMapAndIsAmbushedForEachPassingElementToTheGamesEnd()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 8000 --new-game --scenario AMBUSH --job Ambush");

        var planned = Regex.Match(output, @"Patrol planned: (\w+), (\w+), (\w+) from (Field \(\d,\d\)) to ");
        Assert.True(planned.Success, output);
        var day = Regex.Match(output, @"Start brought to (\w+) 06:00\r?\n").Groups[1].Value;
        Assert.Contains("Patrol on the map at " + day + " 07:00: MILITARY on the " + planned.Groups[4].Value + ", step 0", output);
        Assert.Matches(@"Patrol on the map at \w+ \d\d:00: MILITARY on the (Field \(\d,\d\)), step 1 \((un)?seen\); marker on the \1", output);
        // Each kill is the passing element's, under its kind, in the patrol's order (with the last
        // down, the hour's other shots go at walkers); the game is won once all three are down,
        // and lost when the patrol has gone its route: the shots' dice and the fields beside a
        // building on its route decide which.
        var kills = Regex.Matches(output, @"Ambush at \d\d:07: (.*)").SelectMany(m => Regex.Matches(m.Groups[1].Value, @"\w+ (\d) (\w+)"))
            .SelectMany(k => Enumerable.Repeat(k.Groups[2].Value, int.Parse(k.Groups[1].Value))).ToList();
        Assert.Equal(new[] { planned.Groups[1].Value, planned.Groups[2].Value, planned.Groups[3].Value }.Take(kills.Count), kills.Take(3));
        Assert.Contains(kills.Count >= 3 ? "]: WIN; patrol killed True, finished False" : "]: LOSE; patrol killed False, finished True", output);
        Assert.DoesNotContain("Exception", output);
    }
}
