/*
 * An education value: the base constructor records the EDUCATION category and the portrait
 * setting, then the row's "flag" column picks UNEDUCATED or UNIVERSITY.
 */
using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Demographics
{
    public class EducationDemographic : Demographic
    {
        public enum Flags { UNEDUCATED, UNIVERSITY }

        public Flags Flag { get; private set; }

        public EducationDemographic(DataRow r, Database db) : base(r, db, Categories.EDUCATION)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
        }
    }
}
