/*
 * Snipe panel: option names come from the snipe order's Options map, and a chosen name is stored
 * as the snipe direction through SetSnipeDirection for the current player. Each method first
 * requires an order at the selected location that reports IsAvailable and has a non-null option
 * map. Otherwise the options fall back to the empty cachedOptions, the current option is an empty
 * string and setting an option does nothing.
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
    public class SnipeOrderSettings : OrderSettingsUserInterfaceObject<Snipe>
    {
        #region Unity Methods
        protected override void Configure(Snipe activeOrder)
        {
        }
        #endregion

        private Dictionary<string, Snipe.SnipeOptions> allOrderOptions;

        private readonly List<string> cachedOptions = new List<string>();

        #region IOrderSettings Methods
        /// <summary>
        /// The three checks run in this order, so this method calls Options only on an order that
        /// is present and available.
        /// </summary>
        protected override List<string> GetOrderOptions()
        {
            var order = ActiveLocationOrder;
            if (order == null)
            {
                return cachedOptions;
            }

            if (!order.IsAvailable())
            {
                return cachedOptions;
            }

            var orderOptions = order.Options();
            if (orderOptions == null)
            {
                return cachedOptions;
            }

            return orderOptions.Keys.ToList();
        }

        /// <summary>
        /// Unlike the other panels, an unknown name logs a warning and returns instead of throwing.
        /// </summary>
        protected override void SetOrderOption(string option)
        {
            var order = ActiveLocationOrder;
            if (order == null)
            {
                return;
            }

            if (!order.IsAvailable())
            {
                return;
            }

            var orderOptions = order.Options();
            if (orderOptions == null)
            {
                return;
            }

            if (!orderOptions.TryGetValue(option, out var value))
            {
                Debugging.LogAlways("[BARRICADE ORDER UI] Couldn't set option to " + option + "! Option not available.", Debugging.MessageTypes.Warning);
                return;
            }

            order.SetSnipeDirection(DomainGameEntity.CurrentModel.Player, value);
        }

        /// <summary>
        /// An empty string matches no non-empty option name, so in the fallback cases no text is
        /// bolded.
        /// </summary>
        protected override string GetCurrentOrderOption()
        {
            var order = ActiveLocationOrder;
            if (order == null)
            {
                return string.Empty;
            }

            if (!order.IsAvailable())
            {
                return string.Empty;
            }

            var allOptions = order.Options();
            if (allOptions == null)
            {
                return string.Empty;
            }

            // Inverted so the stored SnipeOption value can be looked up to get its display name.
            var options = allOptions.ToDictionary(x => x.Value, x => x.Key);

            // A stored value with no name is replaced by the map's first entry, assigned directly
            // to SnipeOption, so reading the current option can change the order.
            if (!options.TryGetValue(order.SnipeOption, out var option))
            {
                if (options.Count > 0)
                {
                    var newDefaultOption = options.FirstOrDefault();
                    order.SnipeOption = newDefaultOption.Key;
                    option = newDefaultOption.Value;
                }
                else
                {
                    Debugging.Log($"[ORDER UI] Order {order.Template.Name} has no options, yet is still available!", Debugging.MessageTypes.Error);
                }
            }
            return option;
        }
        #endregion
    }
}
