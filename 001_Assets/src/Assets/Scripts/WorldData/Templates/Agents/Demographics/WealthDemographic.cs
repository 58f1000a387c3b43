/*
 * A wealth class: the base constructor records the WEALTH category and the portrait setting, then
 * the row's "flag" column picks POOR, MIDDLE_CLASS or UPPER_CLASS.
 */
using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Demographics
{
    public class WealthDemographic : Demographic
    {
        public enum Flags { POOR, MIDDLE_CLASS, UPPER_CLASS }

        public Flags Flag { get; private set; }

        public WealthDemographic(DataRow r, Database db) : base(r, db, Categories.WEALTH)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
        }
    }
}
