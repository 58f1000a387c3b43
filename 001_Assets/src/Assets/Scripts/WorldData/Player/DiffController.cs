/*
 * Answers difficulty questions for the player. It scales each difficulty option by the level that
 * the current sector's scenario sets for that flag, and it makes random challenge rolls against
 * that value. It also reads and writes the State of each option, and GetStates and LoadStates give
 * a flag-to-state snapshot and restore it.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Player
{
    /// <summary>
    /// Difficulty options and challenge rolls against them
    /// </summary>
    public class DiffController
    {
        private readonly PlayerController _player;
        private readonly DifficultySettings _difficulty;

        public Sector CurrentSector => _player.CurrentSector;
        public PlayerController Player => _player;
        public  Dictionary<DiffOption.DiffFlags, DiffOption> Settings => _difficulty.Options;

        public DiffController(PlayerController player, DifficultySettings Settings = null)
        {
            _player = player;
            // When no settings are supplied, a new DifficultySettings is created with its own
            // option objects.
            _difficulty = Settings ?? new DifficultySettings();
        }

        /// <summary>
        /// Gets the modifier for the difficulty at the current scenario's difficulty level
        /// </summary>
        public float GetModifier(DiffOption.DiffFlags diff)
        {
            // Follows player sector to scenario template to that flag's level, then asks the
            // option for its modifier at that level. A flag missing from either dictionary throws
            // KeyNotFoundException.
            return _difficulty.Options[diff].GetModifier(CurrentSector.Scenario.GetTemplate().ScenDifficulties[diff]);
        }

        /// <summary>
        /// Gets the upper range of the difficulty option
        /// </summary>
        private float GetUpperModifier(DiffOption.DiffFlags diff)
        {
            return _difficulty.Options[diff].UpperRange;
        }

        /// <summary>
        /// Test roll for a mod
        /// </summary>
        private float DoModifierRoll(DiffOption.DiffFlags diff)
        {
            return Rng.Range(0f, GetModifier(diff));
        }

        private float DoRangeRoll(DiffOption.DiffFlags diff)
        {
            return Rng.Range(0f, GetUpperModifier(diff));
        }

        /// <summary>
        /// Does a challenge roll based upon difficulty settings
        /// </summary>
        public bool Challenge(DiffOption.DiffFlags diff)
        {
            // Makes two separate draws, one up to the scaled modifier and one up to the option's
            // UpperRange. The challenge passes only when the first draw is strictly greater, so a
            // smaller modifier makes passing less likely.
            return DoModifierRoll(diff) > DoRangeRoll(diff);
        }

        public void ChangeState(DiffOption.DiffFlags option, DiffOption.States state)
        {
            _difficulty.ChangeSetting(option, state);
        }

        /// <summary>
        /// Sets State on the passed object directly, whether or not it belongs to these settings.
        /// </summary>
        public void ChangeState(DiffOption option, DiffOption.States state)
        {
            _difficulty.ChangeSetting(option, state);
        }

        public void LoadStates(Dictionary<DiffOption.DiffFlags, DiffOption.States> states)
        {
            // Flags absent from states keep their current state; a flag with no matching option
            // throws.
            foreach (var stateOption in states)
            {
                ChangeState(stateOption.Key, stateOption.Value);
            }
        }

        public Dictionary<DiffOption.DiffFlags, DiffOption.States> GetStates()
        {
            // The snapshot holds each option's current State by flag and can be passed back to
            // LoadStates to restore it.
            return GeneralUtilities.ToDictionary(_difficulty.Options, x => x.Key, x => x.Value.State);
        }

        public DiffOption.States GetState(DiffOption.DiffFlags flag)
        {
            return _difficulty.Options[flag].State;
        }
    }
}
