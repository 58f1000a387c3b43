/*
 * Tracks the modifiers held by an owner in two dictionaries updated together: one maps each
 * modifier to the game time it was applied, and the other maps a flag to a modifier, so each flag
 * maps to one modifier. AssignModifier and UnassignModifier update both dictionaries. Expiry runs
 * through TryExpireMods, which OnPhaseChange calls on zombie move phases once RegisterOnListener
 * has subscribed, and only while the player's survivors are in town. The other members are queries
 * for presence, start time, elapsed time, newest-first ordering and a product of order bonuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Player
{
    public abstract class ModifierData : IWorldListener, IDisposable
    {
        /// <summary>
        /// Each value is the game time the modifier was applied, used for expiry checks, durations
        /// and recency ordering.
        /// </summary>
        internal readonly Dictionary<Modifier, DateTime> _registeredMods = new Dictionary<Modifier, DateTime>();
        internal readonly Dictionary<Modifier.Flags, Modifier> _registeredModsByFlag =
            new Dictionary<Modifier.Flags, Modifier>();

        protected ModifierData()
        {
        }

        public virtual void AssignModifier(Modifier mod, DateTime? time)
        {
            // Clearing both entries first lets a modifier that is already held be reassigned
            // without Add throwing, and its time restarts.
            _registeredMods.Remove(mod);
            _registeredModsByFlag.Remove(mod.Flag);

            _registeredMods.Add(mod, DateTime.MinValue);
            // A null time stamps the modifier with the current game world time.
            _registeredMods[mod] = time ?? TimeManager.GameWorldTime;

            _registeredModsByFlag.Add(mod.Flag, mod);
        }

        public virtual bool UnassignModifier(Modifier mod)
        {
            _registeredModsByFlag.Remove(mod.Flag);
            return _registeredMods.Remove(mod);
        }

        public virtual bool UnassignModifier(Modifier.Flags mod)
        {
            // The key check keeps a missing flag from throwing; the method just returns false.
            return _registeredModsByFlag.ContainsKey(mod)
                && UnassignModifier(_registeredModsByFlag[mod]);
        }

        /// <summary>
        /// Expires mods on phase change while the survivors are in town
        /// </summary>
        public virtual void OnPhaseChange(Phase phase)
        {
            if (!DomainGameEntity.CurrentModel.Player.SurvivorsInTown)
                return;

            TryExpireMods();
        }

        public virtual void TryExpireMods()
        {
            // The expired set is copied into a list before removal, because removing from
            // _registeredMods while enumerating it would throw. Mods with ManualExpire set are
            // skipped.
            var cachedExpiredMods =
                _registeredMods.Where(m => m.Key.ManualExpire == false && m.Key.HasExpired(m.Value, null))
                    .Select(m => m.Key)
                    .ToList();

            // Nothing to expire
            if (!cachedExpiredMods.Any())
                return;

            foreach (var modifier in cachedExpiredMods.ToList())
            {
                UnassignModifier(modifier);
            }
        }

        /// <summary>
        /// Has a mod expired already
        /// </summary>
        public bool HasModExpired(Modifier.Flags modFlag)
        {
            // Throws, rather than returning false, when the flag is not held.
            if (!HasMod(modFlag))
                throw new Exception("Can't check expiry on mod " + modFlag + ", agent doesn't have this mod");

            var mod = _registeredModsByFlag[modFlag];
            var time = _registeredMods[mod];

            return _registeredModsByFlag[modFlag].HasExpired(time, TimeManager.GameWorldTime);
        }

        /// <summary>
        /// The full set of mods currently active
        /// </summary>
        public virtual HashSet<Modifier> GetMods()
        {
            return GeneralUtilities.ToHashSet(_registeredMods.Keys);
        }

        /// <summary>
        /// Return the most recently applied mods
        /// </summary>
        public virtual List<Modifier> GetRecentlyAppliedMods(int limit = -1)
        {
            if (_registeredMods == null || _registeredMods.Count <= 0)
                return new List<Modifier>();

            // Returns newest first. For mods applied at 10:00, 12:00 and 11:00 with limit 2, the
            // 12:00 and 11:00 mods are returned. A negative limit returns all mods, and zero
            // returns none.
            return limit < 0
                ? _registeredMods.OrderByDescending(m => m.Value).Select(m => m.Key).ToList()
                : _registeredMods.OrderByDescending(m => m.Value)
                    .Select(m => m.Key)
                    .Take(limit)
                    .ToList();
        }

        public bool HasMod(Modifier.Flags mod)
        {
            return _registeredModsByFlag.ContainsKey(mod);
        }

        public TimeSpan GetModDuration(Modifier.Flags modFlag)
        {
            var modifier = _registeredModsByFlag[modFlag];
            // Gives the elapsed game time since the mod was applied; throws KeyNotFoundException
            // if the flag is not held.
            return TimeManager.GameWorldTime - _registeredMods[modifier];
        }

        public DateTime GetModStartTime(Modifier.Flags modFlag)
        {
            return _registeredMods[_registeredModsByFlag[modFlag]];
        }

        public float GetSkillModifier(OrderTemplate.Flags flag)
        {
            // With no mods, the product below would also be 1.
            if (!_registeredMods.Any())
                return 1;

            // Each matching modifier's bonus scales the factor by 1 plus the bonus, and 1 is
            // returned when none apply. Bonuses of 0.2 and 0.3, for example, give 1.2 x 1.3 = 1.56.
            return _registeredMods.Where(m => m.Key.HasOrderBonus(flag)).Select(m => m.Key.GetOrderBonus(flag)).Aggregate(1f, (factor, bonus) => factor * (1 + bonus));
        }

        public void Dispose()
        {
            BroadcastRegister.DeregisterListener(this);
        }

        public void RegisterOnListener()
        {
            // The filter means OnPhaseChange runs only for ZOMBIE_MOVE phases, and expiry on phase
            // changes depends on this subscription.
            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(this, OnPhaseChange,
                ph => ph.Flag == Phase.Phases.ZOMBIE_MOVE);
        }

        public void DeregisterOnListener()
        {
            BroadcastRegister.DeregisterListener(this);
        }
    }
}
