using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Artifacts
{
    /// <summary>
    /// A quality grade, read from a row of quality_levels: an artifact whose best score (in whole
    /// percent) lies within the bounds has this quality.
    /// </summary>
    public class ArtifactQualityLevel : DataTemplate
    {
        public enum Flags
        {
            NONE,
            POOR,
            LOW,
            MEDIUM,
            HIGH,
            EXCEPTIONAL
        }

        public Flags Flag { get; private set; }
        public MinMax Bounds { get; private set; }

        public ArtifactQualityLevel(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "flag");
            Bounds = new MinMax(r.GetInt32("min"), r.GetInt32("max"));
        }
    }
}
