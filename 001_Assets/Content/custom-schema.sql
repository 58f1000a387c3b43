-- The custom-content tables: the whole of Custom.Base, the seed of the user's custom module, and
-- (empty) part of Game.Data, the reference every custom pack's structure is checked against.
-- DataManager's Save/Delete members write them; ModuleLoader reads them back.
CREATE TABLE custom_occupations (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, plural_name TEXT);
CREATE TABLE custom_artifacts (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, plural_name TEXT NOT NULL, category_id INTEGER NOT NULL,
    always_caps INTEGER NOT NULL DEFAULT 0, start_location_count INTEGER NOT NULL DEFAULT -1, most_likely_concealment TEXT NOT NULL,
    photo_filename TEXT, utility_sound_filename TEXT, weapon_sound_filename TEXT);
-- component: ComponentTemplate.Flags member name.
CREATE TABLE custom_artifact_components (id INTEGER PRIMARY KEY, artifact_id INTEGER NOT NULL REFERENCES custom_artifacts (id), component TEXT NOT NULL, value INTEGER NOT NULL);
CREATE TABLE custom_groups (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT);
CREATE TABLE custom_group_agents (id INTEGER PRIMARY KEY, group_id INTEGER NOT NULL REFERENCES custom_groups (id), agent_id INTEGER NOT NULL, prejudice_agent_id INTEGER);
-- Special flags (key and value) of a custom item: owner is the item's table, owner_id its id.
CREATE TABLE custom_flags (id INTEGER PRIMARY KEY, owner TEXT NOT NULL, owner_id INTEGER NOT NULL, key TEXT NOT NULL, value TEXT);
-- Custom survivors: demographics (gender_id ... appearance_id) and prejudice_id are ids in Game.Data;
-- occupation_id is a core occupation, or one of custom_occupations of the pack occupation_source.
CREATE TABLE custom_agents (id INTEGER PRIMARY KEY, first_name TEXT, second_name TEXT NOT NULL, portrait_filename TEXT, custom_portrait_data_file TEXT, age INTEGER NOT NULL,
    gender_id INTEGER NOT NULL, age_group_id INTEGER NOT NULL, wealth_id INTEGER NOT NULL, sexuality_id INTEGER NOT NULL, education_id INTEGER NOT NULL, appearance_id INTEGER NOT NULL,
    occupation_id INTEGER NOT NULL, occupation_source TEXT, prejudice_id INTEGER, vigor INTEGER NOT NULL, acuity INTEGER NOT NULL, wits INTEGER NOT NULL, grit INTEGER NOT NULL,
    pool_availability TEXT NOT NULL DEFAULT 'ALWAYS');
-- Attribute (vawg: Vawg.Flags) and order (OrderTemplate.Flags) biases of custom occupations, as Bias.Flags.
CREATE TABLE custom_occupation_vawg_biases (id INTEGER PRIMARY KEY, occupation_id INTEGER NOT NULL REFERENCES custom_occupations (id), vawg TEXT NOT NULL, bias TEXT NOT NULL);
CREATE TABLE custom_occupation_order_biases (id INTEGER PRIMARY KEY, occupation_id INTEGER NOT NULL REFERENCES custom_occupations (id), order_short_name TEXT NOT NULL, bias TEXT NOT NULL);
-- Final bonuses (ArtifactWorldData.FinalBonuses) and protected body parts (BodyPartCategory.Flags) of custom artifacts, in percent.
CREATE TABLE custom_artifact_final_bonuses (id INTEGER PRIMARY KEY, artifact_id INTEGER NOT NULL REFERENCES custom_artifacts (id), bonus TEXT NOT NULL, percent INTEGER NOT NULL);
CREATE TABLE custom_artifact_body_parts (id INTEGER PRIMARY KEY, artifact_id INTEGER NOT NULL REFERENCES custom_artifacts (id), category TEXT NOT NULL, percent INTEGER NOT NULL);
