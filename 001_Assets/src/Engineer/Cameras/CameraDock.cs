/*
 * Moves an object between a pose fixed relative to a camera and its own starting pose, and tracks
 * which of these objects are docked. Start records both poses under the keys "Docked" and
 * "Undocked", then restores the undocked one; later docking and undocking reload these saved
 * poses. Listeners on the Try event can veto each dock or undock, and the plain event follows when
 * it goes ahead. A static set of live docks lets docking force the others off when multiple docks
 * are not allowed.
 */
namespace Engineer.Cameras
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using Dalrolin.Unity;
    using Dalrolin.Core;
    using Dalrolin.Linq;
    using ZafehouseDiaries.Unity.Cameras;

    public class CameraDock : MonoBehaviourBase, CameraManager.ICameraDockable
    {
        [SerializeField]
        public DockEvent OnTryDockToCamera = new DockEvent();

        [SerializeField]
        public DockEvent OnTryUndockFromCamera = new DockEvent();

        [SerializeField]
        public BasicDockEvent OnDockToCamera = new BasicDockEvent();

        [SerializeField]
        public BasicDockEvent OnUndockFromCamera = new BasicDockEvent();

        [Serializable]
        public class DockEvent : UnityEngine.Events.UnityEvent<TryBool> { }

        [Serializable]
        public class BasicDockEvent : UnityEngine.Events.UnityEvent { }



        [SerializeField]
        private Camera dockingCamera;

        [SerializeField]
        private bool useLocalDocking = false;

        [SerializeField]
        private Vector3 dockedLocalPosition;

        [SerializeField]
        private Vector3 dockedLocalRotation;

        [SerializeField, Tooltip("Deactivate this object when undocked.")]
        public bool hideWhenUndocked = false;

        [SerializeField, Tooltip("Undock all other CameraDock objects when docking?")]
        public bool allowMultipleDocks = false;

        private bool isDocked = false;

        /// <summary>
        /// Every started dock registers here and is removed when destroyed, so UndockAll and
        /// AreThereActiveDocks only reach docks whose objects still exist.
        /// </summary>
        private static HashSet<CameraDock> allCameraDocks = new HashSet<CameraDock>();

        /// <summary>
        /// True when any registered dock is docked, or when CameraManager reports active docks of
        /// its own.
        /// </summary>
        public static bool AreThereActiveDocks
        {
            get
            {
                foreach (var dock in allCameraDocks)
                {
                    if (dock.IsDocked)
                    {
                        return true;
                    }
                }

                if (CameraManager.AreThereActiveDocks)
                {
                    return true;
                }

                return false;
            }
        }

        public Camera DockingCamera => this.dockingCamera;

        public Vector3 DockedLocalPosition => this.dockedLocalPosition;
        public Vector3 DockedWorldPosition
        {
            get
            {
                // Without a docking camera, the world pose falls back to the origin and zero
                // rotation.
                if (this.dockingCamera == null)
                {
                    return Vector3.zero;
                }

                return this.dockingCamera.transform.TransformPoint(this.dockedLocalPosition);
            }
        }

        public Vector3 DockedLocalRotation => this.dockedLocalRotation;
        public Vector3 DockedWorldRotation
        {
            get
            {
                if (this.dockingCamera == null)
                {
                    return Vector3.zero;
                }

                return this.dockingCamera.transform.TransformRotation(Quaternion.Euler(this.dockedLocalRotation)).eulerAngles;
            }
        }

        public bool IsDocked => this.isDocked;

        /// <summary>
        /// dockingCamera must be assigned by now, since its transform is read to build the docked
        /// pose.
        /// </summary>
        private void Start()
        {
            this.SaveTransform("Undocked", this.useLocalDocking, true);

            // The object is parented under the camera and moved into place only so the docked pose
            // can be saved; the saved undocked pose is loaded back afterwards.
            this.transform.parent = this.dockingCamera.transform;
            this.transform.localPosition = this.dockedLocalPosition;
            this.transform.localEulerAngles = this.dockedLocalRotation;

            this.SaveTransform("Docked", true, true);

            this.LoadTransform("Undocked", true);

            allCameraDocks.Add(this);
        }

        private void OnDestroy()
        {
            allCameraDocks.Remove(this);
        }

        public bool DockToCamera()
        {
            if (this.isDocked)
            {
                return false;
            }

            if (TransitionManager.AreTransitionsRunning)
            {
                return false;
            }

            // The Invoke method is handed to TryBool.Fails, so the event's listeners receive the
            // TryBool. A failing result returns false before anything changes.
            if (TryBool.Fails(this.OnTryDockToCamera.Invoke))
            {
                return false;
            }
            
            // When multiple docks are not allowed, every other registered dock is force-undocked
            // first, which bypasses their own veto events.
            if (!this.allowMultipleDocks)
            {
                this.UndockAll(this);
            }

            this.LoadTransform("Docked", true);
            this.gameObject.SetActive(true);

            // isDocked is set before OnDockToCamera fires, so listeners already see IsDocked as
            // true.
            this.isDocked = true;
            this.OnDockToCamera.Invoke();

            return true;
        }

        public bool UndockFromCamera(bool force = false)
        {
            if (!this.isDocked)
            {
                return false;
            }

            // force skips the OnTryUndockFromCamera veto, and UndockAll relies on this.
            if (!force && TryBool.Fails(this.OnTryUndockFromCamera.Invoke))
            {
                return false;
            }

            this.LoadTransform("Undocked", true);
            
            if (this.hideWhenUndocked)
            {
                this.gameObject.SetActive(false);
            }

            this.isDocked = false;
            this.OnUndockFromCamera.Invoke();

            return true;
        }

        private void UndockAll(CameraDock excluded = null)
        {
            allCameraDocks.ForEach(x => {
                if (x != excluded)
                {
                    // Docks that are not docked return false at once, so only docked ones move.
                    x.UndockFromCamera(true);
                }
            });
        }

        Camera CameraManager.ICameraDockable.DockingCamera => this.DockingCamera;
        bool CameraManager.ICameraDockable.IsDocked => this.IsDocked;
        /// <summary>
        /// Undocking through CameraManager is never forced, so this dock's veto listeners still
        /// apply.
        /// </summary>
        bool CameraManager.ICameraDockable.Undock() => this.UndockFromCamera(false);
    }
}
