using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Core;
using static Assets.Scripts.WorldData.Player.SocialData;

namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// The relationship scale: the score range each relationship state covers, lowest state
    /// first, together spanning Minimum to Maximum without gaps.
    /// </summary>
    public class RelationshipRanges : BalanceOption
    {
        public Dictionary<RelationshipStates, MinMaxInt> Ranges = new Dictionary<RelationshipStates, MinMaxInt>();

        public int Minimum { get { return Ranges.Values.Min(r => r.Min); } }
        public int Maximum { get { return Ranges.Values.Max(r => r.Max); } }

        public RelationshipRanges() : base("Relationship score range of each relationship state", null)
        {
            Ranges.Add(RelationshipStates.ENEMIES, new MinMaxInt(0, 1));
            Ranges.Add(RelationshipStates.DISLIKE, new MinMaxInt(2, 3));
            Ranges.Add(RelationshipStates.NEUTRAL, new MinMaxInt(4, 6));
            Ranges.Add(RelationshipStates.LIKE, new MinMaxInt(7, 8));
            Ranges.Add(RelationshipStates.FRIENDS, new MinMaxInt(9, 10));
        }

        /// <summary>
        /// Scores beyond the scale count as its end states.
        /// </summary>
        public RelationshipStates GetState(float score)
        {
            int value = (int) Math.Round(Maths.Clamp(score, Minimum, Maximum));
            return Ranges.First(r => r.Value.IsValueInRange(value)).Key;
        }

        /// <summary>
        /// The score that stands for a state: the middle of its range, rounded down.
        /// </summary>
        public int GetScore(RelationshipStates state)
        {
            var range = Ranges[state];
            return range.Min + range.Range / 2;
        }

        public int Clamp(int score)
        {
            return Maths.Clamp(score, Minimum, Maximum);
        }
    }
}
