/*
 * Each test builds a TestTown and sets up agents, walkers, orders or injuries directly in the data
 * model. It then calls ProcessToPhase to run the hour's phases up to a named one, and checks the
 * diary entries and world data that the phase leaves. The town is disposed at the end of every
 * test. The tests cover zombie attacks on the survivors' building, field traps, the hourly injury
 * and infection update, and redemptions.
 */
using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Xunit;
using static Dalrolin.Data.BoxSpatial;

// The rules the phases of each hour run in a small town.
public class HourlyRuleTests
{
    /// <summary>
    /// Fetched from DataManager.Instance on every use rather than held in a field.
    /// </summary>
    private static PhaseManager Phases { get { return DataManager.Instance.PhaseManager; } }

    [Fact]
    public void WalkersAtTheSurvivorsBuildingBreakInAndFightThemInTheAttackPhase()
    {
        using (var town = new TestTown())
        {
            // A yard east of the house, and an unbarricaded window into it from the east room.
            var rooms = town.House.Hierarchy.Children.Cast<Partition>().ToList();
            // The yard is a new partition made from the template named "Outdoor space" and given
            // the house as its owner.
            var yard = new Partition(TestTown.Data.DataTemplates.PlaceTemplates.GetPartitionTemplates().First(t => t.Name == "Outdoor space"),
                town.House, new UnityEngine.Vector3(5, 0, 0), new UnityEngine.Vector3(1, 2, 1));
            var window = (ExternalEntrance)town.House.EntranceInfo.AddPortalAndRegisterConnection(rooms[1], yard, new UnityEngine.Vector3(3, 1, 0), new UnityEngine.Vector3(5, 1, 0));
            window.SetToStrength(0);
            // Borders are worked out again after the yard and window are added, so the border data
            // includes them.
            town.House.Borders.SetBorderData();
            // Everyone waits in the west room, away from the window.
            foreach (var survivor in town.Player.Survivors)
                town.House.Combat.ZombieDefensePlan.SetAgentStartRoom(survivor, rooms[0]);
            var armed = town.Player.Survivors.First();
            // The weapon is the first of the church's items that has a combat final bonus and
            // needs no consumable.
            armed.Inventory.Assign(InventoryData.Slots.PRIMARY, town.Church.Artifacts.ArtifactsHere.First(i => i.HasFinalBonus(ArtifactWorldData.FinalBonuses.COMBAT) && !i.RequiresConsumable()));
            town.Sector.Zombies.SetWalkerCountAtBorderLocation(town.House, Directions.EAST, 30);
            // The walkers try this hour (the scenario's base rate leaves hours without).
            town.Sector.Scenario.GetTemplate().RegisterDifficultyOverride(DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY, 1f);

            Phases.ProcessToPhase(Phase.Phases.TRY_ZOMBIE_ATTACK);

            var result = town.House.Combat.LastOrActiveZombieDefenseResult;
            Assert.NotNull(result);
            var entry = Assert.Single(town.Player.Diary.Entries.OfType<ZombieDefenseEntry>());
            Assert.Same(result, entry.Result);
            Assert.Contains(window, result.Breaches.SelectMany(b => b.BreachedEntrances.Keys));
            Assert.True(result.TotalZsThroughBreach[window] > 0);
            // Walkers that came through the window leave the east border; with 30 there and, say,
            // 12 through, 18 remain.
            Assert.Equal(30 - result.TotalZsThroughBreach[window], town.Sector.Zombies.GetWalkersHere(town.House.Borders.BorderLocations[Directions.EAST]));
            // The zombies found the survivors in the west room.
            Assert.Contains(result.Fights, f => f.Room == rooms[0]);
            // What the armed survivor killed counts as defence kills.
            var kills = result.Fights.Where(f => f.Kills.ContainsKey(armed)).Sum(f => f.Kills[armed].Values.Sum());
            Assert.True(kills > 0);
            // The sum covers every fight the armed survivor killed in, and it must equal the
            // DEFEND kills logged for them.
            Assert.Equal(kills, town.Sector.Zombies.GetKillsByType(armed, ZombieData.ZombieKillTypes.DEFEND));
            Assert.Contains("Zombies attacked the house", entry.Text);
            // There is one cinematic death for each death in the result.
            Assert.Equal(result.TotalDeaths.Count, entry.Cinematic.Deaths.Count);
        }
    }

