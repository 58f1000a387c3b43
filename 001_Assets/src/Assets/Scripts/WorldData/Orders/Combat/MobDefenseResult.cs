using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    /// <summary>
    /// A lynch mob storming a building, with the texts the event reports it by.
    /// </summary>
    public class MobDefenseResult : CustomDefenseResult
    {
        public MobDefenseResult(Location loc) : base(loc, Antagonist.Flags.LYNCH_MOB)
        {
        }

        /// <summary>
        /// How each entrance fared: broken through, defended by a survivor, or holding.
        /// </summary>
        public string GenerateBreachReport()
        {
            return GenerateBreachReport("The mob");
        }
    }
}
