-- The content database's tables: what the template classes (DataTemplate(DataRow, Database) and its
-- subclasses), DataManager.InitialiseData and BaseDataLoader read. Every template row has id, name
-- and desc; flags and labels are stored as the names of the enum members they stand for.

-- Time: the phases of each hour (vwPhases) and the windows and durations events refer to.
CREATE TABLE phases (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, short_name TEXT NOT NULL,
    start_minute INTEGER NOT NULL, end_minute INTEGER NOT NULL, window_start INTEGER NOT NULL DEFAULT 0, window_end INTEGER NOT NULL DEFAULT 0);
CREATE TABLE time_windows (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, short_name TEXT NOT NULL, start_hour INTEGER NOT NULL, end_hour INTEGER NOT NULL);
CREATE TABLE time_durations (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, short_name TEXT NOT NULL, min_hours INTEGER NOT NULL, max_hours INTEGER NOT NULL);

-- Language: word families (1 themed filler words, 2 road names, 3 banned words, 4 and 5 the two
-- halves of town names), pronouns and names.
CREATE TABLE word_themes (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT);
CREATE TABLE words (id INTEGER PRIMARY KEY, theme_id INTEGER NOT NULL REFERENCES word_themes (id), word TEXT NOT NULL);
-- gender: GenderDemographic.Flags; pronoun_type, perspective, count: the Pronouns enums, by value.
CREATE TABLE pronouns (id INTEGER PRIMARY KEY, gender INTEGER NOT NULL, pronoun_type INTEGER NOT NULL, perspective INTEGER NOT NULL, count INTEGER NOT NULL, pronoun TEXT NOT NULL);
CREATE TABLE first_names (id INTEGER PRIMARY KEY, name TEXT NOT NULL, gender TEXT NOT NULL, weight INTEGER NOT NULL DEFAULT 1);
CREATE TABLE second_names (id INTEGER PRIMARY KEY, name TEXT NOT NULL, weight INTEGER NOT NULL DEFAULT 1);

-- Artifacts.
CREATE TABLE artifact_categories (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, tradeable INTEGER NOT NULL DEFAULT 0);
CREATE TABLE artifact_category_bonuses (id INTEGER PRIMARY KEY, category_id INTEGER NOT NULL REFERENCES artifact_categories (id), bonus TEXT NOT NULL);
CREATE TABLE components (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, category TEXT NOT NULL);
CREATE TABLE component_consumables (id INTEGER PRIMARY KEY, component_id INTEGER NOT NULL REFERENCES components (id), consumable_id INTEGER NOT NULL REFERENCES components (id));
-- Quality: the band (min to max) of an artifact's best final bonus, in percent.
CREATE TABLE quality_levels (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, min INTEGER NOT NULL, max INTEGER NOT NULL);
CREATE TABLE concealment_states (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL);
CREATE TABLE artifact_sets (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL);
CREATE TABLE artifacts (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, plural_name TEXT NOT NULL, category_id INTEGER NOT NULL REFERENCES artifact_categories (id),
    always_caps INTEGER NOT NULL DEFAULT 0, customisable INTEGER NOT NULL DEFAULT 0, photo_filename TEXT);
CREATE TABLE artifact_components (id INTEGER PRIMARY KEY, artifact_id INTEGER NOT NULL REFERENCES artifacts (id), component_id INTEGER NOT NULL REFERENCES components (id), value INTEGER NOT NULL);
CREATE TABLE artifact_concealments (id INTEGER PRIMARY KEY, artifact_id INTEGER NOT NULL REFERENCES artifacts (id), concealment_id INTEGER NOT NULL REFERENCES concealment_states (id), weight INTEGER NOT NULL);
CREATE TABLE artifact_final_bonuses (id INTEGER PRIMARY KEY, artifact_id INTEGER NOT NULL REFERENCES artifacts (id), bonus TEXT NOT NULL, percent INTEGER NOT NULL);

-- Places: type is PlaceTemplate.Categories; place_rules say which places each may hold.
CREATE TABLE places (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, type TEXT NOT NULL, abbreviated_name TEXT,
    width INTEGER NOT NULL DEFAULT 0, length INTEGER NOT NULL DEFAULT 0, height INTEGER NOT NULL DEFAULT 0, child_limit_min INTEGER NOT NULL DEFAULT 0, child_limit_max INTEGER NOT NULL DEFAULT 0,
    flag TEXT, category TEXT, photo_flag TEXT, town_map_importance INTEGER);
