-- The content of Game.Data: the plainest a playable game needs, each kind the code tells apart
-- (by flag or class) present once. Wording is placeholder text.

-- Phases of each hour, in order, back to back.
INSERT INTO phases (id, name, "desc", short_name, start_minute, end_minute, window_start, window_end) VALUES
    (1, 'Prepare order', NULL, 'PREPARE_ORDER', 0, 7, 0, 0),
    (2, 'Do orders', NULL, 'DO_ORDERS', 7, 14, 0, 0),
    (3, 'Events', NULL, 'EVENTS', 14, 21, 0, 0),
    (4, 'Try zombie attack', NULL, 'TRY_ZOMBIE_ATTACK', 21, 28, 0, 0),
    (5, 'Injury update', NULL, 'INJURY_UPDATE', 28, 35, 0, 0),
    (6, 'Zombie move', NULL, 'ZOMBIE_MOVE', 35, 42, 0, 0),
    (7, 'Trap update', NULL, 'TRAP_UPDATE', 42, 49, 0, 0),
    (8, 'Try end game', NULL, 'TRY_END_GAME', 49, 60, 0, 0);

INSERT INTO time_windows (id, name, "desc", short_name, start_hour, end_hour) VALUES
    (1, 'Anytime', NULL, 'ANYTIME', 0, 0),
    (2, 'Day', NULL, 'DAY', 7, 19),
    (3, 'Night', NULL, 'NIGHT', 19, 7),
    (4, 'Dawn', NULL, 'DAWN', 5, 7),
    (5, 'Dusk', NULL, 'DUSK', 19, 21),
    (6, 'Sunrise', NULL, 'SUNRISE', 6, 7),
    (7, 'Sunset', NULL, 'SUNSET', 19, 20);

INSERT INTO time_durations (id, name, "desc", short_name, min_hours, max_hours) VALUES
    (1, 'At least a week', NULL, 'AT_LEAST_WEEK', 168, 100000);

-- Word families: 1 filler, 2 roads, 3 banned, 4 and 5 town names.
INSERT INTO word_themes (id, name, "desc") VALUES
    (1, 'Diary filler', NULL),
    (2, 'Road names', NULL),
    (3, 'Banned words', NULL),
    (4, 'Town name starts', NULL),
    (5, 'Town name ends', NULL);

INSERT INTO words (id, theme_id, word) VALUES
    (1, 1, 'quiet'),
    (2, 1, 'long'),
    (3, 1, 'day'),
    (4, 1, 'cold'),
    (5, 1, 'night'),
    (6, 1, 'waiting'),
    (7, 1, 'noise'),
    (8, 1, 'outside'),
    (9, 1, 'boards'),
    (10, 1, 'window'),
    (11, 1, 'tired'),
    (12, 1, 'hungry'),
    (13, 2, 'Oak'),
    (14, 2, 'Mill'),
    (15, 2, 'Station'),
    (16, 2, 'Church'),
    (17, 2, 'Market'),
    (18, 2, 'Bridge'),
    (19, 3, 'damn'),
    (20, 4, 'Ash'),
    (21, 4, 'Elm'),
    (22, 4, 'Stone'),
    (23, 4, 'Brook'),
    (24, 5, 'field'),
    (25, 5, 'ford'),
    (26, 5, 'bury'),
    (27, 5, 'ton');

-- Third person pronouns (perspective 2), singular (count 0) and plural (1), by gender number.
INSERT INTO pronouns (id, gender, pronoun_type, perspective, count, pronoun) VALUES
    (1, 0, 0, 2, 0, 'she'),
    (2, 0, 0, 2, 1, 'they'),
    (3, 0, 1, 2, 0, 'her'),
    (4, 0, 1, 2, 1, 'them'),
    (5, 0, 2, 2, 0, 'her'),
    (6, 0, 2, 2, 1, 'their'),
    (7, 0, 3, 2, 0, 'hers'),
    (8, 0, 3, 2, 1, 'theirs'),
    (9, 0, 4, 2, 0, 'herself'),
    (10, 0, 4, 2, 1, 'themselves'),
    (11, 1, 0, 2, 0, 'he'),
    (12, 1, 0, 2, 1, 'they'),
    (13, 1, 1, 2, 0, 'him'),
    (14, 1, 1, 2, 1, 'them'),
    (15, 1, 2, 2, 0, 'his'),
    (16, 1, 2, 2, 1, 'their'),
    (17, 1, 3, 2, 0, 'his'),
    (18, 1, 3, 2, 1, 'theirs'),
    (19, 1, 4, 2, 0, 'himself'),
    (20, 1, 4, 2, 1, 'themselves'),
    (21, 2, 0, 2, 0, 'it'),
    (22, 2, 0, 2, 1, 'they'),
    (23, 2, 1, 2, 0, 'it'),
    (24, 2, 1, 2, 1, 'them'),
    (25, 2, 2, 2, 0, 'its'),
    (26, 2, 2, 2, 1, 'their'),
    (27, 2, 3, 2, 0, 'its'),
    (28, 2, 3, 2, 1, 'theirs'),
    (29, 2, 4, 2, 0, 'itself'),
    (30, 2, 4, 2, 1, 'themselves'),
    (31, 3, 0, 2, 0, 'they'),
    (32, 3, 0, 2, 1, 'they'),
    (33, 3, 1, 2, 0, 'them'),
    (34, 3, 1, 2, 1, 'them'),
    (35, 3, 2, 2, 0, 'their'),
    (36, 3, 2, 2, 1, 'their'),
    (37, 3, 3, 2, 0, 'theirs'),
    (38, 3, 3, 2, 1, 'theirs'),
    (39, 3, 4, 2, 0, 'themself'),
    (40, 3, 4, 2, 1, 'themselves');

INSERT INTO first_names (id, name, gender, weight) VALUES
    (1, 'Anna', 'FEMALE', 1),
    (2, 'Beth', 'FEMALE', 1),
    (3, 'Clara', 'FEMALE', 1),
    (4, 'Dana', 'FEMALE', 1),
    (5, 'Ella', 'FEMALE', 1),
    (6, 'Fay', 'FEMALE', 1),
    (7, 'Adam', 'MALE', 1),
    (8, 'Ben', 'MALE', 1),
    (9, 'Carl', 'MALE', 1),
    (10, 'Dan', 'MALE', 1),
    (11, 'Evan', 'MALE', 1),
    (12, 'Frank', 'MALE', 1);

INSERT INTO second_names (id, name, weight) VALUES
    (1, 'Smith', 1),
    (2, 'Jones', 1),
    (3, 'Brown', 1),
    (4, 'Taylor', 1),
    (5, 'Wilson', 1),
    (6, 'Walker', 1),
    (7, 'Wright', 1),
    (8, 'Green', 1);

-- Artifacts: one row per category, component, quality and concealment flag.
INSERT INTO artifact_categories (id, name, "desc", flag, tradeable) VALUES
    (1, 'None', NULL, 'NONE', 0),
    (2, 'Weapon', NULL, 'WEAPON', 1),
    (3, 'Ammunition', NULL, 'AMMUNITION', 1),
    (4, 'Protection', NULL, 'PROTECTION', 1),
    (5, 'Medical', NULL, 'MEDICAL', 1),
    (6, 'Food', NULL, 'FOOD', 1),
    (7, 'Ingredient', NULL, 'INGREDIENT', 1),
    (8, 'Tool', NULL, 'TOOL', 1),
    (9, 'Cleaning', NULL, 'CLEANING', 1),
    (10, 'Defense', NULL, 'DEFENSE', 0),
    (11, 'Furniture', NULL, 'FURNITURE', 0),
    (12, 'Generator', NULL, 'GENERATOR', 0),
    (13, 'Waste', NULL, 'WASTE', 0),
    (14, 'Special', NULL, 'SPECIAL', 0);

INSERT INTO artifact_category_bonuses (id, category_id, bonus) VALUES
    (1, 2, 'COMBAT'),
    (2, 4, 'PROTECTION'),
    (3, 5, 'TREATMENT'),
    (4, 6, 'NUTRITION'),
    (5, 7, 'COOKING'),
    (6, 8, 'BARRICADE'),
    (7, 9, 'CLEANING'),
    (8, 10, 'TRAPS');

INSERT INTO components (id, name, "desc", flag, category) VALUES
    (1, 'Accumulation', NULL, 'ACCUMULATION', 'SPECIAL'),
    (2, 'Virtual', NULL, 'VIRTUAL', 'SPECIAL'),
    (3, 'Craftable', NULL, 'CRAFTABLE', 'TOOL'),
    (4, 'Historical', NULL, 'HISTORICAL', 'SPECIAL'),
    (5, 'Generator', NULL, 'GENERATOR', 'GENERATOR'),
    (6, 'Manual setting', NULL, 'MANUAL_SETTING', 'TOOL'),
    (7, 'Bludgeon', NULL, 'BLUDGEON', 'WEAPON'),
    (8, 'Cutting', NULL, 'CUTTING', 'WEAPON'),
    (9, 'Piercing', NULL, 'PIERCING', 'WEAPON'),
    (10, 'Max attacks per round', NULL, 'MAX_ATTACKS_PER_ROUND', 'WEAPON'),
    (11, 'Max targets per attack', NULL, 'MAX_TARGETS_PER_ATTACK', 'WEAPON'),
    (12, 'Shotgun mechanism', NULL, 'SHOTGUN_MECHANISM', 'WEAPON'),
    (13, 'Shotgun round', NULL, 'SHOTGUN_ROUND', 'AMMUNITION'),
    (14, 'Snipe assist', NULL, 'SNIPE_ASSIST', 'WEAPON'),
    (15, 'Spot assist', NULL, 'SPOT_ASSIST', 'TOOL'),
    (16, 'Motion sensor', NULL, 'MOTION_SENSOR', 'DEFENSE'),
    (17, 'Survivor attraction', NULL, 'SURVIVOR_ATTRACTION', 'SPECIAL'),
    (18, 'Zombie gripping', NULL, 'ZOMBIE_GRIPPING', 'DEFENSE'),
    (19, 'Bandaging', NULL, 'BANDAGING', 'MEDICAL'),
    (20, 'Energy boost', NULL, 'ENERGY_BOOST', 'FOOD'),
    (21, 'Alertness boost', NULL, 'ALERTNESS_BOOST', 'FOOD'),
    (22, 'Engine part', NULL, 'ENGINE_PART', 'SPECIAL'),
    (23, 'Dead body part', NULL, 'DEAD_BODY_PART', 'WASTE'),
    (24, 'Junk', NULL, 'JUNK', 'WASTE'),
    (25, 'Spoiled food', NULL, 'SPOILED_FOOD', 'WASTE');

-- A shotgun uses up shotgun rounds.
INSERT INTO component_consumables (id, component_id, consumable_id) VALUES
    (1, 12, 13);

INSERT INTO quality_levels (id, name, "desc", flag, min, max) VALUES
    (1, 'None', NULL, 'NONE', 0, 0),
    (2, 'Poor', NULL, 'POOR', 1, 20),
    (3, 'Low', NULL, 'LOW', 21, 40),
    (4, 'Medium', NULL, 'MEDIUM', 41, 60),
    (5, 'High', NULL, 'HIGH', 61, 80),
    (6, 'Exceptional', NULL, 'EXCEPTIONAL', 81, 1000);

