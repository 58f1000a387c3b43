/*
 * Links the settings UI to the active Clean order through Options(), a map from label to
 * CleaningPriorities value. The list of labels feeds the UI, a picked label is turned back into a
 * priority and applied for the current player, and the order's present CleanPriority is looked up
 * in the inverted map to find the label to show. With no active order the getters fall back to
 * cachedOptions and null.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;
using static Assets.Scripts.WorldData.Orders.Clean;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
	public class CleanOrderSettings : OrderSettingsUserInterfaceObject<Clean>
	{
		private Dictionary<string, CleaningPriorities> allOrderOptions;
		private List<string> cachedOptions;

		protected override void Configure(Clean activeOrder)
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

			// A label missing from Options() ends the call with an ArgumentException, and the
			// priority is left unchanged.
			if (activeOrder.Options().TryGetValue(option, out var newPriority) == false)
			{
				throw new ArgumentException("Couldn't set clean priority");
			}

			activeOrder.SetCleanPriority(DomainGameEntity.CurrentModel.Player, newPriority);
		}

		protected override string GetCurrentOrderOption()
		{
			var activeOrder = ActiveLocationOrder;

			if (activeOrder != null)
			{
				// Flips label→priority into priority→label so the stored CleanPriority can be
				// looked up; an entry "High"→H becomes H→"High", and looking up H yields "High".
				var priority2Option = activeOrder.Options().ToDictionary(x => x.Value, x => x.Key);

				if (priority2Option.TryGetValue(activeOrder.CleanPriority, out var option) == false)
				{
					if (priority2Option.Count > 0)
					{
						// Fake it: assign the first option, then return it
						var pair = priority2Option.FirstOrDefault();
						activeOrder.CleanPriority = pair.Key;
						option = pair.Value;
					}
					else
					{
						Debugging.Log($"[ORDER UI] Order {activeOrder.Template.Name} has no options, yet is still available!", Debugging.MessageTypes.Warning);
					}
				}

				// If the map was empty, option keeps its default and null is returned after the
				// warning.
				return option;
			}

			return null;
		}
	}
}
