/*
 * Changes which agents are attached to one order. The constructor turns the add and remove
 * collections into sets and rejects any agent that is not at the order's location, and Execute
 * then applies both sets to the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class AdjustOrderAgents : Command
    {
        public Order ToOrder { get; private set; }
        public HashSet<AgentWorldData> AddToOrder { get; private set; }
        public HashSet<AgentWorldData> RemoveFromOrder { get; private set; }

        public AdjustOrderAgents(Order order, IEnumerable<AgentWorldData> toAdd, IEnumerable<AgentWorldData> toRemove)
        {
            ToOrder = order;
            // A null collection becomes an empty set, so Execute never sees null, and duplicate
            // agents collapse to one entry in each set.
            AddToOrder = toAdd != null ? toAdd.ToHashSet() : new HashSet<AgentWorldData>();
            RemoveFromOrder = toRemove != null ? toRemove.ToHashSet() : new HashSet<AgentWorldData>();
            
            // Make sure all the affected agents are all located in the current order
            if (AddToOrder.Concat(RemoveFromOrder).Any(a => a.Place.CurrentLocation != ToOrder.Location))
            {
                throw new Exception("Can't add or remove agents from order; one or more not found in order location. ");
            }
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);

            // Additions run before removals, so an agent listed in both sets goes through
            // AssignAgents first and then RemoveAgents.
            ToOrder.AssignAgents(AddToOrder);
            ToOrder.RemoveAgents(RemoveFromOrder);
        }



    }
}
