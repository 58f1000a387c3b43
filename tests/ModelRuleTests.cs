using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Timelogs;
using Dalrolin.Core;
using Dalrolin.Pathfinding;
using Xunit;

public class ModelRuleTests
{
    [Fact]
    public void TownPathsTakeTheShortestWayAroundWallsAndNeverCutCorners()
    {
        // A 5 x 5 town with a wall down x = 2 from y = 0 to 3: the way from (0, 0) to (4, 0)
        // goes over the top at y = 4.
        var open = new bool[5, 5];
        for (var x = 0; x < 5; x++)
            for (var y = 0; y < 5; y++)
                open[x, y] = x != 2 || y == 4;
        var astar = new AStar { CollisionGrid = open };

        var path = astar.CreatePath(new Point(0, 0), new Point(4, 0));
        Assert.Equal(new Point(0, 0), path.First());
        Assert.Equal(new Point(4, 0), path.Last());
        Assert.Equal(4 + 4 + 4 + 1, path.Count);
        Assert.Contains(new Point(2, 4), path);
        for (var i = 1; i < path.Count; i++)
            Assert.Equal(1, Math.Abs(path[i].X - path[i - 1].X) + Math.Abs(path[i].Y - path[i - 1].Y));

        // With diagonals the walk is shorter, but never slips past the wall's end corner.
        var diagonal = astar.CreatePath(new Point(0, 0), new Point(4, 0), true);
        Assert.True(diagonal.Count < path.Count);
        Assert.DoesNotContain(diagonal.Zip(diagonal.Skip(1), (a, b) => (a, b)), s => Math.Abs(s.a.X - s.b.X) == 1 && Math.Abs(s.a.Y - s.b.Y) == 1 && (!open[s.b.X, s.a.Y] || !open[s.a.X, s.b.Y]));

        // Closing the gap, or asking for a walled cell, gives no path.
        Assert.Empty(astar.CreatePath(new Point(0, 0), new Point(4, 0), true, new HashSet<Point> { new Point(2, 4) }));
        Assert.Empty(astar.CreatePath(new Point(0, 0), new Point(2, 1)));
    }

    [Fact]
    public void DayAndNightShareTheClockAndDurationsCountFromTheTownsStart()
    {
        using (var town = new TestTown())
        {
            var start = town.Sector.Time.StartTime.Date;
            var day = new List<int>();
            var night = new List<int>();
            for (var hour = 0; hour < 24; hour++)
            {
                TimeManager.GameWorldTime = start.AddHours(hour).AddMinutes(59);
                var windows = town.Sector.Time.ActiveTimeWindows();
                Assert.Contains(TimeWindow.Flags.ANYTIME, windows);
                Assert.NotEqual(windows.Contains(TimeWindow.Flags.DAY), windows.Contains(TimeWindow.Flags.NIGHT));
                (windows.Contains(TimeWindow.Flags.DAY) ? day : night).Add(hour);
            }
            // The night wraps past midnight: late evening and small hours, one unbroken span.
            Assert.Contains(23, night);
            Assert.Contains(2, night);
            Assert.Equal(day.Count, day.Last() - day.First() + 1);
            Assert.True(TimeLog.InHourlyWindow(start.AddHours(3), 20, 6) && !TimeLog.InHourlyWindow(start.AddHours(6), 20, 6));

            // At least a week: not an hour before the week is out, and from then on.
            var week = TestTown.Data.DataTemplates.MiscTemplates.GetTimeDuration(TimeDuration.Flags.AT_LEAST_WEEK);
            TimeManager.GameWorldTime = town.Sector.Time.StartTime.AddDays(7).AddHours(-1);
            Assert.False(week.IsInWindow());
            TimeManager.GameWorldTime = town.Sector.Time.StartTime.AddDays(7);
            Assert.True(week.IsInWindow());

            // Phases overlap where they share time, not where they only touch.
            var noon = start.AddHours(12);
            Assert.Equal(TimeSpan.FromHours(2), TimeLog.GetOverlappingTime(noon, noon.AddHours(4), noon.AddHours(2), noon.AddHours(9)));
            Assert.Equal(TimeSpan.FromHours(1), TimeLog.GetOverlappingTime(noon, noon.AddHours(4), noon.AddHours(1), noon.AddHours(2)));
            Assert.Equal(TimeSpan.Zero, TimeLog.GetOverlappingTime(noon, noon.AddHours(4), noon.AddHours(4), noon.AddHours(5)));
        }
    }

    // Each grade's margins (skill minus a uniform draw): TERRIBLE below -0.5, POOR below -0.15,
    // AVERAGE below 0.15, GOOD below 0.5, EXCELLENT above.
    private static readonly float[] GradeBounds = { float.MinValue, -0.5f, -0.15f, 0.15f, 0.5f, float.MaxValue };

