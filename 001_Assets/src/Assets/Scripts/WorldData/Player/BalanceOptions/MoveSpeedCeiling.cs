/*
 * Balance option that turns a relationship state into a movement speed by scaling a tunable
 * Ceiling with a factor for each state, and falling back to Floor when the factor is not positive.
 */
using Assets.Scripts.WorldData.Orders.Missions;
using Dalrolin.Core;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    public class MoveSpeedCeiling : BalanceOption
    {
        public int Ceiling = 3;
        public int Floor = 1;
        /// <summary>
        /// With the default Ceiling of 3, this is Ceiling(2.25) = 3.
        /// </summary>
        public int SoloSpeedMod => (int) Math.Ceiling(Ceiling * 0.75f);
        private readonly Dictionary<SocialData.RelationshipStates, float> _relationshipModifiers = new Dictionary<SocialData.RelationshipStates, float>();

        public MoveSpeedCeiling() : base("Adjust move speed upper limit", null)
        {
            _relationshipModifiers.Add(SocialData.RelationshipStates.ENEMIES, -1);
            _relationshipModifiers.Add(SocialData.RelationshipStates.DISLIKE, .25f);
            _relationshipModifiers.Add(SocialData.RelationshipStates.NEUTRAL, .5f);
            _relationshipModifiers.Add(SocialData.RelationshipStates.LIKE, .75f);
            _relationshipModifiers.Add(SocialData.RelationshipStates.FRIENDS, 1f);
        }

        public int GetMoveSpeed(SocialData.RelationshipStates relState)
        {
            // A state not added in the constructor throws KeyNotFoundException here.
            var modifier = _relationshipModifiers[relState];
            // ENEMIES, with -1, lands here and gets Floor, which is 1 by default.
            if (modifier <= 0) return Floor;
            // The defaults give DISLIKE ceil(0.75) = 1, NEUTRAL ceil(1.5) = 2, and LIKE and
            // FRIENDS 3; positive factors are never compared with Floor.
            return (int) Math.Ceiling(Ceiling * modifier);
        }
    }
}
