using System;
using System.Collections.Generic;
using Dalrolin.Unity;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Cameras
{
    /// <summary>
    /// The scene's cameras in one place, and the objects docked to them. Cameras not assigned in
    /// the scene are taken from their camera behaviours in Start, after which
    /// OnPostCameraInitialisation tells whoever sizes screens and textures from them.
    /// </summary>
    public class CameraManager : Singleton<CameraManager>
    {
        /// <summary>
        /// An object that can sit docked in front of a camera.
        /// </summary>
        public interface ICameraDockable
        {
            Camera DockingCamera { get; }
            bool IsDocked { get; }
            bool Undock();
        }

        /// <summary>
        /// Raised once, when every camera is known.
        /// </summary>
        public static event Action OnPostCameraInitialisation = delegate { };

        /// <summary>
        /// The camera the game's view is drawn with; the world camera unless the scene names
        /// another.
        /// </summary>
        [SerializeField]
        private Camera gameCamera;

        [SerializeField]
        private Camera userInterfaceCamera;

        [SerializeField]
        private Camera worldCamera;

        [SerializeField]
        private Camera mapCamera;

        private readonly List<ICameraDockable> dockables = new List<ICameraDockable>();

        public static Camera Camera => Instance.gameCamera;
        public static Camera UserInterfaceCamera => Instance.userInterfaceCamera;
        public static Camera WorldCamera => Instance.worldCamera;
        public static Camera MapCamera => Instance.mapCamera;

        /// <summary>
        /// The camera mouse rays and interface objects use when none is set on them: the world
        /// camera, which looks at the desk and everything on it.
        /// </summary>
        public static Camera DefaultRenderCamera => Instance.worldCamera;

        /// <summary>
        /// True while any dockable of the scene is docked.
        /// </summary>
        public static bool AreThereActiveDocks
        {
            get
            {
                foreach (var dockable in Instance.dockables)
                {
                    if (dockable.IsDocked)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void Start()
        {
            if (worldCamera == null && Singleton<Cameras.WorldCamera>.Instance != null)
                worldCamera = Singleton<Cameras.WorldCamera>.Instance.GetComponent<Camera>();
            if (userInterfaceCamera == null && UICamera.Instance != null)
                userInterfaceCamera = UICamera.Instance.GetComponent<Camera>();
            if (mapCamera == null && Cameras.MapCamera.Instance != null)
                mapCamera = Cameras.MapCamera.Instance.GetComponent<Camera>();
            if (gameCamera == null)
                gameCamera = worldCamera;

            FindComponentsInRootOfType(dockables);

            OnPostCameraInitialisation();
        }

        /// <summary>
        /// Asks every docked object to leave its camera; an object that refuses stays docked.
        /// Returns true when none is left docked.
        /// </summary>
        public static bool UndockAll()
        {
            var allUndocked = true;
            foreach (var dockable in Instance.dockables)
            {
                if (dockable.IsDocked && !dockable.Undock())
                {
                    allUndocked = false;
                }
            }
            return allUndocked;
        }
    }
}
