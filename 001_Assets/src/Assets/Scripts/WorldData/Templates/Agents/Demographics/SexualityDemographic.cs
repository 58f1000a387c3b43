/*
 * A sexuality value: the base constructor records the SEXUALITY category and the portrait setting,
 * then the row's "flag" column picks STRAIGHT or GAY.
 */
using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Demographics
{
    public class SexualityDemographic : Demographic
    {
        public enum Flags { STRAIGHT, GAY }

        public Flags Flag { get; private set; }

        public SexualityDemographic(DataRow r, Database db) : base(r, db, Categories.SEXUALITY)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
        }
    }
}
