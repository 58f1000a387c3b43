using System;

namespace Assets.Scripts.WorldData.Player.DynamicOptions
{
	/// <summary>
	/// These classes provide established, and configurable means of both setting up and
	/// configuring log-changing system (which do not or should not run on the simulation layer)
	/// Frequently this will run a result may be adjusted by some arbitrary modifier.
	/// 
	/// Do NOT rely on any behaviour under presentation layer within this class - all actual
	/// interfaces with the model/sim layer will be within the DynamicOption object that
	/// holds reference to this setting
	/// </summary>
	public abstract class DynamicSetting
	{

		/// <summary>
		/// Fixed per subclass, from 0 for None to 1 for All. Subclasses can override GetModifier to
		/// compute one instead.
		/// </summary>
		private readonly float _modifier;
		/// <summary>
		/// Override this with more complex behaviour to have the setting calculate
		/// something based on the state of the game and other variables if needed
		/// </summary>
		/// <returns></returns>
		public virtual float GetModifier() { return _modifier; }
		public string Name { get; private set; }
		public string Desc { get; private set; }
		protected DynamicSetting(string name, string desc, float modifier)
		{
			Name = name;
			Desc = desc;
			_modifier = modifier;
		}
	}

	public class DynamicSettingAll : DynamicSetting
	{
		public DynamicSettingAll() : base("All", "All", 1f) { }
	}

	public class DynamicSettingFew : DynamicSetting
	{
		public DynamicSettingFew() : base("Few", "Few", 0.25f) { }
	}

	public class DynamicSettingHalf : DynamicSetting
	{
		public DynamicSettingHalf() : base("Half", "Half", 0.5f) { }
	}

	public class DynamicSettingNone : DynamicSetting
	{
		public DynamicSettingNone() : base("None", "None", 0f) { }
	}
}
