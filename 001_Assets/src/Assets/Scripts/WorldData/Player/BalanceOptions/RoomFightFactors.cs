using System.Collections.Generic;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;

namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// Tuning of a fight in a room between survivors and what attacks them.
    /// </summary>
    public class RoomFightFactors : BalanceOption
    {
        /// <summary>
        /// Combat value of bare hands, for a survivor with no usable weapon.
        /// </summary>
        public float UnarmedCombat = 0.1f;

        /// <summary>
        /// Share of a survivor's defence skill added to the weapon's combat value when striking.
        /// </summary>
        public float SkillShare = 0.5f;

        /// <summary>
        /// Chance that an attacker who gets through a survivor's guard wounds them.
        /// </summary>
        public float WoundChance = 0.5f;

        /// <summary>
        /// Rounds a fight to the end lasts at most.
        /// </summary>
        public int MaxRounds = 20;

        /// <summary>
        /// The severity of a survivor's first, second, third ... wound in one fight; later wounds
        /// take the last.
        /// </summary>
        public List<Severity.Flags> WoundSeverities = new List<Severity.Flags>
        {
            Severity.Flags.MINOR,
            Severity.Flags.MODERATE,
            Severity.Flags.MAJOR,
            Severity.Flags.CRITICAL,
            Severity.Flags.FATAL
        };

        public RoomFightFactors() : base("Adjust room fight strengths, wounds and length", null)
        {
        }

        public Severity.Flags GetWoundSeverity(int previousWounds)
        {
            return WoundSeverities[System.Math.Min(previousWounds, WoundSeverities.Count - 1)];
        }
    }
}
