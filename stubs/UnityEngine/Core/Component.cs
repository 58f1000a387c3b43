// Stands in for the Unity engine's Component, Behaviour and MonoBehaviour: the owner GameObject,
// component look-ups, the enabled flag and coroutines/InvokeRepeating of scripts.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's component classes. Each Component takes its owner from the
    /// thread-static constructingOwner, which GameObject sets while creating it, so the owner is
    /// already known inside constructors. Every component look-up forwards to that GameObject, and
    /// once there is an owner the name is read from and written to it. Behaviour's enabled setter
    /// and MonoBehaviour's coroutine and InvokeRepeating calls pass the work on to PlayerLoop.
    /// </summary>
    public class Component : Object
    {
        /// <summary>The GameObject a component is being created for, so it is known in constructors.</summary>
        [ThreadStatic] internal static GameObject constructingOwner;

        [NonSerialized] private GameObject owner;

        public Component()
        {
            owner = constructingOwner;
        }

        public GameObject gameObject
        {
            get { return owner; }
            internal set { owner = value; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        /// <summary>The engine's shortcuts to the first Collider, Camera and Renderer on the same GameObject.</summary>
        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        internal override string GetName()
        {
            return owner != null ? owner.name : base.GetName();
        }

        internal override void SetName(string value)
        {
            if (owner != null)
            {
                owner.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            owner.GetComponents(results);
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            owner.GetComponentsInChildren(results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            owner.GetComponentsInChildren(includeInactive, results);
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        /// <summary>Turning a script on or off on an active object runs its OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                MonoBehaviour behaviour = this as MonoBehaviour;
                if (behaviour != null && !destroyed && gameObject != null && gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        PlayerLoop.AwakeAndEnable(behaviour);
                    }
                    else
                    {
                        PlayerLoop.Disable(behaviour);
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awakeCalled;
        [NonSerialized] internal bool enableCalled;
        [NonSerialized] internal bool startCalled;

        /// <summary>Runs the routine to its first yield now, then on from there each frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            PlayerLoop.StopCoroutines(this, routine, null);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            PlayerLoop.StopCoroutines(this, null, routine);
        }

        /// <summary>Calls the named method after time seconds, then every repeatRate seconds (scaled time).</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
        }
    }
}
