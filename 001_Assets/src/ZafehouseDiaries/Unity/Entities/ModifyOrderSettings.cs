/*
 * Ties the settings UI to the active Modify order, with Options() mapping each label to a value of
 * the order's Option. Labels fill the option list, a selected label's value is applied via
 * SetModifyOptions for the current player, and the label for the order's current Option is found
 * in the inverted map. With no active order, cachedOptions, an empty list here, and null are
 * returned instead.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;
using static Assets.Scripts.WorldData.Orders.Modify;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
	public class ModifyOrderSettings : OrderSettingsUserInterfaceObject<Modify>
	{
		private List<string> cachedOptions = new List<string>();

		protected override void Configure(Modify activeOrder)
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
				// An unrecognised label raises an ArgumentException before SetModifyOptions is
				// reached.
				throw new ArgumentException("Couldn't set modify priority");
			}

			activeOrder.SetModifyOptions(DomainGameEntity.CurrentModel.Player, newPriority);
		}

		protected override string GetCurrentOrderOption()
		{
			var activeOrder = ActiveLocationOrder;

			if (activeOrder != null)
			{
				var priority2Option = activeOrder.Options().ToDictionary(x => x.Value, x => x.Key);

				// Looks up the order's current Option in the value→label map built just above.
				if (priority2Option.TryGetValue(activeOrder.Option, out var option) == false)
				{
					if (priority2Option.Count > 0)
					{
						// Fake it: assign the first option, then return it
						var pair = priority2Option.FirstOrDefault();
						// Assigned without SetModifyOptions, so an Option with no label is
						// replaced by the first pair of the inverted map.
						activeOrder.Option = pair.Key;
						option = pair.Value;
					}
					else
					{
						Debugging.Log($"[ORDER UI] Order {activeOrder.Template.Name} has no options, yet is still available!", Debugging.MessageTypes.Warning);
					}
				}

				return option;
			}

			// Reached only when no Modify order is active.
			return null;
		}
	}
}
