/*
 * Gives the CollectIngredients order empty option hooks: GetOrderOptions hands back the
 * cachedOptions field, SetOrderOption ignores its argument, and GetCurrentOrderOption reports
 * null.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Orders;

namespace ZafehouseDiaries.Unity.Entities
{
	public class CollectIngredientsOrderSettings : OrderSettingsUserInterfaceObject<CollectIngredients>
	{
		private List<string> cachedOptions;

		protected override void Configure(CollectIngredients activeOrder)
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
