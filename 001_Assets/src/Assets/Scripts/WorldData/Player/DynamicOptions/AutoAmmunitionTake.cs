/*
 * Defines an ammunition option with None, Half and All settings, Half being the default, and
 * methods that switch among the registered instances.
 */
using System.Linq;

namespace Assets.Scripts.WorldData.Player.DynamicOptions
{
	public class AutoAmmunitionTake : DynamicOption
	{
		public AutoAmmunitionTake() : base("Auto assign ammunition", "Configure how much ammunition survivors will automatically take with them when leaving a location")
		{
			RegisterSetting(new DynamicSettingNone(), false);
			RegisterSetting(new DynamicSettingHalf(), true);
			RegisterSetting(new DynamicSettingAll(), false);
		}

		public void TurnOff()
		{
			// Each lookup finds the registered instance by type, because ChangeSetting only
			// accepts an object already in the list; a new instance would fail.
			ChangeSetting(AvailableSettings.First(s => s is DynamicSettingNone));
		}

		public void SetHalf()
		{
			ChangeSetting(AvailableSettings.First(s => s is DynamicSettingHalf));
		}

		public void SetFull()
		{
			ChangeSetting(AvailableSettings.First(s => s is DynamicSettingAll));
		}

		
	}
}
