/*
 * Models a placed trap with a limited number of uses, a random name built from quality-based word
 * lists and a success chance set by its type. The constructor picks the name, records when it was
 * placed and, on a coin toss, marks the trap as working on even hours only. TryTrigger uses one
 * charge on a catch. On a miss, it may still use one, less often for higher quality.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Orders
{
    public class Trap
    {
        public enum TrapOptions
        {
            REGULAR = 0,
            EXPERIMENTAL = 1
        }

        /// <summary>
        /// Only LOW, MEDIUM and HIGH have word lists, so building a trap of any other quality looks
        /// up a missing key and throws.
        /// </summary>
        private static readonly Dictionary<ArtifactQualityLevel.Flags, string[]> TrapPrefixes =
            new Dictionary<ArtifactQualityLevel.Flags, string[]>
            {
                {
                    ArtifactQualityLevel.Flags.LOW, new[] {"Cutlery", "Block", "Firework"}
                },
                {
                    ArtifactQualityLevel.Flags.MEDIUM, new[] {"Knife", "Nail", "Glass", "Boiling oil", "Stake"}
                },
                {
                    ArtifactQualityLevel.Flags.HIGH, new[] {"Spike", "Guillotine"}
                }
            };

        private static readonly Dictionary<ArtifactQualityLevel.Flags, string[]> TrapSuffixes =
            new Dictionary<ArtifactQualityLevel.Flags, string[]>
            {
                {
                    ArtifactQualityLevel.Flags.LOW, new[] {"fishing line", "blanket", "glue", "net", "rope"}
                },
                {
                    ArtifactQualityLevel.Flags.MEDIUM, new[] {"clamp", "piano wire", "chain"}
                },
                {
                    ArtifactQualityLevel.Flags.HIGH, new[] {"cage"}
                }
            };

        /// <summary>
        /// Each catch removes one use, and a miss may remove one too; at zero, TryTrigger always
        /// fails.
        /// </summary>
        public int Uses = 5;
        public string Name { get; set; }
        public ArtifactQualityLevel.Flags Quality { get; private set; }
        public TrapOptions TrapType = TrapOptions.REGULAR;
        public bool EvenHourOnly = false;
        /// <summary>
        /// REGULAR catches at 0.3 and EXPERIMENTAL at 0.75 against each draw.
        /// </summary>
        public float SuccessChance => TrapType == TrapOptions.REGULAR ? 0.3f : 0.75f;
        public DateTime TimePlaced { get; private set; }

        public Trap(TrapOptions trapOption, ArtifactQualityLevel.Flags quality, DateTime? placed = null)
        {
            TrapType = trapOption;
            Quality = quality;
            // A MEDIUM regular trap could be named "Regular Nail and chain trap".
            Name = Utilities.StringUtilities.Capitalise(TrapType.ToString().ToLower()) + " " + NumericUtilities.Random(TrapPrefixes[quality]) + " and " +
                   NumericUtilities.Random(TrapSuffixes[quality]) + " trap";
            // When no placement time is given, the current game time is used.
            TimePlaced = placed ?? TimeManager.GameWorldTime;
            if (Coin.Toss()) EvenHourOnly = true;
        }

        /// <summary>
        /// Attempts to trigger a zombie.
        /// </summary>
        /// <returns>True if zombie is caught, false otherwise.</returns>
        public bool TryTrigger()
        {
            //Bail immediately
            if (Uses <= 0) return false;

            // A catch always uses one charge.
            if (SuccessChance > Rng.Value)
            {
                Uses--;
                return true;
            }

            // On a miss, wear depends on quality: NONE always loses a use, and each better quality
            // needs a draw above a higher threshold, so it wears less often. Any unlisted quality
            // throws.
            switch (Quality)
            {
                case (ArtifactQualityLevel.Flags.NONE):
                    Uses--;
                    break;
                case (ArtifactQualityLevel.Flags.POOR):
                    if (Rng.Value > 0.1f) Uses--;
                    break;
                case (ArtifactQualityLevel.Flags.LOW):
                    if (Rng.Value > 0.3f) Uses--;
                    break;
                case (ArtifactQualityLevel.Flags.MEDIUM):
                    if (Rng.Value > 0.5f) Uses--;
                    break;
                case (ArtifactQualityLevel.Flags.HIGH):
                    if (Rng.Value > 0.75f) Uses--;
                    break;
                case (ArtifactQualityLevel.Flags.EXCEPTIONAL):
                    if (Rng.Value > 0.9f) Uses--;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return false;
        }
    }
}