    [Fact]
    public void WithTheAttackRateOffTheWalkersAtTheBuildingNeverTry()
    {
        using (var town = new TestTown())
        {
            // Turning this setting OFF on the player's difficulty leaves no defence result and no
            // diary entry, even with 30 walkers waiting.
            town.Player.Difficulty.Settings[DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY].State = DiffOption.States.OFF;
            town.Sector.Zombies.SetWalkerCountAtBorderLocation(town.House, Directions.EAST, 30);

            Phases.ProcessToPhase(Phase.Phases.TRY_ZOMBIE_ATTACK);

            Assert.Null(town.House.Combat.LastOrActiveZombieDefenseResult);
            Assert.Empty(town.Player.Diary.Entries.OfType<ZombieDefenseEntry>());
        }
    }

    [Fact]
    public void AFieldTrapSetByTheTrappingOrderCatchesTheWalkersOnItsGround()
    {
        using (var town = new TestTown())
        {
            var street = town.House.Borders.BorderLocations[Directions.EAST];
            // The house's first TrapOrder is set to lay a field trap toward the east, where the
            // street variable points.
            var order = town.House.Orders.AllOrders.OfType<TrapOrder>().First();
            order.TrapSetting = TrapOrder.TrapSettings.FIELD;
            order.TrapDirection = Directions.EAST;
            foreach (var survivor in town.Player.Survivors)
                foreach (Vawg.Flags v in Enum.GetValues(typeof(Vawg.Flags)))
                    survivor.Personal.SetBaseVawg(v, int.MaxValue);
            order.AssignAgents(town.Player.Survivors.Take(1));
            Phases.ProcessToPhase(Phase.Phases.EVENTS);
            var trap = street.Traps.FieldTrap;
            Assert.NotNull(trap);

            // The trap update comes in an even hour, when every trap works.
            town.Sector.Zombies.SetWalkerCount(street, 30);
            Phases.ProcessToPhase(Phase.Phases.ZOMBIE_MOVE);
            // The count is read after ZOMBIE_MOVE, so walkers that move in or out before the traps
            // act are not mistaken for catches.
            var walkers = town.Sector.Zombies.GetWalkersHere(street);
            Phases.ProcessToPhase(Phase.Phases.TRAP_UPDATE);

            var entry = Assert.Single(town.Player.Diary.Entries.OfType<TrapFiredEntry>());
            Assert.Equal(street, entry.TrapLocation);
            Assert.Equal(town.House, entry.Location);
            // Each walker there tried the trap once while it lasted; the caught are gone, and so is a
            // spent trap.
            Assert.True(town.Sector.Zombies.GetWalkersHere(street) < walkers);
            Assert.Equal(new[] { CinematicData.CustomEffectTypes.TRAP_FIRING_HIT }, entry.Cinematic.CustomEffects);
            // The trap is still on the street exactly when it has uses left.
            Assert.Equal(trap.Uses > 0, street.Traps.FieldTrap == trap);
        }
    }

