/*
 * Supplies option hooks for the CollectMedical order that carry no behaviour: the cachedOptions
 * field is returned as the list, a chosen option is ignored, and null is the current option.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;

namespace ZafehouseDiaries.Unity.Entities
{
	public class CollectMedicineOrderSettings : OrderSettingsUserInterfaceObject<CollectMedical>
	{
		private List<string> cachedOptions;

		protected override void Configure(CollectMedical activeOrder)
		{
		}

		protected override List<string> GetOrderOptions()
		{
			return this.cachedOptions;
		}

		protected override void SetOrderOption(string option)
		{
		}

		protected override string GetCurrentOrderOption()
		{
			return null;
		}
	}
}
