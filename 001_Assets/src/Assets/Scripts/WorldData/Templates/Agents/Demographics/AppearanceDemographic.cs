using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Demographics
{
    /// <summary>
    /// The flag names the portrait group that the appearance draws from.
    /// </summary>
    public class AppearanceDemographic : Demographic
    {
        public enum Flags { GROUP_A, GROUP_B, GROUP_C, GROUP_D, GROUP_E, GROUP_F }

        public Flags Flag { get; private set; }

        public AppearanceDemographic(DataRow r, Database db) : base(r, db, Categories.APPEARANCE)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
        }
    }
}
