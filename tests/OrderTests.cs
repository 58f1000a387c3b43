using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using Xunit;
using static Dalrolin.Data.BoxSpatial;

// The orders whose situation the content has to supply, each run in its situation in a test town.
public class OrderTests
{
    private static PhaseManager Phases { get { return DataManager.Instance.PhaseManager; } }

    internal static ArtifactTemplate Item(string name)
    {
        return TestTown.Data.DataTemplates.ArtifactTemplates.GetAllTemplates().Cast<ArtifactTemplate>().Single(t => t.Name == name);
    }

    internal static void Skilled(AgentWorldData survivor)
    {
        foreach (Vawg.Flags v in Enum.GetValues(typeof(Vawg.Flags)))
            survivor.Personal.SetBaseVawg(v, int.MaxValue);
    }

    [Fact]
    public void TheCookFixPowerCollectAndAmbushOrdersWriteTheirEntriesAndOnlyTheLivingDefend()
    {
        using (var town = new TestTown(generate: true))
        {
            var survivors = town.Player.Survivors.ToList();
            survivors.ForEach(Skilled);
            var (cook, fixer, collector) = (survivors[0], survivors[1], survivors[2]);
            // The scenario's town has power. The survivors move to a building on the grid that
            // holds no generator or one with a container, and has a greenhouse if it had none.
            var home = town.Sector.TownMap.Buildings.First(b => b.Power.IsPowered && b.Summary.SpecialStructure?.Template.Containers.Any() != false);
            survivors.ForEach(s => s.Place.MoveTo(home));
            home.VisitState = Location.VisitStates.BREACHED;
            if (home.Summary.SpecialStructure == null)
                ArtifactData.CreateAndAddNewArtifact(Item("Greenhouse"), 1, home);
            var generator = home.Summary.SpecialStructure;
            // The generator fills as the hour turns to noon: one collect order is offered.
            TimeManager.GameWorldTime = new DateTime(1985, 5, 5, 11, 50, 0);
            Phases.ProcessToPhase(Phase.Phases.PREPARE_ORDER);
            Assert.NotEmpty(generator.GetAllContainedArtifacts());
            var collect = home.Orders.AllOrders.Where(o => o is CollectAmmo || o is CollectIngredients || o is CollectMedical).Single(o => o.IsAvailable());
            // Then the power there breaks, and there are three ingredients to cook.
            home.Power.Break();
            for (var i = 0; i < 3; i++)
                ArtifactData.AddNewArtifact(new ArtifactWorldData(Item("Flour")), home);
            foreach (var flour in home.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.INGREDIENT))
                flour.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
            var orders = home.Orders;
            foreach (var (order, survivor) in new (Order, AgentWorldData)[] { (orders.AllOrders.OfType<Cook>().Single(), cook),
                (orders.AllOrders.OfType<FixPower>().Single(), fixer), (collect, collector) })
            {
                Assert.True(order.IsAvailable(), order.WhyUnavailable);
                order.AssignAgents(new[] { survivor });
            }

            // The rolls from here on are the seed's, whatever the town drew before: a skilled cook's
            // roll is average one time in seven, and then cooks one time in six.
            Rng.Seed = 7;
            Phases.ProcessToPhase(Phase.Phases.DO_ORDERS);

            var entries = town.Player.Diary.Entries;
            Assert.Contains("cooked", Assert.Single(entries.OfType<CookEntry>()).Text);
            Assert.Contains(home.Artifacts.ArtifactsHere, a => a.Template.Name == "Simple meal");
            Assert.Contains("fixed the power at the " + home.Name.ToLower(), Assert.Single(entries.OfType<PowerRepairEntry>()).Text);
            Assert.True(home.Power.IsPowered);
            Assert.Contains(collector.Identity.FirstName + " collected", Assert.Single(entries.OfType<CollectEntry>()).Text);
            Assert.Empty(generator.GetAllContainedArtifacts());
        }

