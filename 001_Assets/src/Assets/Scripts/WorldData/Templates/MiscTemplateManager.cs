/*
 * Keeps five kinds of lookup tables: biases, modifiers, time windows, time durations and
 * antagonists. Each kind is indexed twice, by numeric id and by its flag enum, so callers can
 * fetch the same object either way. Only biases come in through the overridden RegisterTemplate;
 * the other four kinds arrive through their own Register methods. None of these paths calls the
 * base registration, so the base id table, GetAllTemplates and GetMainDataTable stay empty for
 * this manager. Every getter indexes a dictionary directly, so an unknown id or flag throws
 * KeyNotFoundException instead of returning null.
 */
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Templates.Misc;
using Assets.Scripts.WorldData.Timelogs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Assets.Scripts.WorldData.Templates
{
	public class MiscTemplateManager : TemplateManager
	{
		private readonly Dictionary<int, Bias> _biasLookupById = new Dictionary<int, Bias>();
		private readonly Dictionary<Bias.Flags, Bias> _biasLookupByFlag = new Dictionary<Bias.Flags, Bias>();
		private readonly Dictionary<int, Modifier> _modifierLookupById = new Dictionary<int, Modifier>();
		private readonly Dictionary<Modifier.Flags, Modifier> _modifierLookupByFlag = new Dictionary<Modifier.Flags, Modifier>();
		private readonly Dictionary<int, TimeWindow> _timeWindowLookupById = new Dictionary<int, TimeWindow>();
		private readonly Dictionary<TimeWindow.Flags, TimeWindow> _timeWindowLookupByFlag = new Dictionary<TimeWindow.Flags, TimeWindow>();
		private readonly Dictionary<int, TimeDuration> _timeDurationLookupById = new Dictionary<int, TimeDuration>();
		private readonly Dictionary<TimeDuration.Flags, TimeDuration> _timeDurationLookupByFlag = new Dictionary<TimeDuration.Flags, TimeDuration>();
		private readonly Dictionary<int, Antagonist> _antagonistLookupById = new Dictionary<int, Antagonist>();
		private readonly Dictionary<Antagonist.Flags, Antagonist> _antagonistLookupByFlag = new Dictionary<Antagonist.Flags, Antagonist>();

		public MiscTemplateManager(string mainDataTable) : base(mainDataTable)
		{
		}

		/// <summary>
		/// Any template other than a Bias is rejected with an exception. The id entry is added
		/// before the flag entry, so a duplicate flag throws after the id is already stored.
		/// </summary>
		public override void RegisterTemplate(DataTemplate template)
		{
			Bias bias = template as Bias;
			if (bias != null)
			{
				Bias bias2 = bias;
				this._biasLookupById.Add(bias2.Id, bias2);
				this._biasLookupByFlag.Add(bias2.Flag, bias2);
				return;
			}
			throw new Exception("Can't register " + template.GetType() + " in MiscTemplateManager");
		}

		public Bias GetBiasTemplate(Bias.Flags flag)
		{
			return this._biasLookupByFlag[flag];
		}

		public Bias GetBiasTemplate(int id)
		{
			return this._biasLookupById[id];
		}

		/// <summary>
		/// ToList copies the values into a new list, so callers may change it without touching the
		/// lookup; its order follows the dictionary's enumeration.
		/// </summary>
		public List<Bias> GetBiases()
		{
			return this._biasLookupById.Values.ToList();
		}

		public void RegisterTimeWindow(TimeWindow window)
		{
			this._timeWindowLookupById.Add(window.Id, window);
			this._timeWindowLookupByFlag.Add(window.Flag, window);
		}

		public TimeWindow GetTimeWindow(int id)
		{
			return this._timeWindowLookupById[id];
		}

		public TimeWindow GetTimeWindow(TimeWindow.Flags flag)
		{
			return this._timeWindowLookupByFlag[flag];
		}

		/// <summary>
		/// Returns the dictionary's live value collection, so windows registered later appear in
		/// it, and registering one while a caller enumerates it throws InvalidOperationException.
		/// </summary>
		public IEnumerable<TimeWindow> GetTimeWindows()
		{
			return this._timeWindowLookupById.Values;
		}

		public void RegisterTimeDuration(TimeDuration duration)
		{
			this._timeDurationLookupById.Add(duration.Id, duration);
			this._timeDurationLookupByFlag.Add(duration.Flag, duration);
		}

		public TimeDuration GetTimeDuration(int id)
		{
			return this._timeDurationLookupById[id];
		}

		public TimeDuration GetTimeDuration(TimeDuration.Flags flag)
		{
			return this._timeDurationLookupByFlag[flag];
		}

		public void RegisterModifier(Modifier modifier)
		{
			this._modifierLookupById.Add(modifier.Id, modifier);
			this._modifierLookupByFlag.Add(modifier.Flag, modifier);
		}

		public Modifier GetModifier(int id)
		{
			return this._modifierLookupById[id];
		}

		public Modifier GetModifier(Modifier.Flags flag)
		{
			return this._modifierLookupByFlag[flag];
		}

		public HashSet<Modifier> GetModifiers()
		{
			return this._modifierLookupById.Values.ToHashSet<Modifier>();
		}

		/// <summary>
		/// The filter runs only while Where is enumerated, so with no modifiers registered it is
		/// never invoked, and a null filter throws only once at least one modifier exists.
		/// </summary>
		public HashSet<Modifier> GetModifiers(Predicate<Modifier> filter)
		{
			return this._modifierLookupById.Values.Where((Modifier x) => filter(x)).ToHashSet<Modifier>();
		}

		public HashSet<Modifier> GetPlayerModifiers()
		{
			return this.GetModifiers((Modifier m) => m.IsPlayer);
		}

		public HashSet<Modifier> GetAgentModifiers()
		{
			return this.GetModifiers((Modifier m) => m.IsSurvivor);
		}

		/// <summary>
		/// Here the flag entry is added first, so a duplicate id throws after the flag entry is
		/// already stored.
		/// </summary>
		public void RegisterAntagonist(Antagonist antag)
		{
			this._antagonistLookupByFlag.Add(antag.Flag, antag);
			this._antagonistLookupById.Add(antag.Id, antag);
		}

		public Antagonist GetAntagonist(int id)
		{
			return this._antagonistLookupById[id];
		}

		public Antagonist GetAntagonist(Antagonist.Flags flag)
		{
			return this._antagonistLookupByFlag[flag];
		}
	}
}
