/*
 * Drives the settings UI for the active Distract order, where Options() pairs each label with an
 * intensity. Labels become the option list, a chosen label's intensity goes to
 * SetDistractIntensity for the current player, and the order's Intensity is turned back into its
 * label by inverting the map. A missing order yields cachedOptions and null.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
	public class DistractOrderSettings : OrderSettingsUserInterfaceObject<Distract>
	{
		private List<string> cachedOptions;

		protected override void Configure(Distract activeOrder)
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

			if (activeOrder.Options().TryGetValue(option, out var newPriority) == false)
			{
				// Thrown when the label has no entry in Options(); nothing is applied to the order
				// in that case.
				throw new ArgumentException("Couldn't set distract priority");
			}

			activeOrder.SetDistractIntensity(DomainGameEntity.CurrentModel.Player, newPriority);
		}

		protected override string GetCurrentOrderOption()
		{
			var activeOrder = ActiveLocationOrder;

			if (activeOrder != null)
			{
				// Inverted so the stored Intensity can be the lookup key: label "Loud"→L becomes
				// L→"Loud".
				var priority2Option = activeOrder.Options().ToDictionary(x => x.Value, x => x.Key);

				if (priority2Option.TryGetValue(activeOrder.Intensity, out var option) == false)
				{
					if (priority2Option.Count > 0)
					{
						// Fake it: assign the first option, then return it
						var pair = priority2Option.FirstOrDefault();
						// Sets Intensity directly, bypassing SetDistractIntensity, when the stored
						// value matches no label.
						activeOrder.Intensity = pair.Key;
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
