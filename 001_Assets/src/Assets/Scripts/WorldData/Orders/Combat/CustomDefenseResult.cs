/*
 * A defense result whose per-direction border values are set from outside through Configure and
 * then recorded alongside location and inside antagonists each time a snapshot is taken.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    public class CustomDefenseResult : DefenseResult
    {
        public CustomDefenseResult(Location loc, Antagonist.Flags antag) : base(loc, antag)
        {
        }
        public void Configure(Dictionary<Directions, float> antagsAtBorder)
        {
            AntagsAtBorder = GeneralUtilities.ToDictionary(antagsAtBorder, x => x.Key, x => x.Value);
        }
        public override void TakeSnapshot()
        {
            // The third Snapshot argument is passed as null.
            RegisterMoment(new Snapshot(Location, InsideAntags, null, AntagsAtBorder));
        }
    }
}
