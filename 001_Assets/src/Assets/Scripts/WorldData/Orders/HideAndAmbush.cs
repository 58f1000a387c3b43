/*
 * Defense plan that always moves agents into their start rooms when built and also stores whether
 * the antags have the advantage.
 */
using System;
using Dalrolin.Unity;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Orders
{
    public class HideAndAmbush : CustomDefensePlan
    {
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public bool AntagAdvantage { get; private set; }
        public HideAndAmbush(OrderTemplate template, Location location, Antagonist.Flags antag,
            bool antagAdvantage) : base(template, location, antag, true)
        {
            AntagAdvantage = antagAdvantage;
        }
    }
}