        using (var town = new TestTown())
        {
            var survivors = town.Player.Survivors.ToList();
            survivors.ForEach(Skilled);
            var (gunman, unarmed) = (survivors[0], survivors[1]);
            gunman.Inventory.Assign(InventoryData.Slots.PRIMARY, ArtifactData.CreateAndAddNewArtifact(Item("Shotgun"), 1, town.House).Single());
            ArtifactData.CreateAndAddNewArtifact(Item("Shotgun shells"), 1, town.House, ConcealmentState.Flags.VISIBLE);
            var street = town.House.Borders.BorderLocations[Directions.EAST];
            var ambush = town.House.Orders.AllOrders.OfType<Ambush>().Single();
            ambush.AmbushDirection = Directions.EAST;
            ambush.AssignAgents(new[] { gunman, unarmed });

            // A shot that hits kills (most do); the ambush goes on hour after hour until one has.
            AmbushEntry entry = null;
            for (var hour = 0; hour < 6 && entry == null; hour++)
            {
                Phases.ProcessToPhase(Phase.Phases.PREPARE_ORDER);
                town.Sector.Zombies.SetWalkerCount(street, 30);
                Phases.ProcessToPhase(Phase.Phases.DO_ORDERS);
                entry = town.Player.Diary.Entries.OfType<AmbushEntry>().SingleOrDefault();
            }

            // Only the one with a gun and ammunition shot, and what he killed is in the entry.
            Assert.NotNull(entry);
            Assert.Equal(new[] { gunman }, entry.Sniped.Keys);
            Assert.Equal(30 - entry.Sniped[gunman][ambush.AmbushTarget], town.Sector.Zombies.GetWalkersHere(street));
        }

        using (var town = new TestTown())
        {
            // An unbarricaded window from the east room into a yard, as in the attack rule's test.
            var rooms = town.House.Hierarchy.Children.Cast<Partition>().ToList();
            var yard = new Partition(TestTown.Data.DataTemplates.PlaceTemplates.GetPartitionTemplates().First(t => t.Name == "Outdoor space"),
                town.House, new UnityEngine.Vector3(5, 0, 0), new UnityEngine.Vector3(1, 2, 1));
            var window = (ExternalEntrance)town.House.EntranceInfo.AddPortalAndRegisterConnection(rooms[1], yard, new UnityEngine.Vector3(3, 1, 0), new UnityEngine.Vector3(5, 1, 0));
            window.SetToStrength(0);
            town.House.Borders.SetBorderData();
            // The living wait in the west room; a skilled survivor lies dead in the east room, by
            // the window.
            var dead = town.Player.Survivors.First();
            Skilled(dead);
            foreach (var survivor in town.Player.Survivors)
                town.House.Combat.ZombieDefensePlan.SetAgentStartRoom(survivor, survivor == dead ? rooms[1] : rooms[0]);
            dead.Status.Kill(Obituary.Flags.DEBUG);
            town.Sector.Zombies.SetWalkerCountAtBorderLocation(town.House, Directions.EAST, 30);
            // The walkers try this hour (the scenario's base rate leaves hours without).
            town.Sector.Scenario.GetTemplate().RegisterDifficultyOverride(DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY, 1f);

            Phases.ProcessToPhase(Phase.Phases.TRY_ZOMBIE_ATTACK);

            // Nobody living is behind the window, so it gives way.
            var breaches = town.House.Combat.LastOrActiveZombieDefenseResult.Breaches;
            Assert.Contains(window, breaches.SelectMany(b => b.BreachedEntrances.Keys));
            Assert.DoesNotContain(dead, breaches.SelectMany(b => b.DefendedEntrances.Values));
        }
    }

    [Fact]
    public void FromTheStartTheGroupLeavesTownFromTheRescueBuildingAndWins()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 6000 --new-game --job ExitTown");
        // The exit order is at every building, offered at the rescue building once it is ready.
        Assert.Matches(@"Exit order at (\d+ \w+ \w+, )+\d+ \w+ \w+; the rescue building \d+ \w+ \w+; offered there False", output);
        Assert.Matches(@"Flare found, building fortified, everyone there: offered True; given to \w+(, \w+)+", output);
        Assert.Matches(@"Left town at 06:07: .* fired a flare high into the sky\..* Survivors in town False; game over in GameOverGameState .*: WIN", output);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }
}
