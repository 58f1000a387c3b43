/*
 * Main trap panel: option names come from the trap order's Options map, and a chosen name sets the
 * trap setting through SetTrapOption. The order's current TrapDirection is passed along so the
 * direction stays as it was.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Assets.Scripts.WorldData.Orders;
using JetBrains.Annotations;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
    [UsedImplicitly]
    public class TrapOrderSettings : OrderSettingsUserInterfaceObject<TrapOrder>
    {
        #region Unity Methods
        protected override void Configure(TrapOrder activeOrder)
        {
        }
        #endregion

        private List<string> cachedOptions;

        #region IOrderSettings Methods
        /// <summary>
        /// cachedOptions is never assigned in this class, so with no selected order the result is
        /// null and HasOptions reports no options.
        /// </summary>
        protected override List<string> GetOrderOptions() => ActiveLocationOrder switch
        {
            { } order => order.Options().Keys.ToList(),
            _ => cachedOptions
        };

        /// <summary>
        /// Throws ArgumentException for a name that is missing from Options.
        /// </summary>
        protected override void SetOrderOption(string option)
        {
            var order = ActiveLocationOrder;
            if (!order.Options().TryGetValue(option, out var priority))
            {
                throw new System.ArgumentException("Couldn't set trap priority");
            }
            order.SetTrapOption(DomainGameEntity.CurrentModel.Player, order.TrapDirection, priority);
        }

        /// <summary>
        /// Maps the stored TrapSetting to its name through the inverted Options map. A value with
        /// no name is replaced by the first entry, written directly to TrapSetting, and an empty
        /// map only logs an error. Returns null when no order is selected.
        /// </summary>
        protected override string GetCurrentOrderOption()
        {
            if (ActiveLocationOrder is { } order)
            {
                var options = order.Options().ToDictionary(x => x.Value, x => x.Key);
                if (!options.TryGetValue(order.TrapSetting, out var spotFocus))
                {
                    if (options.Count > 0)
                    {
                        var newDefaultOption = options.FirstOrDefault();
                        order.TrapSetting = newDefaultOption.Key;
                        spotFocus = newDefaultOption.Value;
                    }
                    else
                    {
                        Debugging.Log($"[ORDER UI] Order {order.Template.Name} has no options, yet is still available!", Debugging.MessageTypes.Error);
                    }
                }
                return spotFocus;
            }
            return null;
        }
        #endregion
    }
}
