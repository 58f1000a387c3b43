/*
 * Shows the intro movie on the first activation and otherwise switches straight to
 * StartupGameState. The PlayerPrefs flag is written on every activation, so the movie is skipped
 * from then on until that key is cleared.
 */
using UnityEngine;
using Dalrolin.Unity.GameStates;

namespace Engineer.GameStates
{
    public class IntroMovieGameState : GameState, INonPlayableGameState, INodelessGameState
    {
        #region Public Static Methods

        public static bool ShouldPlayIntroMovie
        {
            get{ return PlayerPrefs.GetInt("IntroMovie.RunOnce", 0) == 0; }
        }

        public static void MarkIntroAsPlayed()
        {
            PlayerPrefs.SetInt("IntroMovie.RunOnce", 1);
            PlayerPrefs.Save();
        }

        #endregion

        #region IGameState
        public override void OnGameStateActivation()
        {
            if (ShouldPlayIntroMovie)
            {
                IntroMovieLogic.StartMovie();
            }
            else
            {
                GameStateManager.SetGameState<ZafehouseDiaries.GameStates.StartupGameState>();
            }

            MarkIntroAsPlayed();
        }
        #endregion
    }
}
