/*
 * Always-available command that logs a turn marker and asks the DataManager singleton's
 * PhaseManager to process to the PREPARE_ORDER phase.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Phases;
using UnityEngine;

namespace Assets.Scripts.WorldData.Player.Commands
{
    public class EndTurn : Command
    {
        public override bool IsAvailable()
        {
            return true;
        }

        public override void Execute(PlayerController controller)
        {
            base.Execute(controller);
            
            // The log line only marks the turn boundary; the phase change is the real effect.
            Dalrolin.Unity.Debugging.Log("............ Ending turn ............", Dalrolin.Unity.Debugging.MessageTypes.Default);

            // Move the game into the next phase
            Dalrolin.Unity.Singleton<DataManager>.Instance.PhaseManager.ProcessToPhase(Phase.Phases.PREPARE_ORDER);
        }
    }
}
