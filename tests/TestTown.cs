using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.TownPlanner;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using UnityEngine;
using ZafehouseDiaries.Data;
using Core = ZafehouseDiaries.Data.Module.Core;

/// <summary>
/// The game's managers with the shipped content loaded, and a small town built by hand: a 5 x 5
/// grid with a street down the middle, two buildings of three rooms each beside it (the
/// survivors' base on the west, the east one a plain building or the place <c>east</c> names),
/// fields around them. With <c>generate</c> the town is made as a
/// new game makes it instead (House: the survivors' base, Church: the church). The scene callback
/// makes the scene objects a test needs, before their Start and the town; the scenario is Safe as
/// houses unless another is given. Start and Stop leave no world behind for the next test.
/// </summary>
public sealed class TestTown : IDisposable
{
    public Domain Domain;
    public Sector Sector;
    public PlayerController Player;
    public Location House, Church, Corner;

    private static readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    public static DataManager Data { get { return DataManager.Instance; } }

    public TestTown(Action scene = null, ScenarioTemplate.Labels scenario = ScenarioTemplate.Labels.SAFE_AS_HOUSES, bool generate = false, string east = null, [CallerFilePath] string thisFile = "")
    {
        Stop();
        try
        {
            var root = Path.GetDirectoryName(thisFile);
            Environment.SetEnvironmentVariable("GAME_RESOURCES_PATH", Path.Combine(root, "..", "001_Assets", "Resources"));
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", DataPath);
            var game = new GameObject("Game");
            game.AddComponent<Game>();
            game.AddComponent<Events>();
            game.AddComponent<TimeManager>();
            game.AddComponent<DataManager>();
            game.AddComponent<GameEntityManager>();
            scene?.Invoke();
            EngineHost.Step();
            Assert(Core.LoadCoreGameModule(), "core module");
            Assert(Core.LoadCoreCustomModule(true), "custom module");
            for (var stage = 0; stage < 3; stage++) Assert(Data.InitialiseData(stage), "content stage " + stage);
            Rng.Seed = 7;
            if (generate) Generate(scenario); else Build(scenario, east);
        }
        catch
        {
            Stop();
            throw;
        }
    }

    private static void Assert(bool ok, string what)
    {
        if (!ok) throw new InvalidOperationException("Could not load " + what);
    }

    private void Begin(ScenarioTemplate.Labels scenario)
    {
        var templates = Data.DataTemplates;
        Domain = new Domain(templates.PlaceTemplates.GetDomainTemplates().First());
        Sector = new Sector(templates.PlaceTemplates.GetSectorTemplates().First(), Domain) { TownMap = { Seed = 7 } };
        Sector.Scenario.AssignScenarioTemplate(templates.ScenarioTemplateManager.GetScenario(scenario));
        Sector.Scenario.GetTemplate().PrepareForNewGame(Domain);
        Sector.Events.ConfigureIncludedEvents();
        Player = new PlayerController(Sector, new DifficultySettings());
        Sector.Players.RegisterPlayerController(Player, true);
    }

    /// <summary>
    /// The model's steps of WorldGenerationGameState.DoWorldGeneration: the town planned, laid out
    /// and furnished, its zombies, the group at its start with the scenario's notes and sleepers.
    /// </summary>
    private void Generate(ScenarioTemplate.Labels scenario)
    {
        var templates = Data.DataTemplates;
        Begin(scenario);
        new TownPlanner(Sector, templates).Generate();
        foreach (Location location in Sector.Hierarchy.Children) LayoutGenerator.SimpleGenerate(location, templates);
        ArtifactDistributor.DistributeByRule(Sector, templates);
        ArtifactDistributor.DistributeByCategoryRule(Sector);
        ArtifactDistributor.Cleanup(Sector);
        foreach (var building in Sector.TownMap.Buildings) building.GenerateComplexLayout();
        Sector.TownMap.Roads.InitialiseBuildingAddresses();
        Sector.Zombies.InitialiseNew();
        Sector.TownMap.SetTownName("Testville");
        AgentGroupBuilder.CreateNewGroup(Player, templates.AgentTemplateManager.SurvivorTemplate);
        StartClock();
        AgentGroupBuilder.AddToSector(Player, Sector.TownMap.Buildings.ToHashSet());
        House = Player.Survivors.First().Place.CurrentLocation;
        Church = Sector.TownMap.Buildings.First(b => b.Flag == LocationTemplate.Flags.CHURCH);
        var start = StartScenario();
        Sector.Zombies.AddSleepers(start.Startup.StartingSleepersMultiplier);
        Sector.Zombies.TryAddWalkers(start.Startup.StartingWalkers);
        House.VisitState = Location.VisitStates.BREACHED;
        House.Knowledge.SetKnowledge(1.0f, TimeManager.GameWorldTime);
        Open(Domain, null);
    }

