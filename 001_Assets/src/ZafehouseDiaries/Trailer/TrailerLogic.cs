/*
 * Plays a scripted trailer shot as a coroutine. The camera is switched to a black solid background
 * and placed at a start mark, scene lights and sounds are stopped, and the diary page materials
 * are reset. A flickering spotlight then comes on, the camera sweeps to an end mark, and a logo
 * splashes onto the first two page materials with sound effects. The camera then shakes, and after
 * twenty seconds the tweens are killed and the spotlight intensity restored. Animate starts the
 * coroutine only when none is running, and the coroutine clears animationCoroutine itself when it
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using UnityEngine;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Trailer
{
    public class TrailerLogic : MonoBehaviourBase
    {
        #region Fields

        [SerializeField]
        private Transform cameraTransform;

        [SerializeField]
        private Transform startPosition;

        [SerializeField]
        private Transform endPosition;

        [SerializeField]
        private List<Material> diaryPageMaterials;

        [SerializeField]
        private Texture2D logoTexture;

        [SerializeField]
        private GameObject shadowQuad;

        [SerializeField]
        private Light sunLight;

        [SerializeField]
        private Light spotLight;

        [SerializeField]
        private Light pointLight;

        [CacheComponent]
        private SoundEmitter sfxEmitter;

        [SerializeField]
        private Transform zombieCameraPosition;

        [SerializeField]
        private List<GameObject> objectsToHide;

        /// <summary>
        /// Non-null while the trailer runs, so Animate ignores further calls. DoAnimation sets it
        /// back to null at its end.
        /// </summary>
        private IEnumerator animationCoroutine;

        #endregion

        #region Methods

        /// <summary>
        /// Alternate framing: moves the camera to the zombie mark, hides the main menu and
        /// deactivates every object in objectsToHide.
        /// </summary>
        private void Zombies()
        {
            cameraTransform.position = zombieCameraPosition.position;
            cameraTransform.rotation = zombieCameraPosition.rotation;

            MainMenuManager.HideMainMenuInternal();
            objectsToHide.ForEach(x => GameObjects.Deactivate(x));
        }

        private IEnumerator DoAnimation()
        {
            cameraTransform.GetComponent<Camera>().backgroundColor = Color.black;
            cameraTransform.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
            WorldCamera.Enable();

            LightDirector.DisableAllSceneLights();

            sfxEmitter.StopPlayingAllSounds();

            // Waits one frame after the scene is cleared before the camera is moved and the
            // materials are changed.
            yield return null;

            cameraTransform.position = startPosition.position;
            cameraTransform.rotation = startPosition.rotation;

            foreach (Material diaryPage in diaryPageMaterials)
            {
                diaryPage.SetTexture("_BackgroundTex", null);

                diaryPage.SetFloat("_BackgroundLevel", 0);

                diaryPage.SetFloat("_LightInfluence", 1);
            }

            GameObjects.Activate(shadowQuad);

            // Captured before any tween changes it, so the flicker can scale from it and the final
            // step can restore it.
            float spotlightIntensity = spotLight.intensity;

            spotLight.enabled = false;
            pointLight.enabled = false;

            yield return new WaitForSeconds(1f);

            sfxEmitter.PlayAttachedSound("Flash", 0f, 0.5f, transform);

            yield return new WaitForSeconds(0.1f);

            sfxEmitter.PlayAttachedSound("Projector", 0f, 0.1f, transform, true, 0.25f, 0f);

            spotLight.enabled = true;
            pointLight.enabled = true;

            // One flicker cycle steps the spotlight to 0.5, 0.8, 0.35 and 1.0 times its original
            // intensity over 0.1 + 0.3 + 0.2 + 0.25 = 0.85 seconds. SetLoops(-1) repeats the cycle
            // until it is killed at the end.
            Sequence spotlightFlashEffect = DOTween.Sequence();
            spotlightFlashEffect.Append(spotLight.DOIntensity(spotlightIntensity * 0.5f, 0.1f));
            spotlightFlashEffect.Append(spotLight.DOIntensity(spotlightIntensity * 0.8f, 0.3f));
            spotlightFlashEffect.Append(spotLight.DOIntensity(spotlightIntensity * 0.35f, 0.2f));
            spotlightFlashEffect.Append(spotLight.DOIntensity(spotlightIntensity * 1f, 0.25f));
            spotlightFlashEffect.SetEase(Ease.InOutBounce);
            spotlightFlashEffect.SetLoops(-1);

            yield return new WaitForSeconds(3f);

            Sequence fadeInSequence = DOTween.Sequence();
            fadeInSequence.Append(cameraTransform.DOMove(endPosition.position, 0.25f));
            fadeInSequence.Join(cameraTransform.DORotate(endPosition.eulerAngles, 0.25f));
            fadeInSequence.SetEase(Ease.InOutBack);

            // Created paused and empty, then filled and started inside the scheduled action, so it
            // already exists here for the final Kill.
            Sequence splatTween = DOTween.Sequence().Pause();

            sfxEmitter.PlayAttachedSound("Zombie", 0f, 0.5f, transform);

            // Runs 0.2 seconds after scheduling, while the 0.25-second camera move is still in
            // progress.
            Events.ScheduleActionAfterSeconds(() =>
            {
                GameObjects.Deactivate(shadowQuad);

                sfxEmitter.PlayAttachedSound("Blood", 0f, 0.8f, transform);

                // Indexes 0 and 1 require diaryPageMaterials to hold at least two entries.
                diaryPageMaterials[0].SetTexture("_BackgroundTex", logoTexture);
                diaryPageMaterials[1].SetTexture("_BackgroundTex", logoTexture);

                // On both pages together, the background level rises to 4 in 0.2 seconds, then
                // settles to 1 over 1.5 seconds with a bounce.
                splatTween.Append(diaryPageMaterials[0].DOFloat(4, "_BackgroundLevel", 0.2f).SetEase(Ease.OutCirc));
                splatTween.Join(diaryPageMaterials[1].DOFloat(4, "_BackgroundLevel", 0.2f).SetEase(Ease.OutCirc));
                splatTween.Append(diaryPageMaterials[0].DOFloat(1, "_BackgroundLevel", 1.5f).SetEase(Ease.OutBounce));
                splatTween.Join(diaryPageMaterials[1].DOFloat(1, "_BackgroundLevel", 1.5f).SetEase(Ease.OutBounce));
                splatTween.Play();

            }, 0.2f);

            // With DOTween's default auto-kill, a sequence stops being active once it completes,
            // so this loop waits frame by frame until the camera move has finished.
            while (true)
            {
                if (fadeInSequence.IsActive() == false)
                {
                    break;
                }

                yield return null;
            }

            cameraTransform.DOShakeRotation(0.45f, 5, 10, 90);

            sfxEmitter.PlayAttachedSound("ZombieEat", 0.4f, 0.5f, transform);

            yield return new WaitForSeconds(20f);

            // Stops the looping flicker and any tween still alive, then restores the captured
            // intensity.
            fadeInSequence.Kill();
            spotlightFlashEffect.Kill();
            splatTween.Kill();

            spotLight.intensity = spotlightIntensity;

            animationCoroutine = null;
        }

        #endregion

        private void Animate()
        {
            if (animationCoroutine != null)
            {
                return;
            }

            RestartCoroutine(ref animationCoroutine, DoAnimation());
        }
    }
}
