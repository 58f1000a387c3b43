/*
 * Chains up to three full-screen effects on the camera image: a depth-cutoff blur, a transition
 * that blends away from a captured frame, and a fade to a colour. Each effect has a static start
 * and reset pair that sets an enabled flag and drives a DOTween tween. OnRenderImage runs the
 * enabled effects in that fixed order through one EffectBuffer, then copies the result to the
 * destination. A second SetDepthBlur while the blur is on is ignored, but DoTransition and
 * FadeToColour restart their effect. All of these need the material that OnEnable creates.
 */
using UnityEngine;
using DG.Tweening;
using Dalrolin.Unity;

namespace Engineer.PostProcess
{
    public class PostToneMappingPlayerPerceptionImageEffects : Singleton<PostToneMappingPlayerPerceptionImageEffects>
    {
        [SerializeField, Range(0.0f, 1.0f)]
        private float depthBlurTest = 0.5f;

        [CacheComponent]
        private Camera effectCamera;

        #region Variables

        private Material perceptionEffectsMaterial;

        private Shader perceptionEffectsShader;

        private bool transitionEnabled = false;
        /// <summary>
        /// Allocated at the size and format of the first frame that needs it and reused for later
        /// transitions. OnDisable releases it.
        /// </summary>
        private RenderTexture transitionTexture = null;
        private Tween transitionTween = null;
        private float transitionDuration = 0.0f;
        /// <summary>
        /// Only arms the transition. The snapshot and the tween are made on the next OnRenderImage,
        /// which sees transitionTween as null. Calling this during a transition kills the old
        /// tween, so the next frame captures a fresh snapshot.
        /// </summary>
        public static void DoTransition(float duration)
        {
            if (Instance.transitionTween != null)
                Instance.transitionTween.Kill();

            Instance.transitionTween = null;

            Instance.transitionDuration = duration;
            Instance.transitionEnabled = true;
        }

        public static bool IsTransitioning
        {
            get { return Instance.transitionEnabled; }
        }

        private bool fadeEnabled = false;
        private Tween fadeColourTween = null;
        private Color lastFadeColour;
        public static void FadeToColour(Color colour, float time)
        {
            // Drops any previous fade at once, because the default time is 0, before the new
            // colour is written.
            ResetFadeToColour();

            Instance.lastFadeColour = colour;

            Instance.perceptionEffectsMaterial.SetColor("_FadeColour", colour);
            Instance.perceptionEffectsMaterial.SetFloat("_FadeAmount", 0.0f);

            Instance.fadeEnabled = true;

            // fadeEnabled stays true after this tween completes, so the screen holds the colour
            // until ResetFadeToColour is called.
            Instance.fadeColourTween = Instance.perceptionEffectsMaterial.DOFloat(1.0f, "_FadeAmount", time)
            .OnComplete(() => { Instance.fadeColourTween = null;  });                
        }

        public static void ResetFadeToColour(float time = 0.0f)
        {
            if (!Instance.fadeEnabled) return;

            if (Instance.fadeColourTween != null)
                Instance.fadeColourTween.Kill();

            // A timed reset restarts from a full fade in the last colour. The fade-out therefore
            // runs from 1 to 0 even if the fade-in was cut short.
            if (time > 0.0f)
            {
                Instance.perceptionEffectsMaterial.SetColor("_FadeColour", Instance.lastFadeColour);
                Instance.perceptionEffectsMaterial.SetFloat("_FadeAmount", 1.0f);

                Instance.fadeColourTween = Instance.perceptionEffectsMaterial.DOFloat(0.0f, "_FadeAmount", time)
                    .OnComplete(() => 
                    {
                        Instance.fadeColourTween = null;
                        Instance.fadeEnabled = false;
                    });
            }
            else
            {
                // An instant reset only stops MultiplyPass from running. _FadeAmount keeps its
                // value, and FadeToColour sets it again on the next fade.
                Instance.fadeColourTween = null;
                Instance.fadeEnabled = false;
            }
        }

        public static bool IsFadingToColour
        {
            // Reflects only the running tween. After a fade-in completes this returns false, even
            // though the colour is still applied.
            get { return Instance.fadeColourTween != null; }
        }

        private bool depthBlurEnabled = false;
        private float depthBlurValue = 0.0f;
        private float depthBlurStrength = 0.0f;
        private Tween depthBlurTween = null;
        public static void SetDepthBlur(float depthCutoff, float time)
        {
            // Ignored while the blur is on or still easing out, because depthBlurEnabled is
            // cleared only when the reset tween completes.
            if (Instance.depthBlurEnabled) return;

            if (Instance.depthBlurTween != null)
                Instance.depthBlurTween.Kill();

            Instance.depthBlurValue = depthCutoff;
            Instance.depthBlurStrength = 0.0f;
            Instance.depthBlurEnabled = true;
            
            Instance.depthBlurTween = DOTween.To(() => { return Instance.depthBlurStrength; }, x => Instance.depthBlurStrength = x, 1.0f, time)
            .OnComplete(() => { Instance.depthBlurTween = null;  });     
        }

