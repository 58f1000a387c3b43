/*
 * Singleton component that keeps a private Camera reference marked with CacheComponent.
 */
using UnityEngine;
using Dalrolin.Unity;

namespace ZafehouseDiaries.Unity.Cameras
{
    public class CinematicMapCamera : Singleton<CinematicMapCamera>
    {
        [CacheComponent]
        private Camera cinematicMapCamera;
    }
}