CREATE TABLE place_rules (id INTEGER PRIMARY KEY, parent_id INTEGER NOT NULL REFERENCES places (id), child_id INTEGER NOT NULL REFERENCES places (id),
    min INTEGER NOT NULL, max INTEGER NOT NULL, weight INTEGER NOT NULL);
CREATE TABLE place_positional_biases (id INTEGER PRIMARY KEY, place_id INTEGER NOT NULL REFERENCES places (id), bias TEXT NOT NULL, weight INTEGER NOT NULL);
-- What a location holds at the start: given artifacts, or any of a category.
CREATE TABLE location_artifacts (id INTEGER PRIMARY KEY, location_id INTEGER NOT NULL REFERENCES places (id), artifact_id INTEGER NOT NULL REFERENCES artifacts (id),
    min INTEGER NOT NULL, max INTEGER NOT NULL, weight INTEGER NOT NULL);
CREATE TABLE location_artifact_categories (id INTEGER PRIMARY KEY, location_id INTEGER NOT NULL REFERENCES places (id), category TEXT NOT NULL,
    min INTEGER NOT NULL, max INTEGER NOT NULL, weight INTEGER NOT NULL);

-- People.
CREATE TABLE demographics (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, category TEXT NOT NULL, flag TEXT NOT NULL,
    influences_portrait INTEGER NOT NULL DEFAULT 0, min_age INTEGER, max_age INTEGER);
CREATE TABLE prejudices (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, holder_id INTEGER NOT NULL REFERENCES demographics (id), target_id INTEGER NOT NULL REFERENCES demographics (id));
CREATE TABLE occupations (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, plural_name TEXT);
CREATE TABLE body_part_categories (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL);
CREATE TABLE body_parts (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, category TEXT NOT NULL);
CREATE TABLE severities (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, health_reduction INTEGER NOT NULL);
CREATE TABLE injuries (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, plural_name TEXT, starting_severity TEXT NOT NULL,
    self_healing INTEGER NOT NULL DEFAULT 0, duration_hours INTEGER, untreated_tooltip TEXT, cinematic_effect TEXT NOT NULL);
-- What each injury may affect, how it is treated, what it may turn into and what causes it (a
-- component of the weapon, or an antagonist).
CREATE TABLE injury_body_parts (id INTEGER PRIMARY KEY, injury_id INTEGER NOT NULL REFERENCES injuries (id), category TEXT NOT NULL);
CREATE TABLE injury_treatments (id INTEGER PRIMARY KEY, injury_id INTEGER NOT NULL REFERENCES injuries (id), component TEXT NOT NULL, cure_percent INTEGER NOT NULL, effect_hours INTEGER);
CREATE TABLE injury_progressions (id INTEGER PRIMARY KEY, injury_id INTEGER NOT NULL REFERENCES injuries (id), next_injury_id INTEGER NOT NULL REFERENCES injuries (id), weight INTEGER NOT NULL);
CREATE TABLE injury_causes (id INTEGER PRIMARY KEY, injury_id INTEGER NOT NULL REFERENCES injuries (id), component TEXT, antagonist TEXT, weight INTEGER NOT NULL);
-- Agent templates: the survivor template is the one with is_survivor set.
CREATE TABLE agents (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, is_survivor INTEGER NOT NULL DEFAULT 0);
CREATE TABLE vawgs (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, min INTEGER NOT NULL, max INTEGER NOT NULL);
CREATE TABLE biases (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL);
-- Each occupation's bias for every attribute (vawg) and every order.
CREATE TABLE occupation_vawg_biases (id INTEGER PRIMARY KEY, occupation_id INTEGER NOT NULL REFERENCES occupations (id), vawg TEXT NOT NULL, bias TEXT NOT NULL);
CREATE TABLE occupation_order_biases (id INTEGER PRIMARY KEY, occupation_id INTEGER NOT NULL REFERENCES occupations (id), order_short_name TEXT NOT NULL, bias TEXT NOT NULL);