        public static void ResetDepthBlur(float time)
        {
            if (!Instance.depthBlurEnabled) return;

            if (Instance.depthBlurTween != null)
                Instance.depthBlurTween.Kill();

            Instance.depthBlurTween = DOTween.To(() => { return Instance.depthBlurStrength; }, x => Instance.depthBlurStrength = x, 0.0f, time)
            .OnComplete(() => 
            {
                Instance.depthBlurEnabled = false;
                Instance.depthBlurTween = null;
            });                
        }

        #endregion

        #region Unity

        #region Render

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            using(EffectBuffer input = new EffectBuffer(source))
            {
                // Depth cutoff blur based on this tutorial http://answers.unity.com/answers/997744/view.html
                if(depthBlurEnabled)
                {
                    perceptionEffectsMaterial.SetFloat("_DepthBlurCutOff", depthBlurValue);
                    perceptionEffectsMaterial.SetFloat("_DepthBlurStrength", depthBlurStrength);

                    // Two temporary full-resolution targets let the separable blur pass the image
                    // back and forth between them. Both are returned to the pool before this
                    // branch ends.
                    var blurredInput = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
                    var tmpInput = RenderTexture.GetTemporary(blurredInput.width, blurredInput.height, 0, source.format);

                    Graphics.Blit(input.ActiveBuffer, blurredInput);

                    const int passes = 1;

                    for(int i = 0; i < passes; i++)
                    {
                        tmpInput.DiscardContents();

                        // The step is one texel along x. For a 1920-pixel-wide target the offset
                        // is 1/1920 ≈ 0.00052 in UV. The second blit steps one texel along y,
                        // giving a horizontal pass then a vertical pass.
                        perceptionEffectsMaterial.SetVector("_Direction", new Vector4(1.0f / blurredInput.width, 0.0f));
                        Graphics.Blit(blurredInput, tmpInput, perceptionEffectsMaterial, (int)ShaderPasses.BlurPass);

                        blurredInput.DiscardContents();

                        perceptionEffectsMaterial.SetVector("_Direction", new Vector4(0.0f, 1.0f / blurredInput.height));
                        Graphics.Blit(tmpInput, blurredInput, perceptionEffectsMaterial, (int)ShaderPasses.BlurPass);
                    }

                    // ReturnPass takes the blurred copy and runs with the cutoff and strength set
                    // above.
                    input.Blit(blurredInput, perceptionEffectsMaterial, (int)ShaderPasses.ReturnPass);

                    RenderTexture.ReleaseTemporary(blurredInput);
                    RenderTexture.ReleaseTemporary(tmpInput);
                }   

                if(transitionEnabled)
                {
                    // A null tween while transitionEnabled is set means DoTransition has just been
                    // called. The current image, after any depth blur, becomes the captured frame
                    // that is blended away.
                    if(transitionTween == null)
                    {                        
                        if(transitionTexture == null)
                        {
                            transitionTexture = new RenderTexture(source.width, source.height, 0, source.format);
                        }

                        transitionTexture.ClearFull();

                        Graphics.Blit(input.ActiveBuffer, transitionTexture);

                        perceptionEffectsMaterial.SetFloat("_TransitionAmount", 0.0f);
                        perceptionEffectsMaterial.SetTexture("_TransitionTex", transitionTexture);

                        // Completion clears transitionEnabled, so TransitionPass stops running
                        // once _TransitionAmount reaches 1.
                        transitionTween = perceptionEffectsMaterial.DOFloat(1.0f, "_TransitionAmount", transitionDuration)
                            .SetEase(Ease.InOutSine)
                        .OnComplete(() => { transitionTween = null; transitionEnabled = false; });
                    }

                    // Pass in the transition texture and blend the textures out
                    input.Blit(perceptionEffectsMaterial, (int)ShaderPasses.TransitionPass);
                }

                if(fadeEnabled)
                {
                    // Runs after the blur and transition passes, so the fade works on their
                    // output.
                    input.Blit(perceptionEffectsMaterial, (int)ShaderPasses.MultiplyPass);
                }
               
                Graphics.Blit(input.ActiveBuffer, destination);
            }
        }

        #endregion

        protected override void OnEnable()
        {
            base.OnEnable();

            perceptionEffectsShader = Shader.Find("Hidden/Engineer/Perception Effects Shader");
            perceptionEffectsMaterial = new Material(perceptionEffectsShader);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // The texture is released, destroyed and nulled, so a later enable allocates a fresh
            // one when a transition next needs it.
            if (transitionTexture != null)
            {
                transitionTexture.Release();
                transitionTexture.SmartDestroy();
                transitionTexture = null;
            }
            
            perceptionEffectsMaterial.SmartDestroy();
            perceptionEffectsMaterial = null;
        }

        #endregion
    }
}   
