/*
 * Fills the OrderSettingsUserInterfaceObject hooks for CollectAmmo with no option logic: the list
 * is whatever cachedOptions holds, setting does nothing, and the current option is null.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;

namespace ZafehouseDiaries.Unity.Entities
{
	public class CollectAmmoOrderSettings : OrderSettingsUserInterfaceObject<CollectAmmo>
	{
		private List<string> cachedOptions;

		protected override void Configure(CollectAmmo activeOrder)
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