-- Orders: one per OrderTemplate.Flags member.
CREATE TABLE orders (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, short_name TEXT NOT NULL, gerund TEXT NOT NULL,
    residents_only INTEGER NOT NULL DEFAULT 0, reaction_order INTEGER NOT NULL DEFAULT 0, show_stars INTEGER NOT NULL DEFAULT 1,
    vigor_weight INTEGER NOT NULL DEFAULT 0, acuity_weight INTEGER NOT NULL DEFAULT 0, wits_weight INTEGER NOT NULL DEFAULT 0, grit_weight INTEGER NOT NULL DEFAULT 0);
CREATE TABLE order_property_bonuses (id INTEGER PRIMARY KEY, order_id INTEGER NOT NULL REFERENCES orders (id), property_short_name TEXT NOT NULL,
    percent INTEGER NOT NULL, mandatory INTEGER NOT NULL DEFAULT 0);

-- Modifiers: one per Modifier.Flags member; class names the Modifier class or its subclass.
CREATE TABLE modifiers (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, class TEXT NOT NULL DEFAULT 'Modifier', short_name TEXT NOT NULL, category_short_name TEXT,
    duration_in_hours INTEGER NOT NULL DEFAULT 0, is_hidden INTEGER NOT NULL DEFAULT 0, is_player INTEGER NOT NULL DEFAULT 0, is_survivor INTEGER NOT NULL DEFAULT 0,
    manual_expire INTEGER NOT NULL DEFAULT 0, hours_from_start INTEGER NOT NULL DEFAULT 0, hours_since_last_of_this INTEGER NOT NULL DEFAULT 0, hours_since_last_of_any INTEGER NOT NULL DEFAULT 0);
CREATE TABLE modifier_vawg_adjustments (id INTEGER PRIMARY KEY, modifier_id INTEGER NOT NULL REFERENCES modifiers (id), vawg TEXT NOT NULL, adjustment INTEGER NOT NULL);
CREATE TABLE modifier_order_adjustments (id INTEGER PRIMARY KEY, modifier_id INTEGER NOT NULL REFERENCES modifiers (id), order_short_name TEXT NOT NULL, percent INTEGER NOT NULL);
-- The chance per hour (as a percent) of picking a modifier up in a place of the kind.
CREATE TABLE modifier_place_chances (id INTEGER PRIMARY KEY, modifier_id INTEGER NOT NULL REFERENCES modifiers (id), place_id INTEGER NOT NULL REFERENCES places (id), percent_per_hour INTEGER NOT NULL);
-- The same chance for a survivor of the occupation, or one holding the other modifier (the special modifier event).
CREATE TABLE modifier_occupation_chances (id INTEGER PRIMARY KEY, modifier_id INTEGER NOT NULL REFERENCES modifiers (id), occupation_id INTEGER NOT NULL REFERENCES occupations (id), percent_per_hour INTEGER NOT NULL);
CREATE TABLE modifier_other_modifier_chances (id INTEGER PRIMARY KEY, modifier_id INTEGER NOT NULL REFERENCES modifiers (id), other_modifier_id INTEGER NOT NULL REFERENCES modifiers (id), percent_per_hour INTEGER NOT NULL);
-- What survivors fight: one per antagonist flag.
CREATE TABLE antagonists (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, short_name TEXT NOT NULL, base_challenge INTEGER NOT NULL, hits_required INTEGER NOT NULL);

-- Town events: class names the BaseEventTemplate subclass; conditions and outcomes by event.
CREATE TABLE events (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, class TEXT NOT NULL, short_name TEXT NOT NULL,
    percent_chance_included_in_game INTEGER NOT NULL DEFAULT 100, startup_run_level INTEGER NOT NULL DEFAULT 0, min_hours_since_start INTEGER NOT NULL DEFAULT 0,
    min_hour_delay_since_last_run INTEGER NOT NULL DEFAULT 0, max_run_count INTEGER NOT NULL DEFAULT 1, hard_percent_chance INTEGER NOT NULL DEFAULT 0,
    is_aggressive INTEGER NOT NULL DEFAULT 0, is_violent_argument INTEGER NOT NULL DEFAULT 0, photo_filename TEXT, intro_text TEXT);
CREATE TABLE event_conditions (id INTEGER PRIMARY KEY, event_id INTEGER NOT NULL REFERENCES events (id), condition TEXT NOT NULL);
CREATE TABLE event_outcomes (id INTEGER PRIMARY KEY, event_id INTEGER NOT NULL REFERENCES events (id), option_number INTEGER NOT NULL, outcome TEXT NOT NULL);

