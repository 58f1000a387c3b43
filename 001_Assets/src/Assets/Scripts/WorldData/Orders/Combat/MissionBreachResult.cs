using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    /// <summary>
    /// Survivors of a breach mission storming a building held by zombies, entering by the rooms of
    /// their plan.
    /// </summary>
    public class MissionBreachResult : DefenseResult
    {
        public BreachPlan Plan { get; private set; }

        public MissionBreachResult(Location loc, BreachPlan plan) : base(loc, Antagonist.Flags.ZOMBIE)
        {
            Plan = plan;
        }
    }
}
