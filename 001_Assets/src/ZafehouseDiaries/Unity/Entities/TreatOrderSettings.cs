namespace ZafehouseDiaries.Unity.Entities
{
    using System.Collections.Generic;
    using Assets.Scripts.WorldData.Agents;
    using Assets.Scripts.WorldData.Orders;
    using Dalrolin.Linq;
    using Dalrolin.Unity;
    using static Dalrolin.Unity.Debugging;

    /// <summary>
    /// <see cref="OrderSettingsUserInterfaceObject{T}"/> implementation for Treat orders.
    /// </summary>
    public class TreatOrderSettings : OrderSettingsUserInterfaceObject<Treat>
    {
        /// <summary>
        /// Configures the Priority Target control according to the provided order.
        /// </summary>
        /// <param name="activeOrder">The active order to configure to.</param>
        protected override void Configure(Treat activeOrder)
        {
            // Do nothing!
        }

        /// <summary>
        /// Returned whenever the order or its options are unavailable. Nothing in this class adds
        /// to it, so the control gets an empty list rather than null.
        /// </summary>
        private List<string> cachedOptions = new List<string>();

        /// <summary>
        /// Gets the available order options of the order.
        /// </summary>
        /// <returns>The available options of the order.</returns>
        protected override List<string> GetOrderOptions()
        {
            // Check for the order to be valid
            Treat order = this.ActiveLocationOrder;
            if (order == null)
            {
                return this.cachedOptions; // Order not available
            }

            // Check for the order to be available
            if (!order.IsAvailable())
            {
                return this.cachedOptions; // Order not available
            }

            // Check for the options to be valid
            var options = order.GetOptions();
            // The cast to object makes this a plain reference check, so no overloaded equality
            // operator is involved.
            if ((object)options == null)
            {
                return this.cachedOptions; // No options available
            }

            return options.Keys.ToList();
        }

        /// <summary>
        /// Sets the order's priority target to the one specified.
        /// </summary>
        /// <param name="option">The name of the agent to prioritize.</param>
        /// <remarks>
        /// Usually accessed through the Priority Target control custom event.
        /// </remarks>
        protected override void SetOrderOption(string option)
        {
            // Check for the order to be valid
            Treat order = this.ActiveLocationOrder;
            if (order == null)
            {
                return; // Order not available
            }

            // Check for the order to be available
            if (!order.IsAvailable())
            {
                return; // Order not available
            }

            // Check for the options to be valid
            var options = order.GetOptions();
            if ((object)options == null)
            {
                return; // No options available
            }

            // Check to see if make any agent is selected
            var anyAgentPair =
                options.FirstOrDefault(x => x.Value == null, true);
            // The entry whose value is null stands for "no preference". Its key is compared
            // ignoring case, so a differently cased label still clears the priority.
            if (string.Equals(anyAgentPair.Key, option, System.StringComparison.OrdinalIgnoreCase))
            {
                order.PriorityAgent = null;
                return;
            }

            AgentWorldData nextPriorityAgent;
            // When the option is missing, TryGetValue leaves nextPriorityAgent null. The warning
            // is logged and the order then ends up with no priority agent.
            if (!options.TryGetValue(option, out nextPriorityAgent))
            {
                // Uh oh!
                LogAlways("[TREAT ORDER UI] Couldn't set option to " + option + "! Option not available.", MessageTypes.Warning);
            }

            order.PriorityAgent = nextPriorityAgent;
        }

        /// <summary>
        /// Gets the order's current option.
        /// </summary>
        /// <returns>The current option.</returns>
        protected override string GetCurrentOrderOption()
        {
            // Check for the order to be valid
            Treat order = this.ActiveLocationOrder;
            if (order == null)
            {
                return string.Empty; // Order not available
            }

            // Check for the order to be available
            if (!order.IsAvailable())
            {
                return string.Empty; // Order not available
            }

            // Check for the options to be valid
            var options = order.GetOptions();
            if ((object)options == null)
            {
                return string.Empty; // No options available
            }

            // If nobody is yet prioritized and there are options, set as the first option.
            if (order.PriorityAgent == null && options.Count > 0)
            {
                // With nobody prioritized, the label shown is the key of the null-valued "no
                // preference" entry.
                return options.FirstOrDefault(x => x.Value == null, true).Key;
            }

            // Get the agent world data to agent name mapping
            var nameMapping = options.Where(x => x.Value != null).ToDictionary(x => x.Value, x => x.Key, null, true);

            string currentPriorityName = string.Empty;
            // A priority agent that is no longer among the options is treated the same as having
            // none.
            if (order.PriorityAgent == null || !nameMapping.TryGetValue(order.PriorityAgent, out currentPriorityName))
            {
                if (nameMapping.Count > 0)
                {
                    var priorityPair = nameMapping.FirstOrDefault();
                    // This getter has a side effect: it writes the first listed agent into the
                    // order, so simply displaying the control can change the order's priority.
                    order.PriorityAgent = priorityPair.Key;
                    currentPriorityName = priorityPair.Value;
                }
                else
                {
                    // This is reached only when options exist but none maps to an agent. The empty
                    // name is returned.
                    Log("[ORDER UI] Order " + order.Template.Name + " has no options, yet is still available!", MessageTypes.Error);
                }
            }

            return currentPriorityName;
        }
    }
}
