/*
 * Keeps a challenge score from 0 to MaximumScore and saved difficulty settings for each scenario,
 * keyed by scenario name, and stores both as JSON under the "ChallengeData" user game state key.
 * On game over, the static scenario, difficulty and custom flag decide whether a score is
 * recorded. A recorded score is stored only if it is higher than the old one, then saved, then
 * checked for Steam achievements. The scenario data is cleared afterwards either way. Saved data
 * is loaded when the startup game state deactivates. awardedScenario marks the scenario most
 * recently scored from zero and is cleared when the domain unloads.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using ZafehouseDiaries.Unity.Entities;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using UnityEngine.Events;
using Dalrolin.Unity;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Collections.Generic;
using Dalrolin.Serialisation;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;

namespace ZafehouseDiaries.Unity.Directors
{
    public class ChallengeDirector : Singleton<ChallengeDirector>
    {
        /// <summary>
        /// HARDER maps to this value, and CheckForGrizzledAchievement needs at least MaximumScore +
        /// 3 = 6 score entries.
        /// </summary>
        public const int MaximumScore = 3;
        
        public class DifficultySettingsWrapper
        {
            public Dictionary<string, int> Settings = new Dictionary<string, int>(StringComparer.Ordinal);
        }

        /// <summary>
        /// Serialisation shape that SaveChallengeData and LoadChallengeData copy the two instance
        /// dictionaries into and out of.
        /// </summary>
        public class ChallengeDataWrapper
        {
            public Dictionary<string, int> Scores = new Dictionary<string, int>(StringComparer.Ordinal);
            public Dictionary<string, DifficultySettingsWrapper> Difficulties = new Dictionary<string, DifficultySettingsWrapper>(StringComparer.Ordinal);
        }
        
        public static DiffOption.States? CurrentScenarioDifficulty { get; set; }
        public static ScenarioTemplate.Labels? CurrentScenario { get; set; }
        public static bool CustomDifficulty { get; set; }

        public Dictionary<string, int> scenarioScores = new Dictionary<string, int>(StringComparer.Ordinal);
        public Dictionary<string, DifficultySettingsWrapper> scenarioDifficulties = new Dictionary<string, DifficultySettingsWrapper>(StringComparer.Ordinal);        

        /// <summary>
        /// Set by SetScoreForScenario when a scenario had no entry or a zero score, whatever the
        /// new score is.
        /// </summary>
        ScenarioTemplate.Labels? awardedScenario;

        /// <summary>
        /// Compares with only the single most recently awarded scenario, so an earlier award in the
        /// same domain reads as false.
        /// </summary>
        public static bool WasStarAwardedForScenario(ScenarioTemplate.Labels scenario)
        {
            if (!Instance.awardedScenario.HasValue)
            {
                return false;
            }
            
            return Instance.awardedScenario.Value == scenario;
        }

        void Start()
        {
            CurrentScenarioDifficulty = DiffOption.States.DEFAULT;
            CurrentScenario = ScenarioTemplate.Labels.SAFE_AS_HOUSES;
            CustomDifficulty = false;

            GameOverManager.OnGameOver.AddListener(OnGameOver);
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
            DomainGameEntity.OnPostDomainUnload.AddListener(OnDomainUnload);
        }
        
        void OnDomainUnload()
        {
            awardedScenario = null;
        }

        void OnGameOver(EndingEventTemplate.EndingTypes endType)
        {
            // Games on custom difficulty never record a score and only clear the scenario data.
            if (CustomDifficulty)
            {
                ClearScenarioData();
                return;
            }

            if (CurrentScenario == null || CurrentScenarioDifficulty == null)
            {
                Debugging.LogAlways("[CHALLENGE DIRECTOR] Scenario result not recorded as CurrentScenario and/or CurrentScenarioDifficulty is null.",
                    Dalrolin.Unity.Debugging.MessageTypes.Error);
                ClearScenarioData();

                return;
            }

            /// EN-11818 - Special handling for NIGHT_LIFE and NO_SURVIVORS.
            if (endType == EndingEventTemplate.EndingTypes.LOSE)
            {
                // A loss counts only for NIGHT_LIFE and NO_SURVIVORS, and only when the
                // "WonNeverEnd" session value is non-empty; every other loss just clears the data.
                if (CurrentScenario.Value != ScenarioTemplate.Labels.NIGHT_LIFE && 
                    CurrentScenario.Value != ScenarioTemplate.Labels.NO_SURVIVORS)
                {
                    ClearScenarioData();
                    
                    return;
                }

                if (string.IsNullOrEmpty( DomainGameEntity.CurrentDomain.GetSessionData("WonNeverEnd")))
                {
                    ClearScenarioData();
                    
                    return;
                }
            }

            // Maps OFF to 0, EASIER to 1, DEFAULT to 2 and HARDER to 3, and any other state keeps
            // 0. For example, a DEFAULT win on a scenario already at 3 stays at 3 because
            // onlyIfHigher is true.
            int score = 0;
            
            switch (CurrentScenarioDifficulty)
            {
                case DiffOption.States.OFF:
                    score = 0;
                    break;
                case DiffOption.States.EASIER:
                    score = 1;
                    break;
                case DiffOption.States.DEFAULT:
                    score = 2;
                    break;
                case DiffOption.States.HARDER:
                    score = 3;
                    break;
            }
            
            // The score is set before saving and before the achievement check, so both of them see
            // the new value.
            SetScoreForScenario(CurrentScenario.Value, score, true);
            SaveChallengeData();
            CheckForGrizzledAchievement();

            if (Game.Build == Game.Builds.Steam)
            {
                if (CurrentScenario.Value == ScenarioTemplate.Labels.DEADLINE)
                {
                    if (!CustomDifficulty)
                    {
                        // Awards the DEADLINE achievement only when no non-rejected agent has
                        // died.
                        if (DomainGameEntity.CurrentModel.Agents.NonRejectedDead.Count == 0)
                        {
                            Steam.DoAchievementAction("ZD2_COMPLETEDEADLINENODEATHS", Steam.AchievementActions.Complete, null);
                        }
                    }
                }
            }
            
            
            ClearScenarioData();
        }
        
        static void CheckForGrizzledAchievement()
        {
            if (Game.Build != Game.Builds.Steam)
            {
                return;
            }

            // Needs at least six entries and every entry above zero. GetScoreForScenario adds zero
            // entries for the scenarios it looks up, and these hold the achievement back until
            // those scenarios are scored.
            if (Instance.scenarioScores.Count < MaximumScore + 3)
            {
                return;
            }
            
            if (!Instance.scenarioScores.All(x => x.Value > 0))
            {
                return;
            }
            
            Steam.DoAchievementAction("ZD2_COMPLETEALL", Steam.AchievementActions.Complete, null);
        }

        void ClearScenarioData()
        {
            CurrentScenario = null;
            // The scenario becomes null while the difficulty returns to DEFAULT, so a later game
            // over with no new scenario set logs an error and records nothing.
            CurrentScenarioDifficulty = DiffOption.States.DEFAULT;
            CustomDifficulty = false;
        }

        void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            // Stored scores are loaded once the startup state ends, and the achievement is checked
            // again against them.
            if (gameState is StartupGameState)
            {
                LoadChallengeData();
                CheckForGrizzledAchievement();
            }
        }
        
        public static int GetScoreForScenario(ScenarioTemplate.Labels scenario)
        {
            int score = 0;

            var scenarioName = scenario.GetName();
            
            // A missing scenario is added with a score of 0, so even a read grows scenarioScores,
            // and the next SaveChallengeData writes that entry out.
            if (!Instance.scenarioScores.TryGetValue(scenarioName, out score))
            {
                Instance.scenarioScores.Add(scenarioName, score);
            }

            return score;
        }
        
        public static string GetScoreForScenarioAsString(ScenarioTemplate.Labels scenario)
        {
            // Returns one of two fixed strings, chosen only by whether the score is above zero.
            if (GetScoreForScenario(scenario) > 0)
            {
                return "E";
            }
            
            return "v";
        }

        public static void SetScoreForScenario(ScenarioTemplate.Labels scenario, int score, bool onlyIfHigher)
        {
            var key = scenario.GetName();
            
            int previousScore;            

            // TryGetValue leaves previousScore at 0 when the key is missing, so an unscored
            // scenario and a zero score are treated the same.
            if (!Instance.scenarioScores.TryGetValue(key, out previousScore) || previousScore == 0)
            {
                Instance.awardedScenario = scenario;
            }

            if (onlyIfHigher)
            {
                // For example, a previous score of 2 and a new score of 1 keep 2.
                score = Mathf.Max(previousScore, score);
            }
            
            // Scores above MaximumScore are clamped, so a value of 5 is stored as 3.
            Instance.scenarioScores.ReplaceValue(key, Mathf.Min(MaximumScore, score));
        }

        public static void SaveDifficultySettingsForScenario(ScenarioTemplate.Labels scenario, DifficultySettings settings)
        {
            var wrapper = new DifficultySettingsWrapper();
                
            // Flags are stored by name and states as their integer values.
            foreach (var kvp in settings.Options)
            {
                var flag = kvp.Key.GetName();
                var state = (int)kvp.Value.State;
                
                wrapper.Settings.Add(flag, state);
            }
            
            var key = scenario.GetName();
                
            // Removing first lets Add replace an existing entry without throwing, and the change
            // is saved at once.
            Instance.scenarioDifficulties.Remove(key);
            Instance.scenarioDifficulties.Add(key, wrapper);

            SaveChallengeData();
        }

        public static DifficultySettings LoadDifficultySettingsForScenario(ScenarioTemplate.Labels scenario)
        {
            var key = scenario.GetName();
            
            var settings = new DifficultySettings();

            // With no saved entry, the defaults of a new DifficultySettings are returned.
            if (Instance.scenarioDifficulties.TryGetValue(key, out var wrapper))
            {
                foreach (var kvp in wrapper.Settings)
                {
                    // Flag names that do not parse (case-insensitively) or that are absent from
                    // Options are skipped.
                    if (!EnumExtensions.TryParse(kvp.Key, true, out DiffOption.DiffFlags flag))
                    {
                        continue;
                    }
                    
                    if (!settings.Options.TryGetValue(flag, out var setting))
                    {
                        continue;
                    }
                    
                    setting.State = (DiffOption.States)kvp.Value;
                }
            }
            
            return settings;
        }
        
        public static void SaveChallengeData()
        {
            // Any failure while serialising or saving is only logged, and the in-memory
            // dictionaries stay as they were.
            try
            {
                 var data = new ChallengeDataWrapper();
                
                data.Scores.AddRange(Instance.scenarioScores);
                data.Difficulties.AddRange(Instance.scenarioDifficulties);
                
                var serialisedData = JSONFormatter.Serialise(data, true);
                
                DomainGameEntity.SetUserGameStateData("ChallengeData", serialisedData);
                // Writes all user game state data, not just the challenge entry.
                DataManager.Instance.SaveMiscUserData(DomainGameEntity.GetAllUserGameStateData(), true, true);
            }
            catch
            {
                Debugging.LogAlways("[CHALLENGE] Challenge data could not be serialised.",
                    Dalrolin.Unity.Debugging.MessageTypes.Warning);
            }
        }
        
        public static void LoadChallengeData()
        {
            var data = DomainGameEntity.GetUserGameStateData("ChallengeData");

            // With nothing stored, the current in-memory scores and difficulties are kept.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            
            try
            {
                // Deserialisation runs before the dictionaries are cleared, so malformed JSON
                // leaves the existing data in place.
                var wrapper = JSONFormatter.Deserialise<ChallengeDataWrapper>(data);
                
                Instance.scenarioScores.Clear();
                Instance.scenarioScores.AddRange(wrapper.Scores);
                
                Instance.scenarioDifficulties.Clear();
                Instance.scenarioDifficulties.AddRange(wrapper.Difficulties);                
            }
            catch
            {
                Debugging.LogAlways("[CHALLENGE] Challenge data could not be deserialised. Scores will be reset.",
                    Dalrolin.Unity.Debugging.MessageTypes.Warning);
            }
        }
    }
}