INSERT INTO concealment_states (id, name, "desc", flag) VALUES
    (1, 'Visible', NULL, 'VISIBLE'),
    (2, 'Exposed', NULL, 'EXPOSED'),
    (3, 'Hidden', NULL, 'HIDDEN');

INSERT INTO artifact_sets (id, name, "desc", flag) VALUES
    (1, 'None', NULL, 'NONE');

-- One artifact per category, and each component on some artifact.
INSERT INTO artifacts (id, name, "desc", plural_name, category_id, always_caps, customisable, photo_filename) VALUES
    (1, 'Bat', 'A bat.', 'Bats', 2, 0, 1, NULL),
    (2, 'Knife', 'A knife.', 'Knives', 2, 0, 1, NULL),
    (3, 'Shotgun', 'A shotgun.', 'Shotguns', 2, 0, 1, NULL),
    (4, 'Shotgun shells', 'A shotgun shells.', 'Shotgun shells', 3, 0, 0, NULL),
    (5, 'Jacket', 'A jacket.', 'Jackets', 4, 0, 1, NULL),
    (6, 'Bandage', 'A bandage.', 'Bandages', 5, 0, 0, NULL),
    (7, 'Tinned food', 'A tinned food.', 'Tinned food', 6, 0, 0, NULL),
    (8, 'Coffee', 'A coffee.', 'Coffee', 6, 0, 0, NULL),
    (9, 'Flour', 'A flour.', 'Flour', 7, 0, 0, NULL),
    (10, 'Hammer', 'A hammer.', 'Hammers', 8, 0, 1, NULL),
    (11, 'Binoculars', 'A binoculars.', 'Binoculars', 8, 0, 1, NULL),
    (12, 'Bleach', 'A bleach.', 'Bleach', 9, 0, 0, NULL),
    (13, 'Bear trap', 'A bear trap.', 'Bear traps', 10, 0, 0, NULL),
    (14, 'Tripwire alarm', 'A tripwire alarm.', 'Tripwire alarms', 10, 0, 0, NULL),
    (15, 'Table', 'A table.', 'Tables', 11, 0, 0, NULL),
    (16, 'Generator', 'A generator.', 'Generators', 12, 0, 0, NULL),
    (17, 'Rubbish', 'A rubbish.', 'Rubbish', 13, 0, 0, NULL),
    (18, 'Rotten food', 'A rotten food.', 'Rotten food', 13, 0, 0, NULL),
    (19, 'Severed hand', 'A severed hand.', 'Severed hands', 13, 0, 0, NULL),
    (20, 'Old photograph', 'A old photograph.', 'Old photographs', 14, 0, 0, NULL),
    (21, 'Radio', 'A radio.', 'Radios', 14, 0, 0, NULL),
    (22, 'Spark plug', 'A spark plug.', 'Spark plugs', 14, 0, 0, NULL),
    (23, 'Scrap', 'A scrap.', 'Scrap', 1, 0, 0, NULL);

INSERT INTO artifact_components (id, artifact_id, component_id, value) VALUES
    (1, 1, 7, 3),
    (2, 1, 10, 1),
    (3, 1, 11, 1),
    (4, 2, 8, 2),
    (5, 2, 9, 2),
    (6, 2, 10, 2),
    (7, 2, 11, 1),
    (8, 3, 12, 4),
    (9, 3, 14, 1),
    (10, 3, 10, 1),
    (11, 3, 11, 3),
    (12, 4, 13, 1),
    (13, 4, 1, 10),
    (14, 5, 3, 1),
    (15, 6, 19, 2),
    (16, 6, 1, 5),
    (17, 7, 20, 1),
    (18, 7, 1, 5),
    (19, 8, 21, 1),
    (20, 9, 1, 5),
    (21, 10, 7, 1),
    (22, 10, 6, 1),
    (23, 11, 15, 2),
    (24, 12, 1, 3),
    (25, 13, 18, 2),
    (26, 14, 16, 1),
    (27, 16, 5, 1),
    (28, 17, 24, 1),
    (29, 18, 25, 1),
    (30, 19, 23, 1),
    (31, 20, 4, 1),
    (32, 21, 17, 1),
    (33, 22, 22, 1),
    (34, 23, 2, 1);

INSERT INTO artifact_final_bonuses (id, artifact_id, bonus, percent) VALUES
    (1, 1, 'COMBAT', 20),
    (2, 2, 'COMBAT', 15),
    (3, 3, 'COMBAT', 40),
    (4, 5, 'PROTECTION', 20),
    (5, 6, 'TREATMENT', 20),
    (6, 7, 'NUTRITION', 30),
    (7, 9, 'COOKING', 10),
    (8, 10, 'BARRICADE', 20),
    (9, 11, 'SPOTTING', 20),
    (10, 12, 'CLEANING', 20),
    (11, 13, 'TRAPS', 20),
    (12, 3, 'SNIPING', 30);

INSERT INTO artifact_concealments (id, artifact_id, concealment_id, weight) VALUES
    (1, 1, 1, 100),
    (2, 2, 2, 100),
    (3, 3, 3, 100),
    (4, 4, 3, 100),
    (5, 5, 1, 100),
    (6, 6, 2, 100),
    (7, 7, 2, 100),
    (8, 8, 2, 100),
    (9, 9, 2, 100),
    (10, 10, 2, 100),
    (11, 11, 3, 100),
    (12, 12, 2, 100),
    (13, 13, 3, 100),
    (14, 14, 3, 100),
    (15, 17, 1, 100),
    (16, 18, 1, 100),
    (17, 19, 1, 100),
    (18, 20, 3, 100),
    (19, 21, 3, 100),
    (20, 22, 3, 100),
    (21, 15, 1, 100),
    (22, 16, 1, 100),
    (23, 23, 1, 100);

