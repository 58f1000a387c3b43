using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents
{
    /// <summary>
    /// One of the four attributes (vigour, acuity, wits, grit) with the range every agent's value
    /// is clamped to.
    /// </summary>
    public class Vawg : DataTemplate
    {
        public enum Flags { VIGOR, ACUITY, WITS, GRIT }

        public Flags Flag { get; private set; }
        public MinMax MinMax { get; private set; }

        public Vawg(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
            MinMax = new MinMax(r.GetInt32("min"), r.GetInt32("max"));
        }
    }
}
