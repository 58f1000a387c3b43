/*
 * Layers typed world data and a cached UI component lookup on top of GameEntity. The world-data
 * variant raises OnWorldDataChangedEvent on every assignment. On its first assignment it also
 * hooks the recycle event, so a recycled entity drops its data. The UI variants fetch their
 * component from the same GameObject on first use and keep it.
 */
using UnityEngine;
using UnityEngine.Events;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using UnityEngine.UI;

namespace Dalrolin.Unity.Entities
{
    public abstract class GameEntity<TWorldData> : GameEntity where TWorldData : Assets.Scripts.WorldData.WorldData
    {

        public UnityEvent OnWorldDataChangedEvent = new UnityEvent();

        public TWorldData WorldData
        {
            get
            {
                return worldData;
            }
            set
            {
                // Subscribes once per entity, on the first assignment; the flag stops later
                // assignments from adding duplicate listeners.
                if (!registeredForRecycle)
                {
                    OnGameEntityRecycleEvent.AddListener(OnEntityRecycle);
                    registeredForRecycle = true;
                }

                worldData = value;
                OnWorldDataChangedEvent.Invoke();
            }
        }

        private void OnEntityRecycle()
        {
            // Goes through the setter, so clearing the data on recycle also fires
            // OnWorldDataChangedEvent.
            WorldData = default(TWorldData);
        }

        private TWorldData worldData;

        private bool registeredForRecycle;

    }



    public abstract class GameEntity<TWorldData, TUserInterfaceObject> : GameEntity<TWorldData>
         where TWorldData : Assets.Scripts.WorldData.WorldData
         where TUserInterfaceObject : UserInterface.UserInterfaceObject
    {
        public TUserInterfaceObject UserInterface
        {
            get
            {
                // Unity's null check also matches a destroyed component, so the lookup runs again
                // in that case as well as on first access.
                if (uiObject == null)
                    uiObject = GetComponent<TUserInterfaceObject>();
                return uiObject;
            }
        }

        private TUserInterfaceObject uiObject;

    }

    public abstract class GameEntityWithUI<TUserInterfaceObject> : GameEntity where TUserInterfaceObject : UserInterface.UserInterfaceObject
    {
        public TUserInterfaceObject UserInterface
        {
            get
            {
                // Same lazy lookup as the world-data UI variant, for entities that have no world
                // data.
                if (uiObject == null)
                    uiObject = GetComponent<TUserInterfaceObject>();
                return uiObject;
            }
        }

        private TUserInterfaceObject uiObject;

    }
}
