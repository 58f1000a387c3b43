/*
 * Decides whether an agent has won back another agent's regard by combining a subclass-defined
 * progress measure with death checks. IsMet reports true once the prejudiced agent is missing or
 * either party is dead, or once PercentComplete reaches 1. In both cases it fills AllRedeemed and
 * builds a message describing the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;

namespace Assets.Scripts.WorldData.Player
{
    public abstract class RedemptionTracker
    {
        public PlayerController Controller { get; private set; }
        public AgentWorldData Prejudiced { get; private set; }
        public AgentWorldData Target { get; private set; }

        /// <summary>
        /// Only IsMet writes this, and only when it returns true; after a false result it keeps its
        /// previous value.
        /// </summary>
        public List<AgentWorldData> AllRedeemed { get; set; }
            //The result of redeeming, if the infamy needs to be removed or something

        protected RedemptionTracker(PlayerController controller, AgentWorldData prejudiced, AgentWorldData target)
        {
            Controller = controller;
            Prejudiced = prejudiced;
            Target = target;
        }

        public abstract float PercentComplete();

        public bool IsMet(out string result)
        {
            // Target is dereferenced here without a null check, so it must be set. A dead Target
            // still counts as met but produces an empty message.
            if (Prejudiced == null || Prejudiced.Status.IsDead || Target.Status.IsDead)
            {
                if (!Target.Status.IsDead)
                {
                    result = Target.Identity.FirstName + " is no longer able to redeem " + (Target.HimselfHerselfItself(false));
                    if (Prejudiced != null)
                        result += " because " +
                                  Prejudiced.Identity.FirstName + " has died. ";
                    else
                        result += ". ";
                }
                else
                {
                    result = string.Empty;
                }
                AllRedeemed = new List<AgentWorldData>() {Target};
                return true;
            }
            if (PercentComplete() >= 1.0f)
            {
                result = Target.Identity.FirstName + " has redeemed " + Target.HimselfHerselfItself(false) +  " in the eyes of " +
                    Prejudiced.Identity.FirstName + ". ";
                // Everyone else the prejudiced agent is prejudiced against is redeemed along with
                // Target. This set is taken from the Living() subset and deduplicated.
                var prejudiced = Prejudiced.Personal.PrejudiceAgainst.Living().Where(s => s != Target).ToHashSet();
                if (prejudiced.Any())
                {
                    result += prejudiced.FirstNames(true) + " " + prejudiced.HasHave(false) + " also been redeemed. ";
                }
                AllRedeemed = new List<AgentWorldData>(){Target};
                AllRedeemed.AddRange(prejudiced);
                return true;
            }
            result = string.Empty;
            return false;
        }
    }
}
