/*
 * Player command that names an agent for a Treat order to give priority to, checking the order
 * type on construction and assigning the agent on execution.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using System;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class SetTreatmentPreference : Command
    {
        public Order ToOrder { get; private set; }
        public AgentWorldData Agent { get; private set; }


        public SetTreatmentPreference(Order order, AgentWorldData agent)
        {
            ToOrder = order;
            // Only the order is checked; the agent is stored as passed and assigned to
            // PriorityAgent when Execute runs.
            if (!(order is Treat)) throw new Exception("Can only set treatment priority on treat orders");
            Agent = agent;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            (ToOrder as Treat).PriorityAgent = Agent;
        }
    }
}
