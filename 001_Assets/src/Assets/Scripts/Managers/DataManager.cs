using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Assets.Scripts.Managers.Data;
using Assets.Scripts.Managers.Loading;
using Assets.Scripts.Managers.TextHelpers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Player.Shelf;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Misc;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Assets.Scripts.WorldData.Timelogs;
using Dalrolin.Data;
using Dalrolin.Text;
using Dalrolin.Unity;
using UnityEngine;
using Core = ZafehouseDiaries.Data.Module.Core;

namespace Assets.Scripts.Managers
{
    public class DataManager : Singleton<DataManager>
    {
#if UNITY_EDITOR
        private const bool USE_RELEASE_DATABASE = false;
#else
        private const bool USE_RELEASE_DATABASE = true;
#endif

        /// <summary>
        /// The database of the custom module that custom content is saved into.
        /// </summary>
        public const string CustomBaseDatabase = "Custom.Base";

        private const string MiscUserDataFile = "UserData.db";

        #region Content

        public ModuleTemplates DataTemplates { get; private set; } = new ModuleTemplates();

        public TextManager TextManager = new TextManager();

        public PhaseManager PhaseManager = new PhaseManager();

        public Dictionary<int, HashSet<string>> WordFamilies = new Dictionary<int, HashSet<string>>();

        public Dictionary<int, TextGeneration.ThemedWords> ThemedWordGenerators = new Dictionary<int, TextGeneration.ThemedWords>();

        public Dictionary<GenderDemographic.Flags, Dictionary<string, int>> FirstNames = new Dictionary<GenderDemographic.Flags, Dictionary<string, int>>();

        public Dictionary<string, int> SecondNames = new Dictionary<string, int>();

        public Dictionary<ArtifactQualityLevel.Flags, ArtifactQualityLevel> ArtifactQualityLevels = new Dictionary<ArtifactQualityLevel.Flags, ArtifactQualityLevel>();

        public HashSet<ScenarioTemplate> AvailableScenarios { get { return DataTemplates.ScenarioTemplateManager.GetAvailableScenarios(); } }

        /// <summary>
        /// Fires once stage 2 of <see cref="InitialiseData"/> has loaded.
        /// </summary>
        public event Action OnTemplateInitialisationComplete;

        #endregion

        private void Start()
        {
            StartCoroutine(LoadingManager.SwitchToSceneCoroutine(SCENE.MENU));
        }

        #region Initialisation

        /// <summary>
        /// Stage 0 loads the core module's databases, 1 the custom module's content (failing when
        /// its packs don't match the reference pack), 2 finishes the lookups and announces that
        /// the templates are ready. Returns whether the stage loaded.
        /// </summary>
        public bool InitialiseData(int stage)
        {
            try
            {
                switch (stage)
                {
                    case 0:
                        foreach (Database db in Core.GameCoreModule.Databases.Values)
                        {
                            LoadCoreTemplates(db);
                        }
                        // Phases, words, pronouns and names come from the reference pack only,
                        // as their registers take each entry once.
                        new BaseDataLoader().LoadAll(Core.ReferencePackDb.Connection);
                        break;
                    case 1:
                        if (!Core.CustomCoreModule.ValidPacks)
                        {
                            Debugging.LogAlways("[DATA] Custom content does not match the structure of " + Core.ReferencePackDb.Source);
                            return false;
                        }
                        ModuleLoader.LoadCustomTemplates();
                        break;
                    case 2:
                        DataTemplates.ArtifactTemplates.RefreshArtifactPropertyLookup();
                        DataTemplates.ArtifactTemplates.AssignFallbacksToIncompleteData();
                        DataTemplates.OutputCustomContent();
                        if (OnTemplateInitialisationComplete != null)
                        {
                            OnTemplateInitialisationComplete();
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("stage", stage, null);
                }
                return true;
            }
            catch (Exception e)
            {
                e.LogAlways();
                return false;
            }
        }

        /// <summary>
        /// Tables are read in dependency order: what a later table refers to by id or flag is
        /// registered first, and the tables linking two kinds of template come after both.
        /// </summary>
        private void LoadCoreTemplates(Database db)
        {
            MiscTemplateManager misc = DataTemplates.MiscTemplates;
            foreach (DataRow row in Rows(db, "biases")) misc.RegisterTemplate(new Bias(row, db));
            foreach (DataRow row in Rows(db, "time_windows"))
            {
                // Each window is also the condition an event names to run in it.
                TimeWindow window = new TimeWindow(row, db);
                misc.RegisterTimeWindow(window);
                DataTemplates.EventTemplateManager.RegisterCondition(new TimeWindowTemplate(window, row.GetString("short_name"), row, db));
            }
            foreach (DataRow row in Rows(db, "time_durations")) misc.RegisterTimeDuration(new TimeDuration(row, db));
            foreach (DataRow row in Rows(db, "antagonists")) misc.RegisterAntagonist(new Antagonist(row, db));
            foreach (DataRow row in Rows(db, "modifiers"))
            {
                Modifier modifier = CreateOfClass<Modifier>(row, row, db);
                modifier.RegisterDelays(row);
                misc.RegisterModifier(modifier);
            }

            ArtifactTemplateManager artifacts = DataTemplates.ArtifactTemplates;
            foreach (DataRow row in Rows(db, "artifact_categories")) artifacts.RegisterArtifactCategory(new ArtifactCategory(row, db));
            foreach (DataRow row in Rows(db, "components")) artifacts.RegisterComponentProperty(new ComponentTemplate(row, db));
            foreach (DataRow row in Rows(db, "quality_levels")) artifacts.RegisterArtifactQuality(new ArtifactQualityLevel(row, db));
            foreach (DataRow row in Rows(db, "concealment_states")) artifacts.RegisterConcealment(new ConcealmentState(row, db));
            foreach (DataRow row in Rows(db, "artifact_sets")) artifacts.RegisterArtifactSet(new ArtifactSet(row, db));

            AgentTemplateManager agents = DataTemplates.AgentTemplateManager;
            foreach (DataRow row in Rows(db, "body_part_categories")) agents.RegisterBodyPartCategory(new BodyPartCategory(row, db));
            foreach (DataRow row in Rows(db, "body_parts")) agents.RegisterBodyPart(new BodyPartTemplate(row, db, agents.GetBodyPartCategory(BodyPartFlag(row, "category"))));
            foreach (DataRow row in Rows(db, "severities")) agents.RegisterSeverity(new Severity(row, db));
            foreach (DataRow row in Rows(db, "injuries"))
            {
                agents.RegisterInjury(new InjuryTemplate(row, db, agents.GetSeverity((Severity.Flags)row.GetEnum(typeof(Severity.Flags), "starting_severity"))));
            }
            Dictionary<int, Demographic> demographics = new Dictionary<int, Demographic>();
            foreach (DataRow row in Rows(db, "demographics"))
            {
                Demographic demographic = CreateDemographic(row, db);
                demographics.Add(demographic.Id, demographic);
                agents.RegisterDemographic(demographic);
            }
            foreach (DataRow row in Rows(db, "vawgs")) agents.RegisterVawg(new Vawg(row, db));
            foreach (DataRow row in Rows(db, "prejudices"))
            {
                agents.RegisterPrejudice(new Prejudice(row, db, demographics[row.GetInt32("holder_id")], demographics[row.GetInt32("target_id")]));
            }
            foreach (DataRow row in Rows(db, "occupations")) agents.RegisterOccupation(new Occupation(row, db));
            foreach (DataRow row in Rows(db, "agents")) agents.RegisterTemplate(new AgentTemplate(row, db));

            foreach (DataRow row in Rows(db, "artifacts"))
            {
                artifacts.RegisterTemplate(new ArtifactTemplate(row, db, artifacts.GetArtifactCategory(row.GetInt32("category_id"))));
            }
            foreach (DataRow row in Rows(db, "artifact_components"))
            {
                Artifact(row).RegisterProperty(artifacts.GetComponentPropertyById(row.GetInt32("component_id")), row.GetInt32("value"));
            }
            foreach (DataRow row in Rows(db, "artifact_concealments"))
            {
                Artifact(row).RegisterConcealmentWeight(artifacts.GetConcealmentState(row.GetInt32("concealment_id")), row.GetInt32("weight"));
            }
            foreach (DataRow row in Rows(db, "artifact_final_bonuses"))
            {
                Artifact(row).RegisterFinalBonus((ArtifactWorldData.FinalBonuses)row.GetEnum(typeof(ArtifactWorldData.FinalBonuses), "bonus"), row.GetInt32("percent"));
            }
            foreach (DataRow row in Rows(db, "artifact_containers"))
            {
                Artifact(row).Containers.Add((ArtifactCategory.Flags)row.GetEnum(typeof(ArtifactCategory.Flags), "category"), row.GetInt32("capacity"));
            }
            foreach (ArtifactTemplate artifact in artifacts.GetAllTemplates().Cast<ArtifactTemplate>())
            {
                artifact.Refresh();
            }

            foreach (DataRow row in Rows(db, "places")) DataTemplates.PlaceTemplates.RegisterTemplateFromData(row, db);
            OrderTemplateManager orders = DataTemplates.OrderTemplateManager;
            foreach (DataRow row in Rows(db, "orders")) orders.RegisterTemplate(new OrderTemplate(row, db));

            LoadBiases(db, "occupation_vawg_biases", "occupation_order_biases", agents.GetOccupation);
            foreach (DataRow row in Rows(db, "modifier_vawg_adjustments"))
            {
                misc.GetModifier(row.GetInt32("modifier_id")).RegisterVawgAdjustment((Vawg.Flags)row.GetEnum(typeof(Vawg.Flags), "vawg"), row.GetInt32("adjustment"));
            }
            foreach (DataRow row in Rows(db, "modifier_order_adjustments"))
            {
                misc.GetModifier(row.GetInt32("modifier_id")).RegisterOrderAdjustment(orders.GetOrderTemplate(OrderFlag(row, "order_short_name")), row.GetAsPercent("percent"));
            }
            foreach (DataRow row in Rows(db, "modifier_place_chances"))
            {
                misc.GetModifier(row.GetInt32("modifier_id")).RegisterPlaceCondition((PlaceTemplate)DataTemplates.PlaceTemplates.GetTemplateByID(row.GetInt32("place_id")), row.GetAsPercent("percent_per_hour"));
            }
            foreach (DataRow row in Rows(db, "modifier_occupation_chances"))
            {
                misc.GetModifier(row.GetInt32("modifier_id")).RegisterOccupationCondition(agents.GetOccupation(row.GetInt32("occupation_id")), row.GetAsPercent("percent_per_hour"));
            }
            foreach (DataRow row in Rows(db, "modifier_other_modifier_chances"))
            {
                misc.GetModifier(row.GetInt32("modifier_id")).RegisterOtherModCondition(misc.GetModifier(row.GetInt32("other_modifier_id")), row.GetAsPercent("percent_per_hour"));
            }
            foreach (DataRow row in Rows(db, "injury_body_parts")) agents.GetInjury(row.GetInt32("injury_id")).RegisterBodyPartCategory(agents.GetBodyPartCategory(BodyPartFlag(row, "category")));
            foreach (DataRow row in Rows(db, "injury_treatments")) agents.GetInjury(row.GetInt32("injury_id")).RegisterTreatment(new InjuryTreatment(row));
            foreach (DataRow row in Rows(db, "injury_progressions"))
            {
                agents.GetInjury(row.GetInt32("injury_id")).RegisterProgression(agents.GetInjury(row.GetInt32("next_injury_id")), row.GetInt32("weight"));
            }
            foreach (DataRow row in Rows(db, "injury_causes"))
            {
                InjuryTemplate injury = agents.GetInjury(row.GetInt32("injury_id"));
                if (row.GetString("component") != null)
                {
                    injury.RegisterCause((ComponentTemplate.Flags)row.GetEnum(typeof(ComponentTemplate.Flags), "component"), row.GetInt32("weight"));
                }
                else
                {
                    injury.RegisterCause((Antagonist.Flags)row.GetEnum(typeof(Antagonist.Flags), "antagonist"), row.GetInt32("weight"));
                }
            }

            foreach (DataRow row in Rows(db, "survivor_count_conditions"))
            {
                DataTemplates.EventTemplateManager.RegisterCondition(new SurvivorCountTemplate(row.GetString("flag"), row, db));
            }
            EventTemplateManager conditions = DataTemplates.EventTemplateManager;
            foreach (DataRow row in Rows(db, "walker_count_conditions"))
            {
                conditions.RegisterCondition(new WalkerCountTemplate(row.GetString("flag"), row, db));
            }
            foreach (DataRow row in Rows(db, "survivor_status_conditions"))
            {
                conditions.RegisterCondition(new SurvivorStatusTemplate((Modifier.Flags)row.GetEnum(typeof(Modifier.Flags), "modifier"), row.GetString("flag"), row, db));
            }
            foreach (DataRow row in Rows(db, "survivor_activity_conditions"))
            {
                conditions.RegisterCondition(new SurvivorActivityTemplate(OrderFlag(row, "order_short_name"), row.GetString("flag"), row, db));
            }
            foreach (DataRow row in Rows(db, "relationship_conditions"))
            {
                conditions.RegisterCondition(new RelationshipAndGroups(row.GetString("flag"), row, db));
            }
            foreach (DataRow row in Rows(db, "room_conditions"))
            {
                conditions.RegisterCondition(new RoomRestriction((PartitionTemplate)DataTemplates.PlaceTemplates.GetTemplateByID(row.GetInt32("partition_id")), row.GetString("flag"), row, db));
            }
            foreach (DataRow row in Rows(db, "artifact_conditions"))
            {
                conditions.RegisterCondition(new ArtifactRestriction(Artifact(row), row.GetString("flag"), row, db));
            }
            foreach (DataRow row in Rows(db, "component_conditions"))
            {
                conditions.RegisterCondition(new ArtifactsWithComponentRestriction(artifacts.GetComponentPropertyById(row.GetInt32("component_id")), row.GetString("flag"), row, db));
            }
            foreach (DataRow row in Rows(db, "time_duration_conditions"))
            {
                conditions.RegisterCondition(new TimeDurationTemplate(misc.GetTimeDuration(row.GetInt32("duration_id")), row.GetString("flag"), row, db));
            }

            foreach (DataRow row in Rows(db, "events"))
            {
                // Conditions and outcomes named in event_conditions and event_outcomes.
                BaseEventTemplate template = CreateOfClass<BaseEventTemplate>(row, row, db);
                template.ConfigureSimpleConditions();
                template.ConfigureSimpleOutcomes();
                DataTemplates.EventTemplateManager.RegisterTemplate(template);
            }
            foreach (DataRow row in Rows(db, "location_conditions"))
            {
                // A location restriction has no flag an event could name it by, so its row names the event.
                conditions.GetEventTemplate(row.GetInt32("event_id")).RegisterCondition(new LocationRestriction((LocationTemplate)DataTemplates.PlaceTemplates.GetTemplateByID(row.GetInt32("place_id"))));
            }

            ScenarioTemplateManager scenarios = DataTemplates.ScenarioTemplateManager;
            foreach (DataRow row in Rows(db, "start_profiles")) scenarios.RegisterStartProfile(new StartProfile(row, db));
            foreach (DataRow row in Rows(db, "start_profile_occupations"))
            {
                scenarios.GetProfile(row.GetInt32("start_profile_id")).RegisterOccupation(agents.GetOccupation(row.GetInt32("occupation_id")), row.GetInt32("weight"));
            }
            foreach (DataRow row in Rows(db, "scenarios"))
            {
                scenarios.RegisterScenario(CreateOfClass<ScenarioTemplate>(row, scenarios.GetProfile(row.GetInt32("start_profile_id")), row, db));
            }
            foreach (DataRow row in Rows(db, "scenario_manual_orders"))
            {
                scenarios.GetScenario(row.GetInt32("scenario_id")).ManualOrders.Add(orders.GetOrderTemplate(OrderFlag(row, "order_short_name")));
            }
            foreach (DataRow row in Rows(db, "scenario_endings"))
            {
                scenarios.GetScenario(row.GetInt32("scenario_id")).RegisterCondition((EndingEventTemplate.EndingTypes)row.GetEnum(typeof(EndingEventTemplate.EndingTypes), "ending"),
                    DataTemplates.EventTemplateManager.GetCondition((ConditionTemplate.Flags)row.GetEnum(typeof(ConditionTemplate.Flags), "condition")), false);
            }
            foreach (DataRow row in Rows(db, "shelf_items"))
            {
                scenarios.RegisterShelfItemNameAndDesc((ShelfData.ShelfItemFlags)row.GetEnum(typeof(ShelfData.ShelfItemFlags), "flag"), row.GetString("name"), row.GetString("desc"));
            }
            foreach (DataRow row in Rows(db, "scenario_shelf_items"))
            {
                scenarios.GetScenario(row.GetInt32("scenario_id")).AssociateShelfItem((ShelfData.ShelfItemFlags)row.GetEnum(typeof(ShelfData.ShelfItemFlags), "flag"), row.GetBool("is_note"));
            }
            foreach (DataRow row in Rows(db, "scenario_difficulty_overrides"))
            {
                scenarios.GetScenario(row.GetInt32("scenario_id")).RegisterDifficultyOverride((DiffOption.DiffFlags)row.GetEnum(typeof(DiffOption.DiffFlags), "flag"), row.GetAsPercent("percent"));
            }
            foreach (DataRow row in Rows(db, "scenario_event_overrides"))
            {
                scenarios.GetScenario(row.GetInt32("scenario_id")).RegisterEventOverride(DataTemplates.EventTemplateManager.GetEventTemplate(row.GetInt32("event_id")),
                    row.GetAsPercent("percent_chance_included_in_game"), row.GetAsPercent("percent_chance"));
            }
            foreach (DataRow row in Rows(db, "scenario_location_overrides"))
            {
                scenarios.GetScenario(row.GetInt32("scenario_id")).RegisterLocationOverride(DataTemplates.PlaceTemplates.GetTemplateByID(row.GetInt32("place_id")) as LocationTemplate,
                    new MinMaxWeight(row.GetInt32("min"), row.GetInt32("max"), row.GetInt32("weight")));
            }

            ArtifactTemplate Artifact(DataRow row)
            {
                return (ArtifactTemplate)artifacts.GetTemplateByID(row.GetInt32("artifact_id"));
            }
        }

        /// <summary>
        /// Gives occupations their attribute and order biases from two tables: one row per
        /// occupation and attribute ("vawg"), one per occupation and order ("order_short_name"),
        /// each naming the bias flag. Custom packs keep the same for their occupations.
        /// </summary>
        public void LoadBiases(Database db, string vawgTable, string orderTable, Func<int, Occupation> occupation)
        {
            MiscTemplateManager misc = DataTemplates.MiscTemplates;
            foreach (DataRow row in Rows(db, vawgTable))
            {
                occupation(row.GetInt32("occupation_id")).RegisterVawgBias((Vawg.Flags)row.GetEnum(typeof(Vawg.Flags), "vawg"), misc.GetBiasTemplate(BiasFlag(row)));
            }
            foreach (DataRow row in Rows(db, orderTable))
            {
                occupation(row.GetInt32("occupation_id")).RegisterOrderBias(DataTemplates.OrderTemplateManager.GetOrderTemplate(OrderFlag(row, "order_short_name")), misc.GetBiasTemplate(BiasFlag(row)));
            }
        }

        private static Bias.Flags BiasFlag(DataRow row)
        {
            return (Bias.Flags)row.GetEnum(typeof(Bias.Flags), "bias");
        }

        private static OrderTemplate.Flags OrderFlag(DataRow row, string column)
        {
            return (OrderTemplate.Flags)row.GetEnum(typeof(OrderTemplate.Flags), column);
        }

        private static BodyPartCategory.Flags BodyPartFlag(DataRow row, string column)
        {
            return (BodyPartCategory.Flags)row.GetEnum(typeof(BodyPartCategory.Flags), column);
        }

        /// <summary>
        /// The "category" column names the demographic's class.
        /// </summary>
        private static Demographic CreateDemographic(DataRow row, Database db)
        {
            Demographic.Categories category = (Demographic.Categories)row.GetEnum(typeof(Demographic.Categories), "category");
            switch (category)
            {
                case Demographic.Categories.GENDER: return new GenderDemographic(row, db);
                case Demographic.Categories.AGE_GROUP: return new AgeDemographic(row, db);
                case Demographic.Categories.WEALTH: return new WealthDemographic(row, db);
                case Demographic.Categories.SEXUALITY: return new SexualityDemographic(row, db);
                case Demographic.Categories.EDUCATION: return new EducationDemographic(row, db);
                case Demographic.Categories.APPEARANCE: return new AppearanceDemographic(row, db);
                case Demographic.Categories.ANCESTRY: return new AncestryDemographic(row, db);
                default: throw new Exception("Couldn't find class for demographic category: " + category);
            }
        }

        /// <summary>
        /// Builds the subclass of T named by the row's "class" column from the given constructor
        /// arguments.
        /// </summary>
        private static T CreateOfClass<T>(DataRow row, params object[] args) where T : DataTemplate
        {
            string className = row.GetString("class");
            Type type = typeof(T).Assembly.GetTypes().FirstOrDefault(t => t.Name == className && typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
            {
                throw new Exception("Couldn't find " + typeof(T).Name + " class: " + className);
            }
            return (T)Activator.CreateInstance(type, args);
        }

        /// <summary>
        /// The rows of a table; none when the database lacks it, as packs may leave tables out.
        /// </summary>
        public static IEnumerable<DataRow> Rows(Database db, string table)
        {
            if (!db.DatabaseSummary.Tables.ContainsKey(table))
            {
                return Enumerable.Empty<DataRow>();
            }
            return Data.Utilities.PullData(db.Connection, table).Rows.Cast<DataRow>();
        }

        #endregion

        #region User data

        /// <summary>
        /// The user's data that outlives games (last build played, tutorials, challenges), as
        /// key and value; empty before the first save.
        /// </summary>
        public Dictionary<string, string> LoadMiscUserData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            string path = Path.Combine(Application.persistentDataPath, MiscUserDataFile);
            if (!File.Exists(path))
            {
                return data;
            }
            using (SQLiteConnection con = OpenMiscUserData(path))
            using (SQLiteCommand command = new SQLiteCommand("SELECT key, value FROM user_data", con))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    data[reader.GetString(0)] = reader.IsDBNull(1) ? null : reader.GetString(1);
                }
            }
            return data;
        }

