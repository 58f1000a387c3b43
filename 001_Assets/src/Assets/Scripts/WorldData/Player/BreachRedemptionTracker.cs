using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places.Data;

namespace Assets.Scripts.WorldData.Player
{
    /// <summary>
    /// Redemption earned by killing zombies while breaching, counted in the current sector.
    /// </summary>
    public class BreachRedemptionTracker : CountRedemptionTracker {
        public BreachRedemptionTracker(PlayerController controller, AgentWorldData prejudiced, AgentWorldData target, int targetCount, int? startCount = null) :
            base(controller, prejudiced, target, targetCount, agent => controller.CurrentSector.Zombies.GetKillsByType(agent, ZombieData.ZombieKillTypes.BREACH), startCount)
        {
        }
    }
}
