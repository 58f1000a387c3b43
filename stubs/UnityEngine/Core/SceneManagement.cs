// Stands in for the Unity engine's UnityEngine.SceneManagement: the one loaded scene, whose root
// objects are the parentless GameObjects the frame loop keeps, active or not.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            foreach (GameObject go in PlayerLoop.Objects)
            {
                if (go.transform.parentTransform == null)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene();
        }
    }
}
