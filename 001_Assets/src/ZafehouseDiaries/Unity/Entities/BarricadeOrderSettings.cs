using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Linq;
using Dalrolin.Unity;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// Settings panel for a barricade order. Unlike the other panels, every step first checks for a
	/// missing order, an unavailable order or null options.
	/// </summary>
	public class BarricadeOrderSettings : OrderSettingsUserInterfaceObject<Barricade>
	{
		/// <summary>
		/// Starts as an empty list, so the panel gets an empty list rather than null when there is
		/// nothing to show.
		/// </summary>
		private List<string> cachedOptions = new List<string>();

		protected override void Configure(Barricade activeOrder)
		{
		}

		protected override List<string> GetOrderOptions()
		{
			var activeOrder = ActiveLocationOrder;

			if (activeOrder == null)
			{
				return this.cachedOptions;
			}

			// An order that exists but is not available shows no choices, the same as having no
			// order.
			if (!activeOrder.IsAvailable())
			{
				// This action is not available
				return this.cachedOptions;
			}

			var options = activeOrder.Options();

			if (options == null)
			{
				// No options
				return this.cachedOptions;
			}

			return options.Keys.ToList();
		}

		protected override void SetOrderOption(string option)
		{
			// Hand set the priority entirely
			var activeOrder = ActiveLocationOrder;

			if (activeOrder == null)
			{
				return;
			}

			if (!activeOrder.IsAvailable())
			{
				// This action is not available
				return;
			}

			var options = activeOrder.Options();

			if (options == null)
			{
				// No options
				return;
			}

			// An unknown label is logged and skipped instead of throwing, so the current priority
			// stays as it was.
			if (options.TryGetValue(option, out var newPriority) == false)
			{
				// Assigning the option didn't even seem to find the option
				Debugging.LogAlways($"[BARRICADE ORDER UI] Couldn't set option to {option}! Option not available.", Debugging.MessageTypes.Error);

				return;
			}

			// This sets Priority directly, with no player passed in, unlike the panels that call a
			// setter method.
			activeOrder.Priority = newPriority;
		}

		protected override string GetCurrentOrderOption()
		{
			var activeOrder = ActiveLocationOrder;

			if (activeOrder == null)
			{
				// These early exits return an empty string where the other panels return null.
				return string.Empty;
			}

			if (!activeOrder.IsAvailable())
			{
				// This action is not available
				return string.Empty;
			}

			var options = activeOrder.Options();

			if (options == null)
			{
				// No options
				return string.Empty;
			}

			// This order has options available
			var priority2Option = options.ToDictionary(x => x.Value, x => x.Key);

			if (priority2Option.TryGetValue(activeOrder.Priority, out var option) == false)
			{
				if (priority2Option.Count > 0)
				{
					// Fake it: assign the first option, then return it
					var pair = priority2Option.FirstOrDefault();
					// A priority not in the current options is replaced by the first enumerated
					// one, so this getter changes the order.
					activeOrder.Priority = pair.Key;
					option = pair.Value;
				}
				else
				{
					Debugging.Log($"[ORDER UI] Order {activeOrder.Template.Name} has no options, yet is still available!", Debugging.MessageTypes.Warning);
				}
			}

			// If the options are empty, option is still null here, so the result is null even
			// though the order is available.
			return option;
		}
	}
}
