using System.Collections;

namespace Assets.Scripts.Managers.Loading
{
    /// <summary>
    /// The game's scenes. The game ships one, opened by the engine at start; it shows the menu and
    /// the game itself through game states.
    /// </summary>
    public enum SCENE
    {
        MENU
    }

    /// <summary>
    /// Switches between scenes. Switching to the scene that is already open does nothing, so the
    /// running game is not reloaded and restarted.
    /// </summary>
    public static class LoadingManager
    {
        private static SCENE currentScene = SCENE.MENU;

        public static IEnumerator SwitchToSceneCoroutine(SCENE scene)
        {
            if (scene == currentScene)
            {
                yield break;
            }

            // The new scene takes over from the next frame.
            yield return null;
            currentScene = scene;
        }
    }
}
