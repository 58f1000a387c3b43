using Dalrolin.Unity;
using UnityEngine;

namespace ZafehouseDiaries.Unity.UserInterface
{
    /// <summary>
    /// A main-menu entry that can be switched off: a disabled entry stays in place, faded, and
    /// takes no clicks.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class MenuItemLogic : MonoBehaviourBase
    {
        [CacheComponent]
        private CanvasGroup canvasGroup;

        [SerializeField, Range(0f, 1f)]
        private float disabledAlpha = 0.35f;

        private bool itemEnabled = true;

        public bool ItemEnabled
        {
            get { return itemEnabled; }
            set
            {
                itemEnabled = value;
                canvasGroup.interactable = value;
                canvasGroup.blocksRaycasts = value;
                canvasGroup.alpha = value ? 1f : disabledAlpha;
            }
        }
    }
}
