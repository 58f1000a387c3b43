using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Demographics
{
    /// <summary>
    /// One value of one demographic category (a gender, an age group, a wealth class...). Rows come
    /// from the demographics table; the subclass reads its own flag from the "flag" column.
    /// </summary>
    public abstract class Demographic : DataTemplate
    {
        public enum Categories
        {
            GENDER,
            AGE_GROUP,
            WEALTH,
            SEXUALITY,
            EDUCATION,
            APPEARANCE,
            ANCESTRY
        }

        public Categories Category { get; private set; }

        /// <summary>
        /// Only appearance, gender and age group may set this; their flags make up the portrait
        /// prefix.
        /// </summary>
        public bool InfluencesPortrait { get; private set; }

        protected Demographic(DataRow r, Database db, Categories category) : base(r, db)
        {
            Category = category;
            InfluencesPortrait = r.GetBool("influences_portrait");
        }
    }
}
