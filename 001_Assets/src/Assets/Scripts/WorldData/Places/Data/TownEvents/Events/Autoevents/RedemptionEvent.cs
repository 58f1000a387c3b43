/*
 * Builds a silent town event that picks one focal agent who is prejudiced against another focal
 * agent. It then asks the active player's social data to create a redemption tracker for that pair
 * and registers a deferred outcome describing what the target must do. The constructor fixes both
 * the pair and the tracker before the message is ever produced. InitialiseEntry then tags the
 * diary entry with the redemption-start cinematic effect. The message depends on the tracker type:
 * count trackers mean killing zombies while breaching or defending, and any other tracker is read
 * as an order tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using UnityEngine;
using static Assets.Scripts.Extensions.AgentWorldDataExtensions;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    /// <summary>
    /// Any character with a prejudice can become redeemable.
    /// The player can then spend time with them
    ///     (by sending them on an order or placing them on a team)
    ///     in order to move them towards tolerating their prejudiced ally
    /// </summary>
    public class RedemptionEvent : SilentEvent
    {
        public AgentWorldDataPair PrejudicedPair { get; private set; }
        public RedemptionTracker Redemption { get; private set; }

        public RedemptionEvent(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) 
            : base(template, location, focalAgents)
        {
            // Choose the two characters
            {
                // Distinct drops agents passed more than once, and shuffling first means the
                // candidate list comes out in random order.
                var fAgents = focalAgents.Shuffle().Distinct().ToList();
                // Forms every ordered pair of different agents and keeps those where the first
                // lists the second in PrejudiceAgainst. If A is prejudiced against B only, (A,B)
                // survives and (B,A) does not; if each is prejudiced against the other, both
                // survive and Random picks one.
                var candidates = fAgents
                    .SelectMany(f1 => fAgents, (f1, f2) => new
                    {
                        f1 = f1,
                        f2 = f2,
                    })
                    .Where(a => a.f1 != a.f2)
                    .Where(a => a.f1.Personal.PrejudiceAgainst.Contains(a.f2))
                    .Select(a => new AgentWorldDataPair(a.f1, a.f2))
                    .ToList();
                // Callers must supply agents containing at least one such pair, or construction
                // fails here.
                if (!candidates.Any())
                {
                    throw new Exception("Tried to create a redemption, but couldn't find a prejudiced pair");
                }

                PrejudicedPair = candidates.Random();
            }

            // Create a redemption
            Redemption = Location.Town.Players.ActivePlayer.Social.TryCreateRedemption(PrejudicedPair.First, PrejudicedPair.Second);

            // The message is built only when the outcome runs, so it reads the pair and tracker
            // stored above.
            ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(GetMessage));
        }

        public override void InitialiseEntry()
        {
            base.InitialiseEntry();
            // Attaches fresh cinematic data first, so the next line has a cinematic to add the
            // redemption-start effect to.
            DiaryEntry.AttachCinematicData(new Player.Diary.Categories.CinematicData());
            DiaryEntry.Cinematic.CustomEffects.Add(Player.Diary.Categories.CinematicData.CustomEffectTypes.REDEMPTION_START);
        }

        private string GetMessage()
        {
            StringBuilder sb = new StringBuilder();

            var f1 = PrejudicedPair.First;
            var f2 = PrejudicedPair.Second;

            sb.Append(f1.Identity.FirstName + " is warming to " + f2.Identity.FirstName + ". ");
            sb.Append(f1.Identity.FirstName + " might become less prejudiced against " + f2.HimHerIt(false) +
                      ", but only if " + f2.Identity.FirstName + " does more work for the group. ");

            if (Redemption is CountRedemptionTracker) // They need to kill more zombies
            {
                sb.Append(GetCombatRedemptionMessage());
            }
            else // They need to do more of an order
            {
                sb.Append(GetOrderRedemptionMessage());
            }

            return sb.ToString();
        }

        private string GetCombatRedemptionMessage()
        {
            // Only reached for count trackers: a breach tracker gets the breaching text, and every
            // other count tracker gets the defending text.
            if (Redemption is BreachRedemptionTracker)
            {
                return Redemption.Target.Identity.FirstName + " must kill more zombies while breaching. ";
            }

            return Redemption.Target.Identity.FirstName + " must kill more zombies while defending. ";
        }

        private string GetOrderRedemptionMessage()
        {
            // GetMessage sends every non-count tracker here, so the tracker is read as an
            // OrderRedemptionTracker to name its order's gerund.
            var orderRed = Redemption as OrderRedemptionTracker;
            return Redemption.Target.Identity.FirstName + " must spend more time " + orderRed.Order.Gerund + ". ";
        }
    }
}
