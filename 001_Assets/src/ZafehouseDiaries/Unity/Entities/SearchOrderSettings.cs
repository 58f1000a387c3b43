/*
 * Search panel: option names come from the search order's Options map, and a chosen name is stored
 * as the order's priority through SetSearchPriority for the current player.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Assets.Scripts.WorldData.Orders;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
    [UsedImplicitly]
    public class SearchOrderSettings : OrderSettingsUserInterfaceObject<Search>
    {
        #region Unity Methods
        protected override void Configure(Search activeOrder)
        {
        }
        #endregion

        private List<string> cachedOptions;

        #region IOrderSettings Methods
        /// <summary>
        /// cachedOptions is never assigned in this class, so with no selected order this returns
        /// null and HasOptions treats it as having no options.
        /// </summary>
        protected override List<string> GetOrderOptions() => ActiveLocationOrder switch
        {
            { } order => order.Options().Keys.ToList(),
            _ => cachedOptions
        };

        /// <summary>
        /// Throws ArgumentException for a name that is missing from the order's options.
        /// </summary>
        protected override void SetOrderOption(string option)
        {
            var order = ActiveLocationOrder;
            if (!order.Options().TryGetValue(option, out var priority))
            {
                throw new System.ArgumentException("Couldn't set search priority");
            }
            order.SetSearchPriority(DomainGameEntity.CurrentModel.Player, priority);
        }

        /// <summary>
        /// Looks up the name of the stored Priority in the inverted option map. If that value has
        /// no name, the first map entry becomes the new Priority, assigned directly rather than
        /// through SetSearchPriority, so the read can change the order. Returns null when no order
        /// is selected.
        /// </summary>
        protected override string GetCurrentOrderOption()
        {
            if (ActiveLocationOrder is { } order)
            {
                var options = order.Options().ToDictionary(x => x.Value, x => x.Key);
                if (!options.TryGetValue(order.Priority, out var priority))
                {
                    if (options.Count > 0)
                    {
                        var newDefaultOption = options.FirstOrDefault();
                        order.Priority = newDefaultOption.Key;
                        priority = newDefaultOption.Value;
                    }
                    else
                    {
                        Debugging.Log($"[ORDER UI] Order {order.Template.Name} has no options, yet is still available!", Debugging.MessageTypes.Error);
                    }
                }
                return priority;
            }
            return null;
        }
        #endregion
    }
}
