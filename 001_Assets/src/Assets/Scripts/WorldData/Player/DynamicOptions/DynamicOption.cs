using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;

namespace Assets.Scripts.WorldData.Player.DynamicOptions
{
	/// <summary>
	/// Some dynamic aspects of the game are not based on rules - i.e. we would like the game
	/// to make them configurable so they can be decided over the course of normal gameplay
	/// through player choice.
	/// 
	/// We don't want to be able to save these choices down (we err on the side of recommendations
	/// if we even make the option for players to make custom choices regarding these options),
	/// but we *do*, crucially, want this class:
	/// a) controller by the player (i.e. some sort of interface for this should exist),
	/// b) the actual behaviour that this governs to happen in the view, not logic (if possible)
	/// </summary>
	public abstract class DynamicOption
	{
		public string Name { get; private set; }

		public string Desc { get; private set; }

		/// <summary>
		/// Returns a copy on each read, so adding to it registers nothing.
		/// </summary>
		public List<DynamicSetting> AvailableSettings { get { return _availableSettings.ToList(); } }
		private readonly List<DynamicSetting> _availableSettings = new List<DynamicSetting>();
		private DynamicSetting _defaultSetting;
		public DynamicSetting DefaultSetting
		{
			get
			{
				if (_defaultSetting != null) return _defaultSetting;
				if (_availableSettings.Any())
				{
					// With no explicit default, this takes the last of the first half. For
					// example, with 3 settings it picks the second, assuming TakePercent rounds
					// 1.5 up to 2.
					return _availableSettings.Count == 1 ? _availableSettings.First() : _availableSettings.TakePercent(0.5f).Last();
				}
				throw new Exception("Can't find a default setting on " + Name);
			}
		}

		private DynamicSetting _activeSetting;
		/// <summary>
		/// Until ChangeSetting is called, the default is active. It throws if no setting was ever
		/// registered.
		/// </summary>
		public DynamicSetting ActiveSetting { get { return _activeSetting ?? DefaultSetting; } }

		protected DynamicOption(string name, string description)
		{
			Name = name;
			Desc = description;
		}

		public void RegisterSetting(DynamicSetting setting, bool isDefault)
		{
			// Contains uses reference equality here, so a second new instance of the same setting
			// type is accepted.
			if (_availableSettings.Contains(setting)) throw new Exception("Dynamic setting " + setting.Name + " is already assigned to " + Name);
			_availableSettings.Add(setting);
			if (isDefault)
			{
				if (_defaultSetting != null)
				{
					// At most one setting per option may be flagged as the default.
					throw new Exception("Can't set " + setting.Name + " as a default setting for " + Name + " - a default setting already exists (" + DefaultSetting.Name + ")");
				}
				_defaultSetting = setting;
			}
		}

		public void ChangeSetting(DynamicSetting setting)
		{
			// Only settings registered on this option may be made active.
			if (!AvailableSettings.Contains(setting)) throw new Exception("Couldn't find setting " + setting.Name + " on option " + Name);
			_activeSetting = setting;
		}

		public virtual float GetModifier()
		{
			return ActiveSetting.GetModifier();
		}
	}
}
