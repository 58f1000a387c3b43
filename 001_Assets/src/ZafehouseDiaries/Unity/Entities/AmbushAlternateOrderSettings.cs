/*
 * Lets the player pick the ambush direction of the selected location's Ambush order, using the
 * order's Options dictionary from option text to direction. Listing options reads its keys.
 * Setting an option looks up the direction and writes it back with the current player and the
 * order's existing target. Reading the current option searches the dictionary in reverse, and if
 * the stored direction is not offered it falls back to the first option.
 */
using Dalrolin.Unity.Entities;
using ZafehouseDiaries.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Templates.Agents;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity;
using Dalrolin.Linq;
using Assets.Scripts.WorldData.Places;
using static Dalrolin.Data.BoxSpatial;
using System;
using DG.Tweening;

namespace ZafehouseDiaries.Unity.Entities
{
    public class AmbushAlternateOrderSettings : OrderSettingsUserInterfaceObject<Ambush>, IAlternateOrderSettings
    {
        protected override void Configure(Ambush activeOrder)
        {
        }

        /// <summary>
        /// Returned instead of live options when there is no active location order.
        /// </summary>
        List<string> cachedOptions;

        protected override List<string> GetOrderOptions()
        {
            var order = ActiveLocationOrder;
            if (order != null)
                return order.Options().Keys.ToList();
            return cachedOptions;
        }

        protected override void SetOrderOption(string option)
        {
            var order = ActiveLocationOrder;
            Directions newAmbushDirection;
            // Option text that is not in the dictionary throws rather than leaving the direction
            // unchanged.
            if(order.Options().TryGetValue(option, out newAmbushDirection) == false)
            {
                throw new ArgumentException("Couldn't set ambush target");
            }
            // Only the direction changes; the order's current AmbushTarget is passed back
            // unchanged.
            order.SetAmbushDirection(DomainGameEntity.CurrentModel.Player, newAmbushDirection, order.AmbushTarget);
        }

        protected override string GetCurrentOrderOption()
        {
            var order = ActiveLocationOrder;
            if (order != null)
            {
                // Inverts text→direction into direction→text so the stored direction can be looked
                // up; ToDictionary throws if two options share one direction.
                var optionDict = order.Options().ToDictionary(x => x.Value, x => x.Key);
                string text;
                if (optionDict.TryGetValue(order.AmbushDirection, out text) == false)
                {
                    // In the inverted dictionary Key is the direction and Value the text, so the
                    // first pair is adopted and written onto the order, letting later calls find
                    // it directly.
                    if (optionDict.Count > 0)
                    {
                        //hack, ambush shouldn't be available with no ambush spots
                        var o = optionDict.FirstOrDefault();
                        order.AmbushDirection = o.Key;
                        text = o.Value;
                    }
                    else
                        Debugging.Log("[ORDER UI] Order " + order.Template.Name + " has no options, yet is still available!", Debugging.MessageTypes.Warning);
                }
                // Stays null when the order has no options at all.
                return text;
            }
            return null;
        }
    }
}
