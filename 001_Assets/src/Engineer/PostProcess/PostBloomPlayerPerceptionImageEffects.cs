/*
 * Applies a full-screen blurred-vision distortion to the camera's image. DoDreamDistortion and
 * ResetDreamDistortion tween dreamRadius with DOTween. While the effect is enabled, OnRenderImage
 * writes the current value into the shader material every frame and runs the blur pass. The
 * material is built from a hidden shader found by name in OnEnable and is destroyed in OnDisable.
 * The static methods and OnRenderImage all need OnEnable to have run first.
 */
using UnityEngine;
using DG.Tweening;
using Dalrolin.Unity;

namespace Engineer.PostProcess
{
    public class PostBloomPlayerPerceptionImageEffects : Singleton<PostBloomPlayerPerceptionImageEffects>
    {
        /// <summary>
        /// Starts at 2.0. The reset tween returns to this value and DoDreamDistortion seeds the
        /// material with it, so it acts as the resting radius.
        /// </summary>
        private float dreamRadius = 2.0f;

        [CacheComponent]
        private Camera effectCamera;

        [CacheComponent]
        private AmplifyMotionEffect motionBlur;

        private Material perceptionEffectsMaterial;

        private Shader perceptionEffectsShader;

        private bool dreamEnabled = false;
        private Tween dreamTween;
        public static void DoDreamDistortion(float radius, float time)
        {
            // A second call while the effect is enabled is ignored, so the radius can only be
            // given a new target after ResetDreamDistortion has finished.
            if (Instance.dreamEnabled) return;

            if (Instance.dreamTween != null)
                Instance.dreamTween.Kill();
           
            Instance.dreamEnabled = true;

            Instance.perceptionEffectsMaterial.SetFloat("_DreamSoftness", 0.75f);
            Instance.perceptionEffectsMaterial.SetFloat("_DreamRadius", 2.0f);

            // The tween starts from the current dreamRadius, not from the 2.0 just written to the
            // material. OnRenderImage overwrites the material value on the next frame.
            Instance.dreamTween = DOTween.To(() => { return Instance.dreamRadius; }, x => Instance.dreamRadius = x, radius, time)
                .SetEase(Ease.OutSine)
            .OnComplete(() => 
            { 
                Instance.dreamTween = null; 
            });

            Instance.dreamTween.timeScale = 1.0f;
        }

        public static bool IsDreamDistortionEnabled
        {
            get { return Instance.dreamEnabled; }
        }

        public static void ResetDreamDistortion(float time)
        {
            if (!Instance.dreamEnabled) return;

            if (Instance.dreamTween != null)
                Instance.dreamTween.Kill();
           
            Instance.dreamTween = DOTween.To(() => { return Instance.dreamRadius; }, x => Instance.dreamRadius = x, 2.0f, time)
                .SetEase(Ease.InSine)
            .OnComplete(() => 
            { 
                Instance.dreamTween = null; 
                // dreamEnabled is cleared only on completion, so the blur keeps rendering while
                // the radius eases back to 2.0.
                Instance.dreamEnabled = false;
            });

            Instance.dreamTween.timeScale = 1.0f;
        }

        #region Unity

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            using(EffectBuffer input = new EffectBuffer(source))
            {                
                if(dreamEnabled)
                {
                    Instance.perceptionEffectsMaterial.SetFloat("_DreamRadius", dreamRadius);

                    // The blurred pass goes through the EffectBuffer. Whatever input.ActiveBuffer
                    // holds afterwards is copied to the destination, so with the effect off the
                    // source passes through unchanged.
                    input.Blit(perceptionEffectsMaterial, (int)ShaderPasses.BlurredVisionPass);
                }
               
                Graphics.Blit(input.ActiveBuffer, destination);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            perceptionEffectsShader = Shader.Find("Hidden/Engineer/Perception Effects Shader");
            perceptionEffectsMaterial = new Material(perceptionEffectsShader);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            perceptionEffectsMaterial.SmartDestroy();
        }
        #endregion
    }
}