-- Scenarios: class names the ScenarioTemplate subclass; each starts from a start profile.
CREATE TABLE start_profiles (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, short_name TEXT NOT NULL,
    min_starting_survivors INTEGER NOT NULL, max_starting_survivors INTEGER NOT NULL, min_rels INTEGER NOT NULL, max_rels INTEGER NOT NULL,
    hidden_survivors INTEGER NOT NULL DEFAULT 0, occupied_buildings_at_start INTEGER NOT NULL DEFAULT 0, starting_walkers_min INTEGER NOT NULL, starting_walkers_max INTEGER NOT NULL,
    sleeper_multiplier_as_percent INTEGER NOT NULL DEFAULT 100, prejudice_chance_as_percent INTEGER NOT NULL DEFAULT 0);
CREATE TABLE start_profile_occupations (id INTEGER PRIMARY KEY, start_profile_id INTEGER NOT NULL REFERENCES start_profiles (id), occupation_id INTEGER NOT NULL REFERENCES occupations (id), weight INTEGER NOT NULL);
CREATE TABLE scenarios (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, class TEXT NOT NULL, short_name TEXT NOT NULL,
    start_profile_id INTEGER NOT NULL REFERENCES start_profiles (id), is_available INTEGER NOT NULL DEFAULT 1);
CREATE TABLE shelf_items (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL);
-- The shelf items each scenario's class generates (flag a ShelfData.ShelfItemFlags name), each a
-- note or an object.
CREATE TABLE scenario_shelf_items (id INTEGER PRIMARY KEY, scenario_id INTEGER NOT NULL REFERENCES scenarios (id), flag TEXT NOT NULL, is_note INTEGER NOT NULL);
-- Conditions on the number of living and dead survivors (a bound below 0 is off), registered by flag.
CREATE TABLE survivor_count_conditions (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, applies_to_same_location INTEGER NOT NULL DEFAULT 0,
    at_least_alive INTEGER NOT NULL DEFAULT -1, at_most_alive INTEGER NOT NULL DEFAULT -1, at_least_dead INTEGER NOT NULL DEFAULT -1, at_most_dead INTEGER NOT NULL DEFAULT -1);
-- The ending conditions each scenario has beside those its class sets up itself: ending (an
-- EndingEventTemplate.EndingTypes name) and condition (a ConditionTemplate.Flags name).
CREATE TABLE scenario_endings (id INTEGER PRIMARY KEY, scenario_id INTEGER NOT NULL REFERENCES scenarios (id), ending TEXT NOT NULL, condition TEXT NOT NULL);

-- The views BaseDataLoader reads.
CREATE VIEW vwPhases AS SELECT * FROM phases ORDER BY start_minute;
CREATE VIEW vwWordsByThemes AS SELECT word_themes.id AS family, word_themes.name AS theme, words.word AS word FROM words JOIN word_themes ON word_themes.id = words.theme_id;
CREATE VIEW vwPronounTable AS SELECT gender, pronoun_type, perspective, count, pronoun FROM pronouns;
CREATE VIEW vwFirstNames AS SELECT name, gender, weight FROM first_names;
CREATE VIEW vwSecondNames AS SELECT name, weight FROM second_names;

-- Issue 31: the other kinds of condition an event names (event_conditions.condition) by flag, each
-- in its own table as each kind keeps its own ids. Walkers at the focal survivors' building or in
-- the town (a bound below 0 is off); survivors here with a modifier (a Modifier.Flags name); here
-- doing an order or not (below 0 is off); prejudices, friendly and hateful pairs (each pair counted
-- twice) and the average relationship (0 is off); rooms of a partition, artifacts of a kind and
-- artifacts with a component here (an at_most of 0 is off); time since the start.
CREATE TABLE walker_count_conditions (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, is_town_wide INTEGER NOT NULL DEFAULT 0,
    at_least_walkers INTEGER NOT NULL DEFAULT -1, at_most_walkers INTEGER NOT NULL DEFAULT -1);
