using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Engineer.PostProcess;
using UnityEngine;
using ZafehouseDiaries.GameStates;

namespace ZafehouseDiaries.Unity.Cameras
{
    /// <summary>
    /// The camera looking at the desk. Each of its positions belongs to a game state: moving the
    /// camera to a position enters that position's state. Fades and cross-fades run through the
    /// post-tone-mapping effects on this camera, and callbacks registered for the render image run
    /// once, after the next frame has been rendered.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class WorldCamera : Singleton<WorldCamera>
    {
        public enum WorldCameraPositions
        {
            MainMenu,
            Map,
            Diary,
            Win,
            Lose,
            Shelf
        }

        [Serializable]
        public class CameraPosition
        {
            public WorldCameraPositions Position;
            public Transform Anchor;
        }

        /// <summary>
        /// The game state each position puts the game in.
        /// </summary>
        private static readonly Dictionary<WorldCameraPositions, Type> positionGameStates = new Dictionary<WorldCameraPositions, Type>
        {
            { WorldCameraPositions.MainMenu, typeof(MainMenuGameState) },
            { WorldCameraPositions.Map, typeof(MapWorldGameState) },
            { WorldCameraPositions.Diary, typeof(DiaryWorldGameState) },
            { WorldCameraPositions.Win, typeof(GameOverGameState) },
            { WorldCameraPositions.Lose, typeof(GameOverGameState) },
            { WorldCameraPositions.Shelf, typeof(ShelfWorldGameState) },
        };

        [CacheComponent]
        private Camera worldCam;

        [SerializeField]
        private List<CameraPosition> cameraPositions = new List<CameraPosition>();

        [SerializeField]
        private float moveDuration = 1.0f;

        private Camera snapshotCamera;
        private Tween moveTween;
        private IEnumerator fadeCoroutine;
        private List<Action> renderImageCallbacks = new List<Action>();
        private List<Action> runningRenderImageCallbacks = new List<Action>();

        public static Camera SnapshotCamera => Instance.snapshotCamera;

        /// <summary>
        /// True from a fade's start until its callback has run.
        /// </summary>
        public static bool IsFading => Instance.fadeCoroutine != null;

        private void Start()
        {
            // A plain camera with this one's settings, so snapshots of the desk never move the
            // live view. It stays inactive and disabled; its users activate it around a Render.
            var snapshotObject = new GameObject("1b. Camera - World Snapshot");
            snapshotObject.SetActive(false);
            snapshotObject.transform.parent = transform.parent;
            snapshotObject.transform.localPosition = transform.localPosition;
            snapshotObject.transform.localRotation = transform.localRotation;

            snapshotCamera = snapshotObject.AddComponent<Camera>();
            snapshotCamera.enabled = false;
            snapshotCamera.fieldOfView = worldCam.fieldOfView;
            snapshotCamera.nearClipPlane = worldCam.nearClipPlane;
            snapshotCamera.farClipPlane = worldCam.farClipPlane;
            snapshotCamera.cullingMask = worldCam.cullingMask;
            snapshotCamera.clearFlags = worldCam.clearFlags;
            snapshotCamera.backgroundColor = worldCam.backgroundColor;
            snapshotCamera.orthographic = worldCam.orthographic;
            snapshotCamera.orthographicSize = worldCam.orthographicSize;
            snapshotCamera.depth = -100;
        }

        public static void Enable()
        {
            Instance.worldCam.enabled = true;
        }

        public static void Disable()
        {
            Instance.worldCam.enabled = false;
        }

        public static Ray ScreenPointToRay(Vector3 position)
        {
            return Instance.worldCam.ScreenPointToRay(position);
        }

        /// <summary>
        /// Moves the camera to the position and enters its game state. An immediate move jumps
        /// there; otherwise the camera glides over the move duration, as a running transition.
        /// With <paramref name="undock"/> every object docked to a camera is sent back first, and
        /// with <paramref name="postProcess"/> the depth effect of the view being left is cleared.
        /// A position the scene gives no anchor for only changes the game state.
        /// </summary>
        public static void MoveCameraToPosition(WorldCameraPositions position, bool immediate = false, bool undock = true, bool postProcess = true)
        {
            var instance = Instance;

            if (undock && CameraManager.Instance != null)
            {
                CameraManager.UndockAll();
            }

            if (postProcess)
            {
                PostProcess.SetDepthBlackEffect(false);
            }

            var anchor = instance.cameraPositions.Find(x => x.Position == position)?.Anchor;
            if (anchor != null)
            {
                if (instance.moveTween != null)
                {
                    instance.moveTween.Kill();
                    instance.moveTween = null;
                }

                if (immediate || instance.moveDuration <= 0.0f)
                {
                    instance.transform.position = anchor.position;
                    instance.transform.rotation = anchor.rotation;
                }
                else
                {
                    var startPosition = instance.transform.position;
                    var startRotation = instance.transform.rotation;
                    var progress = 0.0f;

                    instance.moveTween = DOTween.To(() => progress, x =>
                    {
                        progress = x;
                        instance.transform.position = Vector3.Lerp(startPosition, anchor.position, x);
                        instance.transform.rotation = Quaternion.Slerp(startRotation, anchor.rotation, x);
                    }, 1.0f, instance.moveDuration)
                    .SetEase(Ease.InOutSine)
                    .OnComplete(() => instance.moveTween = null);

                    TransitionManager.AddRunningTransition("World camera move", () => instance.moveTween == null);
                }
            }

            // Child states over the current view close first; the position's state then replaces
            // the view's state, unless it is that state.
            var gameStateType = positionGameStates[position];
            while (GameStateManager.GetActiveGameState() is IChildGameState && GameStateManager.GameStateStackCount > 1)
            {
                GameStateManager.BackUpGameState();
            }
            if (GameStateManager.GetActiveGameStateType() != gameStateType)
            {
                GameStateManager.SetGameState(gameStateType);
            }
        }

        /// <summary>
        /// Fades the view to the colour over the duration, then calls <paramref name="after"/>.
        /// </summary>
        public static void FadeToColour(Color colour, Action after = null, float duration = 1.0f)
        {
            PostToneMappingPlayerPerceptionImageEffects.FadeToColour(colour, duration);
            Instance.RestartCoroutine(ref Instance.fadeCoroutine, Instance.WaitForFade(after));
        }

        /// <summary>
        /// Fades the colour of the last FadeToColour back out over the duration, then calls
        /// <paramref name="after"/>; with no fade on the view the callback runs at once.
        /// </summary>
        public static void FadeFromColour(Action after, float duration = 1.0f)
        {
            PostToneMappingPlayerPerceptionImageEffects.ResetFadeToColour(duration);
            Instance.RestartCoroutine(ref Instance.fadeCoroutine, Instance.WaitForFade(after));
        }

        private IEnumerator WaitForFade(Action after)
        {
            while (PostToneMappingPlayerPerceptionImageEffects.IsFadingToColour)
            {
                yield return null;
            }

            fadeCoroutine = null;
            after?.Invoke();
        }

        /// <summary>
        /// The callback runs once, after the next frame of this camera has been rendered; one that
        /// registers again runs after the frame following.
        /// </summary>
        public static void RegisterRenderImageCallback(Action callback)
        {
            Instance.renderImageCallbacks.Add(callback);
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination);

            if (renderImageCallbacks.Count == 0)
            {
                return;
            }

            // Swapped first, so callbacks registering again land in the next frame's list.
            var running = renderImageCallbacks;
            renderImageCallbacks = runningRenderImageCallbacks;
            runningRenderImageCallbacks = running;

            foreach (var callback in running)
            {
                callback();
            }
            running.Clear();
        }