    [Fact]
    public void OrderRollsAreGradedBySkillKeptPerSurvivorAndClearedAfterTheReport()
    {
        using (var town = new TestTown())
        {
            // A search of the church, where the items lie.
            var order = town.Church.Orders.AllOrders.First(o => o.Template.Flag == OrderTemplate.Flags.SEARCH);
            var survivors = town.Player.Survivors.Take(2).ToList();
            survivors.ForEach(s => s.Place.MoveTo(town.Church));
            var (best, worst) = (survivors[0], survivors[1]);
            foreach (Vawg.Flags v in Enum.GetValues(typeof(Vawg.Flags)))
            {
                best.Personal.SetBaseVawg(v, int.MaxValue);
                worst.Personal.SetBaseVawg(v, int.MinValue);
            }
            order.AssignAgents(survivors);
            Assert.True(order.CanRun(), order.WhyUnavailable);
            var none = new List<ArtifactWorldData>();
            Assert.True(order.GetFinalPerformance(best, none) > order.GetFinalPerformance(worst, none));

            // A roll is skill minus a uniform draw: each grade comes up as often as its share of
            // the margins the skill can reach, and never when it can't be reached.
            foreach (var agent in survivors)
            {
                var skill = order.GetFinalPerformance(agent, none);
                var rolls = Enumerable.Range(0, 2000).Select(_ => order.RollChallenge(agent, none)).ToList();
                Assert.Equal(rolls, order.Scores[agent]);
                for (var grade = 0; grade < 5; grade++)
                {
                    var share = rolls.Count(r => (int)r == grade) / 2000f;
                    var expected = Math.Max(0f, Math.Min(skill, GradeBounds[grade + 1]) - Math.Max(skill - 1f, GradeBounds[grade]));
                    if (expected == 0f) Assert.Equal(0f, share);
                    else Assert.InRange(share, expected - 0.04f, expected + 0.04f);
                }
            }

            // An item that helps an order (the church's tools for whichever order they serve) is
            // counted as used on each roll; the most helpful one is the one used, and it raises the skill.
            var items = town.Church.Artifacts.ArtifactsHere.ToList();
            var tooled = town.Church.Orders.AllOrders.First(o => items.Any(i => o.Template.GetBestEquipmentBonus(new[] { i }) > 0));
            var used = items.OrderByDescending(i => tooled.Template.GetBestEquipmentBonus(new[] { i })).First();
            tooled.RollChallenge(best, items);
            tooled.RollChallenge(best, items);
            Assert.Equal(new Dictionary<ArtifactWorldData, int> { { used, 2 } }, tooled.RawItemUse);
            Assert.True(tooled.GetFinalPerformance(worst, items) > tooled.GetFinalPerformance(worst, none));
            Assert.Empty(order.RawItemUse);

            // After the report the rolls go, and so do the dead.
            worst.Status.Kill(Obituary.Flags.DEBUG);
            order.ResetOrEnd();
            Assert.Empty(order.Scores);
            Assert.Empty(order.RawItemUse);
            Assert.Equal(new[] { best }, order.Assigned);
        }
    }

    [Fact]
    public void ASurvivorKilledInARoomFightDiesWithTheWoundsItTook()
    {
        using (var town = new TestTown())
        {
            var room = (Partition)town.Church.Hierarchy.Children.First();
            var victim = town.Player.Survivors.First();
            victim.Place.MoveTo(room);
            var fight = new ZombieRoomFight(room);
            fight.Generate(200);

            var factors = town.Player.Balance.GetOption<RoomFightFactors>();
            Assert.Contains(victim, fight.Fighters);
            Assert.InRange(fight.Rounds, 1, factors.MaxRounds);
            Assert.True(victim.Status.IsDead);
            Assert.Equal(fight.Injuries[victim].Count, fight.Deaths[victim]);
            Assert.InRange(fight.Deaths[victim], 1, factors.WoundSeverities.Count);
            var obituary = Assert.IsType<CombatObituary>(victim.Status.Obituary);
            Assert.Equal(Antagonist.Flags.ZOMBIE, obituary.Antag);
            Assert.DoesNotContain(victim, town.Player.Survivors);
            Assert.Contains(victim, room.Agents.LivingAndDead);
            Assert.DoesNotContain(victim, room.Agents.AgentsHere);
            Assert.Contains("killed in the", fight.ToString());
            // Survivors elsewhere took no part.
            Assert.All(town.Player.Survivors, s => Assert.DoesNotContain(s, fight.Fighters));
        }
    }

    [Fact]
    public void AGroupOfFourLeavesANewcomerAnOccupationAndABioReadsItsPrejudice()
    {
        using (var town = new TestTown())
        {
            // Four is the most a group can be when someone knocks; the newcomer needs an
            // occupation none of them holds.
            var templates = TestTown.Data.DataTemplates.AgentTemplateManager;
            var player = new PlayerController(town.Sector, new DifficultySettings());
            AgentGroupBuilder.CreateNewGroup(player, templates.SurvivorTemplate, 4);
            Assert.NotNull(player.CreateHiddenSurvivor().Personal.Occupation);

            var snob = player.Survivors.First();
            snob.Personal.Prejudice = templates.GetPrejudices().First();
            Assert.Contains(" " + snob.Personal.Prejudice.Desc.FirstCharacterToLowerCase(), snob.Personal.Dossier.GetBio());
        }
    }
}
