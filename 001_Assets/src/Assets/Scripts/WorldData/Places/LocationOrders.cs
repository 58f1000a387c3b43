using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Templates;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// The orders that can be given at a building: one of each residential order the scenario
    /// allows, and the zombie defence. Every orders phase the orders with someone assigned are
    /// run and reported, and who worked which order is logged hour by hour.
    /// </summary>
    public class LocationOrders : IWorldListener
    {
        public readonly Location Location;
        private List<Order> _orders;

        /// <summary>
        /// For each kind of order, the times it was run here with the survivors working it.
        /// </summary>
        public readonly Dictionary<OrderTemplate.Flags, List<Tuple<System.DateTime, HashSet<AgentWorldData>>>> AssignmentHistory =
            new Dictionary<OrderTemplate.Flags, List<Tuple<System.DateTime, HashSet<AgentWorldData>>>>();

        public LocationOrders(Location location)
        {
            Location = location;
            DataManager.Instance.PhaseManager.Listeners.Subscribe(this, Trigger, x => x.Flag == Phase.Phases.DO_ORDERS);
        }

        /// <summary>
        /// Created when first asked for, once the town's scenario is known; fields and roads have
        /// none.
        /// </summary>
        public List<Order> AllOrders
        {
            get { return _orders ?? (_orders = CreateOrders()); }
        }

        public List<Order> Available { get { return AllOrders.Where(o => o.IsAvailable()).ToList(); } }
        public List<Order> Unavailable { get { return AllOrders.Where(o => !o.IsAvailable()).ToList(); } }
        public List<Order> HasAssigned { get { return AllOrders.Where(o => o.Assigned.Any()).ToList(); } }

        /// <summary>
        /// The orders the player gives by hand (the scenario's manual orders), without the
        /// reactions.
        /// </summary>
        public List<Order> ManualOnly
        {
            get
            {
                var manual = Location.Town.Scenario.GetTemplate().ManualOrders;
                return AllOrders.Where(o => !(o is Reaction) && manual.Contains(o.Template)).ToList();
            }
        }

        public Order GetOrderOfAgentHere(AgentWorldData agent)
        {
            return AllOrders.FirstOrDefault(o => o.Assigned.Contains(agent));
        }

        public bool TryRemoveAgentFromOrderHere(AgentWorldData agent)
        {
            var order = GetOrderOfAgentHere(agent);
            if (order == null) return false;
            order.RemoveAgent(agent);
            return true;
        }

        /// <summary>
        /// Notes that the order is being worked now by the survivors assigned to it.
        /// </summary>
        public void LogAssignment(Order order)
        {
            var flag = order.Template.Flag;
            if (!AssignmentHistory.ContainsKey(flag))
            {
                AssignmentHistory.Add(flag, new List<Tuple<System.DateTime, HashSet<AgentWorldData>>>());
            }
            AssignmentHistory[flag].Add(new Tuple<System.DateTime, HashSet<AgentWorldData>>(TimeManager.GameWorldTime, order.Assigned.ToHashSet()));
        }

        private void Trigger(Phase phase)
        {
            // Reactions (the defence plans) run when their threat comes, not every orders phase.
            foreach (var order in AllOrders.Where(o => !(o is Reaction) && o.CanRun()).ToList())
            {
                LogAssignment(order);
                order.Execute();
                order.Report();
            }
        }

        private List<Order> CreateOrders()
        {
            var orders = new List<Order>();
            if (Location.Category != Location.Categories.BUILDING) return orders;

            var templates = Location.Town.Scenario.Data.OrderTemplateManager;
            var allowed = Location.Town.Scenario.GetTemplate().ManualOrders;
            foreach (var template in templates.GetResidentialOrders().Where(t => !allowed.Any() || allowed.Contains(t)))
            {
                var order = CreateOrder(template);
                if (order != null)
                {
                    orders.Add(order);
                }
            }
            orders.Add(new ZombieDefensePlan(templates.GetOrderTemplate(OrderTemplate.Flags.DEFEND), Location, Antagonist.Flags.ZOMBIE));
            return orders;
        }

        /// <summary>
        /// The order class for a residential order; null for the kinds given elsewhere (missions,
        /// defence).
        /// </summary>
        private Order CreateOrder(OrderTemplate template)
        {
            switch (template.Flag)
            {
                case OrderTemplate.Flags.SEARCH: return new Search(template, Location);
                case OrderTemplate.Flags.BARRICADE: return new Barricade(template, Location);
                case OrderTemplate.Flags.SPOT: return new Spot(template, Location);
                case OrderTemplate.Flags.SNIPE: return new Snipe(template, Location);
                case OrderTemplate.Flags.AMBUSH: return new Ambush(template, Location);
                case OrderTemplate.Flags.PATROL: return new Patrol(template, Location);
                case OrderTemplate.Flags.TRAPPING: return new TrapOrder(template, Location);
                case OrderTemplate.Flags.DISTRACT: return new Distract(template, Location);
                case OrderTemplate.Flags.CLEAN: return new Clean(template, Location);
                case OrderTemplate.Flags.COOK: return new Cook(template, Location);
                case OrderTemplate.Flags.TREAT: return new Treat(template, Location);
                case OrderTemplate.Flags.MODIFY: return new Modify(template, Location);
                case OrderTemplate.Flags.FIX_POWER: return new FixPower(template, Location);
                case OrderTemplate.Flags.REST: return new Rest(template, Location);
                case OrderTemplate.Flags.COLLECT_AMMO: return new CollectAmmo(template, Location);
                case OrderTemplate.Flags.COLLECT_INGREDIENTS: return new CollectIngredients(template, Location);
                case OrderTemplate.Flags.COLLECT_MEDICAL: return new CollectMedical(template, Location);
                case OrderTemplate.Flags.EXIT_TOWN: return new ExitTown(template, Location);
                default: return null;
            }
        }
    }
}
