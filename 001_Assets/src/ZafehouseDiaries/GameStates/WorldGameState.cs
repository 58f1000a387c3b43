/*
 * Sets up the world view when this state activates. It pauses game time, places the camera on the
 * map position and, one update later, on the diary position, then enables the camera and fades it
 * in. It records the active sector's scenario and whether the difficulty is custom on
 * ChallengeDirector, then plays the intro sting.
 */
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using Dalrolin.Unity.Entities;
using Assets.Scripts.WorldData.Templates.Scenarios;

namespace ZafehouseDiaries.GameStates
{
    public class WorldGameState : GameState, INodelessGameState
    {
        #region Methods

        public override void OnGameStateActivation()
        {
            TimeManager.PauseTime();

            WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Map, true, true, false);

            // The diary move is deferred one update frame, so it runs after the map move made just
            // above.
            Events.ScheduleActionForNextUpdateFrame(() => WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.Diary, true, true, false));

            WorldCamera.Enable();

            WorldCamera.FadeFromColour(null, 0.0f);

            ChallengeDirector.CurrentScenario = DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label;
            // Difficulty counts as custom if any setting is not DEFAULT. In the custom branch
            // CurrentScenarioDifficulty is left as it was.
            if (DomainGameEntity.CurrentModel.Player.Difficulty.Settings.All(x => x.Value.State == Assets.Scripts.WorldData.Player.DiffOptions.DiffOption.States.DEFAULT))
            {
                ChallengeDirector.CustomDifficulty = false;
                ChallengeDirector.CurrentScenarioDifficulty = Assets.Scripts.WorldData.Player.DiffOptions.DiffOption.States.DEFAULT;
            }
            else
            {
                ChallengeDirector.CustomDifficulty = true;
            }

            CinematicDirector.PlayIntroSting();
        }

        #endregion
    }
}