-- Places: a region holding a town of houses, shops and a church, with fields between them and streets; rooms in the buildings. The code finds "Field", "Open space" (hallways), "Outdoor space" (a field's ground) and "Road" by name.
INSERT INTO places (id, name, "desc", type, abbreviated_name, width, length, height, child_limit_min, child_limit_max, flag, category, photo_flag, town_map_importance) VALUES
    (1, 'Region', 'A region.', 'DOMAIN', 'RGN', 1, 1, 1, 1, 1, NULL, NULL, NULL, NULL),
    (2, 'Town', 'A town.', 'SECTOR', 'TWN', 7, 7, 1, 6, 9, NULL, NULL, NULL, NULL),
    (3, 'House', 'A house.', 'LOCATION', 'HSE', 1, 1, 2, 4, 5, 'HOUSE', 'BUILDING', 'HOUSE', 1),
    (4, 'Church', 'A church.', 'LOCATION', 'CHR', 2, 2, 2, 2, 3, 'CHURCH', 'BUILDING', 'CHURCH', 3),
    (5, 'Field', 'A field.', 'LOCATION', 'FLD', 1, 1, 1, 1, 1, 'NONE', 'FIELD', 'NONE', 0),
    (6, 'Street', 'A street.', 'LOCATION', 'STR', 1, 1, 1, 1, 1, 'NONE', 'ROAD', 'NONE', 0),
    (7, 'Kitchen', 'A kitchen.', 'PARTITION', 'KIT', 1, 1, 1, 0, 0, NULL, NULL, NULL, NULL),
    (8, 'Bathroom', 'A bathroom.', 'PARTITION', 'BTH', 1, 1, 1, 0, 0, NULL, NULL, NULL, NULL),
    (9, 'Bedroom', 'A bedroom.', 'PARTITION', 'BED', 1, 1, 1, 0, 0, NULL, NULL, NULL, NULL),
    (10, 'Hall', 'A hall.', 'PARTITION', 'HAL', 2, 1, 1, 0, 0, NULL, NULL, NULL, NULL),
    (11, 'Open space', 'A open space.', 'PARTITION', 'OPN', 1, 1, 1, 0, 0, NULL, NULL, NULL, NULL),
    (12, 'Outdoor space', 'A outdoor space.', 'PARTITION', 'OUT', 1, 1, 1, 0, 0, NULL, NULL, NULL, NULL),
    (13, 'Road', 'A road.', 'PARTITION', 'ROD', 1, 1, 1, 0, 0, NULL, NULL, NULL, NULL),
    (14, 'Shop', 'A shop.', 'LOCATION', 'SHP', 1, 1, 1, 2, 3, 'NONE', 'BUILDING', 'NONE', 1);

-- Which places each place holds: min and max count (both 0: no limit), weight.
INSERT INTO place_rules (id, parent_id, child_id, min, max, weight) VALUES
    (1, 1, 2, 1, 1, 1),
    (2, 2, 3, 0, 0, 10),
    (3, 2, 4, 1, 1, 2),
    (4, 2, 5, 0, 0, 0),
    (5, 3, 7, 1, 1, 10),
    (6, 3, 8, 1, 1, 10),
    (7, 3, 9, 1, 2, 10),
    (8, 4, 10, 1, 1, 10),
    (9, 4, 8, 0, 1, 5),
    (10, 5, 12, 1, 1, 0),
    (11, 2, 14, 2, 0, 10),
    (12, 14, 10, 1, 1, 10),
    (13, 14, 8, 0, 1, 5);

INSERT INTO place_positional_biases (id, place_id, bias, weight) VALUES
    (1, 4, 'CENTRAL', 10),
    (2, 3, 'ANYWHERE', 1),
    (3, 3, 'AWAY_FROM_CENTRE', 1),
    (4, 3, 'ANY_EDGE', 1),
    (5, 14, 'ANYWHERE', 1);

-- What locations hold at the start.
INSERT INTO location_artifact_categories (id, location_id, category, min, max, weight) VALUES
    (1, 3, 'FOOD', 1, 3, 10),
    (2, 3, 'MEDICAL', 0, 2, 5),
    (3, 3, 'TOOL', 0, 2, 5),
    (4, 3, 'WEAPON', 0, 1, 3),
    (5, 3, 'INGREDIENT', 0, 2, 5),
    (6, 3, 'CLEANING', 0, 1, 3),
    (7, 3, 'FURNITURE', 1, 2, 5),
    (8, 3, 'WASTE', 0, 1, 2),
    (9, 4, 'SPECIAL', 0, 1, 2),
    (13, 14, 'FOOD', 1, 2, 10),
    (14, 14, 'TOOL', 0, 2, 5),
    (10, 4, 'PROTECTION', 0, 1, 2),
    (11, 4, 'DEFENSE', 0, 1, 2),
    (12, 4, 'AMMUNITION', 0, 1, 2);

INSERT INTO location_artifacts (id, location_id, artifact_id, min, max, weight) VALUES
    (1, 4, 16, 0, 1, 1);

-- People: every demographic flag (of the genders, those one agent has: UNSPECIFIED is a group's), attribute, bias,
-- body part, severity, injury and occupation.
INSERT INTO demographics (id, name, "desc", category, flag, influences_portrait, min_age, max_age) VALUES
    (1, 'Female', NULL, 'GENDER', 'FEMALE', 1, NULL, NULL),
    (2, 'Male', NULL, 'GENDER', 'MALE', 1, NULL, NULL),
    (3, 'None', NULL, 'GENDER', 'NONE', 1, NULL, NULL),
    (5, 'Young', NULL, 'AGE_GROUP', 'YOUNG', 1, 18, 30),
    (6, 'Middle aged', NULL, 'AGE_GROUP', 'MIDDLE_AGED', 1, 31, 55),
    (7, 'Elderly', NULL, 'AGE_GROUP', 'ELDERLY', 1, 56, 80),
    (8, 'Poor', NULL, 'WEALTH', 'POOR', 0, NULL, NULL),
    (9, 'Middle class', NULL, 'WEALTH', 'MIDDLE_CLASS', 0, NULL, NULL),
    (10, 'Upper class', NULL, 'WEALTH', 'UPPER_CLASS', 0, NULL, NULL),
    (11, 'Straight', NULL, 'SEXUALITY', 'STRAIGHT', 0, NULL, NULL),
    (12, 'Gay', NULL, 'SEXUALITY', 'GAY', 0, NULL, NULL),
    (13, 'Uneducated', NULL, 'EDUCATION', 'UNEDUCATED', 0, NULL, NULL),
    (14, 'University', NULL, 'EDUCATION', 'UNIVERSITY', 0, NULL, NULL),
    (15, 'Group a', NULL, 'APPEARANCE', 'GROUP_A', 1, NULL, NULL),
    (16, 'Group b', NULL, 'APPEARANCE', 'GROUP_B', 1, NULL, NULL),
    (17, 'Group c', NULL, 'APPEARANCE', 'GROUP_C', 1, NULL, NULL),
    (18, 'Group d', NULL, 'APPEARANCE', 'GROUP_D', 1, NULL, NULL),
    (19, 'Group e', NULL, 'APPEARANCE', 'GROUP_E', 1, NULL, NULL),
    (20, 'Group f', NULL, 'APPEARANCE', 'GROUP_F', 1, NULL, NULL),
    (21, 'Local', NULL, 'ANCESTRY', 'LOCAL', 0, NULL, NULL);

INSERT INTO prejudices (id, name, "desc", holder_id, target_id) VALUES
    (1, 'Snobbery', 'Looks down on the poor', 10, 8);

INSERT INTO vawgs (id, name, "desc", flag, min, max) VALUES
    (1, 'Vigor', NULL, 'VIGOR', 1, 10),
    (2, 'Acuity', NULL, 'ACUITY', 1, 10),
    (3, 'Wits', NULL, 'WITS', 1, 10),
    (4, 'Grit', NULL, 'GRIT', 1, 10);

INSERT INTO biases (id, name, "desc", flag) VALUES
    (1, 'Negative', NULL, 'NEGATIVE'),
    (2, 'None', NULL, 'NONE'),
    (3, 'Positive', NULL, 'POSITIVE');

INSERT INTO body_part_categories (id, name, "desc", flag) VALUES
    (1, 'Head', NULL, 'HEAD'),
    (2, 'Eye', NULL, 'EYE'),
    (3, 'Ear', NULL, 'EAR'),
    (4, 'Mouth', NULL, 'MOUTH'),
    (5, 'Chest', NULL, 'CHEST'),
    (6, 'Stomach', NULL, 'STOMACH'),
    (7, 'Arm', NULL, 'ARM'),
    (8, 'Leg', NULL, 'LEG');

INSERT INTO body_parts (id, name, "desc", category) VALUES
    (1, 'Head', NULL, 'HEAD'),
    (2, 'Eye', NULL, 'EYE'),
    (3, 'Ear', NULL, 'EAR'),
    (4, 'Mouth', NULL, 'MOUTH'),
    (5, 'Chest', NULL, 'CHEST'),
    (6, 'Stomach', NULL, 'STOMACH'),
    (7, 'Arm', NULL, 'ARM'),
    (8, 'Leg', NULL, 'LEG');

INSERT INTO severities (id, name, "desc", flag, health_reduction) VALUES
    (1, 'Minor', NULL, 'MINOR', 10),
    (2, 'Moderate', NULL, 'MODERATE', 25),
    (3, 'Major', NULL, 'MAJOR', 50),
    (4, 'Critical', NULL, 'CRITICAL', 75),
    (5, 'Fatal', NULL, 'FATAL', 100);

INSERT INTO injuries (id, name, "desc", flag, plural_name, starting_severity, self_healing, duration_hours, untreated_tooltip, cinematic_effect) VALUES
    (1, 'No injury', NULL, 'NONE', 'No injuries', 'MINOR', 1, NULL, 'Needs treatment.', 'BITE'),
    (2, 'Lacerations', NULL, 'LACERATIONS', 'Lacerations', 'MINOR', 1, 48, 'Needs treatment.', 'TEARING'),
    (3, 'Concussion', NULL, 'CONCUSSION', 'Concussions', 'MODERATE', 1, 72, 'Needs treatment.', 'BREAKING_BONES'),
    (4, 'Gunshot wound', NULL, 'GUNSHOT_WOUND', 'Gunshot wounds', 'MAJOR', 0, 24, 'Needs treatment.', 'TEARING'),
    (5, 'Amputated limb', NULL, 'AMPUTATED_LIMB', 'Amputated limbs', 'CRITICAL', 0, NULL, 'Needs treatment.', 'BITE');

INSERT INTO injury_body_parts (id, injury_id, category) VALUES
    (1, 3, 'HEAD'),
    (2, 5, 'ARM'),
    (3, 5, 'LEG');

INSERT INTO injury_treatments (id, injury_id, component, cure_percent, effect_hours) VALUES
    (1, 2, 'BANDAGING', 50, NULL),
    (2, 3, 'BANDAGING', 25, NULL),
    (3, 4, 'BANDAGING', 25, NULL),
    (4, 5, 'BANDAGING', 10, NULL);

INSERT INTO injury_progressions (id, injury_id, next_injury_id, weight) VALUES
    (1, 4, 5, 1),
    (2, 4, 4, 1);

INSERT INTO injury_causes (id, injury_id, component, antagonist, weight) VALUES
    (1, 2, 'CUTTING', NULL, 10),
    (2, 2, NULL, 'ZOMBIE', 10),
    (3, 3, 'BLUDGEON', NULL, 10),
    (4, 3, NULL, 'LYNCH_MOB', 10),
    (5, 4, 'SHOTGUN_MECHANISM', NULL, 10),
    (6, 4, 'PIERCING', NULL, 2),
    (7, 5, NULL, 'ZOMBIE', 1);

INSERT INTO occupations (id, name, "desc", flag, plural_name) VALUES
    (1, 'Unemployed', NULL, 'NONE', 'Unemployed'),
    (2, 'Librarian', NULL, 'LIBRARIAN', 'Librarians'),
    (3, 'Priest', NULL, 'PRIEST', 'Priests'),
    (4, 'Soldier', NULL, 'SOLDIER', 'Soldiers'),
    (5, 'Teacher', NULL, 'NONE', 'Teachers');

INSERT INTO agents (id, name, "desc", is_survivor) VALUES
    (1, 'Survivor', 'A survivor of the outbreak.', 1);

-- Every occupation has a bias for every attribute and order.
INSERT INTO occupation_vawg_biases (id, occupation_id, vawg, bias) VALUES
    (1, 1, 'VIGOR', 'NONE'),
    (2, 1, 'ACUITY', 'NONE'),
    (3, 1, 'WITS', 'NONE'),
    (4, 1, 'GRIT', 'NONE'),
    (5, 2, 'VIGOR', 'NEGATIVE'),
    (6, 2, 'ACUITY', 'NONE'),
    (7, 2, 'WITS', 'POSITIVE'),
    (8, 2, 'GRIT', 'NONE'),
    (9, 3, 'VIGOR', 'NONE'),
    (10, 3, 'ACUITY', 'NONE'),
    (11, 3, 'WITS', 'NONE'),
    (12, 3, 'GRIT', 'POSITIVE'),
    (13, 4, 'VIGOR', 'POSITIVE'),
    (14, 4, 'ACUITY', 'NONE'),
    (15, 4, 'WITS', 'NEGATIVE'),
    (16, 4, 'GRIT', 'NONE'),
    (17, 5, 'VIGOR', 'NONE'),
    (18, 5, 'ACUITY', 'NONE'),
    (19, 5, 'WITS', 'NONE'),
    (20, 5, 'GRIT', 'NONE');

INSERT INTO occupation_order_biases (id, occupation_id, order_short_name, bias) VALUES
    (1, 1, 'SEARCH', 'NONE'),
    (2, 1, 'BARRICADE', 'NONE'),
    (3, 1, 'DEFEND', 'NONE'),
    (4, 1, 'BREACH', 'NONE'),
    (6, 1, 'INVESTIGATE', 'NONE'),
    (7, 1, 'SPOT', 'NONE'),
    (8, 1, 'SNIPE', 'NONE'),
    (9, 1, 'AMBUSH', 'NONE'),
    (10, 1, 'PATROL', 'NONE'),
    (11, 1, 'TRAPPING', 'NONE'),
    (12, 1, 'DISTRACT', 'NONE'),
    (13, 1, 'CLEAN', 'NONE'),
    (14, 1, 'COOK', 'NONE'),
    (15, 1, 'TREAT', 'NONE'),
    (16, 1, 'MODIFY', 'NONE'),
    (17, 1, 'FIX_POWER', 'NONE'),
    (18, 1, 'REST', 'NONE'),
    (19, 1, 'COLLECT_AMMO', 'NONE'),
    (20, 1, 'COLLECT_INGREDIENTS', 'NONE'),
    (21, 1, 'COLLECT_MEDICAL', 'NONE'),
    (22, 1, 'EXIT_TOWN', 'NONE'),
    (23, 2, 'SEARCH', 'POSITIVE'),
    (24, 2, 'BARRICADE', 'NONE'),
    (25, 2, 'DEFEND', 'NONE'),
    (26, 2, 'BREACH', 'NONE'),
    (28, 2, 'INVESTIGATE', 'POSITIVE'),
    (29, 2, 'SPOT', 'NONE'),
    (30, 2, 'SNIPE', 'NONE'),
    (31, 2, 'AMBUSH', 'NONE'),
    (32, 2, 'PATROL', 'NONE'),
    (33, 2, 'TRAPPING', 'NONE'),
    (34, 2, 'DISTRACT', 'NONE'),
    (35, 2, 'CLEAN', 'NONE'),
    (36, 2, 'COOK', 'NONE'),
    (37, 2, 'TREAT', 'NONE'),
    (38, 2, 'MODIFY', 'NONE'),
    (39, 2, 'FIX_POWER', 'NONE'),
    (40, 2, 'REST', 'NONE'),
    (41, 2, 'COLLECT_AMMO', 'NONE'),
    (42, 2, 'COLLECT_INGREDIENTS', 'NONE'),
    (43, 2, 'COLLECT_MEDICAL', 'NONE'),
    (44, 2, 'EXIT_TOWN', 'NONE'),
    (45, 3, 'SEARCH', 'NONE'),
    (46, 3, 'BARRICADE', 'NONE'),
    (47, 3, 'DEFEND', 'NONE'),
    (48, 3, 'BREACH', 'NONE'),
    (50, 3, 'INVESTIGATE', 'NONE'),
    (51, 3, 'SPOT', 'NONE'),
    (52, 3, 'SNIPE', 'NONE'),
    (53, 3, 'AMBUSH', 'NONE'),
    (54, 3, 'PATROL', 'NONE'),
    (55, 3, 'TRAPPING', 'NONE'),
    (56, 3, 'DISTRACT', 'NONE'),
    (57, 3, 'CLEAN', 'NONE'),
    (58, 3, 'COOK', 'POSITIVE'),
    (59, 3, 'TREAT', 'POSITIVE'),
    (60, 3, 'MODIFY', 'NONE'),
    (61, 3, 'FIX_POWER', 'NONE'),
    (62, 3, 'REST', 'NONE'),
    (63, 3, 'COLLECT_AMMO', 'NONE'),
    (64, 3, 'COLLECT_INGREDIENTS', 'NONE'),
    (65, 3, 'COLLECT_MEDICAL', 'NONE'),
    (66, 3, 'EXIT_TOWN', 'NONE'),
    (67, 4, 'SEARCH', 'NONE'),
    (68, 4, 'BARRICADE', 'NONE'),
    (69, 4, 'DEFEND', 'POSITIVE'),
    (70, 4, 'BREACH', 'POSITIVE'),
    (72, 4, 'INVESTIGATE', 'NONE'),
    (73, 4, 'SPOT', 'NONE'),
    (74, 4, 'SNIPE', 'POSITIVE'),
    (75, 4, 'AMBUSH', 'NONE'),
    (76, 4, 'PATROL', 'NONE'),
    (77, 4, 'TRAPPING', 'NONE'),
    (78, 4, 'DISTRACT', 'NONE'),
    (79, 4, 'CLEAN', 'NEGATIVE'),
    (80, 4, 'COOK', 'NONE'),
    (81, 4, 'TREAT', 'NONE'),
    (82, 4, 'MODIFY', 'NONE'),
    (83, 4, 'FIX_POWER', 'NONE'),
    (84, 4, 'REST', 'NONE'),
    (85, 4, 'COLLECT_AMMO', 'NONE'),
    (86, 4, 'COLLECT_INGREDIENTS', 'NONE'),
    (87, 4, 'COLLECT_MEDICAL', 'NONE'),
    (88, 4, 'EXIT_TOWN', 'NONE'),
    (89, 5, 'SEARCH', 'NONE'),
    (90, 5, 'BARRICADE', 'NONE'),
    (91, 5, 'DEFEND', 'NONE'),
    (92, 5, 'BREACH', 'NONE'),
    (93, 5, 'REGAIN', 'NONE'),
    (94, 5, 'INVESTIGATE', 'NONE'),
    (95, 5, 'SPOT', 'NONE'),
    (96, 5, 'SNIPE', 'NONE'),
    (97, 5, 'AMBUSH', 'NONE'),
    (98, 5, 'PATROL', 'NONE'),
    (99, 5, 'TRAPPING', 'NONE'),
    (100, 5, 'DISTRACT', 'NONE'),
    (101, 5, 'CLEAN', 'NONE'),
    (102, 5, 'COOK', 'NONE'),
    (103, 5, 'TREAT', 'NONE'),
    (104, 5, 'MODIFY', 'NONE'),
    (105, 5, 'FIX_POWER', 'NONE'),
    (106, 5, 'REST', 'NONE'),
    (107, 5, 'COLLECT_AMMO', 'NONE'),
    (108, 5, 'COLLECT_INGREDIENTS', 'NONE'),
    (109, 5, 'COLLECT_MEDICAL', 'NONE'),
    (110, 5, 'EXIT_TOWN', 'NONE');

-- Orders: one per order flag. Missions are neither residents-only nor reaction orders; attribute weights are percent.
INSERT INTO orders (id, name, "desc", short_name, gerund, residents_only, reaction_order, show_stars, vigor_weight, acuity_weight, wits_weight, grit_weight) VALUES
    (1, 'Search', NULL, 'SEARCH', 'searching', 1, 0, 1, 20, 40, 30, 10),
    (2, 'Barricade', NULL, 'BARRICADE', 'barricading', 1, 0, 1, 60, 0, 20, 20),
    (3, 'Defend', NULL, 'DEFEND', 'defending', 0, 1, 1, 50, 10, 10, 30),
    (4, 'Breach', NULL, 'BREACH', 'breaching', 0, 0, 1, 50, 10, 10, 30),
    (6, 'Investigate', NULL, 'INVESTIGATE', 'investigating', 0, 0, 1, 10, 50, 30, 10),
    (7, 'Spot', NULL, 'SPOT', 'spotting', 1, 0, 1, 0, 70, 20, 10),
    (8, 'Snipe', NULL, 'SNIPE', 'sniping', 1, 0, 1, 10, 60, 10, 20),
    (9, 'Ambush', NULL, 'AMBUSH', 'ambushing', 1, 0, 1, 40, 20, 20, 20),
    (10, 'Patrol', NULL, 'PATROL', 'patrolling', 1, 0, 1, 30, 30, 10, 30),
    (11, 'Trapping', NULL, 'TRAPPING', 'trapping', 1, 0, 1, 20, 20, 50, 10),
    (12, 'Distract', NULL, 'DISTRACT', 'distracting', 1, 0, 1, 30, 10, 30, 30),
    (13, 'Clean', NULL, 'CLEAN', 'cleaning', 1, 0, 1, 50, 10, 10, 30),
    (14, 'Cook', NULL, 'COOK', 'cooking', 1, 0, 1, 10, 20, 60, 10),
    (15, 'Treat', NULL, 'TREAT', 'treating', 1, 0, 1, 0, 30, 60, 10),
    (16, 'Modify', NULL, 'MODIFY', 'modifying', 1, 0, 1, 20, 20, 50, 10),
    (17, 'Fix power', NULL, 'FIX_POWER', 'fixing the power', 1, 0, 1, 20, 20, 50, 10),
    (18, 'Rest', NULL, 'REST', 'resting', 1, 0, 0, 25, 25, 25, 25),
    (19, 'Collect ammo', NULL, 'COLLECT_AMMO', 'collecting ammunition', 1, 0, 1, 30, 30, 20, 20),
    (20, 'Collect ingredients', NULL, 'COLLECT_INGREDIENTS', 'collecting ingredients', 1, 0, 1, 30, 30, 20, 20),
    (21, 'Collect medical', NULL, 'COLLECT_MEDICAL', 'collecting medicine', 1, 0, 1, 30, 30, 20, 20),
    (22, 'Exit town', NULL, 'EXIT_TOWN', 'leaving town', 1, 0, 1, 40, 20, 20, 20);

INSERT INTO order_property_bonuses (id, order_id, property_short_name, percent, mandatory) VALUES
    (1, 3, 'BLUDGEON', 10, 0),
    (2, 3, 'CUTTING', 10, 0),
    (3, 3, 'PIERCING', 10, 0),
    (4, 4, 'BLUDGEON', 10, 0),
    (5, 7, 'SPOT_ASSIST', 20, 1),
    (6, 8, 'SNIPE_ASSIST', 20, 1),
    (7, 15, 'BANDAGING', 20, 1),
    (8, 2, 'MANUAL_SETTING', 10, 0),
    (9, 11, 'ZOMBIE_GRIPPING', 20, 1),
    (10, 10, 'MOTION_SENSOR', 10, 0);

-- Modifiers: one per modifier flag; a duration of 0 hours lasts until removed.
INSERT INTO modifiers (id, name, "desc", class, short_name, category_short_name, duration_in_hours, is_hidden, is_player, is_survivor, manual_expire, hours_from_start, hours_since_last_of_this, hours_since_last_of_any) VALUES
    (1, 'Adrenalin', NULL, 'Modifier', 'ADRENALIN', 'GOOD', 4, 0, 0, 1, 0, 0, 0, 0),
    (2, 'Addiction', NULL, 'Modifier', 'ADDICTION', 'BAD', 0, 0, 0, 1, 1, 0, 0, 0),
    (3, 'Withdrawal', NULL, 'Modifier', 'WITHDRAWAL', 'BAD', 48, 0, 0, 1, 0, 0, 0, 0),
    (4, 'Search knowledge', NULL, 'Modifier', 'SEARCH_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (5, 'Barricade knowledge', NULL, 'Modifier', 'BARRICADE_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (6, 'Breach knowledge', NULL, 'Modifier', 'BREACH_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (7, 'Defense knowledge', NULL, 'Modifier', 'DEFENSE_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (8, 'Spotting knowledge', NULL, 'Modifier', 'SPOTTING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (9, 'Sniping knowledge', NULL, 'Modifier', 'SNIPING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (10, 'Cleaning knowledge', NULL, 'Modifier', 'CLEANING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (11, 'Cooking knowledge', NULL, 'Modifier', 'COOKING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (12, 'Investigation knowledge', NULL, 'Modifier', 'INVESTIGATION_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (13, 'Patrolling knowledge', NULL, 'Modifier', 'PATROLLING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (14, 'Trapping knowledge', NULL, 'Modifier', 'TRAPPING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (15, 'Modify knowledge', NULL, 'Modifier', 'MODIFY_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (16, 'Treat knowledge', NULL, 'Modifier', 'TREAT_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (17, 'Super vigor', NULL, 'Modifier', 'SUPER_VIGOR', 'VERY_GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (18, 'Super acuity', NULL, 'Modifier', 'SUPER_ACUITY', 'VERY_GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (19, 'Super wits', NULL, 'Modifier', 'SUPER_WITS', 'VERY_GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (20, 'Super grit', NULL, 'Modifier', 'SUPER_GRIT', 'VERY_GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (21, 'Crippled vigor', NULL, 'Modifier', 'CRIPPLED_VIGOR', 'VERY_BAD', 0, 0, 0, 1, 0, 0, 0, 0),
    (22, 'Crippled acuity', NULL, 'Modifier', 'CRIPPLED_ACUITY', 'VERY_BAD', 0, 0, 0, 1, 0, 0, 0, 0),
    (23, 'Crippled wits', NULL, 'Modifier', 'CRIPPLED_WITS', 'VERY_BAD', 0, 0, 0, 1, 0, 0, 0, 0),
    (24, 'Crippled grit', NULL, 'Modifier', 'CRIPPLED_GRIT', 'VERY_BAD', 0, 0, 0, 1, 0, 0, 0, 0),
    (25, 'Hangover', NULL, 'Modifier', 'HANGOVER', 'BAD', 12, 0, 0, 1, 0, 0, 0, 0),
    (26, 'Immune', NULL, 'Modifier', 'IMMUNE', 'VERY_GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (27, 'Poisoned', NULL, 'Modifier', 'POISONED', 'VERY_BAD', 24, 0, 0, 1, 0, 0, 0, 0),
    (28, 'Night terror', NULL, 'Modifier', 'NIGHT_TERROR', 'BAD', 24, 0, 0, 1, 0, 0, 0, 0),
    (29, 'Combat ready', NULL, 'Modifier', 'COMBAT_READY', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (30, 'Monophobia', NULL, 'Modifier', 'MONOPHOBIA', 'BAD', 0, 0, 0, 1, 0, 0, 0, 0),
    (31, 'Loner', NULL, 'Modifier', 'LONER', 'NEUTRAL', 0, 0, 0, 1, 0, 0, 0, 0),
    (32, 'Amnesia', NULL, 'Modifier', 'AMNESIA', 'BAD', 0, 0, 0, 1, 0, 0, 0, 0),
    (33, 'High metabolism', NULL, 'Modifier', 'HIGH_METABOLISM', 'NEUTRAL', 0, 0, 0, 1, 0, 0, 0, 0),
    (34, 'Starving', NULL, 'Modifier', 'STARVING', 'VERY_BAD', 0, 0, 0, 1, 1, 0, 0, 0),
    (35, 'Exhausted', NULL, 'Modifier', 'EXHAUSTED', 'BAD', 12, 0, 0, 1, 0, 0, 0, 0),
    (36, 'Disgusting', NULL, 'Modifier', 'DISGUSTING', 'BAD', 24, 0, 0, 1, 0, 0, 0, 0),
    (37, 'Demotivated', NULL, 'Modifier', 'DEMOTIVATED', 'BAD', 24, 0, 0, 1, 0, 0, 0, 0),
    (38, 'Energetic', NULL, 'Modifier', 'ENERGETIC', 'GOOD', 12, 0, 0, 1, 0, 0, 0, 0),
    (39, 'Focused', NULL, 'Modifier', 'FOCUSED', 'GOOD', 12, 0, 0, 1, 0, 0, 0, 0),
    (40, 'Perceptive', NULL, 'Modifier', 'PERCEPTIVE', 'GOOD', 12, 0, 0, 1, 0, 0, 0, 0),
    (41, 'Order redemption', NULL, 'OrderRedemptionModifier', 'ORDER_REDEMPTION', 'NEUTRAL', 24, 0, 0, 1, 0, 0, 0, 0),
    (42, 'Combat redemption', NULL, 'Modifier', 'COMBAT_REDEMPTION', 'NEUTRAL', 24, 0, 0, 1, 0, 0, 0, 0),
    (43, 'Minor search knowledge', NULL, 'Modifier', 'MINOR_SEARCH_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (44, 'Minor modify knowledge', NULL, 'Modifier', 'MINOR_MODIFY_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (45, 'Minor barricade knowledge', NULL, 'Modifier', 'MINOR_BARRICADE_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (46, 'Minor breach knowledge', NULL, 'Modifier', 'MINOR_BREACH_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (47, 'Minor defense knowledge', NULL, 'Modifier', 'MINOR_DEFENSE_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (48, 'Minor spotting knowledge', NULL, 'Modifier', 'MINOR_SPOTTING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (49, 'Minor sniping knowledge', NULL, 'Modifier', 'MINOR_SNIPING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (50, 'Minor cleaning knowledge', NULL, 'Modifier', 'MINOR_CLEANING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (51, 'Minor cooking knowledge', NULL, 'Modifier', 'MINOR_COOKING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (52, 'Minor investigation knowledge', NULL, 'Modifier', 'MINOR_INVESTIGATION_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (53, 'Minor patrolling knowledge', NULL, 'Modifier', 'MINOR_PATROLLING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (54, 'Minor trapping knowledge', NULL, 'Modifier', 'MINOR_TRAPPING_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (55, 'Minor treat knowledge', NULL, 'Modifier', 'MINOR_TREAT_KNOWLEDGE', 'GOOD', 0, 0, 0, 1, 0, 0, 0, 0),
    (56, 'Brave', NULL, 'Modifier', 'BRAVE', 'GOOD', 12, 0, 0, 1, 0, 0, 0, 0),
    (57, 'Invigorated', NULL, 'Modifier', 'INVIGORATED', 'GOOD', 8, 0, 0, 1, 0, 0, 0, 0),
    (58, 'Stimulated', NULL, 'Modifier', 'STIMULATED', 'GOOD', 8, 0, 0, 1, 0, 0, 0, 0),
    (59, 'Fever', NULL, 'Modifier', 'FEVER', 'BAD', 48, 0, 0, 1, 0, 0, 0, 0),
    (60, 'Infected', NULL, 'Modifier', 'INFECTED', 'VERY_BAD', 48, 0, 0, 1, 1, 0, 0, 0),
    (61, 'Antibiotics', NULL, 'Modifier', 'ANTIBIOTICS', 'GOOD', 72, 0, 0, 1, 0, 0, 0, 0),
    (62, 'Painkillers', NULL, 'Modifier', 'PAINKILLERS', 'GOOD', 12, 0, 0, 1, 0, 0, 0, 0),
    (63, 'Rumour memory', NULL, 'Modifier', 'RUMOUR_MEMORY', 'NEUTRAL', 72, 1, 0, 1, 0, 0, 0, 0),
    (64, 'Anxiety', NULL, 'Modifier', 'ANXIETY', 'BAD', 24, 0, 0, 1, 0, 0, 0, 0);

INSERT INTO modifier_vawg_adjustments (id, modifier_id, vawg, adjustment) VALUES
    (1, 17, 'VIGOR', 2),
    (2, 18, 'ACUITY', 2),
    (3, 19, 'WITS', 2),
    (4, 20, 'GRIT', 2),
    (5, 21, 'VIGOR', -2),
    (6, 22, 'ACUITY', -2),
    (7, 23, 'WITS', -2),
    (8, 24, 'GRIT', -2);

INSERT INTO modifier_order_adjustments (id, modifier_id, order_short_name, percent) VALUES
    (1, 4, 'SEARCH', 20),
    (2, 5, 'BARRICADE', 20),
    (3, 6, 'BREACH', 20),
    (4, 7, 'DEFEND', 20),
    (5, 8, 'SPOT', 20),
    (6, 9, 'SNIPE', 20),
    (7, 10, 'CLEAN', 20),
    (8, 11, 'COOK', 20),
    (9, 12, 'INVESTIGATE', 20),
    (10, 13, 'PATROL', 20),
    (11, 14, 'TRAPPING', 20),
    (12, 15, 'MODIFY', 20),
    (13, 16, 'TREAT', 20),
    (14, 43, 'SEARCH', 10),
    (15, 44, 'MODIFY', 10),
    (16, 45, 'BARRICADE', 10),
    (17, 46, 'BREACH', 10),
    (18, 47, 'DEFEND', 10),
    (19, 48, 'SPOT', 10),
    (20, 49, 'SNIPE', 10),
    (21, 50, 'CLEAN', 10),
    (22, 51, 'COOK', 10),
    (23, 52, 'INVESTIGATE', 10),
    (24, 53, 'PATROL', 10),
    (25, 54, 'TRAPPING', 10),
    (26, 55, 'TREAT', 10);

INSERT INTO antagonists (id, name, "desc", short_name, base_challenge, hits_required) VALUES
    (1, 'Zombie', 'The walking dead.', 'ZOMBIE', 50, 2),
    (2, 'Lynch mob', 'An angry crowd.', 'LYNCH_MOB', 40, 1);

-- Town events: one per event template class, and the silent events the game runs every hour. A max run count of -1 is no limit.
INSERT INTO events (id, name, "desc", class, short_name, percent_chance_included_in_game, startup_run_level, min_hours_since_start, min_hour_delay_since_last_run, max_run_count, hard_percent_chance, is_aggressive, is_violent_argument, photo_filename, intro_text) VALUES
    (1, 'New arrival', NULL, 'ChoiceEventTemplate', 'NEW_ARRIVAL', 100, 1, 12, 24, -1, 5, 0, 0, NULL, 'Someone is knocking at the door, asking to be let in.'),
    (2, 'Lucky dip', NULL, 'NotifyEventTemplate', 'LUCKY_DIP', 100, 1, 24, 48, 3, 2, 0, 0, NULL, 'Something drew the zombies away.'),
    (3, 'Demotivate', NULL, 'HiddenEventTemplate', 'DEMOTIVATE', 100, 0, 24, 48, 3, 2, 0, 0, NULL, NULL),
    (4, 'Location event', NULL, 'LocationEventTemplate', 'LOCATION_EVENT', 100, 0, 0, 6, -1, 10, 0, 0, NULL, NULL),
    (5, 'Day night changer', NULL, 'SilentEventTemplate', 'DAY_NIGHT_CHANGER', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (6, 'Weather change', NULL, 'SilentEventTemplate', 'WEATHER_CHANGE', 100, 0, 0, 6, -1, 10, 0, 0, NULL, NULL),
    (7, 'Power handling', NULL, 'SilentEventTemplate', 'POWER_HANDLING', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (8, 'Relationship events', NULL, 'SilentEventTemplate', 'RELATIONSHIP_EVENTS', 100, 0, 0, 12, -1, 5, 0, 0, NULL, NULL),
    (9, 'Waste events', NULL, 'SilentEventTemplate', 'WASTE_EVENTS', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (10, 'Play events', NULL, 'SilentEventTemplate', 'PLAY_EVENTS', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (11, 'Special modifier events', NULL, 'SilentEventTemplate', 'SPECIAL_MODIFIER_EVENTS', 100, 0, 0, 6, -1, 10, 0, 0, NULL, NULL),
    (12, 'Addiction', NULL, 'SilentEventTemplate', 'ADDICTION', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (13, 'Redemption', NULL, 'SilentEventTemplate', 'REDEMPTION', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (14, 'Repair vehicle', NULL, 'SilentEventTemplate', 'REPAIR_VEHICLE', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (15, 'Chopper approaching', NULL, 'SilentEventTemplate', 'CHOPPER_APPROACHING', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (16, 'Piper', NULL, 'ChoiceEventTemplate', 'PIPER', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (17, 'Bathroom', NULL, 'ChoiceEventTemplate', 'BATHROOM', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (18, 'Painkiller', NULL, 'ChoiceEventTemplate', 'PAINKILLER', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (19, 'Blueprints', NULL, 'ChoiceEventTemplate', 'BLUEPRINTS', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (20, 'Trader', NULL, 'ChoiceEventTemplate', 'TRADER', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (21, 'Infected', NULL, 'ChoiceEventTemplate', 'INFECTED', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (22, 'Hidden knowledge', NULL, 'ChoiceEventTemplate', 'HIDDEN_KNOWLEDGE', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (23, 'Mystery cargo', NULL, 'ChoiceEventTemplate', 'MYSTERY_CARGO', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (24, 'Incredible machine', NULL, 'ChoiceEventTemplate', 'INCREDIBLE_MACHINE', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (25, 'Good samaritan', NULL, 'ChoiceEventTemplate', 'GOOD_SAMARITAN', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (26, 'Fire starter', NULL, 'ChoiceEventTemplate', 'FIRE_STARTER', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (27, 'The alchemist', NULL, 'ChoiceEventTemplate', 'THE_ALCHEMIST', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (28, 'Vaccine', NULL, 'ChoiceEventTemplate', 'VACCINE', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (29, 'Rock and roll', NULL, 'ChoiceEventTemplate', 'ROCK_AND_ROLL', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (30, 'Weapon vault', NULL, 'ChoiceEventTemplate', 'WEAPON_VAULT', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (31, 'The fog', NULL, 'ChoiceEventTemplate', 'THE_FOG', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (32, 'Slaughterhouse', NULL, 'ChoiceEventTemplate', 'SLAUGHTERHOUSE', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (33, 'Hangover', NULL, 'ChoiceEventTemplate', 'HANGOVER', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (34, 'Cold storage', NULL, 'ChoiceEventTemplate', 'COLD_STORAGE', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (35, 'Prisoner', NULL, 'ChoiceEventTemplate', 'PRISONER', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (36, 'Experiment', NULL, 'ChoiceEventTemplate', 'EXPERIMENT', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (37, 'Caravan', NULL, 'ChoiceEventTemplate', 'CARAVAN', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (38, 'Girl scout', NULL, 'ChoiceEventTemplate', 'GIRL_SCOUT', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (39, 'The family', NULL, 'ChoiceEventTemplate', 'THE_FAMILY', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (40, 'Lynch mob', NULL, 'ChoiceEventTemplate', 'LYNCH_MOB', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (41, 'Hunter', NULL, 'ChoiceEventTemplate', 'HUNTER', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (42, 'Moby dick', NULL, 'ChoiceEventTemplate', 'MOBY_DICK', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (43, 'Outpost', NULL, 'ChoiceEventTemplate', 'OUTPOST', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (44, 'Poisoned', NULL, 'ChoiceEventTemplate', 'POISONED', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (45, 'Scavengers choice', NULL, 'ChoiceEventTemplate', 'SCAVENGERS_CHOICE', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (46, 'Time out', NULL, 'ChoiceEventTemplate', 'TIME_OUT', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (47, 'The forgotten', NULL, 'ChoiceEventTemplate', 'THE_FORGOTTEN', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (48, 'Cryptic broadcast', NULL, 'ChoiceEventTemplate', 'CRYPTIC_BROADCAST', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (49, 'Bombard', NULL, 'ChoiceEventTemplate', 'BOMBARD', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (50, 'Saboteur', NULL, 'ChoiceEventTemplate', 'SABOTEUR', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (51, 'Espionage', NULL, 'ChoiceEventTemplate', 'ESPIONAGE', 100, 1, 12, 24, 1, 1, 0, 0, NULL, 'Placeholder event text.'),
    (52, 'School events', NULL, 'SilentEventTemplate', 'SCHOOL_EVENTS', 100, 0, 0, 6, -1, 10, 0, 0, NULL, NULL),
    (53, 'Scavengers swap', NULL, 'SilentEventTemplate', 'SCAVENGERS_SWAP', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (54, 'Samaritan help', NULL, 'SilentEventTemplate', 'SAMARITAN_HELP', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL),
    (55, 'Rejected survivor', NULL, 'SilentEventTemplate', 'REJECTED_SURVIVOR', 100, 0, 0, 0, -1, 100, 0, 0, NULL, NULL);

INSERT INTO event_outcomes (id, event_id, option_number, outcome) VALUES
    (1, 2, 1, 'REDUCE_ZOMBIES'),
    (2, 3, 1, 'STEAL_PAINKILLERS');

-- An event runs in a time window it names (the day-night change at sunrise and sunset, the others
-- at any hour), for the survivors a survivor count names (the living; a pair for the relationship
-- events and for the choices between two survivors' camps, three where the choice splits the others
-- into two camps around one). Not here: the events whose own situation needs another kind of
-- condition (named in the sections at the end) or has none (an earlier event, ...), and those the
-- events phase never runs. The new arrival comes while the house is not full (a group of four at most
-- leaves the newcomer a place and an occupation). An interactive event (run level 1) ends the
-- hour's events.
INSERT INTO event_conditions (id, event_id, condition) VALUES
    (1, 2, 'ANYTIME'),
    (2, 2, 'AT_LEAST_ONE'),
    (3, 4, 'ANYTIME'),
    (4, 4, 'AT_LEAST_ONE'),
    (5, 5, 'SUNRISE'),
    (6, 5, 'SUNSET'),
    (7, 5, 'AT_LEAST_ONE'),
    (8, 6, 'ANYTIME'),
    (9, 6, 'AT_LEAST_ONE'),
    (10, 8, 'ANYTIME'),
    (11, 8, 'AT_LEAST_TWO'),
    (12, 16, 'ANYTIME'),
    (13, 16, 'AT_LEAST_THREE'),
    (14, 18, 'ANYTIME'),
    (15, 18, 'AT_LEAST_THREE'),
    (16, 19, 'ANYTIME'),
    (17, 19, 'AT_LEAST_THREE'),
    (18, 22, 'ANYTIME'),
    (19, 22, 'AT_LEAST_TWO'),
    (20, 23, 'ANYTIME'),
    (21, 23, 'AT_LEAST_TWO'),
    (22, 24, 'ANYTIME'),
    (23, 24, 'AT_LEAST_TWO'),
    (24, 27, 'ANYTIME'),
    (25, 27, 'AT_LEAST_TWO'),
    (26, 28, 'ANYTIME'),
    (27, 28, 'AT_LEAST_TWO'),
    (28, 30, 'ANYTIME'),
    (29, 30, 'AT_LEAST_TWO'),
    (30, 31, 'ANYTIME'),
    (31, 31, 'AT_LEAST_THREE'),
    (32, 32, 'ANYTIME'),
    (33, 32, 'AT_LEAST_TWO'),
    (34, 33, 'ANYTIME'),
    (35, 33, 'AT_LEAST_TWO'),
    (36, 34, 'ANYTIME'),
    (37, 34, 'AT_LEAST_TWO'),
    (38, 35, 'ANYTIME'),
    (39, 35, 'AT_LEAST_TWO'),
    (40, 37, 'ANYTIME'),
    (41, 37, 'AT_LEAST_ONE'),
    (42, 38, 'ANYTIME'),
    (43, 38, 'AT_LEAST_ONE'),
    (44, 39, 'ANYTIME'),
    (45, 39, 'AT_LEAST_ONE'),
    (46, 41, 'ANYTIME'),
    (47, 41, 'AT_LEAST_TWO'),
    (48, 43, 'ANYTIME'),
    (49, 43, 'AT_LEAST_ONE'),
    (50, 44, 'ANYTIME'),
    (51, 44, 'AT_LEAST_ONE'),
    (52, 45, 'ANYTIME'),
    (53, 45, 'AT_LEAST_ONE'),
    (54, 47, 'ANYTIME'),
    (55, 47, 'AT_LEAST_ONE'),
    (56, 48, 'ANYTIME'),
    (57, 48, 'AT_LEAST_ONE'),
    (58, 49, 'ANYTIME'),
    (59, 49, 'AT_LEAST_TWO'),
    (60, 50, 'ANYTIME'),
    (61, 50, 'AT_LEAST_ONE'),
    (62, 51, 'ANYTIME'),
    (63, 51, 'AT_LEAST_ONE'),
    (64, 1, 'ANYTIME'),
    (65, 1, 'FULL_HOUSE');

-- Where the location event's modifiers are picked up: a percent chance per hour, by place.
INSERT INTO modifier_place_chances (id, modifier_id, place_id, percent_per_hour) VALUES
    (1, 4, 3, 10),
    (2, 11, 14, 10),
    (3, 20, 4, 10);

-- Scenarios and the start profiles they begin from (min_rels and max_rels on the relationship scale, 0 to 10, neutral 4 to 6).
INSERT INTO start_profiles (id, name, "desc", short_name, min_starting_survivors, max_starting_survivors, min_rels, max_rels, hidden_survivors, occupied_buildings_at_start, starting_walkers_min, starting_walkers_max, sleeper_multiplier_as_percent, prejudice_chance_as_percent) VALUES
    (1, 'Standard', NULL, 'STANDARD', 3, 5, 4, 6, 0, 1, 10, 20, 100, 10),
    (2, 'Lone survivor', NULL, 'LONE_SURVIVOR', 1, 1, 4, 6, 0, 1, 5, 10, 100, 0),
    (3, 'Soldiers', NULL, 'SOLDIERS', 3, 4, 5, 6, 0, 1, 15, 25, 100, 5),
    (4, 'Standard plus', NULL, 'STANDARD_PLUS', 4, 5, 5, 7, 1, 2, 15, 30, 120, 15);

INSERT INTO start_profile_occupations (id, start_profile_id, occupation_id, weight) VALUES
    (1, 1, 2, 1),
    (2, 1, 3, 1),
    (3, 1, 4, 1),
    (4, 1, 1, 2),
    (5, 2, 1, 1),
    (6, 3, 4, 1),
    (7, 4, 2, 1),
    (8, 4, 3, 1),
    (9, 4, 4, 1),
    (10, 4, 1, 2);

INSERT INTO scenarios (id, name, "desc", class, short_name, start_profile_id, is_available) VALUES
    (1, 'Tutorial', 'Placeholder scenario text.', 'SafeAsHousesTemplate', 'TUTORIAL', 1, 1),
    (2, 'Safe as houses', 'Placeholder scenario text.', 'SafeAsHousesTemplate', 'SAFE_AS_HOUSES', 1, 1),
    (3, 'Deadline', 'Placeholder scenario text.', 'DeadlineTemplate', 'DEADLINE', 1, 1),
    (4, 'Roadkill', 'Placeholder scenario text.', 'RoadkillTemplate', 'ROADKILL', 4, 1),
    (5, 'Ambush', 'Placeholder scenario text.', 'AmbushScenarioTemplate', 'AMBUSH', 3, 1);

-- The counts the events name are of the survivors in one building (an event's conditions and its
-- own set-up read the building of its survivors); the group's end counts the whole town.
INSERT INTO survivor_count_conditions (id, name, "desc", flag, applies_to_same_location, at_least_alive, at_most_alive, at_least_dead, at_most_dead) VALUES
    (1, 'All dead', 'No survivor is left alive.', 'ALL_DEAD', 0, -1, 0, 1, -1),
    (2, 'At least one', 'A survivor is alive here.', 'AT_LEAST_ONE', 1, 1, -1, -1, -1),
    (3, 'At least two', 'Two survivors are alive here.', 'AT_LEAST_TWO', 1, 2, -1, -1, -1),
    (4, 'Not a full house', 'One to four survivors are alive here.', 'FULL_HOUSE', 1, 1, 4, -1, -1),
    (5, 'At least three', 'Three survivors are alive here.', 'AT_LEAST_THREE', 1, 3, -1, -1, -1);

-- Every scenario is lost when all its survivors are dead.
INSERT INTO scenario_endings (id, scenario_id, ending, condition) VALUES
    (1, 1, 'LOSE', 'ALL_DEAD'),
    (2, 2, 'LOSE', 'ALL_DEAD'),
    (3, 3, 'LOSE', 'ALL_DEAD'),
    (4, 4, 'LOSE', 'ALL_DEAD'),
    (5, 5, 'LOSE', 'ALL_DEAD');

-- Shelf items: the name and description of each.
INSERT INTO shelf_items (id, name, "desc", flag) VALUES
    (1, 'Safe as houses note', 'Placeholder text.', 'SAFE_AS_HOUSES_NOTE'),
    (2, 'Fortify locations', 'Placeholder text.', 'FORTIFY_LOCATIONS'),
    (3, 'Flare', 'Placeholder text.', 'FLARE'),
    (4, 'Deadline intro note', 'Placeholder text.', 'DEADLINE_INTRO_NOTE'),
    (5, 'Radio frequency note', 'Placeholder text.', 'RADIO_FREQUENCY_NOTE'),
    (6, 'Deadline radio', 'Placeholder text.', 'DEADLINE_RADIO'),
    (7, 'Time of day note', 'Placeholder text.', 'TIME_OF_DAY_NOTE'),
    (8, 'Day of week note', 'Placeholder text.', 'DAY_OF_WEEK_NOTE'),
    (9, 'Street note', 'Placeholder text.', 'STREET_NOTE'),
    (10, 'Street number note', 'Placeholder text.', 'STREET_NUMBER_NOTE'),
    (11, 'Hour note', 'Placeholder text.', 'HOUR_NOTE'),
    (12, 'Roadkill intro note', 'Placeholder text.', 'ROADKILL_INTRO_NOTE'),
    (13, 'Vehicle photo', 'Placeholder text.', 'VEHICLE_PHOTO'),
    (14, 'Vehicle location note', 'Placeholder text.', 'VEHICLE_LOCATION_NOTE'),
    (15, 'Vehicle part tracker', 'Placeholder text.', 'VEHICLE_PART_TRACKER'),
    (16, 'Roadmap', 'Placeholder text.', 'ROADMAP'),
    (17, 'Key', 'Placeholder text.', 'KEY'),
    (18, 'Battery', 'Placeholder text.', 'BATTERY'),
    (19, 'Circuit', 'Placeholder text.', 'CIRCUIT'),
    (20, 'Kill switch intro note', 'Placeholder text.', 'KILL_SWITCH_INTRO_NOTE'),
    (21, 'Ambush intro note', 'Placeholder text.', 'AMBUSH_INTRO_NOTE'),
    (22, 'Military composition note', 'Placeholder text.', 'MILITARY_COMPOSITION_NOTE'),
    (23, 'Military route picture', 'Placeholder text.', 'MILITARY_ROUTE_PICTURE'),
    (24, 'Spotlight note', 'Placeholder text.', 'SPOTLIGHT_NOTE'),
    (25, 'Greenhouse note', 'Placeholder text.', 'GREENHOUSE_NOTE'),
    (26, 'Power note', 'Placeholder text.', 'POWER_NOTE'),
    (27, 'Night life intro note', 'Placeholder text.', 'NIGHT_LIFE_INTRO_NOTE'),
    (28, 'Bombard map', 'Placeholder text.', 'BOMBARD_MAP'),
    (29, 'Bombard dates', 'Placeholder text.', 'BOMBARD_DATES'),
    (30, 'Bombard buildings', 'Placeholder text.', 'BOMBARD_BUILDINGS'),
    (31, 'Bombard streets', 'Placeholder text.', 'BOMBARD_STREETS'),
    (32, 'Med resource note', 'Placeholder text.', 'MED_RESOURCE_NOTE'),
    (33, 'Ammo resource note', 'Placeholder text.', 'AMMO_RESOURCE_NOTE'),
    (34, 'No survivors intro note', 'Placeholder text.', 'NO_SURVIVORS_INTRO_NOTE'),
    (35, 'Kill switch location note', 'Placeholder text.', 'KILL_SWITCH_LOCATION_NOTE'),
    (36, 'Kill switch power note', 'Placeholder text.', 'KILL_SWITCH_POWER_NOTE'),
    (37, 'Greenhouse book', 'Placeholder text.', 'GREENHOUSE_BOOK');

-- The shelf items of each scenario.
INSERT INTO scenario_shelf_items (id, scenario_id, flag, is_note) VALUES
    (1, 1, 'SAFE_AS_HOUSES_NOTE', 1),
    (2, 1, 'FORTIFY_LOCATIONS', 1),
    (3, 1, 'FLARE', 0),
    (4, 2, 'SAFE_AS_HOUSES_NOTE', 1),
    (5, 2, 'FORTIFY_LOCATIONS', 1),
    (6, 2, 'FLARE', 0),
    (7, 3, 'DEADLINE_INTRO_NOTE', 1),
    (8, 3, 'DAY_OF_WEEK_NOTE', 1),
    (9, 3, 'HOUR_NOTE', 1),
    (10, 3, 'STREET_NOTE', 1),
    (11, 4, 'ROADKILL_INTRO_NOTE', 1),
    (12, 4, 'VEHICLE_LOCATION_NOTE', 1),
    (13, 4, 'VEHICLE_PART_TRACKER', 1),
    (14, 4, 'ROADMAP', 0),
    (15, 5, 'AMBUSH_INTRO_NOTE', 1),
    (16, 5, 'MILITARY_COMPOSITION_NOTE', 1),
    (17, 5, 'MILITARY_ROUTE_PICTURE', 1);

-- Issue 31: the conditions of the other kinds, one row for each flag that names a situation (the
-- flags the code builds itself stay in the code), and the conditions of the events whose situation
-- they decide. A few walkers around the building are one to five, many six or more; few in the town
-- twenty at most, many over twenty. The toy is the radio (survivor attraction, the content's only
-- thing to pass the time with) and the spare painkillers the medical artifact the content has, the
-- bandage, three found ones (as the good samaritan takes about half of at least three). Someone is
-- awake when someone here is not resting.
INSERT INTO walker_count_conditions (id, name, "desc", flag, is_town_wide, at_least_walkers, at_most_walkers) VALUES
    (1, 'Low walkers around', 'A few walkers are around the building.', 'LOW_WALKERS_AROUND', 0, 1, 5),
    (2, 'High walkers around', 'Many walkers are around the building.', 'HIGH_WALKERS_AROUND', 0, 6, -1),
    (3, 'Low town walkers', 'Few walkers are in the town.', 'LOW_TOWN_WALKERS', 1, -1, 20),
    (4, 'High town walkers', 'Many walkers are in the town.', 'HIGH_TOWN_WALKERS', 1, 21, -1),
    (5, 'Clear of walkers', 'No walker is around the building.', 'CLEAR_OF_WALKERS', 0, -1, 0);

INSERT INTO survivor_status_conditions (id, name, "desc", flag, modifier, at_least) VALUES
    (1, 'Addicted here', 'A survivor here is addicted.', 'ADDICTED_HERE', 'ADDICTION', 1);

INSERT INTO survivor_activity_conditions (id, name, "desc", flag, order_short_name, at_least_doing, at_least_not_doing, all_here_doing, none_here_doing) VALUES
    (1, 'Has awake', 'A survivor here is not resting.', 'HAS_AWAKE', 'REST', -1, 1, -1, -1),
    (2, 'Has searchers', 'A survivor here is searching.', 'HAS_SEARCHERS', 'SEARCH', 1, -1, -1, -1),
    (3, 'Someone cooking', 'A survivor here is cooking.', 'SOMEONE_COOKING', 'COOK', 1, -1, -1, -1);

INSERT INTO relationship_conditions (id, name, "desc", flag, at_least_prejudices, at_least_highly_hated, max_average_relationship_percent) VALUES
    (1, 'Prejudiced', 'A survivor is prejudiced against another.', 'PREJUDICED', 1, 0, 0),
    (2, 'Bickering', 'Two survivors are enemies.', 'BICKERING', 0, 2, 0),
    (3, 'Negative relationships', 'The survivors get on badly on average.', 'NEGATIVE_RELS', 0, 0, 40),
    (4, 'Hateful', 'Several pairs of survivors are enemies.', 'HATEFUL', 0, 4, 0);

INSERT INTO room_conditions (id, name, "desc", flag, partition_id, at_least, at_most) VALUES
    (1, 'Exposed bathroom', 'The building has a bathroom.', 'EXPOSED_BATHROOOM', 8, 1, 0);

INSERT INTO artifact_conditions (id, name, "desc", flag, artifact_id, at_least_here, at_most_here, visible_only) VALUES
    (1, 'Spare painkillers', 'Medical supplies have been found here.', 'SPARE_PAINKILLERS', 6, 3, 0, 1);

INSERT INTO component_conditions (id, name, "desc", flag, component_id, at_least_here, at_most_here, visible_only) VALUES
    (1, 'Game or toy', 'Something to pass the time with has been found here.', 'GAME_OR_TOY', 17, 1, 0, 1);

INSERT INTO time_duration_conditions (id, name, "desc", flag, duration_id) VALUES
    (1, 'At least a week', 'A week has passed since the start.', 'AT_LEAST_WEEK', 1);

INSERT INTO survivor_count_conditions (id, name, "desc", flag, at_least_alive, at_most_alive, at_least_dead, at_most_dead) VALUES
    (6, 'At least three dead', 'Three survivors are dead.', 'AT_LEAST_THREE_DEAD', -1, -1, 3, -1);

-- The addict (12), the prejudiced pair (13), the toy (10), the stranger who wants bandages and is
-- met by someone awake (25), the fire against many walkers (26), the fighting group (46) and the
-- mob that demands one of three or more (40).
INSERT INTO event_conditions (id, event_id, condition) VALUES
    (66, 12, 'ANYTIME'),
    (67, 12, 'AT_LEAST_ONE'),
    (68, 12, 'ADDICTED_HERE'),
    (69, 13, 'ANYTIME'),
    (70, 13, 'AT_LEAST_TWO'),
    (71, 13, 'PREJUDICED'),
    (72, 10, 'ANYTIME'),
    (73, 10, 'AT_LEAST_ONE'),
    (74, 10, 'GAME_OR_TOY'),
    (75, 25, 'ANYTIME'),
    (76, 25, 'AT_LEAST_TWO'),
    (77, 25, 'SPARE_PAINKILLERS'),
    (78, 25, 'HAS_AWAKE'),
    (79, 26, 'ANYTIME'),
    (80, 26, 'AT_LEAST_TWO'),
    (81, 26, 'HIGH_WALKERS_AROUND'),
    (82, 46, 'ANYTIME'),
    (83, 46, 'AT_LEAST_TWO'),
    (84, 46, 'BICKERING'),
    (85, 40, 'ANYTIME'),
    (86, 40, 'AT_LEAST_THREE');

-- Issue 32: the content the orders need.
-- The meals the Cook order makes (it finds them by "meal" in the name, the plain ones by "simple"
-- and "large", the special ones by their boost component, whose value is the percent chance of the
-- meal's modifier).
INSERT INTO artifacts (id, name, "desc", plural_name, category_id, always_caps, customisable, photo_filename) VALUES
    (24, 'Simple meal', 'A simple meal.', 'Simple meals', 6, 0, 0, NULL),
    (25, 'Large meal', 'A large meal.', 'Large meals', 6, 0, 0, NULL),
    (26, 'Invigorating meal', 'An invigorating meal.', 'Invigorating meals', 6, 0, 0, NULL),
    (27, 'Stimulating meal', 'A stimulating meal.', 'Stimulating meals', 6, 0, 0, NULL),
    (28, 'Ammo reloader', 'An ammo reloader.', 'Ammo reloaders', 12, 0, 0, NULL),
    (29, 'Greenhouse', 'A greenhouse.', 'Greenhouses', 12, 0, 0, NULL),
    (30, 'Medical equipment', 'Medical equipment.', 'Medical equipment', 12, 0, 0, NULL);

-- The special meals' boosts; the generators; the shells, flour and bandages the generators make.
INSERT INTO artifact_components (id, artifact_id, component_id, value) VALUES
    (35, 26, 20, 50),
    (36, 27, 21, 50),
    (37, 28, 5, 1),
    (38, 29, 5, 1),
    (39, 30, 5, 1),
    (40, 4, 3, 1),
    (41, 9, 3, 1),
    (42, 6, 3, 1);

INSERT INTO artifact_final_bonuses (id, artifact_id, bonus, percent) VALUES
    (13, 24, 'NUTRITION', 30),
    (14, 25, 'NUTRITION', 60),
    (15, 26, 'NUTRITION', 30),
    (16, 27, 'NUTRITION', 30);

-- Meals lie about exposed, as the other food does (a cooked one is put out visible).
INSERT INTO artifact_concealments (id, artifact_id, concealment_id, weight) VALUES
    (24, 24, 2, 100),
    (25, 25, 2, 100),
    (26, 26, 2, 100),
    (27, 27, 2, 100),
    (28, 28, 1, 100),
    (29, 29, 1, 100),
    (30, 30, 1, 100);

-- What each generator holds, filled every six hours while its building has power.
INSERT INTO artifact_containers (id, artifact_id, category, capacity) VALUES
    (1, 28, 'AMMUNITION', 10),
    (2, 29, 'INGREDIENT', 6),
    (3, 30, 'MEDICAL', 6);

-- Every shop holds an ammo reloader and the church medical equipment; a house may have a
-- greenhouse (weight: the percent chance).
INSERT INTO location_artifacts (id, location_id, artifact_id, min, max, weight) VALUES
    (2, 14, 28, 1, 1, 100),
    (3, 3, 29, 0, 1, 30),
    (4, 4, 30, 1, 1, 100);

-- Every scenario's town has power (FIX_POWER); only those with an exit location offer EXIT_TOWN.
INSERT INTO scenario_manual_orders (id, scenario_id, order_short_name) VALUES
    (1, 1, 'SEARCH'),
    (2, 1, 'BARRICADE'),
    (3, 1, 'SPOT'),
    (4, 1, 'SNIPE'),
    (5, 1, 'AMBUSH'),
    (6, 1, 'PATROL'),
    (7, 1, 'TRAPPING'),
    (8, 1, 'DISTRACT'),
    (9, 1, 'CLEAN'),
    (10, 1, 'COOK'),
    (11, 1, 'TREAT'),
    (12, 1, 'MODIFY'),
    (13, 1, 'FIX_POWER'),
    (14, 1, 'REST'),
    (15, 1, 'COLLECT_AMMO'),
    (16, 1, 'COLLECT_INGREDIENTS'),
    (17, 1, 'COLLECT_MEDICAL'),
    (18, 1, 'EXIT_TOWN'),
    (19, 2, 'SEARCH'),
    (20, 2, 'BARRICADE'),
    (21, 2, 'SPOT'),
    (22, 2, 'SNIPE'),
    (23, 2, 'AMBUSH'),
    (24, 2, 'PATROL'),
    (25, 2, 'TRAPPING'),
    (26, 2, 'DISTRACT'),
    (27, 2, 'CLEAN'),
    (28, 2, 'COOK'),
    (29, 2, 'TREAT'),
    (30, 2, 'MODIFY'),
    (31, 2, 'FIX_POWER'),
    (32, 2, 'REST'),
    (33, 2, 'COLLECT_AMMO'),
    (34, 2, 'COLLECT_INGREDIENTS'),
    (35, 2, 'COLLECT_MEDICAL'),
    (36, 2, 'EXIT_TOWN'),
    (37, 3, 'SEARCH'),
    (38, 3, 'BARRICADE'),
    (39, 3, 'SPOT'),
    (40, 3, 'SNIPE'),
    (41, 3, 'AMBUSH'),
    (42, 3, 'PATROL'),
    (43, 3, 'TRAPPING'),
    (44, 3, 'DISTRACT'),
    (45, 3, 'CLEAN'),
    (46, 3, 'COOK'),
    (47, 3, 'TREAT'),
    (48, 3, 'MODIFY'),
    (49, 3, 'FIX_POWER'),
    (50, 3, 'REST'),
    (51, 3, 'COLLECT_AMMO'),
    (52, 3, 'COLLECT_INGREDIENTS'),
    (53, 3, 'COLLECT_MEDICAL'),
    (54, 4, 'SEARCH'),
    (55, 4, 'BARRICADE'),
    (56, 4, 'SPOT'),
    (57, 4, 'SNIPE'),
    (58, 4, 'AMBUSH'),
    (59, 4, 'PATROL'),
    (60, 4, 'TRAPPING'),
    (61, 4, 'DISTRACT'),
    (62, 4, 'CLEAN'),
    (63, 4, 'COOK'),
    (64, 4, 'TREAT'),
    (65, 4, 'MODIFY'),
    (66, 4, 'FIX_POWER'),
    (67, 4, 'REST'),
    (68, 4, 'COLLECT_AMMO'),
    (69, 4, 'COLLECT_INGREDIENTS'),
    (70, 4, 'COLLECT_MEDICAL'),
    (71, 4, 'EXIT_TOWN'),
    (72, 5, 'SEARCH'),
    (73, 5, 'BARRICADE'),
    (74, 5, 'SPOT'),
    (75, 5, 'SNIPE'),
    (76, 5, 'AMBUSH'),
    (77, 5, 'PATROL'),
    (78, 5, 'TRAPPING'),
    (79, 5, 'DISTRACT'),
    (80, 5, 'CLEAN'),
    (81, 5, 'COOK'),
    (82, 5, 'TREAT'),
    (83, 5, 'MODIFY'),
    (84, 5, 'FIX_POWER'),
    (85, 5, 'REST'),
    (86, 5, 'COLLECT_AMMO'),
    (87, 5, 'COLLECT_INGREDIENTS'),
    (88, 5, 'COLLECT_MEDICAL');

-- Issue 30: what each scenario changes of its game. Every scenario's walkers try the survivors'
-- buildings in a part of the hours only (the attack frequency's base; easier halves it, harder
-- doubles it), the gentler scenarios less often. The chopper comes only in Deadline and the vehicle
-- is repaired only in Roadkill (their classes read those scenarios' templates), so no other
-- scenario includes them. Safe as houses (and its tutorial) pins three plain buildings nobody
-- starts in as the flare's possible places, so its town has three shops at least.
INSERT INTO scenario_difficulty_overrides (id, scenario_id, flag, percent) VALUES
    (1, 1, 'ZOMBIE_ATTACK_FREQUENCY', 10),
    (2, 2, 'ZOMBIE_ATTACK_FREQUENCY', 15),
    (3, 3, 'ZOMBIE_ATTACK_FREQUENCY', 20),
    (4, 4, 'ZOMBIE_ATTACK_FREQUENCY', 25),
    (5, 5, 'ZOMBIE_ATTACK_FREQUENCY', 20);

INSERT INTO scenario_event_overrides (id, scenario_id, event_id, percent_chance_included_in_game, percent_chance) VALUES
    (1, 1, 15, 0, 100),
    (2, 2, 15, 0, 100),
    (3, 4, 15, 0, 100),
    (4, 5, 15, 0, 100),
    (5, 1, 14, 0, 100),
    (6, 2, 14, 0, 100),
    (7, 3, 14, 0, 100),
    (8, 5, 14, 0, 100);

INSERT INTO scenario_location_overrides (id, scenario_id, place_id, min, max, weight) VALUES
    (1, 1, 14, 3, 0, 10),
    (2, 2, 14, 3, 0, 10);

-- Issue 37: a school (one at most in a town, rooms and finds as a shop's), where the school events run while
-- a survivor is there; the special modifiers a survivor picks up by occupation (a soldier gets
-- combat ready) and by another modifier held (an addict goes into withdrawal), at the location
-- event's pace; the bus to another safe house and the voice after a week, each between two camps.
INSERT INTO places (id, name, "desc", type, abbreviated_name, width, length, height, child_limit_min, child_limit_max, flag, category, photo_flag, town_map_importance) VALUES
    (15, 'School', 'A school.', 'LOCATION', 'SCH', 1, 1, 1, 2, 3, 'NONE', 'BUILDING', 'NONE', 1);

INSERT INTO place_rules (id, parent_id, child_id, min, max, weight) VALUES
    (14, 2, 15, 0, 1, 3),
    (15, 15, 10, 1, 1, 10),
    (16, 15, 8, 0, 1, 5);

INSERT INTO place_positional_biases (id, place_id, bias, weight) VALUES
    (6, 15, 'ANYWHERE', 1);

INSERT INTO location_artifact_categories (id, location_id, category, min, max, weight) VALUES
    (15, 15, 'FOOD', 1, 2, 10),
    (16, 15, 'TOOL', 0, 2, 5);

INSERT INTO modifier_occupation_chances (id, modifier_id, occupation_id, percent_per_hour) VALUES
    (1, 29, 4, 5);

INSERT INTO modifier_other_modifier_chances (id, modifier_id, other_modifier_id, percent_per_hour) VALUES
    (1, 3, 2, 5);

INSERT INTO event_conditions (id, event_id, condition) VALUES
    (87, 11, 'ANYTIME'),
    (88, 11, 'AT_LEAST_ONE'),
    (89, 52, 'ANYTIME'),
    (90, 52, 'AT_LEAST_ONE'),
    (91, 29, 'ANYTIME'),
    (92, 29, 'AT_LEAST_TWO'),
    (93, 36, 'ANYTIME'),
    (94, 36, 'AT_LEAST_TWO'),
    (95, 36, 'AT_LEAST_WEEK');

INSERT INTO location_conditions (id, event_id, place_id) VALUES
    (1, 52, 15);

-- Issue 38: the vehicle's repair and the chopper are looked at every hour while someone is in a building
-- (their own situation, a part and someone free at the vehicle or the chopper's hours, is the
-- code's). An engine part has a carrying weight, so a group takes it along as cargo.
INSERT INTO event_conditions (id, event_id, condition) VALUES
    (96, 14, 'ANYTIME'),
    (97, 14, 'AT_LEAST_ONE'),
    (98, 15, 'ANYTIME'),
    (99, 15, 'AT_LEAST_ONE');

INSERT INTO artifact_final_bonuses (id, artifact_id, bonus, percent) VALUES
    (17, 22, 'ENCUMBRANCE', 10);
