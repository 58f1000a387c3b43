using Assets.Scripts.WorldData.Player.Shelf;
using Dalrolin.Linq;
using Dalrolin.Unity.Entities;
using UnityEngine;
using UnityEngine.Events;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// One object on the shelf, standing for the shelf item of the flag set in the inspector. Once
    /// a world is loaded it tells its view whether the item is in the town but still undiscovered
    /// (OnAddToScene) or has been found (OnDiscovery); finds made during a turn are shown when
    /// the watch stops.
    /// </summary>
    public class ShelfItemGameEntity : GameEntityWithUI<ShelfItemWorldControl>, IGameEntityNoPool
    {
        [SerializeField]
        private ShelfData.ShelfItemFlags shelfItemFlag;

        public UnityEvent OnAddToScene = new UnityEvent();
        public UnityEvent OnDiscovery = new UnityEvent();

        /// <summary>
        /// The model's item for this object; null while no world is loaded or the town has none.
        /// </summary>
        public ShelfItem ShelfItem { get; private set; }

        private bool isShownAsDiscovered;

        protected override void OnStart()
        {
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);
        }

        protected override void OnDomainLoad()
        {
            var shelf = DomainGameEntity.CurrentModel.Player.Shelf;
            ShelfItem = shelf.AllShelfItems.FirstOrDefault(x => x.Flag == shelfItemFlag, true);
            isShownAsDiscovered = false;

            if (ShelfItem == null)
            {
                return;
            }

            OnAddToScene.Invoke();
            UpdateDiscovery();
        }

        protected override void OnDomainUnload()
        {
            ShelfItem = null;
            isShownAsDiscovered = false;
        }

        protected override void OnGameEntityRecycle()
        {
            ShelfItem = null;
            isShownAsDiscovered = false;
        }

        private void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
        {
            if (watchData.IsAccelerationFinished)
            {
                UpdateDiscovery();
            }
        }

        /// <summary>
        /// Shows the item as found once the model has it among the discovered items.
        /// </summary>
        private void UpdateDiscovery()
        {
            if (ShelfItem == null || isShownAsDiscovered || !DomainGameEntity.IsDomainLoaded)
            {
                return;
            }

            if (DomainGameEntity.CurrentModel.Player.Shelf.DiscoveredShelfItems.Contains(ShelfItem))
            {
                isShownAsDiscovered = true;
                OnDiscovery.Invoke();
            }
        }
    }
}
