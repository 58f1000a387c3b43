/*
 * Defense plan whose extra step snipes once from each distinct agent start room and takes every
 * kill off random border counts.
 */
using System;
using System.Linq;
using Dalrolin.Unity;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Orders
{
    public class SnipeAndHold : CustomDefensePlan
    {
        /// <summary>
        /// The base always receives true, so agents move into position whatever moveIntoPosition
        /// says.
        /// </summary>
        public SnipeAndHold(OrderTemplate template, Location location, Antagonist.Flags antag,
            bool moveIntoPosition = true) : base(template, location, antag, true)
        { }

        public void DoSnipeIfYouCan(CustomDefenseResult result)
        {
            Debugging.Log($"BEFORE SNIPE: {result.AntagsAtBorder.PrettyPrint(true)}");
            foreach (var room in GetAgentStartRooms().Values.Distinct())
            {
                var sniper = new SnipeDefense(room, Antag, false);
                // Strength is the current border total, which shrinks as each earlier room's kills
                // are removed.
                sniper.Generate(result.AntagsAtBorder.Values.Sum(), 1f, 1);
                Debugging.Log("Kills here: " + sniper.Kills.Values.SelectMany(x => x.Values).Sum());
                RemoveFromRandomBorder(result, sniper.Kills.Values.SelectMany(x => x.Values).Sum());
                result.RegisterMoment(sniper);
            }
            Debugging.Log($"AFTER SNIPE: {result.AntagsAtBorder.PrettyPrint(true)}");
        }
    }
}
