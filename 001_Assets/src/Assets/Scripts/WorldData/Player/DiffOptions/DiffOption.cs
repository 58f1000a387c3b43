/*
 * Provides the shared base for difficulty options. Each subclass fixes one DiffFlags value, four
 * modifiers and per-state display text. The player-facing State, which starts at DEFAULT, picks
 * which modifier GetModifier applies to a scenario's base value.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.WorldData.Player.DiffOptions
{
    public abstract class DiffOption
    {
        /// <summary>
        /// These four values are set once in the constructor and fixed for the option's lifetime;
        /// only State changes afterwards.
        /// </summary>
        private readonly float _offModifier;
        private readonly float _easierModifier;
        private readonly float _defaultModifier;
        private readonly float _harderModifier;

        public DiffFlags Flag { get; private set; }
        public States State { get; set; }
        public string Name { get; set; }
        public string Desc { get; set; }

        /// <summary>
        /// Ignores the default and off values. With the base defaults (0.5 and 2) it is 2, and for
        /// options with reversed values (2 and 0.5) it is also 2.
        /// </summary>
        public float UpperRange => Math.Max(_easierModifier, _harderModifier);

        public Dictionary<States, string> StateDescriptions = new();

        /// <summary>
        /// Every option starts in DEFAULT. The defaults give off -1, easier 0.5, default 1, harder
        /// 2, which subclasses override by name.
        /// </summary>
        protected DiffOption(DiffFlags flag, float offMod = -1f, float easierMod = 0.5f, float defaultMod = 1f, float harderMod = 2f)
        {
            Flag = flag;
            State = States.DEFAULT;
            _offModifier = offMod;
            _easierModifier = easierMod;
            _defaultModifier = defaultMod;
            _harderModifier = harderMod;
        }

        /// <summary>
        /// Scales the scenario value by the modifier for the current State, except OFF, which
        /// returns the off modifier unscaled. For a base of 10 and the defaults: OFF gives -1,
        /// EASIER 5, DEFAULT 10, HARDER 20.
        /// </summary>
        public virtual float GetModifier(float scenarioBase)
        {
            switch (State)
            {
                case States.OFF:
                    return _offModifier;
                case States.EASIER:
                    return scenarioBase * _easierModifier;
                case States.DEFAULT:
                    return scenarioBase * _defaultModifier;
                case States.HARDER:
                    return scenarioBase * _harderModifier;
                default:
                    // This is reached only for a State outside the four named values, such as an
                    // integer cast to States.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Each concrete option passes exactly one of these flags. The numbers are explicit, so
        /// reordering the members does not change their values.
        /// </summary>
        public enum DiffFlags
        {
            ZOMBIE_FLOW_RATE = 0,
            ZOMBIE_ATTACK_FREQUENCY = 1,
            ZOMBIE_DAMAGE_SURVIVORS = 2,
            ZOMBIE_DAMAGE_ENTRANCES = 3,
            ZOMBIE_MAP_MOVEMENT = 4,
            ORDER_CHALLENGE = 5,
            ITEMS_CONSUMABLE_DENSITY = 6,
            SURVIVOR_PREJUDICES = 7,
            SURVIVOR_DISAGREEMENT_INJURY = 8,
            SURVIVOR_FLEE_COHESION = 9,
            SURVIVOR_STATUS_IMPACT = 10,
            EVENTS_AGGRESSIVE = 11,
            TRAVEL_DISRUPTION = 12,
            ANXIETY_IMPACT = 13,
            WASTE_IMPACT = 14,
            DILEMMA_CHANCE = 15,
            INVESTIGATION_CHALLENGE = 16,
            BREACH_CHALLENGE = 17,
            CONCEALMENT = 18,
            WEATHER_IMPACT = 19,
            POWER_SECURITY = 20,
            WEAPON_LIMIT = 21,
            ZOMBIE_OUTDOOR_THREAT = 22
        }

        /// <summary>
        /// Values run from 0 for OFF to 3 for HARDER, in the same order as the GetModifier cases.
        /// </summary>
        public enum States
        {
            OFF = 0,
            EASIER = 1,
            DEFAULT = 2,
            HARDER = 3
        }
    }
}
