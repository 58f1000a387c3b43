/*
 * Keeps a second camera's field of view and orthographic size equal to the map camera's, copying
 * both values every frame in Update.
 */
using UnityEngine;

namespace ZafehouseDiaries.Unity.Cameras
{
    public class MissionMapCamera : Dalrolin.Unity.Singleton<MissionMapCamera>
    {
        [CacheComponent]
        private Camera missionMapCamera;

        void Start()
        {
            
        }

        void Update()
        {
            var mapCam = MapCamera.Instance.GetComponent<Camera>();
            missionMapCamera.fieldOfView = mapCam.fieldOfView;
            missionMapCamera.orthographicSize = mapCam.orthographicSize;
        }
    }
}
