/*
 * Patrol panel: option names come from the patrol order's Options map, and choosing one stores its
 * risk aversion value through SetPatrolOption for the current player.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders.Missions;
using JetBrains.Annotations;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Unity.UserInterface;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// Settings class for <see cref="Patrol"/> <see cref="Order"/>
    /// </summary>
    [UsedImplicitly]
    public class PatrolOrderSettings : OrderSettingsUserInterfaceObject<Patrol>
    {
        #region Unity Methods
        protected override void Configure(Patrol activeOrder)
        {
        }
        #endregion

        private readonly List<string> cachedOptions = new List<string>();
        #region IOrderSettings Methods
        /// <summary>
        /// With no order at the selected location, the empty cachedOptions list is returned, so
        /// HasOptions is false.
        /// </summary>
        protected override List<string> GetOrderOptions() => ActiveLocationOrder switch
        {
            { } order => order.Options().Keys.ToList(),
            _ => cachedOptions
        };
            

        /// <summary>
        /// Throws ArgumentException when the name is not one of the order's options, instead of
        /// ignoring it.
        /// </summary>
        protected override void SetOrderOption(string option)
        {
            var order = ActiveLocationOrder;
            if (!order.Options().TryGetValue(option, out var priority))
            {
                throw new System.ArgumentException("Couldn't set patrol priority");
            }
            order.SetPatrolOption(DomainGameEntity.CurrentModel.Player, priority);
        }

        /// <summary>
        /// Inverts the option map to find the name of the stored risk aversion. An UNSET value is
        /// replaced with LOW through SetPatrolOption. A value with no name is replaced with the
        /// map's first entry, assigned directly to RiskAversion, so reading the current option can
        /// change the order. With an empty map an error is logged and optionKey keeps what the
        /// failed lookup left, so no option text is bolded.
        /// </summary>
        protected override string GetCurrentOrderOption()
        {
            if (ActiveLocationOrder is { } order)
            {
                var options = order.Options().ToDictionary(x => x.Value, x => x.Key);
                if (order.RiskAversion == Mission.RiskAversions.UNSET)
                {
                    order.SetPatrolOption(DomainGameEntity.CurrentModel.Player, Mission.RiskAversions.LOW);
                    return options[Mission.RiskAversions.LOW];
                }

                if (!options.TryGetValue(order.RiskAversion, out var optionKey))
                {
                    if (options.Count > 0)
                    {
                        var newDefaultOption = options.FirstOrDefault();
                        order.RiskAversion = newDefaultOption.Key;
                        optionKey = newDefaultOption.Value;
                    }
                    else
                    {
                        Debugging.Log($"[ORDER UI] Order {order.Template.Name} has no options, yet is still available!", Debugging.MessageTypes.Error);
                    }
                }
                return optionKey;
            }
            return null;
        }
        #endregion
    }
}
