/*
 * Builds sample diary entries at four cinematic strengths and registers them in the current
 * model's diary. Each method creates a DebugEntry at the first survivor's location. Except for
 * NoCinematic, it then attaches one CinematicData describing a zombie fight with injuries for
 * every survivor, and passes the entry to Diary.RegisterEntry. The three properties re-read the
 * current model on every access, so nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public static class CinematicModelTests
    {
        public static DiaryData Diary { get { return DomainGameEntity.CurrentModel.Diary; } }

        /// <summary>
        /// Each access builds a new set from the current survivors, so the Injuries and Deaths in
        /// one method come from separate sets.
        /// </summary>
        public static HashSet<AgentWorldData> Agents { get { return DomainGameEntity.CurrentModel.Survivors.ToHashSet(); } }

        public static Location Loc
        {
            // First() throws when there are no survivors, and a HashSet does not define which
            // survivor comes first.
            get { return Agents.First().Place.CurrentLocation; }
        }

        public static void NoCinematic()
        {
            // No text and no cinematic: the base constructor turns the null text into an empty
            // string.
            DebugEntry entry = new DebugEntry(Loc);
            
            Diary.RegisterEntry(entry);
        }

        public static void LightCombatCinematic()
        {
            DebugEntry entry = new DebugEntry(Loc, "[LIGHT COMBAT CINEMATIC]");
            // Every survivor gets one bite and one broken-bones effect, and no Deaths are set at
            // this level.
            CinematicData cinematicData = new CinematicData
            {
                Antagonist = Antagonist.Flags.ZOMBIE,
                Antagonists = OrdinalIntensity.LOW,
                DestructionLevel = OrdinalIntensity.LOW,
                Gore = OrdinalIntensity.LOW,
                Injuries = Agents.ToDictionary
                (
                    x => x,
                    x => new Dictionary<InjuryTemplate.CinematicEffects, int>()
                    {{InjuryTemplate.CinematicEffects.BITE, 1}, {InjuryTemplate.CinematicEffects.BREAKING_BONES, 1}}
                )
            };

            // Attach happens once per fresh entry, since AttachCinematicData throws if data is
            // already attached.
            entry.AttachCinematicData(cinematicData);
            
            Diary.RegisterEntry(entry);
        }

        public static void MediumCombatCinematic()
        {
            DebugEntry entry = new DebugEntry(Loc, "[MEDIUM COMBAT CINEMATIC]");
            // Medium raises every intensity to MED and gives each survivor three effects with
            // larger counts. Take(1) adds one obituary, or none if there are no survivors.
            CinematicData cinematicData = new CinematicData
            {
                Antagonist = Antagonist.Flags.ZOMBIE,
                Antagonists = OrdinalIntensity.MED,
                DestructionLevel = OrdinalIntensity.MED,
                Gore = OrdinalIntensity.MED,
                Injuries = Agents.ToDictionary
                (
                    x => x,
                    x => new Dictionary<InjuryTemplate.CinematicEffects, int>()
                    {
                        {InjuryTemplate.CinematicEffects.BITE, 3},
                        {InjuryTemplate.CinematicEffects.BREAKING_BONES, 5},
                        {InjuryTemplate.CinematicEffects.TEARING, 2}
                    }
                ),
                Deaths = Agents.Take(1).Select(x => new Obituary(Obituary.Flags.DEBUG, x)).ToHashSet()
            };

            entry.AttachCinematicData(cinematicData);

            Diary.RegisterEntry(entry);
        }

        public static void HighCombatCinematic()
        {
            DebugEntry entry = new DebugEntry(Loc, "[HIGH COMBAT CINEMATIC]");
            // High sets HIGH throughout, and Take(3) caps obituaries at three; with only two
            // survivors, two obituaries are created.
            CinematicData cinematicData = new CinematicData
            {
                Antagonist = Antagonist.Flags.ZOMBIE,
                Antagonists = OrdinalIntensity.HIGH,
                DestructionLevel = OrdinalIntensity.HIGH,
                Gore = OrdinalIntensity.HIGH,
                Injuries = Agents.ToDictionary
                (
                    x => x,
                    x => new Dictionary<InjuryTemplate.CinematicEffects, int>()
                    {
                        {InjuryTemplate.CinematicEffects.BITE, 10},
                        {InjuryTemplate.CinematicEffects.BREAKING_BONES, 4},
                        {InjuryTemplate.CinematicEffects.TEARING, 6}
                    }
                ),
                Deaths = Agents.Take(3).Select(x => new Obituary(Obituary.Flags.DEBUG, x)).ToHashSet()
            };

            entry.AttachCinematicData(cinematicData);

            Diary.RegisterEntry(entry);
        }
    }
}
