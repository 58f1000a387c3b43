/*
 * Implements the order settings hooks for FixPower without options: it returns cachedOptions as
 * the list, ignores any set request, and reports null as the current option.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;

namespace ZafehouseDiaries.Unity.Entities
{
	public class FixPowerOrderSettings : OrderSettingsUserInterfaceObject<FixPower>
	{
		private List<string> cachedOptions;

		protected override void Configure(FixPower activeOrder)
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
