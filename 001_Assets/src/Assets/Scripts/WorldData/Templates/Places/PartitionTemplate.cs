using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places
{
    /// <summary>
    /// Template of a partition of a location: a room, corridor, open or outdoor space, or road.
    /// </summary>
    public class PartitionTemplate : PlaceTemplate
    {
        public PartitionTemplate(DataRow r, Database db) : base(r, db)
        {
        }
    }
}
