using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Artifacts
{
    /// <summary>
    /// How well an artifact is hidden where it lies, read from a row of concealment_states: a
    /// visible one is found at once, the others by searching.
    /// </summary>
    public class ConcealmentState : DataTemplate
    {
        public enum Flags
        {
            VISIBLE,
            EXPOSED,
            HIDDEN
        }

        public Flags Flag { get; private set; }

        public ConcealmentState(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "flag");
        }
    }
}
