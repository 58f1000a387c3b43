using System.Data;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents
{
    /// <summary>
    /// A kind of body part (arm, leg, head...). Protection gear and injuries are tied to
    /// categories rather than to single parts.
    /// </summary>
    public class BodyPartCategory : DataTemplate
    {
        public enum Flags { HEAD, EYE, EAR, MOUTH, CHEST, STOMACH, ARM, LEG }

        public Flags Flag { get; private set; }

        public BodyPartCategory(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags) r.GetEnum(typeof(Flags), "flag");
        }
    }
}