        /// <summary>
        /// Replaces the stored user data with the given data. With backupExisting the previous
        /// file is first copied to a ".bak" file; with cleanupConnections the pooled connections
        /// are closed afterwards, so the file is not held open while a game runs.
        /// </summary>
        public void SaveMiscUserData(Dictionary<string, string> data, bool backupExisting = false, bool cleanupConnections = false)
        {
            DatabaseManager.Initialise();
            string path = Path.Combine(Application.persistentDataPath, MiscUserDataFile);
            if (backupExisting && File.Exists(path))
            {
                File.Copy(path, path + ".bak", true);
            }
            using (SQLiteConnection con = OpenMiscUserData(path))
            using (SQLiteTransaction transaction = con.BeginTransaction())
            {
                Execute(con, "DELETE FROM user_data");
                foreach (KeyValuePair<string, string> pair in data)
                {
                    Execute(con, "INSERT INTO user_data (key, value) VALUES (@key, @value)", "@key", pair.Key, "@value", pair.Value);
                }
                transaction.Commit();
            }
            if (cleanupConnections)
            {
                DatabaseManager.Instance.CleanupConnections();
            }
        }

        private static SQLiteConnection OpenMiscUserData(string path)
        {
            SQLiteConnection con = new SQLiteConnection("Data Source=" + path);
            con.Open();
            Execute(con, "CREATE TABLE IF NOT EXISTS user_data (key TEXT PRIMARY KEY, value TEXT)");
            return con;
        }

