using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents
{
    /// <summary>
    /// One body part an injury can sit on, e.g. "left arm" of the ARM category.
    /// </summary>
    public class BodyPartTemplate : DataTemplate
    {
        public BodyPartCategory Category { get; private set; }

        public BodyPartTemplate(DataRow r, Database db, BodyPartCategory category) : base(r, db)
        {
            Category = category;
        }
    }
}
