using System;
using System.Collections.Generic;
using System.Data;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    /// <summary>
    /// Base for conditions built from a data row, pairing a parsed flag with a subclass-specific
    /// check.
    /// </summary>
    public abstract class ConditionTemplate : DataTemplate, ICondition
    {
        public enum Flags
        {
            CUSTOM,
            ANYTIME,
            DAY,
            NIGHT,
            DAWN,
            DUSK,
            SUNRISE,
            SUNSET,
            FULL_HOUSE,
            PREJUDICED,
            AT_LEAST_THREE,
            AT_LEAST_TWO,
            BICKERING,
            ALL_DEAD,
            AT_LEAST_ONE,
            AT_LEAST_WEEK,
            AT_LEAST_THREE_DEAD,
            TARGET_LOCATION_IS_FORTIFIED,
            TARGET_LOCATION_IS_POPULATED,
            EXPOSED_BATHROOOM,
            LOW_WALKERS_AROUND,
            HIGH_WALKERS_AROUND,
            LOW_TOWN_WALKERS,
            HIGH_TOWN_WALKERS,
            CLEAR_OF_WALKERS,
            LOCATION,
            HAS_AWAKE,
            HAS_SEARCHERS,
            SPARE_PAINKILLERS,
            ADDICTED_HERE,
            SOMEONE_COOKING,
            NEGATIVE_RELS,
            HATEFUL,
            TARGET_DATETIME_NOW,
            GAME_OR_TOY,
            AT_LEAST_ONE_HERE
        }

        public Flags Flag
        {
            get;
            set;
        }
        public String CustomFlag
        {
            get;
            set;
        }

        protected ConditionTemplate(String flagString, DataRow data, Database db) : base(data, db)
        {
            // Both the row and the database are required, and the constructor throws before any
            // flag is parsed.
            if (data == null || db == null)
            {
                throw new NotImplementedException("ConditionTemplate must have db reference");
            }
            try
            {
                // The parse ignores case, so "night" maps to NIGHT. Any string that names no
                // member falls back to CUSTOM, and the raw text is kept in CustomFlag.
                Flag = (Flags) Enum.Parse(typeof (Flags), flagString, true);
            }
            catch
            {
                Flag = Flags.CUSTOM;
                CustomFlag = flagString;
            }
        }

        public override String ToString()
        {
            if (Flag == Flags.CUSTOM)
                return CustomFlag + " [" + this.GetType().Name + "]";
            return Flag.ToString();
        }

        /// <summary>
        /// Returns whether the event may fire for these agents in this sector.
        /// </summary>
        public abstract bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents);
    }
}
