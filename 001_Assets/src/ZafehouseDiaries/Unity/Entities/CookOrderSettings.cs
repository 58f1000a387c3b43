/*
 * Maps between option labels shown in the UI and the active Cook order's priorities, using
 * Options() as the label-to-priority table. A chosen label is applied through SetFoodPriority for
 * the current player, while the label to display is found by reverse lookup of SelectedOption.
 * Without an active order, the option list comes from cachedOptions and the current option is
 * null.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
	public class CookOrderSettings : OrderSettingsUserInterfaceObject<Cook>
	{
		private List<string> cachedOptions;

		protected override void Configure(Cook activeOrder)
		{
		}

		protected override List<string> GetOrderOptions()
		{
			var activeOrder = ActiveLocationOrder;

			return activeOrder != null
				? activeOrder.Options().Keys.ToList()
				: this.cachedOptions;
		}

		protected override void SetOrderOption(string option)
		{
			// Hand set the priority entirely
			var activeOrder = ActiveLocationOrder;

			// Fails with an ArgumentException when the label is not in Options(), before any
			// priority is applied.
			if (activeOrder.Options().TryGetValue(option, out var newPriority) == false)
			{
				throw new ArgumentException("Couldn't set cook priority");
			}

			activeOrder.SetFoodPriority(DomainGameEntity.CurrentModel.Player, newPriority);
		}

		protected override string GetCurrentOrderOption()
		{
			var activeOrder = ActiveLocationOrder;

			if (activeOrder != null)
			{
				var priority2Option = activeOrder.Options().ToDictionary(x => x.Value, x => x.Key);

				// The present choice is read from SelectedOption, the same property the fallback
				// below writes.
				if (priority2Option.TryGetValue(activeOrder.SelectedOption, out var option) == false)
				{
					if (priority2Option.Count > 0)
					{
						// Fake it: assign the first option, then return it
						var pair = priority2Option.FirstOrDefault();
						// Written directly on the order instead of through SetFoodPriority, so an
						// unmatched SelectedOption becomes the first pair of the inverted map.
						activeOrder.SelectedOption = pair.Key;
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
