using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places
{
    /// <summary>
    /// Template of a sector, the town: its SpatialRules give the town's width and length in cells.
    /// </summary>
    public class SectorTemplate : PlaceTemplate
    {
        public SectorTemplate(DataRow r, Database db) : base(r, db)
        {
        }
    }
}
