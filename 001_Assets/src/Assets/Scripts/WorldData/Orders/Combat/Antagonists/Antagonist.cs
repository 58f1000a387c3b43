using System.Data;
using Assets.Scripts.WorldData.Templates;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Orders.Combat.Antagonists
{
    /// <summary>
    /// What survivors fight: a row of the antagonists table. BaseChallenge is the attackers'
    /// strength in a roll against a survivor or an entrance; HitsRequired is how many hits it takes
    /// to bring one down.
    /// </summary>
    public class Antagonist : DataTemplate
    {
        public enum Flags
        {
            ZOMBIE,
            LYNCH_MOB
        }

        public Flags Flag { get; private set; }
        public float BaseChallenge { get; private set; }
        public int HitsRequired { get; private set; }

        public Antagonist(DataRow r, Database db) : base(r, db)
        {
            Flag = (Flags)r.GetEnum(typeof(Flags), "short_name");
            BaseChallenge = r.GetAsPercent("base_challenge");
            // At least one hit is always needed.
            HitsRequired = System.Math.Max(1, r.GetInt32("hits_required"));
        }

        public override string ToString()
        {
            return Flag.ToString();
        }
    }
}
