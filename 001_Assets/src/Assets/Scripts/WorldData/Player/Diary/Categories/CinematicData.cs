using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    /// <summary>
    /// What a day's cinematic needs to show and play.
    /// </summary>
    #pragma warning disable 660,661
    public class CinematicData
    {
        #region Constructors
        /// <summary>
        /// Every collection starts out empty, so the Parse methods and the debug output can run
        /// without null checks. Focal location and antagonist start as null, which the debug output
        /// reports as "Not set" and "NONE".
        /// </summary>
        public CinematicData()
        {
        }
        #endregion

        #region Public Members
        /// <summary>
        /// The main location of action. Player-controlled or the location we're told to pan to.
        /// </summary>
        public Location FocalLocation { get; internal set; }

        /// <summary>
        /// How intense the wisual effects of destruction is, this day.
        /// </summary>
        public OrdinalIntensity DestructionLevel { get; internal set; }

        /// <summary>
        /// What level of gore effect is needed today? Color of artifact flashes, etc.
        /// </summary>
        public OrdinalIntensity Gore { get; internal set; }

        /// <summary>
        /// What antagonist was involved today?
        /// </summary>
        public Antagonist.Flags? Antagonist { get; internal set; }

        /// <summary>
        /// What intensity was the antagonist attack?
        /// </summary>
        public OrdinalIntensity Antagonists { get; internal set; }

        #region Sounds

        /// <summary>
        /// How many times each core artifact weapon sound was used today.
        /// </summary>
        public Dictionary<ArtifactTemplate.ArtifactSounds, int> ArtifactWeaponSounds = new Dictionary<ArtifactTemplate.ArtifactSounds, int>();

        /// <summary>
        /// How many times each core artifact utility sound was used today.
        /// </summary>
        public Dictionary<ArtifactTemplate.ArtifactSounds, int> ArtifactUtilitySounds = new Dictionary<ArtifactTemplate.ArtifactSounds, int>();

        /// <summary>
        /// Figure out a dictionary between item weapon sound ('Raygun') and uses (3)
        /// </summary>
        public Dictionary<string, int> CustomArtifactWeaponSounds = new Dictionary<string, int>();

        /// <summary>
        /// Figure out a dictionary between item utility sound ('Alien Device') and uses (3)
        /// </summary>
        public Dictionary<string, int> CustomArtifactUtilitySounds = new Dictionary<string, int>();

        /// <summary>
        /// Create a sound a day based on effect of weapon. Includes both guns and thrown weapons.
        /// </summary>
        public void ParseWeaponItemUseToSounds(Dictionary<ArtifactWorldData, int> items)
        {
            // A null or empty map returns at once, leaving every tally unchanged.
            if (items?.Any() != true) return;

            // Map specific artifacts that need a specific kind of sound.
            var itemsWithCustomWeaponSounds = items.Where(i => i.Key.Template.CustomWeaponSoundFiles.Any()).ToDictionary();
            // Items whose template lists custom weapon sound files are tallied only under those
            // custom sounds. Counts are added to the tallies already held, so calling this several
            // times in one day builds up totals. For example, a Raygun used 2 times and then 3
            // times gives a tally of 5.
            foreach (var custom in Order.ConvertCustomItemUseToContext(itemsWithCustomWeaponSounds, x => x.Template.CustomWeaponSoundFiles))
            {
                if (!this.CustomArtifactWeaponSounds.ContainsKey(custom.Key))
                {
                    this.CustomArtifactWeaponSounds.Add(custom.Key, custom.Value);
                }
                else
                {
                    this.CustomArtifactWeaponSounds[custom.Key] += custom.Value;
                }
            }
            
            // Only items without custom sounds reach the core tally, so no item is counted as both
            // a custom and a core sound.
            foreach (var sound in Order.ConvertItemUseToContext(
                items.Where(i => !itemsWithCustomWeaponSounds.ContainsKey(i.Key)).ToDictionary(),
                x => x.Template.WeaponSounds))
            {
                if (!this.ArtifactWeaponSounds.ContainsKey(sound.Key))
                {
                    this.ArtifactWeaponSounds.Add(sound.Key, sound.Value);
                }
                else
                {
                    this.ArtifactWeaponSounds[sound.Key] += sound.Value;
                }
            }
        }

        /// <summary>
        /// Create a sound a day based uses on artifacts.
        /// </summary>
        public void ParseUtilityItemUseToSounds(Dictionary<ArtifactWorldData, int> items)
        {
            // A null or empty map returns at once. This mirrors the weapon parser, but with the
            // utility sound lists and the utility tallies.
            if (items?.Any() != true) return;

            // Map specific artifacts that need a specific kind of sound.
            var itemsWithCustomUtilitySounds = items.Where(i => i.Key.Template.CustomUtilitySoundFiles.Any()).ToDictionary();
            // Items with custom utility sound files feed only the custom utility tally. Their
            // counts add up across calls on the same day.
            foreach (var custom in Order.ConvertCustomItemUseToContext(itemsWithCustomUtilitySounds, x => x.Template.CustomUtilitySoundFiles))
            {
                if (!this.CustomArtifactUtilitySounds.ContainsKey(custom.Key))
                {
                    this.CustomArtifactUtilitySounds.Add(custom.Key, custom.Value);
                }
                else
                {
                    this.CustomArtifactUtilitySounds[custom.Key] += custom.Value;
                }
            }
            // Map templates that are meant to generate core artifact sounds.
            foreach (var sound in Order.ConvertItemUseToContext(
                items.Where(i => !itemsWithCustomUtilitySounds.ContainsKey(i.Key)).ToDictionary(), x => x.Template.UtilitySounds))
            {
                // Items without custom sound files fall through to the core utility sounds and are
                // added to any count already held.
                if (!this.ArtifactUtilitySounds.ContainsKey(sound.Key))
                {
                    this.ArtifactUtilitySounds.Add(sound.Key, sound.Value);
                }
                else
                {
                    this.ArtifactUtilitySounds[sound.Key] += sound.Value;
                }
            }
        }
        #endregion

        #region Injury and Death

        /// <summary>
        /// Injuries today.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<InjuryTemplate.CinematicEffects, int>> Injuries = new Dictionary<AgentWorldData, Dictionary<InjuryTemplate.CinematicEffects, int>>();

        /// <summary>
        /// Deaths today.
        /// </summary>
        public HashSet<Obituary> Deaths = new HashSet<Obituary>();
        #endregion

        #region Custom Special Events

        /// <summary>
        /// Weird stuff like a special bell being rung.
        /// </summary>
        public enum CustomEffectTypes
        {
            /// <summary>
            /// These values may be stored or compared by their number, so new values are safest
            /// added at the end rather than inserted in the middle.
            /// </summary>
            HELICOPTER_CLOSE,
            HELICOPTER_FAR,
            HELICOPTER_OVERHEAD,
            CAR_ENGINE_SCREECH,
            AIR_RAID,
            BONFIRE,
            SUNRISE,
            SUNSET,
            FIGHT_SCUFFLE,
            FOOTSTEPS_RUNNING,
            DOOR_SLAM,
            CAR_HORN_LOUD,
            CAR_ENGINE_DRIVE,
            CAR_ENGINE_HORN_FADING,
            VAULT_SLAM_SHUT,
            VAULT_OPENING,
            MACHINERY_WHIR,
            LIQUID,
            GLASS_BREAKING,
            BODY_MORPHING,
            SECURITY_ALARM,
            DARK_LIGHTNING,
            FARM_ANIMAL_SCREAMING,
            HACK_MEAT,
            CHILD_LAUGH,
            SCHOOL_BELL,
            STORM,
            RAIN,
            CLEAR_WEATHER,
            BACKGROUND_BARRICADING,
            GUITAR_DITTY,
            GUITAR_SMASH,
            FURNITURE_THROW,
            BACKGROUND_COOKING,
            BACKGROUND_MODIFY_TRAP,
            INFECTED_GONG,
            ZOMBIE_TURN_SURPRISE,
            REDEMPTION_START,
            REDEMPTION_END,
            ENGINE_REPAIR_REV,
            POWER_ON,
            POWER_OFF,
            TRAP_FIRING_HIT,
            TRAP_FIRING_MISS,
            FENCE_OR_GATE_RATTLE,
            CREATURE_ANGRY_BARK,
            CREATURE_SNIFF,
            EPIC_SMASHING,
            DISTANCE_CREATURE,
            ELECTRIFIED_FENCE_ZAP,
            BOMBARD_DESTROY,
            BOMBARD_WARNING,
            GENERIC_ITEM_DISCOVERY_SOUND,
            DISCOVERED_ENGINE_PART,
            FLARE_FIRE,
            SPOTLIGHT_ON,
            SPOTLIGHT_OFF,
            GENERIC_EVENT_STING,
            DOOR_KNOCK,
            BATTLEFIELD_1_LOOP,
            AMBIENT_WIND,
        }

        /// <summary>
        /// Big discrete events.
        /// </summary>
        public List<CustomEffectTypes> CustomEffects = new List<CustomEffectTypes>();

        /// <summary>
        /// "A new way in."
        /// </summary>
        public HashSet<Partition> BreachOrStartRooms = new HashSet<Partition>();

        #endregion
        /// <summary>
        /// Trying to see why cinematics are so slow.
        /// </summary>

        public string GetDebugOutput()
        {
            // This summary is built only for diagnosing cinematic timing. It does not change any
            // state.
            var s = new StringBuilder();
            s.AppendLine("CINEMATIC INFORMATION");
            s.AppendLine("Focal location: " + (this.FocalLocation == null ? "Not set" : this.FocalLocation.NameAndCoord));
            s.AppendLine("Destruction level: " + DestructionLevel);
            s.AppendLine("Gore level: " + Gore);
            s.AppendLine("Antag? " + (Antagonist == null ? "NONE" : Antagonist.ToString()));
            s.AppendLine("Antag intensity " + Antagonists.ToString());
            s.AppendLine("Core artifact weapon sounds: " + this.ArtifactWeaponSounds.PrettyPrint(true));
            s.AppendLine("Core artifact utility sounds: " + this.ArtifactUtilitySounds.PrettyPrint(true));
            s.AppendLine("Custom artifact weapon sounds: " + this.CustomArtifactWeaponSounds.PrettyPrint(true));
            s.AppendLine("Custom artifact utility sounds: " + this.CustomArtifactUtilitySounds.PrettyPrint(true));

                        // Each injured agent gets one line showing their first name and per-effect
                        // counts.
                        if (this.Injuries.Any() == false) s.AppendLine("No injuries");
            else
            {
                s.AppendLine("Injuries...");
                foreach (var kvp in this.Injuries)
                {
                    s.AppendLine("- " + kvp.Key.Identity.FirstName + ": " + kvp.Value.PrettyPrint(true));
                }
            }


            if (this.Deaths.Any())
            {
                s.AppendLine("Deaths: ");
                // Death names are appended with a trailing comma and no line break, so the next
                // section's header starts on the same line.
                foreach (var agent in Deaths.Select(o => o.Agent.Identity.FirstName).ToList())
                {
                    s.Append(agent + ", ");
                }
            }
            else s.AppendLine("No deaths");

            // Effects are listed in the order they were added, and duplicates are kept. The same
            // effect played twice prints twice.
            if (this.CustomEffects.Any())
            {
                s.AppendLine("Custom effects... ");
                foreach (var effect in CustomEffects)
                {
                    s.AppendLine("- " + effect);
                }
            }
            else s.AppendLine("No custom effects");
            return s.ToString();
        }

        #endregion
    }
}
