using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Demographics
{
    /// <summary>
    /// NONE and UNSPECIFIED are for agents and groups that aren't one gender; UNSPECIFIED also picks the plural-neutral pronouns.
    /// </summary>
    public class GenderDemographic : Demographic
    {
        public enum Flags { FEMALE, MALE, NONE, UNSPECIFIED }

        public Flags Flag { get; private set; }

        public GenderDemographic(DataRow r, Database db) : base(r, db, Categories.GENDER)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
        }
    }
}
