/*
 * A modifier that never expires on its own and whose tooltip reports redemption progress, read
 * from the active player's redemption tracker that targets this agent.
 */
using System;
using System.Data;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Modifiers
{
    public class OrderRedemptionModifier : Modifier
    {
        public OrderRedemptionModifier(DataRow r, Database db) : base(r, db)
        {
        }

        public override bool HasExpired(DateTime assignTime, DateTime? currentTime = null)
        {
            // until you redeem yourself, it doesn't EXPIRE
            return false;
        }
        public override string GetToolTip(AgentWorldData agent)
        {
            // Matches the tracker by reference to this agent, so the tooltip needs a real agent
            // rather than the base default of null.
            var tracker = agent.Place.CurrentLocation.Town.Players.ActivePlayer.Social.ActiveRedemptions.FirstOrDefault(r => (object)r.Target == agent);
            if (tracker == null)
            {
                throw new Exception("Trying to get a redemption tooltip, but survivor doesn't appear to have an active order redemption? ");
            }
            var gerund = (tracker as OrderRedemptionTracker).Order.Gerund;
            // ToString("P0") multiplies by 100 and shows a percentage with no decimals, e.g. 0.4
            // shows as 40%.
            return tracker.Target.Identity.FirstName + " can redeem " + tracker.Target.HimselfHerselfItself(false) +
                                            " in " + tracker.Prejudiced.Identity.FirstName + "'s eyes by spending more time " + gerund.ToLower() + ". " +
                                            tracker.PercentComplete().ToString("P0") + " complete. ";
        }
    }
}
