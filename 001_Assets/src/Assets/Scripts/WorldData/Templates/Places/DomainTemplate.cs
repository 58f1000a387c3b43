using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places
{
    /// <summary>
    /// Template of the domain, the root place that holds the sectors.
    /// </summary>
    public class DomainTemplate : PlaceTemplate
    {
        public DomainTemplate(DataRow r, Database db) : base(r, db)
        {
        }
    }
}
