/*
 * Drives the world camera's field of view, either at once or through a DOTween animation run
 * inside a coroutine, and restores the camera values captured in Start. SetFieldOfViewImmediate
 * and SetFieldOfView both cancel any FOV animation that is running before they act, so only one
 * animation owns fovCoroutine and fovTween at a time. The coroutine clears both fields when its
 * tween completes, and IsFOVAnimating reads those fields. ResetWorldCameraPostEffects also calls
 * PlayerPerceptionImageEffects to reset its image effects.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using DG.Tweening;
using Engineer.PostProcess;

namespace Engineer.Directors
{
    public class CameraDirector : Singleton<CameraDirector>
    {        
        #region Variables 

        #region Camera

        [SerializeField]
        private Camera worldCam;

        #endregion

        #region FOV

        /// <summary>
        /// Captured once in Start. DefaultFOV, ResetFieldOfView and ResetWorldCameraPostEffects all
        /// read these, so they give the camera's initial values only after Start has run.
        /// </summary>
        private float startingFieldOfView;
        private float startingFarClipPlane;

        private IEnumerator fovCoroutine = null;
        private Tween fovTween = null;
        #endregion

        #endregion
    
        #region Properties

        public static bool IsFOVAnimating
        {
            // True while either the coroutine or its tween is still stored. AnimateFieldOfView
            // clears both when the tween completes.
            get{ return (Instance.fovCoroutine != null || Instance.fovTween != null); }
        }

        public static float DefaultFOV
        {
            get{ return Instance.startingFieldOfView; }
        }

        #endregion

        #region Initialisation

        #region Unity

        private void Start()
        {
            startingFieldOfView = worldCam.fieldOfView;
            startingFarClipPlane = worldCam.farClipPlane;
        }

        #endregion
        #endregion

        #region Public Static Methods

        public static void SetFieldOfViewImmediate(float fov)
        {
            if(Instance.fovCoroutine != null)
                Instance.StopAndNullCoroutine(ref Instance.fovCoroutine);
                
            if(Instance.fovTween != null)
                Instance.fovTween.Kill();

            Instance.fovTween = null;

            Instance.worldCam.fieldOfView = fov;
        }

        public static void SetFieldOfView(float fov, float transitionTime, Ease ease = Ease.Linear)
        {
            if(Instance.fovCoroutine != null)
                Instance.StopAndNullCoroutine(ref Instance.fovCoroutine);
                
            if(Instance.fovTween != null)
                Instance.fovTween.Kill();

            Instance.fovTween = null;

            // The coroutine creates the tween on its first step. A transitionTime of 0 still goes
            // through the coroutine instead of setting the value directly.
            Instance.RestartCoroutine(ref Instance.fovCoroutine, Instance.AnimateFieldOfView(fov, transitionTime, ease));
        }

        /// <summary>
        /// Always uses the linear ease. With the default time of 0 it still goes through
        /// SetFieldOfView and its coroutine.
        /// </summary>
        public static void ResetFieldOfView(float transitionTime = 0.0f)
        {
            SetFieldOfView(Instance.startingFieldOfView, transitionTime);
        }

        #endregion

        private IEnumerator AnimateFieldOfView(float fov, float transitionTime, Ease ease)
        {
            fovTween = worldCam.
                DOFieldOfView(fov, transitionTime).
                SetEase(ease);

            yield return fovTween.WaitForCompletion();

            fovTween = null;
            fovCoroutine = null;
        }


        public static void ResetWorldCameraPostEffects()
        {
            Camera cam = Instance.worldCam;

            cam.fieldOfView = Instance.startingFieldOfView;
            cam.farClipPlane = Instance.startingFarClipPlane;

            PlayerPerceptionImageEffects.ResetBloomAmount(0.0f);
            PlayerPerceptionImageEffects.ResetComplexFogEffect();
            PlayerPerceptionImageEffects.SetColourSaturation(1.0f);
        }
    }
}
