/*
 * On each resolution change, the UI camera clears to solid black, then after 0.1 seconds returns
 * to clearing only depth. The handler is subscribed in Start.
 */
using DG.Tweening;
using Dalrolin.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace ZafehouseDiaries.Unity.Cameras
{
  public class UICamera : Singleton<UICamera>
  {
    [CacheComponent]
    private Camera uiCam;

    private void Start()
    {
      Events.OnResolutionChangedEvent += Events_OnResolutionChangedEvent;
    }

    private void Events_OnResolutionChangedEvent()
    {
        uiCam.backgroundColor = Color.black;
        uiCam.clearFlags = CameraClearFlags.SolidColor;
        Events.ScheduleActionAfterSeconds(() =>
        {
            uiCam.clearFlags = CameraClearFlags.Depth;
        }, 0.1f);
    }
  }
}