    private void Build(ScenarioTemplate.Labels scenario, string east)
    {
        var templates = Data.DataTemplates;
        var places = templates.PlaceTemplates;
        Begin(scenario);

        // The east building is a plain one (no special flag), as the scenario's flare needs, or
        // the place east names.
        Func<Location.Categories, bool, LocationTemplate> kind = (category, plain) =>
            places.GetLocationTemplates().OrderBy(t => plain ? t.Flag != LocationTemplate.Flags.NONE : false).First(t => t.Category == category);
        // Buildings keep off the town's edge, where the roamers come in, as the town planner
        // places them; streets and fields have one outdoor partition each, as it gives them.
        var grid = new Location[5, 5];
        for (var x = 0; x < 5; x++)
            for (var y = 0; y < 5; y++)
            {
                var building = y == 2 && (x == 1 || x == 3);
                var template = building && x == 3 && east != null ? places.GetLocationTemplates().First(t => t.Name == east)
                    : kind(x == 2 ? Location.Categories.ROAD : building ? Location.Categories.BUILDING : Location.Categories.FIELD, x == 3);
                grid[x, y] = new Location(template, Sector, new Vector3(x, y, 0), Vector3.one);
                if (!building) new Partition(places.GetPartitionTemplates().First(t => t.Name == (x == 2 ? "Road" : "Outdoor space")), grid[x, y], Vector3.zero, new Vector3(20, 20, 1));
            }
        House = grid[1, 2];
        Church = grid[3, 2];
        Corner = grid[0, 0];
        Sector.TownMap.TownCentre = new Point(2, 2);
        Sector.TownMap.InitialiseLookup(false);
        for (var x = 0; x < 5; x++)
            for (var y = 0; y < 5; y++)
            {
                if (x < 4) grid[x, y].Hierarchy.RegisterConnection(grid[x + 1, y], true);
                if (y < 4) grid[x, y].Hierarchy.RegisterConnection(grid[x, y + 1], true);
            }
        Sector.TownMap.Roads.RegisterRoad(new Assets.Scripts.WorldData.Places.Data.Road(Assets.Scripts.WorldData.Places.Data.RoadData.RoadTypes.MAIN,
            Enumerable.Range(0, 5).Select(y => grid[2, y]).ToList()));
        foreach (var building in new[] { House, Church })
        {
            var rooms = building.Template.ChildRules.Keys.Cast<PartitionTemplate>().ToList();
            var a = new Partition(rooms[0], building, new Vector3(0, 0, 0), new Vector3(2, 2, 1));
            var b = new Partition(rooms[1 % rooms.Count], building, new Vector3(2, 0, 0), new Vector3(2, 2, 1));
            var c = new Partition(rooms[2 % rooms.Count], building, new Vector3(0, 2, 0), new Vector3(2, 2, 1));
            building.EntranceInfo.AddPortalAndRegisterConnection(a, b, new Vector3(2, 1, 0), new Vector3(2, 1, 0)).SetToStrength(40);
            building.EntranceInfo.AddPortalAndRegisterConnection(a, c, new Vector3(1, 2, 0), new Vector3(1, 2, 0));
        }
        foreach (var location in Sector.TownMap.AllLocations)
        {
            if (location.Hierarchy.Children.Any()) location.Borders.SetBorderData();
            else location.Borders.RefreshBorderLocations();
        }
        Sector.TownMap.Roads.InitialiseBuildingAddresses();
        Sector.Zombies.InitialiseNew();
        Sector.TownMap.SetTownName("Testville");
        AgentGroupBuilder.CreateNewGroup(Player, templates.AgentTemplateManager.SurvivorTemplate);
        StartClock();
        foreach (var survivor in Player.Survivors) survivor.Place.MoveTo(House);
        foreach (var item in templates.ArtifactTemplates.GetAllTemplates().Cast<ArtifactTemplate>().Take(6))
            ArtifactData.CreateAndAddNewArtifact(item, 2, Church);
        Open(Domain, null);
        StartScenario();
    }

    private void StartClock()
    {
        TimeManager.GameWorldTime = new DateTime(1985, 5, 5, 6, 0, 1);
        Sector.Time.StartTime = TimeManager.GameWorldTime;
    }

    /// <summary>
    /// The scenario's start: its places, conditions and shelf notes.
    /// </summary>
    private ScenarioTemplate StartScenario()
    {
        var scenario = Sector.Scenario.GetTemplate<ScenarioTemplate>();
        scenario.InitialiseGlobals();
        scenario.ConfigureCustomConditions(Domain);
        scenario.GenerateShelfItems(Player.Shelf);
        return scenario;
    }

    /// <summary>
    /// Makes the domain the loaded one, as a new game or a load does (session data only from a save).
    /// </summary>
    public static void Open(Domain domain, Dictionary<string, string> session)
    {
        var entity = GameEntityManager.GetNewGameEntityForWorld<DomainGameEntity>(parent: null);
        if (session != null)
        {
            entity.MarkAsDomainFromSave();
            entity.SetSessionData(session);
        }
        entity.WorldData = domain;
        entity.FinaliseGeneration();
    }

    public static void Stop()
    {
        if (DomainGameEntity.CurrentDomain != null) DomainGameEntity.UnloadFailedDomain();
        Assets.Scripts.WorldData.Broadcast.BroadcastRegister.ClearAll();
        // The start loads the modules itself, and refuses when they are loaded already.
        Core.UnloadCoreCustomModule();
        Module.UnloadAllModules();
        EngineHost.Reset();
    }

    public void Dispose()
    {
        Stop();
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }
}
