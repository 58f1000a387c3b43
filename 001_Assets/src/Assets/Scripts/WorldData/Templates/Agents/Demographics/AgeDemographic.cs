using System;
using System.Collections.Generic;
using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Demographics
{
    public class AgeDemographic : Demographic
    {
        public enum Flags { YOUNG, MIDDLE_AGED, ELDERLY }

        /// <summary>
        /// Filled as the age groups are loaded, so GenerateAge works from a flag alone.
        /// </summary>
        private static readonly Dictionary<Flags, MinMaxInt> AgeRanges = new Dictionary<Flags, MinMaxInt>();

        public Flags Flag { get; private set; }
        public MinMaxInt Ages { get; private set; }

        public AgeDemographic(DataRow r, Database db) : base(r, db, Categories.AGE_GROUP)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
            Ages = r.GetMinMaxInt("min_age", "max_age");
            // A later load (another module) replaces the range of the same flag.
            AgeRanges[Flag] = Ages;
        }

        /// <summary>
        /// A random age within the group's range, both ends included.
        /// </summary>
        public static int GenerateAge(Flags flag)
        {
            MinMaxInt range;
            if (!AgeRanges.TryGetValue(flag, out range))
                throw new Exception("No age range loaded for age group " + flag);
            return range.ComputeValueBetween();
        }
    }
}
