using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Artifacts
{
    /// <summary>
    /// A named set of artifacts, read from a row of artifact_sets.
    /// </summary>
    public class ArtifactSet : DataTemplate
    {
        public enum Flags
        {
            NONE
        }

        public Flags Flag { get; private set; }

        public ArtifactSet(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "flag");
        }
    }
}
