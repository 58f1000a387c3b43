using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Demographics
{
    /// <summary>
    /// An ancestry value. Rumours can't target it as a general demographic; racism has its own
    /// option.
    /// </summary>
    public class AncestryDemographic : Demographic
    {
        public AncestryDemographic(DataRow r, Database db) : base(r, db, Categories.ANCESTRY)
        {
        }
    }
}
