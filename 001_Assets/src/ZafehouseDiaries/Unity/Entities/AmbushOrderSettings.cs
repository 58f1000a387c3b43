/*
 * Connects the order settings UI to the active Ambush order, treating AltOptions() as a map from
 * option label to ambush target. GetOrderOptions lists the labels, SetOrderOption applies the
 * target behind a chosen label for the current player, and GetCurrentOrderOption maps the order's
 * present target back to its label. Each method reads ActiveLocationOrder afresh on every call
 * instead of keeping the order in a field.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
	public class AmbushOrderSettings : OrderSettingsUserInterfaceObject<Ambush>
	{
		private List<string> cachedOptions;

		protected override void Configure(Ambush activeOrder)
		{
		}

		protected override List<string> GetOrderOptions()
		{
			var activeOrder = ActiveLocationOrder;

			return activeOrder != null
				? activeOrder.AltOptions().Keys.ToList()
				: this.cachedOptions;
		}

		protected override void SetOrderOption(string option)
		{
			// Hand set the option entirely
			var activeOrder = ActiveLocationOrder;

			if (activeOrder.AltOptions().TryGetValue(option, out var newTarget) == false)
			{
				throw new ArgumentException("Couldn't set ambush target");
			}

			// Passes the order's existing AmbushDirection back unchanged, so only the target
			// changes.
			activeOrder.SetAmbushDirection(DomainGameEntity.CurrentModel.Player, activeOrder.AmbushDirection, newTarget);
		}

		protected override string GetCurrentOrderOption()
		{
			var activeOrder = ActiveLocationOrder;

			if (activeOrder != null)
			{
				var option2cpOptions = activeOrder.AltOptions().ToDictionary(x => x.Value, x => x.Key);

				if (option2cpOptions.TryGetValue(activeOrder.AmbushTarget, out var option) == false)
				{
					if (option2cpOptions.Count > 0)
					{
						// Fake it: assign the first option, then return it
						var pair = option2cpOptions.FirstOrDefault();
						// Assigned straight onto the order rather than through SetAmbushDirection,
						// so a target with no matching label is replaced by the first pair of the
						// inverted map.
						activeOrder.AmbushTarget = pair.Key;
						option = pair.Value;
					}
					else
					{
						Debugging.Log($"[ORDER UI] Order {activeOrder.Template.Name} has no options, yet is still available!", Debugging.MessageTypes.Warning);
					}
				}

				return option;
			}

			return null;
		}
	}
}
