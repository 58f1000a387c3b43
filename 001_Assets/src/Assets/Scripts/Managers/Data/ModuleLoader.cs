/*
 * Reloads the custom occupations, survivors, artifacts and groups of every pack database in the
 * custom module into the shared templates, tagging each item with the key of its pack.
 * LoadCustomTemplates clears the custom content first and then hands each pack to LoadPack.
 * LoadPack works in a fixed order, because later steps look up what earlier ones registered:
 * occupations and their biases, then survivors, then artifacts with their components, bonuses and
 * body parts, then groups. LoadFlags fills the special flags of occupations, artifacts and groups
 * from one shared flag table, and LoadCustomAgent rebuilds one survivor from its row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Data;
using Dalrolin.Unity;
using Core = ZafehouseDiaries.Data.Module.Core;

namespace Assets.Scripts.Managers.Data
{
    /// <summary>
    /// Loads the custom content (occupations, survivors, artifacts and groups) of the custom
    /// module's packs into the templates; each item keeps the name of the pack it came from.
    /// </summary>
    public static class ModuleLoader
    {
        #region Boilerplate

        private static DataManager DataManager { get { return Singleton<DataManager>.Instance; } }

        #endregion

        /// <summary>
        /// Drops the custom content loaded before and reads it again from the custom module, so
        /// edits saved into its packs show.
        /// </summary>
        public static void LoadCustomTemplates()
        {
            ModuleTemplates templates = DataManager.DataTemplates;
            // Runs before the loop, so the packs are registered onto emptied custom content.
            templates.ClearCustomContent();
            foreach (KeyValuePair<string, Database> pack in Core.CustomCoreModule.Databases)
            {
                LoadPack(templates, pack.Key, pack.Value);
            }
        }

        /// <summary>
        /// A group member or prejudice naming an agent the pack no longer holds is left out.
        /// </summary>
        private static void LoadPack(ModuleTemplates templates, string source, Database db)
        {
            AgentTemplateManager agents = templates.AgentTemplateManager;
            // Holds only this pack's occupations, keyed by id, for the bias lookup below. A
            // duplicate id in the table makes Add throw.
            Dictionary<int, Occupation> occupations = new Dictionary<int, Occupation>();
            foreach (DataRow row in DataManager.Rows(db, "custom_occupations"))
            {
                Occupation occupation = new Occupation(row, db);
                LoadFlags(db, "custom_occupations", occupation.Id, occupation.CustomSpecialFlags);
                agents.RegisterCustomOccupation(source, occupation);
                occupations.Add(occupation.Id, occupation);
            }
            // Runs only after every occupation row is read, since the lookup reads this
            // dictionary. An id that is not in this pack would throw KeyNotFoundException if it
            // were looked up.
            DataManager.LoadBiases(db, "custom_occupation_vawg_biases", "custom_occupation_order_biases", id => occupations[id]);
            // Survivors come after occupations because LoadCustomAgent may look up a custom
            // occupation of this pack, which was registered above.
            foreach (DataRow row in DataManager.Rows(db, "custom_agents"))
            {
                agents.RegisterCustomAgent(source, LoadCustomAgent(agents, row));
            }

            ArtifactTemplateManager artifacts = templates.ArtifactTemplates;
            foreach (DataRow row in DataManager.Rows(db, "custom_artifacts"))
            {
                ArtifactTemplate artifact = new ArtifactTemplate(row, db, artifacts.GetArtifactCategory(row.GetInt32("category_id")), true);
                LoadFlags(db, "custom_artifacts", artifact.Id, artifact.CustomSpecialFlags);
                artifacts.RegisterCustomTemplate(source, artifact);
            }
            // Components, final bonuses and body parts attach to artifacts already registered
            // above, found by pack and artifact id, so these loops must follow the artifact loop.
            foreach (DataRow row in DataManager.Rows(db, "custom_artifact_components"))
            {
                ComponentTemplate.Flags flag = (ComponentTemplate.Flags)row.GetEnum(typeof(ComponentTemplate.Flags), "component");
                artifacts.GetCustomArtifact(source, row.GetInt32("artifact_id")).RegisterProperty(artifacts.GetComponentPropertyByFlag(flag), row.GetInt32("value"));
            }
            foreach (DataRow row in DataManager.Rows(db, "custom_artifact_final_bonuses"))
            {
                ArtifactWorldData.FinalBonuses bonus = (ArtifactWorldData.FinalBonuses)row.GetEnum(typeof(ArtifactWorldData.FinalBonuses), "bonus");
                artifacts.GetCustomArtifact(source, row.GetInt32("artifact_id")).RegisterFinalBonus(bonus, row.GetInt32("percent"));
            }
            foreach (DataRow row in DataManager.Rows(db, "custom_artifact_body_parts"))
            {
                BodyPartCategory part = agents.GetBodyPartCategory((BodyPartCategory.Flags)row.GetEnum(typeof(BodyPartCategory.Flags), "category"));
                artifacts.GetCustomArtifact(source, row.GetInt32("artifact_id")).AssociateToBodyPart(part, row.GetAsPercent("percent"));
            }
            // Refresh runs once per artifact of this pack, after all of its properties are
            // attached.
            foreach (ArtifactTemplate artifact in artifacts.GetCustomArtifacts().Where(a => a.CustomSourceFilename == source))
            {
                artifact.Refresh();
            }

            // Maps this pack's survivors by their row id. ToDictionary throws if two of them share
            // a DbRef.
            Dictionary<long, AgentWorldData> packAgents = agents.GetCustomAgents().Where(a => a.CustomDataPackFile == source).ToDictionary(a => (long)a.DbRef);
            // The member table is read once and then filtered for each group.
            List<DataRow> members = DataManager.Rows(db, "custom_group_agents").ToList();
            foreach (DataRow row in DataManager.Rows(db, "custom_groups"))
            {
                CustomGroup group = new CustomGroup(row);
                group.CustomSourceFile = source;
                LoadFlags(db, "custom_groups", group.DbRef, group.CustomSpecialFlags);
                // Keeps a group's rows whose agent is in this pack. For example, a row with
                // agent_id 7 is dropped if the pack holds no survivor 7.
                List<DataRow> groupMembers = members.Where(m => m.GetInt32("group_id") == group.DbRef && packAgents.ContainsKey(m.GetInt32("agent_id"))).ToList();
                foreach (DataRow member in groupMembers)
                {
                    group.AddAgent(packAgents[member.GetInt32("agent_id")]);
                }
                // The null test on the string comes first, so GetInt32 is never asked for an empty
                // prejudice column.
                foreach (DataRow member in groupMembers.Where(m => m.GetString("prejudice_agent_id") != null && packAgents.ContainsKey(m.GetInt32("prejudice_agent_id"))))
                {
                    // Prejudices are stored one row per prejudiced agent, so each is forced one way.
                    group.ForcePrejudice(packAgents[member.GetInt32("agent_id")], packAgents[member.GetInt32("prejudice_agent_id")], false);
                }
                agents.RegisterGroup(group);
            }
        }

        /// <summary>
        /// Rebuilds a survivor stored by DataManager.SaveCustomAgent.
        /// </summary>
        private static AgentWorldData LoadCustomAgent(AgentTemplateManager agents, DataRow row)
        {
            AgentWorldData agent = new AgentWorldData(agents);
            agent.DbRef = row.GetInt32("id");
            agent.Identity.FirstName = row.GetString("first_name");
            agent.Identity.SecondName = row.GetString("second_name");
            agent.Identity.PortraitFileName = row.GetString("portrait_filename");
            agent.Identity.CustomPortraitDataFile = row.GetString("custom_portrait_data_file");
            agent.PoolAvailability = (AgentWorldData.PoolAvailabilities)row.GetEnum(typeof(AgentWorldData.PoolAvailabilities), "pool_availability");

            PersonalData personal = agent.Personal;
            DataManager.LoadDemographics(agents, personal, row);

            string occupationSource = row.GetString("occupation_source");
            int occupationId = row.GetInt32("occupation_id");
            // A null occupation_source means a core occupation looked up by id. Otherwise it is
            // the custom occupation with that pack and id, and First throws if there is none.
            personal.Occupation = occupationSource == null
                ? agents.GetOccupation(occupationId)
                : agents.GetCustomOccupations().First(o => o.CustomSourceFile == occupationSource && o.Id == occupationId);
            DataManager.LoadBaseVawg(personal, row);
            // A null prejudice_id leaves the survivor without a prejudice. A set id that matches
            // no prejudice makes First throw.
            if (row.GetString("prejudice_id") != null)
            {
                personal.Prejudice = agents.GetPrejudices().First(p => p.Id == row.GetInt32("prejudice_id"));
            }
            return agent;
        }

        /// <summary>
        /// Scans the whole custom_flags table on every call and keeps the rows for this owner table
        /// and id. When the same key appears twice, the later row overwrites the earlier one.
        /// </summary>
        private static void LoadFlags(Database db, string owner, long ownerId, Dictionary<string, string> flags)
        {
            foreach (DataRow row in DataManager.Rows(db, "custom_flags").Where(r => r.GetString("owner") == owner && r.GetInt32("owner_id") == ownerId))
            {
                flags[row.GetString("key")] = row.GetString("value");
            }
        }
    }
}
