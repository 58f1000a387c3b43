using Assets.Scripts.LogicEngine;
using Assets.Scripts.Managers.Data;
using Assets.Scripts.Managers.Loading;
using Assets.Scripts.UI.Windows;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Unity;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class DataManager : Singleton<DataManager>
    {
#if UNITY_EDITOR
        private const bool USE_RELEASE_DATABASE = false;
#else
        private const bool USE_RELEASE_DATABASE = true;
#endif
        private void Start()
        {
            StartCoroutine(LoadingManager.SwitchToSceneCoroutine(SCENE.MENU));
        }
    }
}
