/*
 * Builds a new world, or loads a saved one, behind the loading screen, then hands control to
 * WorldGameState. Callers set the static fields before switching to this state. LoadingGame
 * selects the save-load coroutine; otherwise SelectedScenario, DifficultySettings and CustomGroup
 * drive generation. Both coroutines run as global coroutines and advance the loading bar between
 * stages. Both wrap the finished Domain in a new DomainGameEntity and finish the loading bar with
 * a callback that switches to WorldGameState.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.TownPlanner;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Core;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using UnityEngine;
using UnityEngine.Events;
using ZafehouseDiaries.GameStates;

namespace ZafehouseDiaries.GameStates
{
    using System.Linq;

    public class WorldGenerationGameState : GameState, INonPlayableGameState, INodelessGameState
    {
        #region Fields and Properties

        /// <summary>
        /// Read on every activation and never reset here, so the last chosen scenario carries over
        /// to the next new game.
        /// </summary>
        public static ScenarioTemplate.Labels SelectedScenario = ScenarioTemplate.Labels.NO_SURVIVORS;
        /// <summary>
        /// Passed to PlayerController during generation, then cleared to null once activation has
        /// started the coroutine.
        /// </summary>
        public static DifficultySettings DifficultySettings = null;
        public static CustomGroup CustomGroup = null;
        /// <summary>
        /// Set by the caller before activation and cleared inside DoGameLoad, so a later activation
        /// generates a new world unless the flag is set again.
        /// </summary>
        public static bool LoadingGame
        {
            get;
            set;
        }

        /// <summary>
        /// Invoked once per new game, after the starting firearms and protection gear are given and
        /// before the starting entry is generated. It is not raised when a save is loaded.
        /// </summary>
        public static UnityEvent OnPostAgentItemAssignment = new UnityEvent();

        #endregion

        #region Methods

        public override void OnInitialisation()
        {
        }

        public override void OnGameStateActivation()
        {
            // This runs before the load/generate branch, so it also fires when a save is loaded
            // while SelectedScenario still holds TUTORIAL.
            if (SelectedScenario == ScenarioTemplate.Labels.TUTORIAL)
            {
                TutorialDirector.MarkTutorialAsPlayed();
            }

            if (LoadingGame)
            {
                Events.StartGlobalCoroutine(DoGameLoad());
            }
            else
            {
                // The arguments are evaluated here, so clearing the static fields just below does
                // not affect the running generation.
                Events.StartGlobalCoroutine(DoWorldGeneration(SelectedScenario, DifficultySettings, CustomGroup));
            }

            DifficultySettings = null;
            CustomGroup = null;
        }

        private void SetModelDataFromEntity()
        {
        }

        private IEnumerator CompleteLoadingProgress()
        {
            LoadingScreenDirector.FinishLoadingBar(() => GameStateManager.SetGameState<WorldGameState>());

            while (LoadingScreenDirector.IsProgressing)
            {
                yield return null;
            }

            yield return null;
        }

        /// <summary>
        /// Waits for the loading screen, then loads the save in a fixed order: places, place
        /// configuration, artifacts, agents, orders, globals, shelf and diary. FinaliseLoad runs
        /// before the domain is fetched, and CleanupLoad runs after. The loading bar advances
        /// between stages.
        /// </summary>
        private IEnumerator DoGameLoad()
        {
            LoadingScreenDirector.ShowLoadingScreen();
            WorldCamera.Enable();

            while (LoadingScreenDirector.IsProgressing)
            {
                yield return null;
            }

            TimeManager.PauseTime();

            // This dictionary is used here only for logging. It is passed on to the domain entity
            // and later to every entity that restores its own state.
            var SessionData = DataManager.Instance.LoadMiscSessionData();
            string originalVersion, currentVersion;
            if (SessionData.TryGetValue("OriginalGameVersion", out originalVersion))
            {
                Debugging.LogAlways($"[LOADING SAVE] Original save version: {originalVersion}");
            }
            else
            {
                Debugging.LogAlways("[LOADING SAVE] Original save version: None (pre-1.0.5)");
            }

            if (SessionData.TryGetValue("GameVersion", out currentVersion))
            {
                Debugging.LogAlways($"[LOADING SAVE] Current save version: {currentVersion}");
            }
            else
            {
                Debugging.LogAlways("[LOADING SAVE] Save version: None (likely 1.0.0)");
            }

            LoadingGame = false;

            DataManager.Instance.InitialiseLoad();

            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            DataManager.Instance.LoadBasePlaces();

            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            DataManager.Instance.ConfigurePlaces();

            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            DataManager.Instance.LoadArtifacts();

            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            var Entries = DataManager.Instance.LoadAgents();
            // Portraits are reserved as soon as the agents exist, using the same rules as for a
            // new game's survivors.
            ReservePortraits(Entries.Values);

            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            DataManager.Instance.LoadOrders();

            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            DataManager.Instance.LoadGlobals();

            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            DataManager.Instance.LoadShelf();

            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            DataManager.Instance.ConfigureDiary();

            DataManager.Instance.FinaliseLoad();

            var Domain = DataManager.Instance.GetLoadedDomain();
            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            DataManager.Instance.CleanupLoad();

            AssignDomainToEntity(Domain, SessionData);

            Debugging.LogAlways($"[SCENARIO - SAVE GAME] {Domain.ActiveSector.Scenario.GetTemplate().Label.ToString()}");

            // A loaded clock that sits on a whole minute gets one second added. A new game's start
            // time also gets one second added.
            if (TimeManager.GameWorldTime.Second == 0)
            {
                TimeManager.GameWorldTime = TimeManager.GameWorldTime.AddSeconds(1);
            }

            yield return LoadingScreenDirector.ProgressLoadingBar(-1.0f);

            // This must run after AssignDomainToEntity, because it reads the session data through
            // DomainGameEntity.CurrentDomain.
            foreach (var LoadEntity in Dalrolin.Linq.Enumerable.OfType<IGameEntitySupportsSaveLoad>(GameEntityManager.AllEntities).Consume())
            {
                LoadEntity.LoadState(DomainGameEntity.CurrentDomain.SessionData);
            }

            yield return LoadingScreenDirector.FinishLoadingBar(() => GameStateManager.SetGameState<WorldGameState>());
        }

        /// <summary>
        /// Builds a group from the custom agents in the pool, passing an empty exclusion set. It
        /// returns null when the pool is empty. Otherwise it takes up to five random members: a
        /// pool of three gives a group of three, and a pool of twelve gives five.
        /// </summary>
        private CustomGroup GetAutoCustomGroup()
        {
            var Pool = DataManager.Instance.DataTemplates.AgentTemplateManager.GetCustomAgentsInPool(
                new HashSet<string>());

            if (!Pool.Any())
                return null;

            var Group = new CustomGroup("Auto group", null);

            foreach (var member in Pool.Shuffle().Take(5).ToList())
            {
                Group.AddAgent(member);
            }

            return Group;
        }

        /// <summary>
        /// Creates a domain with a single sector from the first domain and sector templates. It
        /// sets up the scenario, player, town, layouts, artifacts, zombies, survivors, time and
        /// starting knowledge. Then it registers the domain with its entity and reinitialises the
        /// RNG. The steps depend on each other's results, so their order matters.
        /// </summary>
        private IEnumerator DoWorldGeneration(
            ScenarioTemplate.Labels baseScenario,
            DifficultySettings difficultySettings,
            CustomGroup group)
        {
            LoadingScreenDirector.ShowLoadingScreen();
            WorldCamera.Enable();

            while (LoadingScreenDirector.IsProgressing)
            {
                yield return null;
            }

            TimeManager.PauseTime();

            var templates = DataManager.Instance.DataTemplates;

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            var domainTemplate = templates.PlaceTemplates.GetDomainTemplates().First();
            var domain = new Domain(domainTemplate);
            var sectorTemplate = templates.PlaceTemplates.GetSectorTemplates().First();

            // The town map uses the current Rng seed.
            var sec = new Sector(sectorTemplate, domain)
            {
                TownMap =
                {
                    Seed = Rng.Seed
                }
            };

            // The scenario template is assigned and prepared for the new domain, and its events
            // are configured and checked. All of this happens before the player controller and the
            // town are built.
            sec.Scenario.AssignScenarioTemplate(
                templates.ScenarioTemplateManager.GetScenario(baseScenario));
            sec.Scenario.GetTemplate().PrepareForNewGame(domain);

            sec.Events.ConfigureIncludedEvents();

            sec.Scenario.CheckValidity();

            yield return LoadingScreenDirector.ProgressLoadingBar();

            var player = new PlayerController(sec, difficultySettings);

            sec.Players.RegisterPlayerController(player, true);

            Debugging.Log(sec.Scenario.GetReport());

            var townPlanner = new TownPlanner(sec, templates);
            townPlanner.Generate();

            yield return LoadingScreenDirector.ProgressLoadingBar();

            // A basic layout is generated for each child place of the sector hierarchy before
            // artifacts are distributed.
            foreach (PlaceData place in sec.Hierarchy.Children)
            {
                LayoutGenerator.SimpleGenerate(place as Location, templates);
            }

            yield return LoadingScreenDirector.ProgressLoadingBar();

            Debugging.Log("After town gen: " + stopWatch.Elapsed);

            // Artifacts are placed by rule and then by category rule, followed by a cleanup pass.
            // The elapsed time is logged after each step.
            ArtifactDistributor.DistributeByRule(sec, templates);
            Debugging.Log("After artifact rule gen: " + stopWatch.Elapsed);
            ArtifactDistributor.DistributeByCategoryRule(sec);
            Debugging.Log("After artifact cat gen: " + stopWatch.Elapsed);
            ArtifactDistributor.Cleanup(sec);

            // Buildings are sorted by X and then Y, so their complex layouts are generated in a
            // fixed spatial order.
            foreach (var building in sec.TownMap.Buildings.OrderBy(b => b.Spatial.X).ThenBy(b => b.Spatial.Y))
            {
                building.GenerateComplexLayout();
            }

            yield return LoadingScreenDirector.ProgressLoadingBar();

            Debugging.Log("After layout gen: " + stopWatch.Elapsed);

            sec.TownMap.Roads.InitialiseBuildingAddresses();
            sec.Zombies.InitialiseNew();

            Debugging.Log("After zombie init: " + stopWatch.Elapsed);

            yield return LoadingScreenDirector.ProgressLoadingBar();

            AssignTownNames(domain);

            // The group comes from the caller if one was given, otherwise from the auto group. If
            // neither exists, a default group is built from the survivor template.
            group = group ?? this.GetAutoCustomGroup();

            if (group == null)
            {
                var survivorTemplate = templates.AgentTemplateManager.SurvivorTemplate;
                AgentGroupBuilder.CreateNewGroup(player, survivorTemplate);
            }
            else
            {
                AgentGroupBuilder.CreateGroupFromCustomGroup(player, group);
            }

            if (group != null)
            {
                // Only a real custom group records its DbRef, cast to int, on the sector.
                sec.CustomGroupId = (int)group.DbRef;
            }

            ReservePortraits(domain.Player.Survivors);

            yield return LoadingScreenDirector.ProgressLoadingBar();

            stopWatch.Stop();
            Debugging.Log("Total world gen time: " + stopWatch.Elapsed);

            // The start date is today's month and day, placed 35 to 44 years in the past (Range is
            // presumably max-exclusive), at 06:00. For example, from 2030 the year falls between
            // 1986 and 1995. A 29 February date becomes 28 February when the chosen year is not a
            // leap year.
            var startYear = System.DateTime.Now.Year - Rng.Range(35, 45);
            TimeManager.GameWorldTime = new System.DateTime(
                year: startYear,
                month: System.DateTime.Now.Month,
                day: System.Math.Min(System.DateTime.Now.Day,
                    System.DateTime.DaysInMonth(startYear, System.DateTime.Now.Month)),
                hour: 6,
                minute: 0,
                second: 0);
            TimeManager.GameWorldTime = TimeManager.GameWorldTime.AddSeconds(1);

            sec.Time.StartTime = TimeManager.GameWorldTime;

            // Sorting on the boolean in descending order puts houses ahead of other buildings.
            var potentialLocations = sec.TownMap.Buildings.OrderByDescending(x => x.Flag == LocationTemplate.Flags.HOUSE)
                .ToHashSet();

            AgentGroupBuilder.AddToSector(player, potentialLocations);

            // This is for Kill Switch only
            if (sec.Scenario.GetTemplate().Label == ScenarioTemplate.Labels.KILL_SWITCH)
            {
                foreach (AgentWorldData Agent in sec.Agents.AgentsHere)
                {
                    Agent.Personal.Prejudice = null;
                    Agent.Personal.ForcedPrejudice = null;
                    Agent.Personal.Occupation = sec.Scenario.Data.AgentTemplateManager.GetCoreOccupations(true).First(
                        o => o.Flag == Occupation.Flags.SOLDIER);
                }

                // Every ordered pair of distinct agents is set to NEUTRAL. Five agents give twenty
                // calls.
                foreach (AgentWorldData Agent in sec.Agents.AgentsHere)
                {
                    foreach (AgentWorldData SubAgent in sec.Agents.AgentsHere)
                    {
                        if (Agent != SubAgent)
                        {
                            sec.Players.ActivePlayer.Social.SetRelationship(Agent, SubAgent,
                                SocialData.RelationshipStates.NEUTRAL);
                        }
                    }
                }
            }

            foreach (var survivor in player.Survivors)
            {
                Debugging.Log($"{survivor.Identity.FullName}: {survivor.Personal}\n{survivor.Place}");
            }

            yield return LoadingScreenDirector.ProgressLoadingBar();

            ArtifactDistributor.DistributeCustomArtifactsToStartLocations(sec);

            sec.Bombardment.CreateEstimates(5);

            var scen = sec.Scenario.GetTemplate<ScenarioTemplate>();
            scen.InitialiseGlobals();
            scen.ConfigureCustomConditions(domain);
            scen.GenerateShelfItems(sec.Players.ActivePlayer.Shelf);

            // Sleepers are scaled by the scenario multiplier. The same StartingWalkers count is
            // used both to add walkers and to scatter them.
            sec.Zombies.AddSleepers(scen.Startup.StartingSleepersMultiplier);
            sec.Zombies.TryAddWalkers(scen.Startup.StartingWalkers);
            sec.Zombies.TryScatterWalkers(scen.Startup.StartingWalkers);

            yield return LoadingScreenDirector.ProgressLoadingBar();

            // Each survivor's starting location is marked breached, made fully known at the start
            // time, and cleared of waste.
            foreach (var survivor in domain.Player.Survivors)
            {
                Location startLocation = survivor.Place.CurrentLocation;
                startLocation.VisitState = Location.VisitStates.BREACHED;
                startLocation.Knowledge.SetKnowledge(1.0f, TimeManager.GameWorldTime);
                startLocation.Waste.NukeWaste();
            }

            // Only the locations bordering the first agent's location are revealed.
            var firstSurvivor = sec.Agents.AgentsHere.First();

            foreach (var location in firstSurvivor.Place.CurrentLocation.Borders.BorderLocations.Values)
            {
                location.Knowledge.SetKnowledge(1.0f, TimeManager.GameWorldTime);
            }

            yield return LoadingScreenDirector.ProgressLoadingBar();

            // Null session data means the entity is not marked as loaded from a save.
            AssignDomainToEntity(domain, null);

            Debugging.LogAlways($"[SCENARIO - NEW GAME] {scen.Label.ToString()}");

            AgentGroupBuilder.AddStartingFirearms(player);
            AgentGroupBuilder.AddStartingProtectionGear(player);

            OnPostAgentItemAssignment.Invoke();

            scen.GenerateStartingEntry(sec);

            yield return LoadingScreenDirector.ProgressLoadingBar();

            // Hidden survivors are registered only when the scenario asks for a positive count.
            if (scen.Startup.HiddenSurvivors > 0)
            {
                player.RegisterHiddenSurvivors(scen.Startup.HiddenSurvivors);
            }

            Debugging.LogAssert(() => !DomainGameEntity.IsDomainLoaded || DomainGameEntity.CurrentDomain == null,
                "Domain should be loaded, but isn't!");

            // The RNG is reinitialised after all world randomness has been used and before the
            // loading bar finishes.
            Rng.Reinitialise();

            yield return LoadingScreenDirector.FinishLoadingBar(() => GameStateManager.SetGameState<WorldGameState>());
        }

        /// <summary>
        /// Collects the texture for each agent that has a portrait file name whose data is invalid
        /// or not custom. Valid custom portraits are skipped. All collected textures are marked
        /// unavailable in one call. The pooled set is released when the using block ends.
        /// </summary>
        private void ReservePortraits(IEnumerable<AgentWorldData> agents)
        {
            using (PooledHashSet<Texture2D> AllReservedTextures = PooledHashSet<Texture2D>.GetFreeCollection())
            {
                foreach (var Agent in agents)
                {
                    if (!string.IsNullOrEmpty(Agent.Identity.PortraitFileName))
                    {
                        var PortraitData = new PortraitDirector.SerialisedPortraitData(Agent.Identity.PortraitFileName);

                        if (!PortraitData.IsValid || !PortraitData.IsCustom)
                        {
                            PortraitDirector.GetPortraitForAgent(Agent, false, out var ReservedTexture, out var _);
                            AllReservedTextures.Add(ReservedTexture);
                        }
                    }
                }

                PortraitDirector.MarkPortraitsAsUnavailable(AllReservedTextures, true);
            }
        }

        /// <summary>
        /// Creates a new DomainGameEntity. A non-null sessionData marks the entity as coming from a
        /// save and stores that data. WorldData is assigned before FinaliseGeneration is called.
        /// </summary>
        private void AssignDomainToEntity(Domain domain, Dictionary<string, string> sessionData)
        {
            DomainGameEntity Entity = GameEntityManager.GetNewGameEntityForWorld<DomainGameEntity>(parent: null);

            if (sessionData != null)
            {
                Entity.MarkAsDomainFromSave();
                Entity.SetSessionData(sessionData);
            }

            Entity.WorldData = domain;
            Entity.FinaliseGeneration();
        }

        /// <summary>
        /// Gives each sector a two-word name drawn from shuffled town-name word lists, each cut to
        /// the sector count. When a list is shorter than the sector count, indexing past its end is
        /// caught and a random word from that list is used, so names can repeat. For example, with
        /// three sectors and two first words, the third sector's first word is picked from those
        /// two.
        /// </summary>
        private void AssignTownNames(Domain domain)
        {
            List<Sector> Sectors = domain.Hierarchy.Children.Cast<Sector>().ToList();
            List<string> TownFirst = DataManager.Instance.WordFamilies[(int)WordData.Families.TOWN_FIRST]
                .Shuffle().Take(Sectors.Count()).ToList();
            List<string> TownSecond = DataManager.Instance.WordFamilies[(int)WordData.Families.TOWN_SECOND]
                .Shuffle().Take(Sectors.Count()).ToList();

            for (var i = 0; i < Sectors.Count(); i++)
            {
                string First;
                try
                {
                    First = TownFirst[i];
                }
                catch
                {
                    First = NumericUtilities.Random(TownFirst);
                }

                string Second;
                try
                {
                    Second = TownSecond[i];
                }
                catch
                {
                    Second = NumericUtilities.Random(TownSecond);
                }

                Sectors[i].TownMap.SetTownName($"{First} {Second}");
            }
        }

        #endregion
    }
}
