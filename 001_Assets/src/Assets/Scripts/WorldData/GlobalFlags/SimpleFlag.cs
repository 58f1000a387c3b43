using System;

namespace Assets.Scripts.WorldData.GlobalFlags
{   
	/// <summary>
	/// Represents a flag that is a simple value, i.e a count, timestamp, boolean, or real number.
	/// </summary>
	public class SimpleFlag
	{
		/// <summary>
		/// Name has a private setter and is assigned only in the constructor, so it never changes
		/// after creation.
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// All values are nullable; null means the flag holds no value of that kind.
		/// </summary>
		public long? Count { get; set; }
		public float? Real { get; set; }
		public bool? Boolean { get; set; }
		public DateTime? Timestamp { get; set; }

		public SimpleFlag(string name)
		{
			Name = name;
		}
	}
}
