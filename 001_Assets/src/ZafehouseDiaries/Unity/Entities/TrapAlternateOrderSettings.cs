/*
 * Second panel for the trap order, also marked IAlternateOrderSettings: its choices come from
 * AltOptions and set the trap direction, while the order's existing trap setting is passed back
 * unchanged. It shares the TrapOrder base type, so a trap panel that has this one among its
 * children refreshes and shows it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
    [UsedImplicitly]
    public class TrapAlternateOrderSettings : OrderSettingsUserInterfaceObject<TrapOrder> , IAlternateOrderSettings
    {
        #region Unity Methods
        protected override void Configure(TrapOrder activeOrder)
        {
        }
        #endregion

        private readonly List<string> cachedOptions = new List<string>();

        #region IOrderSettings Methods
        /// <summary>
        /// With no order at the selected location, the empty cachedOptions list is returned, so
        /// HasOptions is false.
        /// </summary>
        protected override List<string> GetOrderOptions()
        {
            return ActiveLocationOrder switch
            {
                { } order => order.AltOptions().Keys.ToList(),
                _ => cachedOptions
            };
        }

        /// <summary>
        /// SetTrapOption takes both the direction and the setting; order.TrapSetting is passed back
        /// so only the direction changes. An unknown name throws ArgumentException.
        /// </summary>
        protected override void SetOrderOption(string option)
        {
            var order = ActiveLocationOrder;
            if (!order.AltOptions().TryGetValue(option, out var priority))
            {
                throw new System.ArgumentException("Couldn't set alt trap option");
            }
            order.SetTrapOption(DomainGameEntity.CurrentModel.Player, priority, order.TrapSetting);
        }

        /// <summary>
        /// Looks up the stored TrapDirection by value in the inverted AltOptions map. A value with
        /// no name is replaced by the first entry, written directly to TrapDirection, so the read
        /// can change the order. Returns null when no order is selected.
        /// </summary>
        protected override string GetCurrentOrderOption()
        {
            if (ActiveLocationOrder is { } order)
            {
                var options = order.AltOptions().ToDictionary(x => x.Value, x => x.Key);
                if (!options.TryGetValue(order.TrapDirection, out var trapDirection))
                {
                    if (options.Count > 0)
                    {
                        var newDefaultOption = options.FirstOrDefault();
                        order.TrapDirection = newDefaultOption.Key;
                        trapDirection = newDefaultOption.Value;
                    }
                    else
                    {
                        Debugging.Log($"[ORDER UI] Order {order.Template.Name} has no options, yet is still available!", Debugging.MessageTypes.Error);
                    }
                }
                return trapDirection;
            }
            return null;
        }
        #endregion
    }
}