    [Fact]
    public void InjuriesHealWorsenOrKillHourByHourUnlessTreatedAndTheInfectedTurn()
    {
        using (var town = new TestTown())
        {
            var injuries = town.Sector.Scenario.Data.AgentTemplateManager;
            var survivors = town.Player.Survivors.ToList();
            var (hurt, treated, infected, dying) = (survivors[0], survivors[1], survivors[2], survivors[3]);
            // The hurt and treated survivors get the lowest possible VIGOR. The assertions below
            // then expect change for the untreated gunshot wound and none for the bandaged one.
            hurt.Personal.SetBaseVawg(Vawg.Flags.VIGOR, int.MinValue);
            treated.Personal.SetBaseVawg(Vawg.Flags.VIGOR, int.MinValue);
            // Three days ago: lacerations (healed by now), gunshot wounds (past the time they may
            // get worse), one of them bandaged, a fatal one, and an infection (run its course).
            var now = TimeManager.GameWorldTime;
            // The injuries are caused while the clock reads three days earlier, and the time is
            // put back before any phase runs.
            TimeManager.GameWorldTime = now.AddDays(-3);
            var cut = hurt.Status.CauseInjury(injuries.GetInjury(InjuryTemplate.Flags.LACERATIONS), true);
            var shot = hurt.Status.CauseInjury(injuries.GetInjury(InjuryTemplate.Flags.GUNSHOT_WOUND), true);
            var bandaged = treated.Status.CauseInjury(injuries.GetInjury(InjuryTemplate.Flags.GUNSHOT_WOUND), true);
            bandaged.ApplyTreatment(bandaged.Template.Treatments.First());
            dying.Status.CauseInjury(injuries.GetInjury(InjuryTemplate.Flags.GUNSHOT_WOUND), true).CurrentSeverity = injuries.GetSeverity(Severity.Flags.FATAL);
            infected.Status.Modifiers.AssignModifier(Modifier.Flags.INFECTED);
            TimeManager.GameWorldTime = now;

            Phases.ProcessToPhase(Phase.Phases.INJURY_UPDATE);
            var first = town.Player.Diary.Entries.OfType<InjuryUpdateEntry>().First();
            // The first update lists exactly the hurt and the dying survivors, in that order; the
            // treated and infected survivors are absent.
            Assert.Equal(new[] { hurt, dying }, first.Updates.Select(u => u.Agent));
            Assert.Equal(new[] { cut }, first.Updates[0].Healed);
            Assert.True(first.Updates[1].Died);
            Assert.Equal(Obituary.Flags.INJURIES, dying.Status.Obituary.Flag);
            Assert.DoesNotContain(cut, hurt.Status.GetInjuries());
            Assert.Equal(town.House, first.Location);
            // The infection is reported on its own, as a single ZombieTurnEntry, and the infected
            // survivor's obituary is set to TURNED.
            var turn = Assert.Single(town.Player.Diary.Entries.OfType<ZombieTurnEntry>());
            Assert.Same(infected, turn.Infected);
            Assert.Equal(Obituary.Flags.TURNED, infected.Status.Obituary.Flag);

            for (var hour = 0; hour < 6; hour++)
                Phases.ProcessToPhase(Phase.Phases.INJURY_UPDATE);
            var course = town.Player.Diary.Entries.OfType<InjuryUpdateEntry>().SelectMany(e => e.Updates).Where(u => u.Agent == hurt).ToList();
            // Over these hours, the hurt survivor's gunshot wound is either worsened or shows
            // progress.
            Assert.Contains(course, u => u.Worsened.Contains(shot) || u.Progressed.ContainsKey(shot));
            // The treated wound stays as it was.
            Assert.Equal(new[] { bandaged }, treated.Status.GetInjuries());
            Assert.Equal(Severity.Flags.MAJOR, bandaged.CurrentSeverity.Flag);
        }
    }

    [Fact]
    public void ARedemptionMetByDefenceKillsIsToldAndEnds()
    {
        using (var town = new TestTown())
        {
            var survivors = town.Player.Survivors.ToList();
            // The tracker is given both survivors and the value 2, and the two DEFEND kills logged
            // next for survivors[1] match that 2.
            var redemption = new DefendRedemptionTracker(town.Player, survivors[0], survivors[1], 2);
            town.Player.Social.ActiveRedemptions.Add(redemption);
            town.Sector.Zombies.LogKill(survivors[1], ZombieData.ZombieKillTypes.DEFEND, 2);

            Phases.ProcessToPhase(Phase.Phases.INJURY_UPDATE);

            var entry = Assert.Single(town.Player.Diary.Entries.OfType<RedemptionEntry>());
            Assert.Same(survivors[0], entry.Prejudiced);
            Assert.Contains(survivors[1], entry.Redeemed);
            // Once the redemption has been met and told, it is dropped from the active list.
            Assert.Empty(town.Player.Social.ActiveRedemptions);
        }
    }
}