        /// <summary>
        /// Effects on the whole view of the world camera.
        /// </summary>
        public static class PostProcess
        {
            private static IEnumerator crossFadeCoroutine;

            /// <summary>
            /// True while a cross-fade blends the captured frame into the live view.
            /// </summary>
            public static bool IsCrossFading => crossFadeCoroutine != null || PostToneMappingPlayerPerceptionImageEffects.IsTransitioning;

            /// <summary>
            /// Freezes the present frame, calls <paramref name="atCrossFade"/> once that frame is
            /// captured, and blends from it into whatever the view shows then.
            /// </summary>
            public static void DoCrossFade(Action atCrossFade, float duration = 0.5f)
            {
                PostToneMappingPlayerPerceptionImageEffects.DoTransition(duration);
                Instance.RestartCoroutine(ref crossFadeCoroutine, CrossFade(atCrossFade));
            }

            private static IEnumerator CrossFade(Action atCrossFade)
            {
                // The frame is captured when it renders, at the end of this frame.
                yield return null;

                crossFadeCoroutine = null;
                atCrossFade?.Invoke();
            }

            /// <summary>
            /// Covers everything beyond <paramref name="depthCutoff"/> from the camera with the
            /// colour, its alpha being how strongly, through the perception effects' fog; the
            /// change takes <paramref name="time"/>. Turning it off removes the fog at once.
            /// </summary>
            public static void SetDepthBlackEffect(bool enabled, float depthCutoff = 0.0f, Color colour = default(Color), float time = 0.0f)
            {
                if (!enabled)
                {
                    PlayerPerceptionImageEffects.ResetComplexFogEffect();
                    return;
                }

                PlayerPerceptionImageEffects.ApplyComplexFogEffect(new Color(colour.r, colour.g, colour.b, 1.0f), 1.0f, depthCutoff, colour.a, time);
            }
        }
    }
}
