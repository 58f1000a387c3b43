/*
 * Checks that a saved town loads back the same. A TestTown's survivors, places, zombies, mission,
 * weather, diary and shelf are changed, then described as sorted text lines. The town and session
 * data are saved, the domain unloaded and the load steps run in sequence. The description of the
 * loaded domain must equal the earlier one line for line.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.Shelf;
using Dalrolin.Unity.Entities;
using Xunit;

public class SaveLoadTests
{
    // What a player sees of a town: places, zombies, items, survivors, their state and kit, orders,
    // missions, relationships, the scenario's flags, shelf, map pins, diary and weather.
    private static List<string> Describe(Domain domain)
    {
        // Every line is sorted by position, name or text, so two equal towns give equal lists
        // whatever order their collections hold.
        var sector = domain.ActiveSector;
        var lines = new List<string> { sector.TownMap.TownName + " " + sector.Scenario.GetTemplate().Label + " " + sector.Time.StartTime + " " + sector.Weather.Currentweather };
        foreach (var l in sector.TownMap.AllLocations.OrderBy(l => l.Spatial.X).ThenBy(l => l.Spatial.Y))
        {
            // Door strengths are sorted numbers, so only their values count, not which entrance
            // holds which.
            lines.Add($"{l.NameAndCoord} {l.Category} {l.VisitState} k={l.Knowledge.FreshnessPercent} noise={l.Noise.RawValue} walkers={sector.Zombies.GetWalkersHere(l)} " +
                $"addr={l.Address} links={l.Hierarchy.Connections.Count} doors={string.Join(",", l.EntranceInfo.Entrances.Select(e => e.Strength).OrderBy(s => s))}");
            foreach (var p in l.Hierarchy.Children.Cast<Partition>().OrderBy(p => p.Spatial.X).ThenBy(p => p.Spatial.Y))
                lines.Add($"  {p.NameWithCoord} sleepers={sector.Zombies.GetSleepers(p)} items={string.Join(",", p.Artifacts.ArtifactsHere.Select(a => a.Name + "/" + a.Concealment.Flag).OrderBy(a => a))}");
            // Only orders with someone assigned are listed, so the search given to the hurt
            // survivor shows up here.
            foreach (var o in l.Orders.AllOrders.Where(o => o.Assigned.Any()))
                lines.Add($"  order {o.Template.Flag} {string.Join(",", o.Assigned.Select(a => a.Identity.FullName))}");
            foreach (var m in l.MissionController.MissionsHere)
                lines.Add($"  mission {m.Template.Flag} to {m.Destination.NameAndCoord} {m.RiskAversion} {string.Join(",", m.Assigned.Select(a => a.Identity.FullName))} route={m.Route.Count}");
        }
        // Distinct drops agents that are both survivors and in the sector list. LivingAndDead
        // keeps the killed survivor in the description.
        foreach (var a in domain.Player.Survivors.Concat(sector.Agents.LivingAndDead).Distinct().OrderBy(a => a.Identity.FullName))
        {
            // The ?. leaves an empty name for an empty slot instead of failing.
            lines.Add($"{a.Identity.FullName} age={a.Personal.Age} occ={a.Personal.Occupation.Name} vawg={string.Join(",", a.Personal.GetBaseVawg().Select(v => v.Value))} " +
                $"kit={a.Inventory.Primary?.Name}/{a.Inventory.Secondary?.Name} rest={a.Status.Rest} food={a.Status.Satiation} dead={a.Status.IsDead} at={a.Place.CurrentPartition?.NameWithCoord} " +
                $"wounds={string.Join(",", a.Status.GetInjuries().Select(i => i.ExtendedName + i.CurrentSeverity.Flag))}");
            // One line per ordered pair of survivors, in both directions, covering the
            // relationship set in the test.
            foreach (var b in domain.Player.Survivors.Where(b => b != a).OrderBy(b => b.Identity.FullName))
                lines.Add($"  {b.Identity.FullName}: {domain.Player.Social.GetRelationship(a, b)}");
        }
        lines.Add("flags " + string.Join(";", domain.GlobalFlags.GetAllFlags().Select(f => f.ToString()).OrderBy(f => f)));
        // Each shelf item also records whether it is in the discovered set, so a lost discovery
        // changes the line.
        lines.Add("shelf " + string.Join(";", domain.Player.Shelf.AllShelfItems.Select(s => $"{s.Flag} {s.GetType().Name} {s.RawText}/{s.FinalText} {s.StartingLocation?.NameAndCoord} {s.DiscoveryTime} {domain.Player.Shelf.DiscoveredShelfItems.Contains(s)}").OrderBy(s => s)));
        lines.Add("map " + string.Join(";", sector.TownMap.MapNotes.GetMapNotes().Select(n => n.Location.NameAndCoord + " " + n.Text + " " + n.Symbol).OrderBy(n => n)));
        // Diary lines are not sorted, so entries must load back in their saved order.
        foreach (var e in domain.Player.Diary.Entries) lines.Add($"diary {e.Timestamp} {e.Text} {string.Join(",", e.AgentsInvolved.Select(a => a.Identity.FullName))}");
        return lines;
    }

    [Fact]
    public void ASavedTownLoadsBackAsItWasSaved()
    {
        using (var town = new TestTown())
        {
            var data = TestTown.Data;
            var survivors = town.Player.Survivors.ToList();
            // Three survivors are needed for the three roles below.
            Assert.True(survivors.Count >= 3);
            var (hurt, dead, scout) = (survivors[0], survivors[1], survivors[2]);
            hurt.Status.Rest = 0.4f;
            hurt.Status.Satiation = 0.6f;
            // The second argument of CauseInjury is true, so the injury's severity must survive
            // the round trip.
            hurt.Status.CauseInjury(data.DataTemplates.AgentTemplateManager.GetInjuries().First(), true);
            town.House.Orders.AllOrders.First(o => o.Template.Flag == OrderTemplate.Flags.SEARCH).AssignAgent(hurt);
            // The weapon comes from the church, so the load has to keep an item carried away from
            // where it lay.
            hurt.Inventory.Assign(InventoryData.Slots.PRIMARY, town.Church.Artifacts.ArtifactsHere.First(i => i.HasFinalBonus(ArtifactWorldData.FinalBonuses.COMBAT)));
            town.House.Noise.SetNoise(0.3f);
            town.Church.VisitState = Location.VisitStates.INVESTIGATED;
            // Both the freshness and the time three hours back are saved with the church's
            // knowledge.
            town.Church.Knowledge.SetKnowledge(0.5f, TimeManager.GameWorldTime.AddHours(-3));
            town.Sector.Zombies.SetWalkerCount(town.Corner, 4);
            town.Sector.Zombies.SetSleeperCount((Partition)town.Church.Hierarchy.Children.First(), 3);
            var mission = town.House.MissionController.CreateMission(OrderTemplate.Flags.INVESTIGATE, town.Church);
            mission.AssignAgent(scout);
            mission.RiskAversion = Mission.RiskAversions.HIGH;
            town.Player.Social.SetRelationship(hurt, scout, 33);
            // The combat obituary names a zombie, so the dead survivor's cause of death is part of
            // what is kept.
            dead.Status.Kill(new CombatObituary(Antagonist.Flags.ZOMBIE, Obituary.Flags.COMBAT, dead));
            town.Sector.Weather.ChangeWeather(WeatherData.Categories.STORM);
            town.Player.Diary.RegisterEntry(new LoadedEntry("SimpleEntry", town.House, "A test line.", TimeManager.GameWorldTime, new HashSet<AgentWorldData> { hurt }));
            // Raw and final text differ, so both have to be saved separately to compare equal.
            var note = new ShelfNote(ShelfData.ShelfItemFlags.SAFE_AS_HOUSES_NOTE, town.House, "raw words") { FinalText = "final words", DiscoveryTime = TimeManager.GameWorldTime };
            town.Player.Shelf.RegisterShelfItem(note);
            town.Player.Shelf.DiscoveredShelfItems.Add(note);
            // The description is taken before saving, while the original domain is still loaded.
            var before = Describe(town.Domain);

            data.SaveTown(town.Sector);
            data.SaveMiscSessionData(new Dictionary<string, string> { { "GameVersion", Game.Version } }, true, true);
            // The domain is unloaded so that what follows comes only from the saved data.
            DomainGameEntity.UnloadDomain();

            // The session data is read before the town load begins and later passed to Open.
            var session = data.LoadMiscSessionData();
            // The load runs as a sequence: places, their configuration, artifacts, agents, orders,
            // globals, shelf and diary. The domain is taken out before CleanupLoad.
            data.InitialiseLoad();
            data.LoadBasePlaces();
            data.ConfigurePlaces();
            data.LoadArtifacts();
            data.LoadAgents();
            data.LoadOrders();
            data.LoadGlobals();
            data.LoadShelf();
            data.ConfigureDiary();
            data.FinaliseLoad();
            var loaded = data.GetLoadedDomain();
            data.CleanupLoad();
            TestTown.Open(loaded, session);

            Assert.Equal(Game.Version, session["GameVersion"]);
            // A different object shows the domain was rebuilt and not reused.
            Assert.NotSame(town.Domain, loaded);
            // List equality compares every line in order, so any change in place, agent, order,
            // flag, shelf, map note or diary line fails the test.
            Assert.Equal(before, Describe(loaded));
        }
    }
}
