/*
 * Spot panel: option names come from the spot order's Options map, and a chosen name is stored as
 * the spot focus through SetSpotFocus for the current player.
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
    public class SpotOrderSettings : OrderSettingsUserInterfaceObject<Spot>
    {
        #region Unity Methods
        protected override void Configure(Spot activeOrder)
        {
        }
        #endregion
        
        private Dictionary<string, Spot.SpotOptions> allOrderOptions;
        private List<string> cachedOptions;

        #region IOrderSettings Methods
        /// <summary>
        /// cachedOptions is never assigned in this class, so with no selected order this returns
        /// null and HasOptions reports no options.
        /// </summary>
        protected override List<string> GetOrderOptions()
        {
            return ActiveLocationOrder switch
            {
                { } order => order.Options().Keys.ToList(),
                _ => cachedOptions
            };
        }

        /// <summary>
        /// Throws ArgumentException when the name is not in the order's options.
        /// </summary>
        protected override void SetOrderOption(string option)
        {
            var order = ActiveLocationOrder;
            if (!order.Options().TryGetValue(option, out var focus))
            {
                throw new System.ArgumentException("Couldn't set search priority");
            }
            order.SetSpotFocus(DomainGameEntity.CurrentModel.Player, focus);
        }

        /// <summary>
        /// Finds the display name of the stored SpotOption through the inverted option map. A value
        /// with no name is replaced by the first entry, set directly on SpotOption, so the read can
        /// change the order. With an empty map an error is logged. Returns null when no order is
        /// selected.
        /// </summary>
        protected override string GetCurrentOrderOption()
        {
            if (ActiveLocationOrder is { } order)
            {
                var options = order.Options().ToDictionary(x => x.Value, x => x.Key);
                if (!options.TryGetValue(order.SpotOption, out var spotFocus))
                {
                    if (options.Count > 0)
                    {
                        var newDefaultOption = options.FirstOrDefault();
                        order.SpotOption = newDefaultOption.Key;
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