CREATE TABLE survivor_status_conditions (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, modifier TEXT NOT NULL, at_least INTEGER NOT NULL);
CREATE TABLE survivor_activity_conditions (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, order_short_name TEXT NOT NULL,
    at_least_doing INTEGER NOT NULL DEFAULT -1, at_least_not_doing INTEGER NOT NULL DEFAULT -1, all_here_doing INTEGER NOT NULL DEFAULT -1, none_here_doing INTEGER NOT NULL DEFAULT -1);
CREATE TABLE relationship_conditions (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL,
    at_least_prejudices INTEGER NOT NULL DEFAULT 0, at_most_prejudices INTEGER NOT NULL DEFAULT 0, at_least_highly_liked INTEGER NOT NULL DEFAULT 0, at_most_highly_liked INTEGER NOT NULL DEFAULT 0,
    at_least_highly_hated INTEGER NOT NULL DEFAULT 0, at_most_highly_hated INTEGER NOT NULL DEFAULT 0, min_average_relationship_percent INTEGER NOT NULL DEFAULT 0, max_average_relationship_percent INTEGER NOT NULL DEFAULT 0);
CREATE TABLE room_conditions (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, partition_id INTEGER NOT NULL REFERENCES places (id),
    at_least INTEGER NOT NULL DEFAULT 0, at_most INTEGER NOT NULL DEFAULT 0);
CREATE TABLE artifact_conditions (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, artifact_id INTEGER NOT NULL REFERENCES artifacts (id),
    at_least_here INTEGER NOT NULL DEFAULT 0, at_most_here INTEGER NOT NULL DEFAULT 0, visible_only INTEGER NOT NULL DEFAULT 0);
CREATE TABLE component_conditions (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, component_id INTEGER NOT NULL REFERENCES components (id),
    at_least_here INTEGER NOT NULL DEFAULT 0, at_most_here INTEGER NOT NULL DEFAULT 0, visible_only INTEGER NOT NULL DEFAULT 0);
CREATE TABLE time_duration_conditions (id INTEGER PRIMARY KEY, name TEXT NOT NULL, "desc" TEXT, flag TEXT NOT NULL, duration_id INTEGER NOT NULL REFERENCES time_durations (id));
-- An event that runs only while one of its survivors is at a place of the kind (a location restriction, which has no flag to be named by).
CREATE TABLE location_conditions (id INTEGER PRIMARY KEY, event_id INTEGER NOT NULL REFERENCES events (id), place_id INTEGER NOT NULL REFERENCES places (id));

-- Issue 32: the orders the player gives by hand in each scenario (an OrderTemplate.Flags name);
-- a scenario with none gets every residential order.
CREATE TABLE scenario_manual_orders (id INTEGER PRIMARY KEY, scenario_id INTEGER NOT NULL REFERENCES scenarios (id), order_short_name TEXT NOT NULL);
-- What a generator artifact holds: how many artifacts of a category (an ArtifactCategory.Flags name).
CREATE TABLE artifact_containers (id INTEGER PRIMARY KEY, artifact_id INTEGER NOT NULL REFERENCES artifacts (id), category TEXT NOT NULL, capacity INTEGER NOT NULL);

-- What each scenario changes of the game (ScenarioTemplate's Register...Override): the base a
-- difficulty flag (a DiffOption.DiffFlags name) scales, as a percent (100: the flag's own 1);
-- an event's chance to be included in a game and its chance to run, as percents; a place's rule in
-- its town (min and max count, both 0: no limit; weight), instead of the town's own.
CREATE TABLE scenario_difficulty_overrides (id INTEGER PRIMARY KEY, scenario_id INTEGER NOT NULL REFERENCES scenarios (id), flag TEXT NOT NULL, percent INTEGER NOT NULL);
CREATE TABLE scenario_event_overrides (id INTEGER PRIMARY KEY, scenario_id INTEGER NOT NULL REFERENCES scenarios (id), event_id INTEGER NOT NULL REFERENCES events (id),
    percent_chance_included_in_game INTEGER NOT NULL, percent_chance INTEGER NOT NULL);
CREATE TABLE scenario_location_overrides (id INTEGER PRIMARY KEY, scenario_id INTEGER NOT NULL REFERENCES scenarios (id), place_id INTEGER NOT NULL REFERENCES places (id),
    min INTEGER NOT NULL, max INTEGER NOT NULL, weight INTEGER NOT NULL);
