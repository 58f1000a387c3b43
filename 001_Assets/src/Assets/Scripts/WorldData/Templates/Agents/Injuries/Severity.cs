using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Injuries
{
    /// <summary>
    /// How bad an injury is. The flags run from mild to fatal in consecutive order, so an injury
    /// worsens by stepping to the next flag.
    /// </summary>
    public class Severity : DataTemplate
    {
        public enum Flags { MINOR, MODERATE, MAJOR, CRITICAL, FATAL }

        public Flags Flag { get; private set; }

        /// <summary>
        /// The share of full health an untreated injury of this severity takes away.
        /// </summary>
        public float HealthReduction { get; private set; }

        public Severity(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
            HealthReduction = r.GetAsPercent("health_reduction");
        }
    }
}
