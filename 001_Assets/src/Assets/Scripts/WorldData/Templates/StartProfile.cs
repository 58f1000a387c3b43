/*
 * Reads one row of start settings into read-only properties when constructed: survivor,
 * relationship and walker ranges, counts of hidden survivors and occupied buildings, and two
 * percentage values. Occupations are added afterwards through RegisterOccupation with an integer
 * weight. ToString prints the settings and the occupation list.
 */
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Templates.Agents;
using Dalrolin;
using Dalrolin.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Assets.Scripts.WorldData.Templates
{
	public class StartProfile : DataTemplate
	{
		public StartProfile.Labels Label { get; private set; }

		public MinMaxInt StartingSurvivors { get; private set; }

		public MinMaxInt StartingRelationships { get; private set; }

		public int OccupiedBuildings { get; private set; }

		public int HiddenSurvivors { get; private set; }

		public MinMaxInt StartingWalkers { get; private set; }

		public float StartingSleepersMultiplier { get; private set; }

		public float PrejudiceChance { get; private set; }

		public StartProfile(DataRow r, Database db) : base(r, db)
		{
			// The label is parsed from the "short_name" column as a Labels value; each min/max
			// range is read from two separate columns.
			this.Label = (StartProfile.Labels)DataRowUtilities.GetEnum(r, typeof(StartProfile.Labels), "short_name");
			this.StartingSurvivors = DataRowUtilities.GetMinMaxInt(r, "min_starting_survivors", "max_starting_survivors");
			this.StartingRelationships = DataRowUtilities.GetMinMaxInt(r, "min_rels", "max_rels");
			this.HiddenSurvivors = DataRowUtilities.GetInt32(r, "hidden_survivors");
			this.OccupiedBuildings = DataRowUtilities.GetInt32(r, "occupied_buildings_at_start");
			this.StartingWalkers = DataRowUtilities.GetMinMaxInt(r, "starting_walkers_min", "starting_walkers_max");
			this.StartingSleepersMultiplier = DataRowUtilities.GetAsPercent(r, "sleeper_multiplier_as_percent");
			this.PrejudiceChance = DataRowUtilities.GetAsPercent(r, "prejudice_chance_as_percent");
		}

		public void RegisterOccupation(Occupation occ, int weight)
		{
			// Dictionary.Add throws if the same occupation is registered twice on one profile.
			this.AvailableOccupations.Add(occ, weight);
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLineFormat("{0} | starting survivors: {1} starting rels: {2} | occupied buildings {3} | Hidden survviors {4}", new object[]
			{
				this.Label,
				this.StartingSurvivors.ToString(),
				this.StartingRelationships.ToString(),
				this.OccupiedBuildings,
				this.HiddenSurvivors
			});
			// Format "P" multiplies by 100 and adds a percent sign, so an integer weight of 3
			// prints as 300 percent in the current culture's format.
			stringBuilder.AppendLine("OCCS: " + (from x in this.AvailableOccupations
			select x.Key.Name + " - " + x.Value.ToString("P")).JoinAsString("; ", true));
			return stringBuilder.ToString();
		}

		public Dictionary<Occupation, int> AvailableOccupations = new Dictionary<Occupation, int>();

		public enum Labels
		{
			STANDARD,
			LONE_SURVIVOR,
			SOLDIERS,
			STANDARD_PLUS
		}
	}
}
