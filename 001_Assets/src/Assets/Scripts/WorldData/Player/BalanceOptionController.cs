/*
 * Holds the game's balance options, keyed by each option's runtime type, with a primary instance
 * per type and an optional alternative instance. The constructor fills the primary set.
 * RegisterAlternativeOption adds replacements and, by default, switches the type over to them, and
 * ToggleAlternative flips that choice later. GetOption reads the per-type flag in _useAlternative
 * and returns the alternative only when one is registered; otherwise it returns the primary.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Player.BalanceOptions;

namespace Assets.Scripts.WorldData.Player
{
    public class BalanceOptionController
    {
        private readonly PlayerController _player;

        private readonly Dictionary<Type, BalanceOption> _primaryOptions = new Dictionary<Type, BalanceOption>();
        private readonly Dictionary<Type, BalanceOption> _alternativeOptions = new Dictionary<Type, BalanceOption>();
        /// <summary>
        /// Has one entry per type registered in either dictionary; true means GetOption should
        /// prefer the alternative.
        /// </summary>
        private readonly Dictionary<Type, bool> _useAlternative = new Dictionary<Type, bool>();

        public BalanceOptionController(PlayerController player)
        {
            _player = player;

            // Initialize the new game option dictionaries
            RegisterCoreOption(new MoveSpeedCeiling());
            RegisterCoreOption(new MoveStumbleLimit());
            RegisterCoreOption(new InvestigationBaselines());
            RegisterCoreOption(new SleeperDecayWindow());
            RegisterCoreOption(new WalkerDecayWindow());
            RegisterCoreOption(new MinCarryCapacity());
            RegisterCoreOption(new OrderContributions());
            RegisterCoreOption(new RelationshipRanges());
            RegisterCoreOption(new RoomFightFactors());
            RegisterCoreOption(new SurvivorStatusRates());
            RegisterCoreOption(new ProtectionGearBonus());
            RegisterCoreOption(new WeatherEffects());
            RegisterCoreOption(new BarricadeVariables());
            RegisterCoreOption(new VisibilityFactors());
            RegisterCoreOption(new ZombiePreferences());
            RegisterCoreOption(new SearchVariables());
        }

        /// <summary>
        /// Register a born-with option, used when initializing a new game
        /// </summary>
        private void RegisterCoreOption(BalanceOption option)
        {
            RegisterOption(_primaryOptions, option);
        }

        /// <summary>
        /// Register an alternative option, switching to it when forced
        /// </summary>
        public void RegisterAlternativeOption(BalanceOption option, bool force = true)
        {
            RegisterOption(_alternativeOptions, option);
            // With force false an existing choice is kept, and a type seen for the first time
            // starts on the primary.
            if (force) { _useAlternative[option.GetType()] = true; }
        }

        /// <summary>
        /// Switches the option between its primary and alternative version
        /// </summary>
        public void ToggleAlternative(BalanceOption option)
        {
            Type t = option.GetType();
            // Throws KeyNotFoundException for a type that was never registered. Flipping to true
            // when no alternative exists still makes GetOption return the primary.
            _useAlternative[t] = !_useAlternative[t];
        }

        /// <summary>
        /// Add the given option to the given register
        /// </summary>
        private void RegisterOption(Dictionary<Type, BalanceOption> register, BalanceOption option)
        {
            Type optionType = option.GetType();
            if (!register.ContainsKey(optionType))
            {
                register.Add(optionType, null);
            }

            // Registering a second instance of the same type replaces the first one in that
            // dictionary.
            register[optionType] = option;

            // An existing flag is left alone, so registering an alternative without force keeps
            // the current choice.
            if (_useAlternative.ContainsKey(optionType))
            {
                return;
            }

            // Assume primary by default
            _useAlternative.Add(optionType, false);
        }

        /// <summary>
        /// Fetches a typed Balance option
        /// </summary>
        public T GetOption<T>() where T : BalanceOption
        {
            // The lookup uses the exact type T, so an option registered as a subclass is not found
            // through its base type. An unregistered T throws KeyNotFoundException.
            if (_useAlternative[typeof (T)] && _alternativeOptions.ContainsKey(typeof (T)))
            {
                return _alternativeOptions[typeof (T)] as T;
            }

            // A type registered only as an alternative, with its flag still false, has no primary
            // entry, so this indexer throws.
            return _primaryOptions[typeof (T)] as T;
        }
    }
}
