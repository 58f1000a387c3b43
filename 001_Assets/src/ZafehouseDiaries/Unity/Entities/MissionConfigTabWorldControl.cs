using Dalrolin.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
	/// <summary>
	/// The mission configuration tab: the loadout setting that applies to every mission planned,
	/// i.e. how much ammunition the survivors take along on their own.
	/// </summary>
	public class MissionConfigTabWorldControl : WorldControl
	{
		public enum MissionConfigModes
		{
			AutoAmmoOff,
			AutoAmmoHalf,
			AutoAmmoFull
		}

		public static MissionConfigModes CurrentMissionConfigMode { get; set; }
	}
}
