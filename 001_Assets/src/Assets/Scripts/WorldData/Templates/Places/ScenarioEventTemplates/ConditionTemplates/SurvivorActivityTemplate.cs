/*
 * Checks how the living focal agents at their shared location split between a given order and
 * everything else. The constructor reads four optional settings, where a negative value in the row
 * means the setting is absent. ConditionsMet then divides the living agents into those assigned to
 * the order and those not, and tests each setting that is present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class SurvivorActivityTemplate : ConditionTemplate
    {

        public OrderTemplate.Flags Order { get; private set; }

        private int? MinDoing { get; set; }
        private int? MinNotDoing { get; set; }
        private bool? AllHereDoing { get; set; }
        private bool? NoneHereDoing { get; set; }


        public SurvivorActivityTemplate(OrderTemplate.Flags orderFlag, String flagString, DataRow data, Database db)
            : base(flagString, data, db)
        {
            Order = orderFlag;
            // at least doing
            this.MinDoing = data.GetInt32("at_least_doing");
            // A stored negative becomes null, and a null later skips its check.
            if (MinDoing < 0)
                MinDoing = null;
            // at least not doing
            this.MinNotDoing = data.GetInt32("at_least_not_doing");
            if (MinNotDoing < 0)
                MinNotDoing = null;
            // Non-negative values become booleans through Convert.ToBoolean, so 0 is false and any
            // other number is true.
            var allDoing = data.GetInt32("all_here_doing");
            if (allDoing < 0)
                this.AllHereDoing = null;
            else
                AllHereDoing = Convert.ToBoolean(allDoing);
            var anyDoing = data.GetInt32("none_here_doing");
            if (anyDoing < 0)
                NoneHereDoing = null;
            else
                NoneHereDoing = Convert.ToBoolean(anyDoing);
        }

        public override bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            var alive = focalAgents.Where(a => a.Status.IsAlive).ToList();

            if (!alive.Any())
                return false;

            var loc = alive.First().Place.CurrentLocation;
            
            // The location comes from the first living agent. This takes the first order there
            // whose template has the wanted flag, throwing if none exists, and keeps only its
            // assigned agents who are in the living list.
            var doing = loc.Orders.AllOrders.First(o => o.Template.Flag == Order).Assigned.Where(a => alive.Contains(a)).ToList();
            // Agents not doing the order are found one by one through GetOrderOfAgentHere: each
            // one with no order here, or with an order under a different flag, counts.
            var notDoing = alive.Select(a =>  new { a, assignedOrder  = loc.Orders.GetOrderOfAgentHere(a)}).Where(a => a.assignedOrder == null ||  a.assignedOrder.Template.Flag != Order).Select(a => a.a).ToList();
            
            if (MinDoing != null)
            {
                if (doing.Count < MinDoing)
                    return false;
            }
            if (MinNotDoing != null)
            {
                if (notDoing.Count < MinNotDoing)
                    return false;
            }
            // These two checks apply whenever the setting is non-null. With four living agents and
            // three on the order, AllHereDoing fails because 4 differs from 3, and NoneHereDoing
            // fails because notDoing holds only 1.
            if (AllHereDoing != null && alive.Count != doing.Count)
                return false;
            if (NoneHereDoing != null && alive.Count != notDoing.Count)
                return false;
            return true;
        }

        public override string ToString()
        {
            var minDoing = MinDoing == null ? "NA" : MinDoing.ToString();
            var minNotDoing = MinNotDoing == null ? "NA" : MinNotDoing.ToString();
            var allDoing = AllHereDoing == null ? "NA" : AllHereDoing.ToString();
            var noneDoing = NoneHereDoing == null ? "NA" : NoneHereDoing.ToString();
            return "SNAPSHOT: survivor activity - " + Order + " | doing/not doing " + minDoing + "/" + minNotDoing +
                   " | all/none doing " + allDoing + "/" + noneDoing;
        }
    }
}