        /// <summary>
        /// Runs one statement; the arguments after the SQL are parameter names and values in
        /// pairs.
        /// </summary>
        private static long Execute(SQLiteConnection con, string sql, params object[] parameters)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, con))
            {
                for (int i = 0; i < parameters.Length; i += 2)
                {
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
                }
                command.ExecuteNonQuery();
            }
            return con.LastInsertRowId;
        }

        #endregion

        #region Session

        /// <summary>
        /// The session database: one table per thing saved, each row keyed by the id the save
        /// gives every place, entrance, artifact, agent, order and note, so rows can point at one
        /// another. Enums are stored by name, times as ticks.
        /// </summary>
        private static readonly string[] SessionSchema =
        {
            "CREATE TABLE session (key TEXT PRIMARY KEY, value TEXT)",
            "CREATE TABLE sector (id INTEGER, scenario TEXT, town_name TEXT, seed INTEGER, custom_group_id INTEGER, start_time INTEGER, end_time INTEGER, game_time INTEGER, " +
                "town_centre_x INTEGER, town_centre_y INTEGER, address_horizontal INTEGER, address_vertical INTEGER, survivors_in_town INTEGER, generator_id INTEGER, weather TEXT)",
            "CREATE TABLE difficulty (option TEXT, state TEXT)",
            "CREATE TABLE places (id INTEGER PRIMARY KEY, parent_id INTEGER, kind TEXT, template_id INTEGER, x REAL, y REAL, width REAL, length REAL, height REAL, knowledge REAL, " +
                "knowledge_time INTEGER, accessibility TEXT, visit_state TEXT, portrait TEXT, on_grid INTEGER, power_broken INTEGER, noise REAL, silent INTEGER, last_breach INTEGER, " +
                "walkers INTEGER, walker_attraction INTEGER, sleepers INTEGER)",
            "CREATE TABLE place_connections (place_id INTEGER, other_id INTEGER)",
            "CREATE TABLE roads (id INTEGER, prefix TEXT, road_type TEXT)",
            "CREATE TABLE road_locations (road_id INTEGER, position INTEGER, location_id INTEGER)",
            "CREATE TABLE entrances (id INTEGER, location_id INTEGER, room_a_id INTEGER, room_b_id INTEGER, x1 REAL, y1 REAL, z1 REAL, x2 REAL, y2 REAL, z2 REAL, strength INTEGER)",
            "CREATE TABLE traps (location_id INTEGER, entrance_id INTEGER, created_by_id INTEGER, trap_type TEXT, quality TEXT, uses INTEGER, name TEXT, even_hour_only INTEGER)",
            "CREATE TABLE artifacts (id INTEGER PRIMARY KEY, template_id INTEGER, template_source TEXT, place_id INTEGER, container_id INTEGER, concealment TEXT, corruption REAL, destroyed INTEGER)",
            "CREATE TABLE artifact_properties (artifact_id INTEGER, component TEXT, value INTEGER)",
            "CREATE TABLE artifact_modifications (artifact_id INTEGER, bonus TEXT, value REAL)",
            "CREATE TABLE agents (id INTEGER PRIMARY KEY, first_name TEXT, second_name TEXT, portrait TEXT, custom_portrait_file TEXT, db_ref INTEGER, custom_pack TEXT, pool TEXT, " +
                "age INTEGER, gender_id INTEGER, age_group_id INTEGER, wealth_id INTEGER, sexuality_id INTEGER, education_id INTEGER, appearance_id INTEGER, occupation_id INTEGER, " +
                "occupation_source TEXT, prejudice_id INTEGER, forced_prejudice_id INTEGER, vigor INTEGER, acuity INTEGER, wits INTEGER, grit INTEGER, rest REAL, satiation REAL, " +
                "hygiene REAL, infection REAL, place_id INTEGER, x REAL, y REAL, z REAL, survivor INTEGER, primary_id INTEGER, secondary_id INTEGER, obituary TEXT, antagonist TEXT, death_time INTEGER)",
            "CREATE TABLE injuries (agent_id INTEGER, template_id INTEGER, body_part_id INTEGER, start_time INTEGER, severity TEXT, treatment INTEGER, treatment_time INTEGER, self_healed INTEGER)",
            "CREATE TABLE rumours (agent_id INTEGER, type TEXT, text TEXT, time INTEGER)",
            "CREATE TABLE modifiers (agent_id INTEGER, flag TEXT, start_time INTEGER)",
            "CREATE TABLE relationships (agent_id INTEGER, other_id INTEGER, score INTEGER)",
            "CREATE TABLE hidden_survivors (location_id INTEGER, count INTEGER)",
            "CREATE TABLE orders (id INTEGER, location_id INTEGER, flag TEXT, origin_id INTEGER, destination_id INTEGER, risk TEXT, status TEXT, is_returning INTEGER, start_border TEXT, " +
                "stumbles INTEGER, speed_counter INTEGER, last_execution INTEGER)",
            "CREATE TABLE order_route (order_id INTEGER, position INTEGER, location_id INTEGER)",
            "CREATE TABLE order_settings (order_id INTEGER, key INTEGER, value TEXT)",
            "CREATE TABLE order_agents (order_id INTEGER, agent_id INTEGER)",
            "CREATE TABLE order_cargo (order_id INTEGER, artifact_id INTEGER)",
            "CREATE TABLE globals (id INTEGER, name TEXT, count INTEGER, real REAL, boolean INTEGER, timestamp INTEGER, text TEXT, primary_type TEXT, secondary_type TEXT)",
            "CREATE TABLE global_associations (global_id INTEGER, list INTEGER, position INTEGER, target_id INTEGER)",
            "CREATE TABLE shelf_items (id INTEGER, flag TEXT, kind TEXT, location_id INTEGER, raw_text TEXT, final_text TEXT, discovery_time INTEGER, discovered INTEGER, " +
                "state_name TEXT, state_count INTEGER, state_real REAL, state_boolean INTEGER, state_timestamp INTEGER)",
            "CREATE TABLE diary_entries (id INTEGER, type TEXT, location_id INTEGER, text TEXT, time INTEGER)",
            "CREATE TABLE diary_agents (entry_id INTEGER, agent_id INTEGER)",
            "CREATE TABLE diary_photos (name TEXT)",
            "CREATE TABLE calendar_notes (day INTEGER, text TEXT, symbol TEXT, creation_time INTEGER)",
            "CREATE TABLE map_notes (location_id INTEGER, type TEXT, text TEXT, symbol TEXT, creation_time INTEGER)",
            "CREATE TABLE bombard_estimates (location_id INTEGER, time INTEGER)"
        };

        private Database _loadDb;
        private Domain _loadedDomain;
        private Sector _loadedSector;
        private readonly Dictionary<long, PlaceData> _loadedPlaces = new Dictionary<long, PlaceData>();
        private readonly Dictionary<long, Entrance> _loadedEntrances = new Dictionary<long, Entrance>();
        private readonly Dictionary<long, ArtifactWorldData> _loadedArtifacts = new Dictionary<long, ArtifactWorldData>();
        private readonly Dictionary<long, AgentWorldData> _loadedAgents = new Dictionary<long, AgentWorldData>();

        private static string SessionPath
        {
            get { return DatabaseManager.GetDatabaseFilePath(DatabaseManager.Databases.Session); }
        }

        /// <summary>
        /// The session database as saved, or null when there is none.
        /// </summary>
        private static Database OpenSessionDatabase()
        {
            return DatabaseManager.DoesDatabaseFileExist(DatabaseManager.Databases.Session) ? Database.Open(File.ReadAllBytes(SessionPath), DatabaseManager.Databases.Session.ToString()) : null;
        }

        private static void WriteSessionDatabase(Database db)
        {
            using (FileStream stream = File.Create(SessionPath))
            {
                db.Save(stream, false);
            }
        }

        /// <summary>
        /// The saved game's key/values (versions, entity states); empty when there is no save.
        /// </summary>
        public Dictionary<string, string> LoadMiscSessionData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>(StringComparer.Ordinal);
            using (Database db = OpenSessionDatabase())
            {
                if (db != null)
                {
                    foreach (DataRow row in Rows(db, "session"))
                    {
                        data[row.GetString("key")] = row.GetString("value");
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Replaces the key/values of the saved game. The town half of a save written just before
        /// (a file with no key/values yet) is not backed up over the last complete save, which
        /// <see cref="SaveTown"/> has already kept.
        /// </summary>
        public void SaveMiscSessionData(Dictionary<string, string> data, bool backupExisting = false, bool cleanupConnections = false)
        {
            DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session);
            using (Database db = OpenSessionDatabase())
            {
                SQLiteConnection con = db.Connection;
                if (backupExisting && Rows(db, "session").Any())
                {
                    File.Copy(SessionPath, SessionPath + ".bak", true);
                }
                using (SQLiteTransaction transaction = con.BeginTransaction())
                {
                    Execute(con, "CREATE TABLE IF NOT EXISTS session (key TEXT PRIMARY KEY, value TEXT)");
                    Execute(con, "DELETE FROM session");
                    foreach (KeyValuePair<string, string> pair in data)
                    {
                        Execute(con, "INSERT INTO session (key, value) VALUES (@key, @value)", "@key", pair.Key, "@value", pair.Value);
                    }
                    transaction.Commit();
                }
                WriteSessionDatabase(db);
            }
            if (cleanupConnections)
            {
                DatabaseManager.Instance.CleanupConnections();
            }
        }

        /// <summary>
        /// Writes the town as the new session database, the last save kept as a backup: its
        /// places, artifacts, agents, orders and missions, global flags, shelf, diary and notes.
        /// </summary>
        public void SaveTown(Sector sector)
        {
            using (Database db = Database.Open((byte[])null, DatabaseManager.Databases.Session.ToString()))
            {
                SQLiteConnection con = db.Connection;
                Dictionary<object, long> ids = new Dictionary<object, long>();
                using (SQLiteTransaction transaction = con.BeginTransaction())
                {
                    foreach (string table in SessionSchema)
                    {
                        Execute(con, table);
                    }
                    SavePlaces(con, sector, ids);
                    SaveArtifacts(con, sector, ids);
                    SaveAgents(con, sector, ids);
                    SaveOrders(con, sector, ids);
                    SaveGlobals(con, (Domain)sector.Hierarchy.Parent, ids);
                    SaveShelfAndDiary(con, sector, ids);
                    transaction.Commit();
                }
                DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, true, true, true);
                WriteSessionDatabase(db);
            }
        }

        /// <summary>
        /// The id of a saved object, given on first use; null stays null.
        /// </summary>
        private static object SessionId(Dictionary<object, long> ids, object item)
        {
            if (item == null)
            {
                return null;
            }
            long id;
            if (!ids.TryGetValue(item, out id))
            {
                id = ids.Count + 1;
                ids.Add(item, id);
            }
            return id;
        }

        /// <summary>
        /// The id of an object saved already; null for one the save doesn't hold.
        /// </summary>
        private static object KnownId(Dictionary<object, long> ids, object item)
        {
            long id;
            return item != null && ids.TryGetValue(item, out id) ? (object)id : null;
        }

        private static object Ticks(DateTime? time)
        {
            return time.HasValue ? (object)time.Value.Ticks : null;
        }

        private static void SavePlaces(SQLiteConnection con, Sector sector, Dictionary<object, long> ids)
        {
            Domain domain = (Domain)sector.Hierarchy.Parent;
            ZombieData zombies = sector.Zombies;
            // Parents are numbered before their children, so loading in id order can build each
            // place under its parent.
            List<PlaceData> places = new List<PlaceData> { domain, sector };
            List<Location> locations = sector.TownMap.AllLocations.OrderBy(l => l.Spatial.X).ThenBy(l => l.Spatial.Y).ToList();
            places.AddRange(locations.Cast<PlaceData>());
            places.AddRange(locations.SelectMany(l => l.Hierarchy.Children.OrderBy(p => p.Spatial.X).ThenBy(p => p.Spatial.Y)));
            foreach (PlaceData place in places)
            {
                SessionId(ids, place);
            }
            foreach (PlaceData place in places)
            {
                Location location = place as Location;
                Partition partition = place as Partition;
                Execute(con, "INSERT INTO places (id, parent_id, kind, template_id, x, y, width, length, height, knowledge, knowledge_time, accessibility, visit_state, portrait, " +
                    "on_grid, power_broken, noise, silent, last_breach, walkers, walker_attraction, sleepers) VALUES (@id, @parent, @kind, @template, @x, @y, @width, @length, @height, " +
                    "@knowledge, @knowledgeTime, @accessibility, @visit, @portrait, @grid, @broken, @noise, @silent, @breach, @walkers, @attraction, @sleepers)",
                    "@id", ids[place], "@parent", KnownId(ids, place.Hierarchy.Parent), "@kind", place.GetType().Name, "@template", place.Template.Id,
                    "@x", place.Spatial.X, "@y", place.Spatial.Y, "@width", place.Spatial.Width, "@length", place.Spatial.Length, "@height", place.Spatial.Height,
                    "@knowledge", place.Knowledge.FreshnessPercent, "@knowledgeTime", Ticks(place.Knowledge.LastUpdated),
                    "@accessibility", location != null ? location.Accessibility.ToString() : null, "@visit", location != null ? location.VisitState.ToString() : null,
                    "@portrait", location != null ? location.PortraitFileName : null, "@grid", location != null && sector.TownMap.PowerGrid.IsLocationOnGrid(location),
                    "@broken", location != null && location.Power.IsBroken, "@noise", location != null ? (object)location.Noise.RawValue : null,
                    "@silent", location != null && location.Noise.IsSilentMode(), "@breach", location != null ? Ticks(location.MissionController.LastBreachHere) : null,
                    "@walkers", location != null ? (object)zombies.GetWalkersHere(location) : null, "@attraction", location != null ? (object)zombies.GetWalkerAttraction(location) : null,
                    "@sleepers", partition != null ? (object)zombies.GetSleepers(partition) : null);
                foreach (PlaceData other in place.Hierarchy.Connections.Where(o => ids.ContainsKey(o)))
                {
                    Execute(con, "INSERT INTO place_connections (place_id, other_id) VALUES (@place, @other)", "@place", ids[place], "@other", ids[other]);
                }
            }

            foreach (Location location in locations)
            {
                foreach (Entrance entrance in location.EntranceInfo.Entrances)
                {
                    Execute(con, "INSERT INTO entrances (id, location_id, room_a_id, room_b_id, x1, y1, z1, x2, y2, z2, strength) VALUES (@id, @location, @a, @b, @x1, @y1, @z1, @x2, @y2, @z2, @strength)",
                        "@id", SessionId(ids, entrance), "@location", ids[location], "@a", ids[entrance.RoomA], "@b", ids[entrance.RoomB], "@x1", entrance.Position1.x, "@y1", entrance.Position1.y,
                        "@z1", entrance.Position1.z, "@x2", entrance.Position2.x, "@y2", entrance.Position2.y, "@z2", entrance.Position2.z, "@strength", entrance.Strength);
                    if (entrance.Trap != null)
                    {
                        SaveTrap(con, entrance.Trap, ids[location], ids[entrance], null);
                    }
                }
                if (location.Traps.FieldTrap != null)
                {
                    SaveTrap(con, location.Traps.FieldTrap, ids[location], null, KnownId(ids, location.Traps.FieldTrap.CreatedByLocation));
                }
            }

            long roadId = 0;
            foreach (Road road in sector.TownMap.Roads.Roads.Values.SelectMany(r => r))
            {
                roadId++;
                Execute(con, "INSERT INTO roads (id, prefix, road_type) VALUES (@id, @prefix, @type)", "@id", roadId, "@prefix", road.Prefix, "@type", road.RoadType.ToString());
                for (int i = 0; i < road.Locations.Count; i++)
                {
                    Execute(con, "INSERT INTO road_locations (road_id, position, location_id) VALUES (@road, @position, @location)", "@road", roadId, "@position", i, "@location", ids[road.Locations[i]]);
                }
            }

            PlayerController player = sector.Players.ActivePlayer;
            Execute(con, "INSERT INTO sector (id, scenario, town_name, seed, custom_group_id, start_time, end_time, game_time, town_centre_x, town_centre_y, address_horizontal, " +
                "address_vertical, survivors_in_town, generator_id, weather) VALUES (@id, @scenario, @name, @seed, @group, @start, @end, @time, @cx, @cy, @ah, @av, @inTown, @generator, @weather)",
                "@id", ids[sector], "@scenario", sector.Scenario.GetTemplate().Label.ToString(), "@name", sector.TownMap.TownName, "@seed", sector.TownMap.Seed,
                "@group", sector.CustomGroupId, "@start", sector.Time.StartTime.Ticks, "@end", sector.Time.EndTime.Ticks, "@time", TimeManager.GameWorldTime.Ticks,
                "@cx", sector.TownMap.TownCentre.X, "@cy", sector.TownMap.TownCentre.Y,
                "@ah", sector.TownMap.Roads.AddressStartNumbers[LayoutGenerator.Orientations.HORIZONTAL], "@av", sector.TownMap.Roads.AddressStartNumbers[LayoutGenerator.Orientations.VERTICAL],
                "@inTown", player.SurvivorsInTown, "@generator", KnownId(ids, sector.TownMap.PowerGrid.GeneratorLocation), "@weather", sector.Weather.Currentweather.ToString());
            foreach (KeyValuePair<DiffOption.DiffFlags, DiffOption> option in player.Difficulty.Settings)
            {
                Execute(con, "INSERT INTO difficulty (option, state) VALUES (@option, @state)", "@option", option.Key.ToString(), "@state", option.Value.State.ToString());
            }
            foreach (KeyValuePair<Location, DateTime> estimate in sector.Bombardment.BombardmentEstimates)
            {
                Execute(con, "INSERT INTO bombard_estimates (location_id, time) VALUES (@location, @time)", "@location", ids[estimate.Key], "@time", estimate.Value.Ticks);
            }
            foreach (MapNote note in sector.TownMap.MapNotes.GetMapNotes())
            {
                Execute(con, "INSERT INTO map_notes (location_id, type, text, symbol, creation_time) VALUES (@location, @type, @text, @symbol, @time)",
                    "@location", ids[note.Location], "@type", note.GetType().FullName, "@text", note.Text, "@symbol", note.Symbol.ToString(), "@time", note.CreationTime.Ticks);
            }
        }

        private static void SaveTrap(SQLiteConnection con, Trap trap, long locationId, object entranceId, object createdById)
        {
            Execute(con, "INSERT INTO traps (location_id, entrance_id, created_by_id, trap_type, quality, uses, name, even_hour_only) VALUES (@location, @entrance, @createdBy, @type, @quality, @uses, @name, @even)",
                "@location", locationId, "@entrance", entranceId, "@createdBy", createdById, "@type", trap.TrapType.ToString(), "@quality", trap.Quality.ToString(), "@uses", trap.Uses,
                "@name", trap.Name, "@even", trap.EvenHourOnly);
        }

        /// <summary>
        /// Every artifact of the town: those lying in a partition (carried ones lie in their
        /// carrier's), those held in containers, carried and a mission's cargo.
        /// </summary>
        private static void SaveArtifacts(SQLiteConnection con, Sector sector, Dictionary<object, long> ids)
        {
            HashSet<ArtifactWorldData> saved = new HashSet<ArtifactWorldData>();
            IEnumerable<ArtifactWorldData> placed = sector.Artifacts.ArtifactsHere;
            IEnumerable<ArtifactWorldData> cargo = sector.TownMap.AllLocations.SelectMany(l => l.MissionController.MissionsHere).SelectMany(m => m.Cargo);
            IEnumerable<ArtifactWorldData> carried = sector.Players.ActivePlayer.Survivors.SelectMany(a => a.Inventory.All);
            foreach (ArtifactWorldData artifact in placed.Concat(cargo).Concat(carried).ToList())
            {
                SaveArtifact(con, artifact, null, ids, saved);
            }
        }

        private static void SaveArtifact(SQLiteConnection con, ArtifactWorldData artifact, ArtifactWorldData container, Dictionary<object, long> ids, HashSet<ArtifactWorldData> saved)
        {
            if (!saved.Add(artifact))
            {
                return;
            }
            object id = SessionId(ids, artifact);
            Execute(con, "INSERT INTO artifacts (id, template_id, template_source, place_id, container_id, concealment, corruption, destroyed) VALUES (@id, @template, @source, @place, @container, @concealment, @corruption, @destroyed)",
                "@id", id, "@template", artifact.Template.Id, "@source", artifact.Template.CustomSourceFilename, "@place", KnownId(ids, artifact.CurrentPartition),
                "@container", SessionId(ids, container), "@concealment", artifact.Concealment.Flag.ToString(), "@corruption", artifact.CorruptionChance, "@destroyed", artifact.IsDestroyed);
            foreach (KeyValuePair<ComponentTemplate.Flags, int> property in artifact.GetAllPropertyValues())
            {
                Execute(con, "INSERT INTO artifact_properties (artifact_id, component, value) VALUES (@id, @component, @value)", "@id", id, "@component", property.Key.ToString(), "@value", property.Value);
            }
            foreach (KeyValuePair<ArtifactWorldData.FinalBonuses, float> modification in artifact.GetFinalBonusModifiers())
            {
                Execute(con, "INSERT INTO artifact_modifications (artifact_id, bonus, value) VALUES (@id, @bonus, @value)", "@id", id, "@bonus", modification.Key.ToString(), "@value", modification.Value);
            }
            foreach (ArtifactWorldData contained in artifact.GetAllContainedArtifacts())
            {
                SaveArtifact(con, contained, artifact, ids, saved);
            }
        }

        /// <summary>
        /// The agents of the town, living and dead: identity, personal data, status, injuries,
        /// rumours, what they hold, where they are; then the survivors' relationships.
        /// </summary>
        private static void SaveAgents(SQLiteConnection con, Sector sector, Dictionary<object, long> ids)
        {
            PlayerController player = sector.Players.ActivePlayer;
            List<AgentWorldData> agents = sector.Agents.LivingAndDead.Concat(player.Survivors).Distinct().ToList();
            foreach (AgentWorldData agent in agents)
            {
                SessionId(ids, agent);
            }
            foreach (AgentWorldData agent in agents)
            {
                PersonalData personal = agent.Personal;
                StatusData status = agent.Status;
                CombatObituary combat = status.Obituary as CombatObituary;
                object id = ids[agent];
                Execute(con, "INSERT INTO agents (id, first_name, second_name, portrait, custom_portrait_file, db_ref, custom_pack, pool, age, gender_id, age_group_id, wealth_id, sexuality_id, " +
                    "education_id, appearance_id, occupation_id, occupation_source, prejudice_id, forced_prejudice_id, vigor, acuity, wits, grit, rest, satiation, hygiene, infection, place_id, " +
                    "x, y, z, survivor, primary_id, secondary_id, obituary, antagonist, death_time) VALUES (@id, @first, @second, @portrait, @portraitFile, @dbRef, @pack, @pool, @age, @gender, " +
                    "@ageGroup, @wealth, @sexuality, @education, @appearance, @occupation, @occupationSource, @prejudice, @forced, @vigor, @acuity, @wits, @grit, @rest, @satiation, @hygiene, " +
                    "@infection, @place, @x, @y, @z, @survivor, @primary, @secondary, @obituary, @antagonist, @death)",
                    "@id", id, "@first", agent.Identity.RawFirstName, "@second", agent.Identity.SecondName, "@portrait", agent.Identity.PortraitFileName,
                    "@portraitFile", agent.Identity.CustomPortraitDataFile, "@dbRef", agent.DbRef, "@pack", agent.CustomDataPackFile, "@pool", agent.PoolAvailability.ToString(),
                    "@age", personal.Age, "@gender", personal.Gender.Id, "@ageGroup", personal.AgeGroup.Id, "@wealth", personal.Wealth.Id, "@sexuality", personal.Sexuality.Id,
                    "@education", personal.Education.Id, "@appearance", personal.Appearance.Id, "@occupation", personal.Occupation.Id, "@occupationSource", personal.Occupation.CustomSourceFile,
                    "@prejudice", personal.Prejudice != null ? (object)personal.Prejudice.Id : null, "@forced", KnownId(ids, personal.ForcedPrejudice),
                    "@vigor", personal.GetBaseVawg(Vawg.Flags.VIGOR), "@acuity", personal.GetBaseVawg(Vawg.Flags.ACUITY), "@wits", personal.GetBaseVawg(Vawg.Flags.WITS),
                    "@grit", personal.GetBaseVawg(Vawg.Flags.GRIT), "@rest", status.Rest, "@satiation", status.Satiation, "@hygiene", status.Hygiene, "@infection", status.InfectionProgress,
                    "@place", KnownId(ids, agent.Place.CurrentPartition), "@x", agent.Place.Position.x, "@y", agent.Place.Position.y, "@z", agent.Place.Position.z,
                    "@survivor", agent.Controller == player, "@primary", KnownId(ids, agent.Inventory.Primary), "@secondary", KnownId(ids, agent.Inventory.Secondary),
                    "@obituary", status.IsDead ? status.Obituary.Flag.ToString() : null, "@antagonist", combat != null ? combat.Antag.ToString() : null,
                    "@death", status.IsDead ? (object)status.Obituary.TimeOfDeath.Ticks : null);
                foreach (Injury injury in status.GetInjuries())
                {
                    Execute(con, "INSERT INTO injuries (agent_id, template_id, body_part_id, start_time, severity, treatment, treatment_time, self_healed) VALUES (@agent, @template, @part, @start, @severity, @treatment, @treatmentTime, @healed)",
                        "@agent", id, "@template", injury.Template.Id, "@part", injury.BodyPart.Id, "@start", injury.StartTime.Ticks, "@severity", injury.CurrentSeverity.Flag.ToString(),
                        "@treatment", injury.ActiveTreatment != null ? (object)injury.Template.Treatments.IndexOf(injury.ActiveTreatment) : null,
                        "@treatmentTime", Ticks(injury.TreatmentApplied), "@healed", injury.SelfHealed);
                }
                foreach (KeyValuePair<Type, ExtTimeStamp<string>> rumour in personal.RumourHistory)
                {
                    Execute(con, "INSERT INTO rumours (agent_id, type, text, time) VALUES (@agent, @type, @text, @time)",
                        "@agent", id, "@type", rumour.Key.FullName, "@text", rumour.Value.Association, "@time", rumour.Value.Timestamp.Ticks);
                }
                SaveModifiers(con, status.Modifiers, id);
            }
            foreach (AgentWorldData agent in player.Survivors)
            {
                foreach (AgentWorldData other in player.Survivors.Where(o => o != agent))
                {
                    Execute(con, "INSERT INTO relationships (agent_id, other_id, score) VALUES (@agent, @other, @score)",
                        "@agent", ids[agent], "@other", ids[other], "@score", player.Social.GetRelationship(agent, other));
                }
            }
            SaveModifiers(con, player.Modifiers, null);
            foreach (KeyValuePair<Location, int> hidden in player.HiddenSurvivors)
            {
                Execute(con, "INSERT INTO hidden_survivors (location_id, count) VALUES (@location, @count)", "@location", ids[hidden.Key], "@count", hidden.Value);
            }
        }

        /// <summary>
        /// The modifiers held by an agent, or by the player when the agent id is null, with the
        /// time each began.
        /// </summary>
        private static void SaveModifiers(SQLiteConnection con, ModifierData modifiers, object agentId)
        {
            foreach (Modifier modifier in modifiers.GetMods())
            {
                Execute(con, "INSERT INTO modifiers (agent_id, flag, start_time) VALUES (@agent, @flag, @time)",
                    "@agent", agentId, "@flag", modifier.Flag.ToString(), "@time", modifiers.GetModStartTime(modifier.Flag).Ticks);
            }
        }

        /// <summary>
        /// The orders that have survivors assigned or settings chosen, and every mission with its
        /// destination, risk, survivors and cargo.
        /// </summary>
        private static void SaveOrders(SQLiteConnection con, Sector sector, Dictionary<object, long> ids)
        {
            long orderId = 0;
            foreach (Location location in sector.TownMap.AllLocations)
            {
                IEnumerable<Order> orders = location.Orders.AllOrders.Where(o => o.Assigned.Any() || o.GetOptionSettings().Any());
                foreach (Order order in orders.Concat(location.MissionController.MissionsHere.Cast<Order>()))
                {
                    orderId++;
                    Mission mission = order as Mission;
                    Execute(con, "INSERT INTO orders (id, location_id, flag, origin_id, destination_id, risk, status, is_returning, start_border, stumbles, speed_counter, last_execution) " +
                        "VALUES (@id, @location, @flag, @origin, @destination, @risk, @status, @returning, @border, @stumbles, @speed, @execution)",
                        "@id", orderId, "@location", ids[location], "@flag", order.Template.Flag.ToString(), "@origin", mission != null ? KnownId(ids, mission.Origin) : null,
                        "@destination", mission != null ? KnownId(ids, mission.Destination) : null, "@risk", mission != null ? mission.RiskAversion.ToString() : null,
                        "@status", mission != null ? mission.Status.ToString() : null, "@returning", mission != null && mission.IsReturning,
                        "@border", mission != null ? mission.StartBorder.ToString() : null, "@stumbles", mission != null ? (object)mission.Stumbles : null,
                        "@speed", mission != null ? (object)mission.SpeedCounter : null, "@execution", mission != null ? Ticks(mission.LastExecution) : null);
                    foreach (KeyValuePair<int, string> setting in order.GetOptionSettings())
                    {
                        Execute(con, "INSERT INTO order_settings (order_id, key, value) VALUES (@order, @key, @value)", "@order", orderId, "@key", setting.Key, "@value", setting.Value);
                    }
                    foreach (AgentWorldData agent in order.Assigned.Where(a => ids.ContainsKey(a)))
                    {
                        Execute(con, "INSERT INTO order_agents (order_id, agent_id) VALUES (@order, @agent)", "@order", orderId, "@agent", ids[agent]);
                    }
                    if (mission != null)
                    {
                        for (int i = 0; i < mission.Route.Count; i++)
                        {
                            Execute(con, "INSERT INTO order_route (order_id, position, location_id) VALUES (@order, @position, @location)", "@order", orderId, "@position", i, "@location", ids[mission.Route[i]]);
                        }
                        foreach (ArtifactWorldData artifact in mission.Cargo.Where(a => ids.ContainsKey(a)))
                        {
                            Execute(con, "INSERT INTO order_cargo (order_id, artifact_id) VALUES (@order, @artifact)", "@order", orderId, "@artifact", ids[artifact]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Global flags with their values and the world objects they are linked to, by the type
        /// of each list.
        /// </summary>
        private static void SaveGlobals(SQLiteConnection con, Domain domain, Dictionary<object, long> ids)
        {
            long flagId = 0;
            foreach (GlobalFlag flag in domain.GlobalFlags.GetAllFlags())
            {
                flagId++;
                Type flagType = flag.GetType();
                Type[] types = flagType.IsGenericType ? flagType.GetGenericArguments() : new Type[0];
                Execute(con, "INSERT INTO globals (id, name, count, real, boolean, timestamp, text, primary_type, secondary_type) VALUES (@id, @name, @count, @real, @boolean, @time, @text, @primary, @secondary)",
                    "@id", flagId, "@name", flag.Name, "@count", flag.Count, "@real", flag.Real, "@boolean", flag.Boolean, "@time", Ticks(flag.Timestamp), "@text", flag.Text,
                    "@primary", types.Length > 0 ? types[0].FullName : null, "@secondary", types.Length > 1 ? types[1].FullName : null);
                string[] lists = types.Length == 1 ? new[] { "Associations" } : new[] { "PrimaryAssociations", "SecondaryAssociations" };
                for (int list = 0; list < types.Length; list++)
                {
                    System.Collections.IList targets = (System.Collections.IList)flagType.GetProperty(lists[list]).GetValue(flag, null);
                    // Only the places, artifacts and agents of the save can be linked again on load.
                    for (int i = 0; i < targets.Count; i++)
                    {
                        object target = KnownId(ids, targets[i]);
                        if (target != null)
                        {
                            Execute(con, "INSERT INTO global_associations (global_id, list, position, target_id) VALUES (@flag, @list, @position, @target)",
                                "@flag", flagId, "@list", list, "@position", i, "@target", target);
                        }
                    }
                }
            }
        }

        private static void SaveShelfAndDiary(SQLiteConnection con, Sector sector, Dictionary<object, long> ids)
        {
            PlayerController player = sector.Players.ActivePlayer;
            long itemId = 0;
            foreach (ShelfItem item in player.Shelf.AllShelfItems)
            {
                itemId++;
                SimpleFlag state = item.State;
                Execute(con, "INSERT INTO shelf_items (id, flag, kind, location_id, raw_text, final_text, discovery_time, discovered, state_name, state_count, state_real, state_boolean, state_timestamp) " +
                    "VALUES (@id, @flag, @kind, @location, @raw, @final, @time, @discovered, @stateName, @stateCount, @stateReal, @stateBoolean, @stateTime)",
                    "@id", itemId, "@flag", item.Flag.ToString(), "@kind", item.GetType().Name, "@location", KnownId(ids, item.StartingLocation), "@raw", item.RawText,
                    "@final", item.FinalText, "@time", Ticks(item.DiscoveryTime), "@discovered", player.Shelf.DiscoveredShelfItems.Contains(item),
                    "@stateName", state != null ? state.Name : null, "@stateCount", state != null ? state.Count : null, "@stateReal", state != null ? state.Real : null,
                    "@stateBoolean", state != null ? state.Boolean : null, "@stateTime", state != null ? Ticks(state.Timestamp) : null);
            }

            long entryId = 0;
            foreach (Entry entry in player.Diary.Entries)
            {
                entryId++;
                LoadedEntry loaded = entry as LoadedEntry;
                Execute(con, "INSERT INTO diary_entries (id, type, location_id, text, time) VALUES (@id, @type, @location, @text, @time)",
                    "@id", entryId, "@type", loaded != null ? loaded.EntryTypeName : entry.GetType().Name, "@location", KnownId(ids, entry.Location), "@text", entry.Text, "@time", entry.Timestamp.Ticks);
                foreach (AgentWorldData agent in entry.AgentsInvolved.Where(a => ids.ContainsKey(a)))
                {
                    Execute(con, "INSERT INTO diary_agents (entry_id, agent_id) VALUES (@entry, @agent)", "@entry", entryId, "@agent", ids[agent]);
                }
            }
            foreach (string photo in player.Diary.ItemPhotosDiscovered)
            {
                Execute(con, "INSERT INTO diary_photos (name) VALUES (@name)", "@name", photo);
            }
            foreach (CalendarNote note in sector.Calendar.GetNotes().Values.SelectMany(n => n))
            {
                Execute(con, "INSERT INTO calendar_notes (day, text, symbol, creation_time) VALUES (@day, @text, @symbol, @time)",
                    "@day", note.Day.Ticks, "@text", note.Text, "@symbol", note.Symbol.ToString(), "@time", note.CreationTime.Ticks);
            }
        }

        private static float GetFloat(DataRow row, string column)
        {
            return row.IsNull(column) ? 0f : Convert.ToSingle(row[column], System.Globalization.CultureInfo.InvariantCulture);
        }

        private static long? GetId(DataRow row, string column)
        {
            return row.IsNull(column) ? (long?)null : Convert.ToInt64(row[column], System.Globalization.CultureInfo.InvariantCulture);
        }

        private static DateTime? GetTime(DataRow row, string column)
        {
            return row.IsNull(column) ? (DateTime?)null : row.GetDateTime(column);
        }

        private static T GetFlag<T>(DataRow row, string column)
        {
            return (T)row.GetEnum(typeof(T), column);
        }

        private PlaceData LoadedPlace(DataRow row, string column)
        {
            long? id = GetId(row, column);
            return id.HasValue ? _loadedPlaces[id.Value] : null;
        }

        private AgentWorldData LoadedAgent(DataRow row, string column)
        {
            long? id = GetId(row, column);
            return id.HasValue ? _loadedAgents[id.Value] : null;
        }

        private ArtifactWorldData LoadedArtifact(DataRow row, string column)
        {
            long? id = GetId(row, column);
            return id.HasValue ? _loadedArtifacts[id.Value] : null;
        }

        private IEnumerable<DataRow> LoadRows(string table)
        {
            return Rows(_loadDb, table);
        }

        /// <summary>
        /// Opens the saved session database for the load steps that follow.
        /// </summary>
        public void InitialiseLoad()
        {
            CleanupLoad();
            _loadDb = OpenSessionDatabase();
            if (_loadDb == null)
            {
                throw new FileNotFoundException("No saved game to load", SessionPath);
            }
        }

        /// <summary>
        /// Builds the domain, the sector, its locations and their partitions, each under its
        /// parent with its spatial box.
        /// </summary>
        public void LoadBasePlaces()
        {
            PlaceTemplateManager templates = DataTemplates.PlaceTemplates;
            foreach (DataRow row in LoadRows("places").OrderBy(r => r.GetInt32("id")))
            {
                PlaceTemplate template = (PlaceTemplate)templates.GetTemplateByID(row.GetInt32("template_id"));
                Vector3 position = new Vector3(GetFloat(row, "x"), GetFloat(row, "y"), 0f);
                Vector3 dimensions = new Vector3(GetFloat(row, "width"), GetFloat(row, "length"), GetFloat(row, "height"));
                PlaceData place;
                switch (row.GetString("kind"))
                {
                    case "Domain":
                        place = _loadedDomain = new Domain((DomainTemplate)template);
                        break;
                    case "Sector":
                        place = _loadedSector = new Sector((SectorTemplate)template, (Domain)LoadedPlace(row, "parent_id"));
                        break;
                    case "Location":
                        place = new Location((LocationTemplate)template, (Sector)LoadedPlace(row, "parent_id"), position, dimensions);
                        break;
                    default:
                        place = new Partition((PartitionTemplate)template, (Location)LoadedPlace(row, "parent_id"), position, dimensions);
                        break;
                }
                _loadedPlaces.Add(row.GetInt32("id"), place);
            }
            _loadedDomain.IsDomainFromSave = true;
        }

        /// <summary>
        /// Gives the town its scenario, player and difficulty, then its connections, roads,
        /// entrances, borders, power grid, zombies, traps, knowledge and notes as saved.
        /// </summary>
        public void ConfigurePlaces()
        {
            Sector sector = _loadedSector;
            DataRow info = LoadRows("sector").First();
            TimeManager.GameWorldTime = info.GetDateTime("game_time");
            sector.Scenario.AssignScenarioTemplate(DataTemplates.ScenarioTemplateManager.GetScenario(GetFlag<ScenarioTemplate.Labels>(info, "scenario")));
            sector.Scenario.GetTemplate().PrepareForNewGame(_loadedDomain);
            sector.Events.ConfigureIncludedEvents();

            DifficultySettings difficulty = new DifficultySettings();
            foreach (DataRow row in LoadRows("difficulty"))
            {
                difficulty.ChangeSetting(GetFlag<DiffOption.DiffFlags>(row, "option"), GetFlag<DiffOption.States>(row, "state"));
            }
            PlayerController player = new PlayerController(sector, difficulty);
            sector.Players.RegisterPlayerController(player, true);
            player.SurvivorsInTown = info.GetBool("survivors_in_town");

            sector.TownMap.Seed = Convert.ToInt64(info["seed"]);
            sector.TownMap.SetTownName(info.GetString("town_name"));
            sector.TownMap.TownCentre = new Dalrolin.Core.Point(info.GetInt32("town_centre_x"), info.GetInt32("town_centre_y"));
            sector.CustomGroupId = info.GetInt32("custom_group_id");
            sector.Time.StartTime = info.GetDateTime("start_time");
            sector.Time.EndTime = info.GetDateTime("end_time");

            foreach (DataRow row in LoadRows("place_connections"))
            {
                LoadedPlace(row, "place_id").Hierarchy.RegisterConnection(LoadedPlace(row, "other_id"), false);
            }
            sector.TownMap.InitialiseLookup(true);

            RoadData roads = sector.TownMap.Roads;
            roads.AddressStartNumbers[LayoutGenerator.Orientations.HORIZONTAL] = info.GetInt32("address_horizontal");
            roads.AddressStartNumbers[LayoutGenerator.Orientations.VERTICAL] = info.GetInt32("address_vertical");
            List<DataRow> roadLocations = LoadRows("road_locations").ToList();
            foreach (DataRow row in LoadRows("roads"))
            {
                int id = row.GetInt32("id");
                List<Location> locations = roadLocations.Where(r => r.GetInt32("road_id") == id).OrderBy(r => r.GetInt32("position")).Select(r => (Location)LoadedPlace(r, "location_id")).ToList();
                roads.RegisterRoad(new Road(GetFlag<RoadData.RoadTypes>(row, "road_type"), locations) { Name = row.GetString("prefix") });
            }

            foreach (DataRow row in LoadRows("entrances"))
            {
                Location location = (Location)LoadedPlace(row, "location_id");
                Entrance entrance = location.EntranceInfo.AddPortalAndRegisterConnection((Partition)LoadedPlace(row, "room_a_id"), (Partition)LoadedPlace(row, "room_b_id"),
                    new Vector3(GetFloat(row, "x1"), GetFloat(row, "y1"), GetFloat(row, "z1")), new Vector3(GetFloat(row, "x2"), GetFloat(row, "y2"), GetFloat(row, "z2")));
                entrance.SetToStrength(row.GetInt32("strength"));
                _loadedEntrances.Add(row.GetInt32("id"), entrance);
            }
            foreach (DataRow row in LoadRows("traps"))
            {
                Trap.TrapOptions type = GetFlag<Trap.TrapOptions>(row, "trap_type");
                ArtifactQualityLevel.Flags quality = GetFlag<ArtifactQualityLevel.Flags>(row, "quality");
                Trap trap;
                long? entranceId = GetId(row, "entrance_id");
                if (entranceId.HasValue)
                {
                    Entrance entrance = _loadedEntrances[entranceId.Value];
                    trap = entrance.Trap = new EntranceTrap(entrance, type, quality);
                }
                else
                {
                    Location location = (Location)LoadedPlace(row, "location_id");
                    trap = location.Traps.FieldTrap = new FieldTrap(location, (Location)LoadedPlace(row, "created_by_id"), type, quality);
                }
                trap.Uses = row.GetInt32("uses");
                trap.Name = row.GetString("name");
                trap.EvenHourOnly = row.GetBool("even_hour_only");
            }

            List<Location> allLocations = sector.TownMap.AllLocations.ToList();
            foreach (Location location in allLocations)
            {
                if (location.Hierarchy.Children.Any())
                {
                    location.Borders.SetBorderData();
                }
                else
                {
                    location.Borders.RefreshBorderLocations();
                }
            }
            roads.InitialiseBuildingAddresses();

            sector.Zombies.InitialiseFromSave();
            // Set before the sleepers come back, so a storm has none to move.
            sector.Weather.ChangeWeather(GetFlag<WeatherData.Categories>(info, "weather"));
            Location generator = (Location)LoadedPlace(info, "generator_id");
            foreach (DataRow row in LoadRows("places"))
            {
                PlaceData place = _loadedPlaces[row.GetInt32("id")];
                DateTime? knowledgeTime = GetTime(row, "knowledge_time");
                place.Knowledge.SetKnowledge(GetFloat(row, "knowledge"), knowledgeTime ?? TimeManager.GameWorldTime, false, knowledgeTime.HasValue);
                Location location = place as Location;
                if (location != null)
                {
                    location.Accessibility = GetFlag<Location.Accessibilities>(row, "accessibility");
                    location.VisitState = GetFlag<Location.VisitStates>(row, "visit_state");
                    location.PortraitFileName = row.GetString("portrait");
                    location.Noise.SetNoise(GetFloat(row, "noise"));
                    if (row.GetBool("silent"))
                    {
                        location.Noise.ToggleSilentSurvivors();
                    }
                    location.MissionController.LastBreachHere = GetTime(row, "last_breach");
                    if (row.GetBool("on_grid"))
                    {
                        sector.TownMap.PowerGrid.SideloadGridLocation(location, location == generator);
                    }
                    if (row.GetBool("power_broken"))
                    {
                        location.Power.Break(false);
                    }
                    sector.Zombies.SetWalkerCount(location, row.GetInt32("walkers"));
                    if (row.GetInt32("walker_attraction") != 0)
                    {
                        sector.Zombies.ForceSetWalkerAttraction(location, row.GetInt32("walker_attraction"));
                    }
                }
                Partition partition = place as Partition;
                if (partition != null && row.GetInt32("sleepers") > 0)
                {
                    sector.Zombies.SetSleeperCount(partition, row.GetInt32("sleepers"));
                }
            }
            if (generator != null)
            {
                sector.TownMap.PowerGrid.GeneratorLocation = generator;
                sector.TownMap.PowerGrid.UpdateActiveCache();
            }

            foreach (DataRow row in LoadRows("bombard_estimates"))
            {
                sector.Bombardment.SideloadEstimate((Location)LoadedPlace(row, "location_id"), row.GetDateTime("time"));
            }
            foreach (DataRow row in LoadRows("map_notes"))
            {
                sector.TownMap.MapNotes.SideLoadMapNote((Location)LoadedPlace(row, "location_id"), row.GetString("type"), row.GetString("text"), row.GetDateTime("creation_time"),
                    GetFlag<WorldNote.Symbols>(row, "symbol"));
            }
        }

        /// <summary>
        /// Recreates every artifact from its template with its saved components, modifications
        /// and concealment, in its partition or inside its container.
        /// </summary>
        public void LoadArtifacts()
        {
            ArtifactTemplateManager templates = DataTemplates.ArtifactTemplates;
            List<DataRow> rows = LoadRows("artifacts").OrderBy(r => r.GetInt32("id")).ToList();
            foreach (DataRow row in rows)
            {
                string source = row.GetString("template_source");
                ArtifactTemplate template = source == null ? (ArtifactTemplate)templates.GetTemplateByID(row.GetInt32("template_id")) : templates.GetCustomArtifact(source, row.GetInt32("template_id"));
                ArtifactWorldData artifact = new ArtifactWorldData(template);
                artifact.Concealment = templates.GetConcealmentState(GetFlag<ConcealmentState.Flags>(row, "concealment"));
                artifact.CorruptionChance = GetFloat(row, "corruption");
                artifact.IsDestroyed = row.GetBool("destroyed");
                _loadedArtifacts.Add(row.GetInt32("id"), artifact);
            }
            foreach (DataRow row in LoadRows("artifact_properties"))
            {
                ArtifactWorldData artifact = LoadedArtifact(row, "artifact_id");
                ComponentTemplate.Flags component = GetFlag<ComponentTemplate.Flags>(row, "component");
                if (artifact.HasProperty(component))
                {
                    artifact.SetPropertyValue(component, row.GetInt32("value"));
                }
            }
            foreach (DataRow row in LoadRows("artifact_modifications"))
            {
                LoadedArtifact(row, "artifact_id").Modify(GetFlag<ArtifactWorldData.FinalBonuses>(row, "bonus"), GetFloat(row, "value"));
            }
            foreach (DataRow row in rows)
            {
                ArtifactWorldData artifact = LoadedArtifact(row, "id");
                PlaceData place = LoadedPlace(row, "place_id");
                if (place != null)
                {
                    ArtifactData.AddNewArtifact(artifact, place);
                }
                else if (!row.IsNull("container_id"))
                {
                    LoadedArtifact(row, "container_id").TryAddToContainer(artifact);
                }
            }
        }

        /// <summary>
        /// Recreates the agents in their partitions: survivors join the player, the dead are
        /// filed with their obituary; then injuries, rumours, modifiers and relationships. Returns them by their saved id.
        /// </summary>
        public Dictionary<long, AgentWorldData> LoadAgents()
        {
            AgentTemplateManager templates = DataTemplates.AgentTemplateManager;
            PlayerController player = _loadedSector.Players.ActivePlayer;
            List<DataRow> rows = LoadRows("agents").OrderBy(r => r.GetInt32("id")).ToList();
            foreach (DataRow row in rows)
            {
                AgentWorldData agent = new AgentWorldData(templates)
                {
                    DbRef = Convert.ToInt64(row["db_ref"]),
                    CustomDataPackFile = row.GetString("custom_pack"),
                    PoolAvailability = GetFlag<AgentWorldData.PoolAvailabilities>(row, "pool")
                };
                agent.Identity.FirstName = row.GetString("first_name");
                agent.Identity.SecondName = row.GetString("second_name");
                agent.Identity.PortraitFileName = row.GetString("portrait");
                agent.Identity.CustomPortraitDataFile = row.GetString("custom_portrait_file");

                PersonalData personal = agent.Personal;
                LoadDemographics(templates, personal, row);
                string occupationSource = row.GetString("occupation_source");
                personal.Occupation = templates.GetAllOccupations().First(o => o.Id == row.GetInt32("occupation_id") && o.CustomSourceFile == occupationSource);
                personal.Prejudice = row.IsNull("prejudice_id") ? null : templates.GetPrejudices().First(p => p.Id == row.GetInt32("prejudice_id"));
                LoadBaseVawg(personal, row);

                agent.Status.Rest = GetFloat(row, "rest");
                agent.Status.Satiation = GetFloat(row, "satiation");
                agent.Status.Hygiene = GetFloat(row, "hygiene");
                agent.Status.InfectionProgress = GetFloat(row, "infection");
                _loadedAgents.Add(row.GetInt32("id"), agent);
            }

            foreach (DataRow row in rows)
            {
                AgentWorldData agent = LoadedAgent(row, "id");
                agent.Personal.ForcedPrejudice = LoadedAgent(row, "forced_prejudice_id");
                if (row.GetBool("survivor"))
                {
                    player.RegisterSurvivor(agent);
                }
                Partition partition = (Partition)LoadedPlace(row, "place_id");
                if (partition != null)
                {
                    agent.Place.MoveTo(partition);
                    agent.Place.Position = new Vector3(GetFloat(row, "x"), GetFloat(row, "y"), GetFloat(row, "z"));
                }
                ArtifactWorldData primary = LoadedArtifact(row, "primary_id");
                if (primary != null)
                {
                    agent.Inventory.RestoreSlot(InventoryData.Slots.PRIMARY, primary);
                }
                ArtifactWorldData secondary = LoadedArtifact(row, "secondary_id");
                if (secondary != null)
                {
                    agent.Inventory.RestoreSlot(InventoryData.Slots.SECONDARY, secondary);
                }
                if (!row.IsNull("obituary"))
                {
                    Obituary.Flags cause = GetFlag<Obituary.Flags>(row, "obituary");
                    DateTime death = row.GetDateTime("death_time");
                    agent.Status.Kill(row.IsNull("antagonist") ? new Obituary(cause, agent, death) : new CombatObituary(GetFlag<Antagonist.Flags>(row, "antagonist"), cause, agent, death));
                }
            }

            foreach (DataRow row in LoadRows("injuries"))
            {
                AgentWorldData agent = LoadedAgent(row, "agent_id");
                InjuryTemplate template = templates.GetInjury(row.GetInt32("template_id"));
                Injury injury = new Injury(template, agent, templates.GetBodyPartTemplates().First(p => p.Id == row.GetInt32("body_part_id")), row.GetDateTime("start_time"))
                {
                    CurrentSeverity = templates.GetSeverity(GetFlag<Severity.Flags>(row, "severity")),
                    SelfHealed = row.GetBool("self_healed")
                };
                if (!row.IsNull("treatment"))
                {
                    injury.RestoreTreatment(template.Treatments[row.GetInt32("treatment")], GetTime(row, "treatment_time"));
                }
                agent.Status.RestoreInjury(injury);
            }
            foreach (DataRow row in LoadRows("rumours"))
            {
                LoadedAgent(row, "agent_id").Personal.SideloadRumour(row.GetString("type"), row.GetString("text"), row.GetDateTime("time"));
            }
            MiscTemplateManager misc = DataTemplates.MiscTemplates;
            foreach (DataRow row in LoadRows("modifiers"))
            {
                AgentWorldData agent = LoadedAgent(row, "agent_id");
                Modifier modifier = misc.GetModifier(GetFlag<Modifier.Flags>(row, "flag"));
                if (agent != null)
                {
                    agent.Status.Modifiers.AssignModifier(modifier, row.GetDateTime("start_time"));
                }
                else
                {
                    player.Modifiers.AssignModifier(modifier, row.GetDateTime("start_time"));
                }
            }
            foreach (DataRow row in LoadRows("relationships"))
            {
                player.Social.SetRelationship(LoadedAgent(row, "agent_id"), LoadedAgent(row, "other_id"), row.GetInt32("score"));
            }
            foreach (DataRow row in LoadRows("hidden_survivors"))
            {
                player.HiddenSurvivors[(Location)LoadedPlace(row, "location_id")] = row.GetInt32("count");
            }
            return _loadedAgents.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Sets the demographics and age kept in a row of agents or custom_agents. The age group
        /// setter rolls an age, so the saved age is set after it.
        /// </summary>
        public static void LoadDemographics(AgentTemplateManager templates, PersonalData personal, DataRow row)
        {
            personal.SetGender(LoadedDemographic<GenderDemographic>(templates, row, "gender_id"));
            personal.AgeGroup = LoadedDemographic<AgeDemographic>(templates, row, "age_group_id");
            personal.Age = row.GetInt32("age");
            personal.Wealth = LoadedDemographic<WealthDemographic>(templates, row, "wealth_id");
            personal.Sexuality = LoadedDemographic<SexualityDemographic>(templates, row, "sexuality_id");
            personal.Education = LoadedDemographic<EducationDemographic>(templates, row, "education_id");
            personal.Appearance = LoadedDemographic<AppearanceDemographic>(templates, row, "appearance_id");
        }

        /// <summary>
        /// Sets the base attributes kept in a row of agents or custom_agents.
        /// </summary>
        public static void LoadBaseVawg(PersonalData personal, DataRow row)
        {
            personal.SetBaseVawg(Vawg.Flags.VIGOR, row.GetInt32("vigor"));
            personal.SetBaseVawg(Vawg.Flags.ACUITY, row.GetInt32("acuity"));
            personal.SetBaseVawg(Vawg.Flags.WITS, row.GetInt32("wits"));
            personal.SetBaseVawg(Vawg.Flags.GRIT, row.GetInt32("grit"));
        }

        private static T LoadedDemographic<T>(AgentTemplateManager templates, DataRow row, string column) where T : Demographic
        {
            return templates.GetDemographic<T>().First(d => d.Id == row.GetInt32(column));
        }

        /// <summary>
        /// Puts the survivors back on their orders with the saved settings, and recreates the
        /// missions with their destination, risk, survivors and cargo.
        /// </summary>
        public void LoadOrders()
        {
            List<DataRow> settings = LoadRows("order_settings").ToList();
            List<DataRow> agents = LoadRows("order_agents").ToList();
            List<DataRow> cargo = LoadRows("order_cargo").ToList();
            List<DataRow> routes = LoadRows("order_route").ToList();
            foreach (DataRow row in LoadRows("orders").OrderBy(r => r.GetInt32("id")))
            {
                int id = row.GetInt32("id");
                Location location = (Location)LoadedPlace(row, "location_id");
                OrderTemplate.Flags flag = GetFlag<OrderTemplate.Flags>(row, "flag");
                Order order;
                Mission mission = null;
                if (!row.IsNull("destination_id"))
                {
                    Location origin = (Location)LoadedPlace(row, "origin_id");
                    order = mission = origin.MissionController.CreateMission(flag, (Location)LoadedPlace(row, "destination_id"), true);
                    mission.RiskAversion = GetFlag<Mission.RiskAversions>(row, "risk");
                    mission.SpeedCounter = row.GetInt32("speed_counter");
                    List<Location> route = routes.Where(r => r.GetInt32("order_id") == id).OrderBy(r => r.GetInt32("position")).Select(r => (Location)LoadedPlace(r, "location_id")).ToList();
                    mission.RestoreTravel(GetFlag<Mission.Statuses>(row, "status"), location, row.GetBool("is_returning"), route, GetFlag<Dalrolin.Data.BoxSpatial.Directions>(row, "start_border"),
                        row.GetInt32("stumbles"), GetTime(row, "last_execution"));
                }
                else
                {
                    order = location.Orders.AllOrders.First(o => o.Template.Flag == flag);
                }
                string[] values = settings.Where(s => s.GetInt32("order_id") == id).OrderBy(s => s.GetInt32("key")).Select(s => s.GetString("value")).ToArray();
                if (values.Length > 0)
                {
                    order.LoadOptionSettings(values);
                }
                foreach (DataRow agent in agents.Where(a => a.GetInt32("order_id") == id))
                {
                    order.SilentAssign(LoadedAgent(agent, "agent_id"));
                }
                if (mission != null)
                {
                    foreach (DataRow artifact in cargo.Where(c => c.GetInt32("order_id") == id))
                    {
                        mission.TryAddCargo(LoadedArtifact(artifact, "artifact_id"), false);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the saved global flags, each with its values and its linked world objects.
        /// </summary>
        public void LoadGlobals()
        {
            GlobalData globals = _loadedDomain.GlobalFlags;
            List<DataRow> associations = LoadRows("global_associations").ToList();
            foreach (DataRow row in LoadRows("globals"))
            {
                int id = row.GetInt32("id");
                string name = row.GetString("name");
                Type[] types = new[] { row.GetString("primary_type"), row.GetString("secondary_type") }.Where(t => t != null).Select(t => typeof(GlobalFlag).Assembly.GetType(t, true)).ToArray();
                object[] args = new object[] { name, false }.Concat(types.Select((type, list) =>
                {
                    System.Collections.IList targets = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                    foreach (DataRow association in associations.Where(a => a.GetInt32("global_id") == id && a.GetInt32("list") == list).OrderBy(a => a.GetInt32("position")))
                    {
                        targets.Add(LoadedWorldData(GetId(association, "target_id").Value));
                    }
                    return (object)targets;
                })).ToArray();
                Type flagType = types.Length == 0 ? typeof(GlobalFlag) : types.Length == 1 ? typeof(GlobalFlag<>).MakeGenericType(types) : typeof(GlobalFlag<,>).MakeGenericType(types);
                GlobalFlag flag = (GlobalFlag)Activator.CreateInstance(flagType, args);
                flag.Count = row.IsNull("count") ? (long?)null : Convert.ToInt64(row["count"]);
                flag.Real = row.IsNull("real") ? (float?)null : GetFloat(row, "real");
                flag.Boolean = row.IsNull("boolean") ? (bool?)null : row.GetBool("boolean");
                flag.Timestamp = GetTime(row, "timestamp");
                flag.Text = row.GetString("text");
                if (globals.FlagExists(name))
                {
                    globals.DeleteFlag(globals.GetFlag(name));
                }
                if (Enum.IsDefined(typeof(GlobalData.CoreFlags), name))
                {
                    globals.RegisterCoreFlag(flag);
                }
                else
                {
                    globals.Register(flag);
                }
            }
        }

        private object LoadedWorldData(long id)
        {
            PlaceData place;
            if (_loadedPlaces.TryGetValue(id, out place))
            {
                return place;
            }
            AgentWorldData agent;
            if (_loadedAgents.TryGetValue(id, out agent))
            {
                return agent;
            }
            return _loadedArtifacts[id];
        }

        /// <summary>
        /// Restores the shelf's items: where each starts, its text, its state and whether and
        /// when it was discovered.
        /// </summary>
        public void LoadShelf()
        {
            ShelfData shelf = _loadedSector.Players.ActivePlayer.Shelf;
            foreach (DataRow row in LoadRows("shelf_items").OrderBy(r => r.GetInt32("id")))
            {
                ShelfData.ShelfItemFlags flag = GetFlag<ShelfData.ShelfItemFlags>(row, "flag");
                Location location = (Location)LoadedPlace(row, "location_id");
                ShelfItem item = row.GetString("kind") == typeof(ShelfObject).Name ? (ShelfItem)new ShelfObject(flag, location, row.GetString("raw_text")) : new ShelfNote(flag, location, row.GetString("raw_text"));
                item.FinalText = row.GetString("final_text");
                item.DiscoveryTime = GetTime(row, "discovery_time");
                if (!row.IsNull("state_name"))
                {
                    item.State = new SimpleFlag(row.GetString("state_name"))
                    {
                        Count = row.IsNull("state_count") ? (long?)null : Convert.ToInt64(row["state_count"]),
                        Real = row.IsNull("state_real") ? (float?)null : GetFloat(row, "state_real"),
                        Boolean = row.IsNull("state_boolean") ? (bool?)null : row.GetBool("state_boolean"),
                        Timestamp = GetTime(row, "state_timestamp")
                    };
                }
                shelf.RegisterShelfItem(item);
                if (row.GetBool("discovered"))
                {
                    shelf.DiscoveredShelfItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Puts the diary's entries back in order, as loaded entries keeping their type name,
        /// with the photos seen and the calendar's notes.
        /// </summary>
        public void ConfigureDiary()
        {
            PlayerController player = _loadedSector.Players.ActivePlayer;
            List<DataRow> involved = LoadRows("diary_agents").ToList();
            List<Entry> entries = new List<Entry>();
            foreach (DataRow row in LoadRows("diary_entries").OrderBy(r => r.GetInt32("id")))
            {
                int id = row.GetInt32("id");
                HashSet<AgentWorldData> agents = new HashSet<AgentWorldData>(involved.Where(a => a.GetInt32("entry_id") == id).Select(a => LoadedAgent(a, "agent_id")));
                entries.Add(new LoadedEntry(row.GetString("type"), (Location)LoadedPlace(row, "location_id"), row.GetString("text"), row.GetDateTime("time"), agents));
            }
            player.Diary.SideLoadEntries(entries);
            foreach (DataRow row in LoadRows("diary_photos"))
            {
                player.Diary.ItemPhotosDiscovered.Add(row.GetString("name"));
            }
            foreach (DataRow row in LoadRows("calendar_notes"))
            {
                _loadedSector.Calendar.SideloadCalendarNote(row.GetString("text"), GetFlag<WorldNote.Symbols>(row, "symbol"), row.GetDateTime("creation_time"), row.GetDateTime("day"));
            }
        }

        /// <summary>
        /// Sets up the scenario's own win and lose conditions over the loaded town and starts a
        /// fresh random sequence, as a new game does after generation.
        /// </summary>
        public void FinaliseLoad()
        {
            _loadedSector.Scenario.GetTemplate().ConfigureCustomConditions(_loadedDomain);
            Dalrolin.Core.Rng.Reinitialise();
        }

        public Domain GetLoadedDomain()
        {
            return _loadedDomain;
        }

        /// <summary>
        /// Closes the session database and lets go of what the load kept.
        /// </summary>
        public void CleanupLoad()
        {
            if (_loadDb != null)
            {
                _loadDb.Dispose();
                _loadDb = null;
            }
            _loadedDomain = null;
            _loadedSector = null;
            _loadedPlaces.Clear();
            _loadedEntrances.Clear();
            _loadedArtifacts.Clear();
            _loadedAgents.Clear();
        }

        #endregion

        #region Custom content

        private static Database CustomDatabase(string source)
        {
            return Core.CustomCoreModule.Databases[source ?? CustomBaseDatabase];
        }

        /// <summary>
        /// Writes the special flags of one custom item, replacing those stored before.
        /// </summary>
        private static void SaveCustomFlags(SQLiteConnection con, string owner, long ownerId, Dictionary<string, string> flags)
        {
            Execute(con, "DELETE FROM custom_flags WHERE owner = @owner AND owner_id = @id", "@owner", owner, "@id", ownerId);
            foreach (KeyValuePair<string, string> flag in flags)
            {
                Execute(con, "INSERT INTO custom_flags (owner, owner_id, key, value) VALUES (@owner, @id, @key, @value)", "@owner", owner, "@id", ownerId, "@key", flag.Key, "@value", flag.Value);
            }
        }

        /// <summary>
        /// Stores the survivor in its source pack: names, portrait, demographics and occupation (by
        /// id), base attributes, prejudice and pool availability. One not yet stored gets its
        /// database id and is registered as custom content.
        /// </summary>
        public void SaveCustomAgent(AgentWorldData agent)
        {
            SQLiteConnection con = CustomDatabase(agent.CustomDataPackFile).Connection;
            PersonalData personal = agent.Personal;
            Occupation occupation = personal.Occupation;
            object[] values =
            {
                "@first", agent.Identity.RawFirstName, "@second", agent.Identity.SecondName, "@portrait", agent.Identity.PortraitFileName,
                "@portraitFile", agent.Identity.CustomPortraitDataFile, "@age", personal.Age, "@gender", personal.Gender.Id, "@ageGroup", personal.AgeGroup.Id,
                "@wealth", personal.Wealth.Id, "@sexuality", personal.Sexuality.Id, "@education", personal.Education.Id, "@appearance", personal.Appearance.Id,
                "@occupation", occupation.Id, "@occupationSource", occupation.CustomSourceFile, "@prejudice", personal.Prejudice != null ? (object)personal.Prejudice.Id : null,
                "@vigor", personal.GetBaseVawg(Vawg.Flags.VIGOR), "@acuity", personal.GetBaseVawg(Vawg.Flags.ACUITY), "@wits", personal.GetBaseVawg(Vawg.Flags.WITS),
                "@grit", personal.GetBaseVawg(Vawg.Flags.GRIT), "@pool", agent.PoolAvailability.ToString(), "@id", agent.DbRef
            };
            if (agent.DbRef < 0)
            {
                agent.DbRef = Execute(con, "INSERT INTO custom_agents (first_name, second_name, portrait_filename, custom_portrait_data_file, age, gender_id, age_group_id, wealth_id, sexuality_id, " +
                    "education_id, appearance_id, occupation_id, occupation_source, prejudice_id, vigor, acuity, wits, grit, pool_availability) VALUES (@first, @second, @portrait, @portraitFile, @age, " +
                    "@gender, @ageGroup, @wealth, @sexuality, @education, @appearance, @occupation, @occupationSource, @prejudice, @vigor, @acuity, @wits, @grit, @pool)", values);
                DataTemplates.AgentTemplateManager.RegisterCustomAgent(CustomBaseDatabase, agent);
            }
            else
            {
                Execute(con, "UPDATE custom_agents SET first_name = @first, second_name = @second, portrait_filename = @portrait, custom_portrait_data_file = @portraitFile, age = @age, " +
                    "gender_id = @gender, age_group_id = @ageGroup, wealth_id = @wealth, sexuality_id = @sexuality, education_id = @education, appearance_id = @appearance, occupation_id = @occupation, " +
                    "occupation_source = @occupationSource, prejudice_id = @prejudice, vigor = @vigor, acuity = @acuity, wits = @wits, grit = @grit, pool_availability = @pool WHERE id = @id", values);
            }
        }

        /// <summary>
        /// Removes the survivor and its places in groups from its source pack.
        /// </summary>
        public void DeleteAgent(AgentWorldData agent)
        {
            if (agent.DbRef < 0 || agent.CustomDataPackFile == null)
            {
                return;
            }
            SQLiteConnection con = CustomDatabase(agent.CustomDataPackFile).Connection;
            Execute(con, "DELETE FROM custom_group_agents WHERE agent_id = @id", "@id", agent.DbRef);
            Execute(con, "UPDATE custom_group_agents SET prejudice_agent_id = NULL WHERE prejudice_agent_id = @id", "@id", agent.DbRef);
            Execute(con, "DELETE FROM custom_agents WHERE id = @id", "@id", agent.DbRef);
            DataTemplates.AgentTemplateManager.TryDeleteCustomAgent(agent);
        }

        /// <summary>
        /// Stores the group with its agents and forced prejudices in its source pack; a group not
        /// yet stored gets its database id.
        /// </summary>
        public void SaveGroup(CustomGroup group)
        {
            Database db = CustomDatabase(group.CustomSourceFile);
            SQLiteConnection con = db.Connection;
            if (group.DbRef < 0)
            {
                group.DbRef = Execute(con, "INSERT INTO custom_groups (name, \"desc\") VALUES (@name, @desc)", "@name", group.Name, "@desc", group.Desc);
                group.CustomSourceFile = CustomBaseDatabase;
            }
            else
            {
                Execute(con, "UPDATE custom_groups SET name = @name, \"desc\" = @desc WHERE id = @id", "@name", group.Name, "@desc", group.Desc, "@id", group.DbRef);
            }
            Execute(con, "DELETE FROM custom_group_agents WHERE group_id = @id", "@id", group.DbRef);
            foreach (AgentWorldData agent in group.Agents)
            {
                AgentWorldData prejudice;
                group.ForcedPrejudices.TryGetValue(agent, out prejudice);
                Execute(con, "INSERT INTO custom_group_agents (group_id, agent_id, prejudice_agent_id) VALUES (@group, @agent, @prejudice)",
                    "@group", group.DbRef, "@agent", agent.DbRef, "@prejudice", prejudice != null ? (object)prejudice.DbRef : null);
            }
            SaveCustomFlags(con, "custom_groups", group.DbRef, group.CustomSpecialFlags);
        }

        public void DeleteGroup(CustomGroup group)
        {
            if (group.DbRef < 0)
            {
                return;
            }
            SQLiteConnection con = CustomDatabase(group.CustomSourceFile).Connection;
            Execute(con, "DELETE FROM custom_group_agents WHERE group_id = @id", "@id", group.DbRef);
            SaveCustomFlags(con, "custom_groups", group.DbRef, new Dictionary<string, string>());
            Execute(con, "DELETE FROM custom_groups WHERE id = @id", "@id", group.DbRef);
        }

        /// <summary>
        /// Stores the artifact with its components, bonuses and body parts in its source pack. One
        /// not from a pack yet (a new copy of a template) is added and registered as custom content.
        /// </summary>
        public void SaveCustomArtifact(ArtifactTemplate artifact)
        {
            Database db = CustomDatabase(artifact.CustomSourceFilename);
            SQLiteConnection con = db.Connection;
            object[] values =
            {
                "@name", artifact.Name, "@desc", artifact.Desc, "@plural", artifact.PluralName, "@caps", artifact.AlwaysCaps,
                "@category", artifact.Category.Id, "@count", artifact.ForceStartLocationDistribution,
                "@concealment", MostLikelyConcealment(artifact).ToString(), "@photo", artifact.PhotoFilename,
                "@utility", artifact.CustomUtilitySoundFiles.FirstOrDefault(), "@weapon", artifact.CustomWeaponSoundFiles.FirstOrDefault(), "@id", artifact.Id
            };
            if (artifact.CustomSourceFilename == null)
            {
                artifact.Id = (int)Execute(con, "INSERT INTO custom_artifacts (name, \"desc\", plural_name, always_caps, category_id, start_location_count, most_likely_concealment, photo_filename, utility_sound_filename, weapon_sound_filename) " +
                    "VALUES (@name, @desc, @plural, @caps, @category, @count, @concealment, @photo, @utility, @weapon)", values);
                DataTemplates.ArtifactTemplates.RegisterCustomTemplate(CustomBaseDatabase, artifact);
            }
            else
            {
                Execute(con, "UPDATE custom_artifacts SET name = @name, \"desc\" = @desc, plural_name = @plural, always_caps = @caps, category_id = @category, start_location_count = @count, " +
                    "most_likely_concealment = @concealment, photo_filename = @photo, utility_sound_filename = @utility, weapon_sound_filename = @weapon WHERE id = @id", values);
            }
            DeleteArtifactParts(con, artifact.Id);
            foreach (KeyValuePair<ComponentTemplate, int> component in artifact.GetComponentTemplates())
            {
                Execute(con, "INSERT INTO custom_artifact_components (artifact_id, component, value) VALUES (@id, @component, @value)", "@id", artifact.Id, "@component", component.Key.Flag.ToString(), "@value", component.Value);
            }
            foreach (KeyValuePair<ArtifactWorldData.FinalBonuses, float> bonus in artifact.BaseFinalBonuses)
            {
                Execute(con, "INSERT INTO custom_artifact_final_bonuses (artifact_id, bonus, percent) VALUES (@id, @bonus, @percent)", "@id", artifact.Id, "@bonus", bonus.Key.ToString(), "@percent", (int)Math.Round(bonus.Value * 100));
            }
            foreach (KeyValuePair<BodyPartCategory, float> part in artifact.BodyPartAssociation)
            {
                Execute(con, "INSERT INTO custom_artifact_body_parts (artifact_id, category, percent) VALUES (@id, @category, @percent)", "@id", artifact.Id, "@category", part.Key.Flag.ToString(), "@percent", (int)Math.Round(part.Value * 100));
            }
            SaveCustomFlags(con, "custom_artifacts", artifact.Id, artifact.CustomSpecialFlags);
        }

        private static void DeleteArtifactParts(SQLiteConnection con, int artifactId)
        {
            Execute(con, "DELETE FROM custom_artifact_components WHERE artifact_id = @id", "@id", artifactId);
            Execute(con, "DELETE FROM custom_artifact_final_bonuses WHERE artifact_id = @id", "@id", artifactId);
            Execute(con, "DELETE FROM custom_artifact_body_parts WHERE artifact_id = @id", "@id", artifactId);
        }

        /// <summary>
        /// The concealment state of the highest weight; visible for an artifact with none.
        /// </summary>
        private static ConcealmentState.Flags MostLikelyConcealment(ArtifactTemplate artifact)
        {
            Dictionary<ConcealmentState, int> weights = artifact.GetAllConcealmentStates();
            return weights.Any() ? weights.OrderByDescending(w => w.Value).First().Key.Flag : ConcealmentState.Flags.VISIBLE;
        }

        public void DeleteArtifact(ArtifactTemplate artifact)
        {
            if (artifact.Id < 0 || artifact.CustomSourceFilename == null)
            {
                return;
            }
            SQLiteConnection con = CustomDatabase(artifact.CustomSourceFilename).Connection;
            DeleteArtifactParts(con, artifact.Id);
            SaveCustomFlags(con, "custom_artifacts", artifact.Id, new Dictionary<string, string>());
            Execute(con, "DELETE FROM custom_artifacts WHERE id = @id", "@id", artifact.Id);
            DataTemplates.ArtifactTemplates.TryDeleteCustomArtifact(artifact.CustomSourceFilename, artifact);
        }

        /// <summary>
        /// Stores the occupation with its biases in its source pack; one not from a pack yet is
        /// added and gets its database id.
        /// </summary>
        public void SaveCustomOccupation(Occupation occupation)
        {
            SQLiteConnection con = CustomDatabase(occupation.CustomSourceFile).Connection;
            if (occupation.CustomSourceFile == null)
            {
                occupation.Id = (int)Execute(con, "INSERT INTO custom_occupations (name, \"desc\", flag, plural_name) VALUES (@name, @desc, @flag, @plural)",
                    "@name", occupation.Name, "@desc", occupation.Desc, "@flag", occupation.Flag.ToString(), "@plural", occupation.PluralName);
                occupation.CustomSourceFile = CustomBaseDatabase;
            }
            else
            {
                Execute(con, "UPDATE custom_occupations SET name = @name, \"desc\" = @desc, flag = @flag, plural_name = @plural WHERE id = @id",
                    "@name", occupation.Name, "@desc", occupation.Desc, "@flag", occupation.Flag.ToString(), "@plural", occupation.PluralName, "@id", occupation.Id);
            }
            DeleteOccupationBiases(con, occupation.Id);
            foreach (Vawg.Flags vawg in Enum.GetValues(typeof(Vawg.Flags)))
            {
                Execute(con, "INSERT INTO custom_occupation_vawg_biases (occupation_id, vawg, bias) VALUES (@id, @vawg, @bias)", "@id", occupation.Id, "@vawg", vawg.ToString(), "@bias", occupation.GetVawgBias(vawg).Flag.ToString());
            }
            foreach (KeyValuePair<OrderTemplate, Bias> bias in occupation.GetOrderBiases())
            {
                Execute(con, "INSERT INTO custom_occupation_order_biases (occupation_id, order_short_name, bias) VALUES (@id, @order, @bias)", "@id", occupation.Id, "@order", bias.Key.Flag.ToString(), "@bias", bias.Value.Flag.ToString());
            }
            SaveCustomFlags(con, "custom_occupations", occupation.Id, occupation.CustomSpecialFlags);
        }

        private static void DeleteOccupationBiases(SQLiteConnection con, int occupationId)
        {
            Execute(con, "DELETE FROM custom_occupation_vawg_biases WHERE occupation_id = @id", "@id", occupationId);
            Execute(con, "DELETE FROM custom_occupation_order_biases WHERE occupation_id = @id", "@id", occupationId);
        }

        public void DeleteOccupation(Occupation occupation)
        {
            if (occupation.Id < 0 || occupation.CustomSourceFile == null)
            {
                return;
            }
            SQLiteConnection con = CustomDatabase(occupation.CustomSourceFile).Connection;
            DeleteOccupationBiases(con, occupation.Id);
            SaveCustomFlags(con, "custom_occupations", occupation.Id, new Dictionary<string, string>());
            Execute(con, "DELETE FROM custom_occupations WHERE id = @id", "@id", occupation.Id);
        }

        #endregion
    }
}
