using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using DG.Tweening;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Entities;
// ReSharper disable AccessToModifiedClosure

namespace ZafehouseDiaries.Unity.Cinematics
{

    /// <summary>
    /// Drives the full-screen dilemma scene as a single instance. Show fills the option bundles and
    /// starts the intro, a click runs the chosen option, and Hide tears everything down. Update and
    /// the camera callback keep the blurred background rendering. Because of ExecuteInEditMode,
    /// Update also runs outside play mode, where tick.x comes from timeTick instead of the clock.
    /// </summary>
    [ExecuteInEditMode]
    public class DilemmaManager : Singleton<DilemmaManager>
    {

        [SerializeField]
        private GameObject dilemmaObjects;

        [SerializeField]
        private Texture2D polaroidTexture;

        [SerializeField]
        private RawImage polaroidCanvasImage;

        /// <summary>
        /// Shader pass 1 processes the background and pass 0 blurs it. Its _RedLevel, _TimeTick,
        /// _Random and _BlurXY properties are set from this class.
        /// </summary>
        [SerializeField]
        private Material backgroundProcessMaterial;

        /// <summary>
        /// Gates both UpdateRenderBackgroundTick and RenderBackground. Show sets it true and Hide
        /// sets it false.
        /// </summary>
        [SerializeField]            
        private bool updateBackground;

        /// <summary>
        /// Used as tick.x when not playing, and always as the base for the random tick.y offset.
        /// </summary>
        [SerializeField]
        private float timeTick;

        /// <summary>
        /// Each pass does one horizontal blit and then one vertical blit. With 0, the output is
        /// just the processed image, downscaled and then upscaled.
        /// </summary>
        [SerializeField]
        [Range(0, 8)]
        private int blurPasses = 1;

        [SerializeField]
        private CanvasGroup dilemmaCanvasGroup;

        [SerializeField]
        private CanvasGroup foregroundCanvasGroup;

        [CacheComponent]
        private SoundEmitter sfxEmitter;

        #region Titling

        [SerializeField]
        private TextMeshProUGUI dilemmaTitle;

        [SerializeField]
        private ScrollableTextUIControl dilemmaDescription;

        [SerializeField]
        private PhotoWorldControl focusPhoto;

        #endregion

        /// <summary>
        /// Every bundle needs a non-null Underlay, because SaveStartPositions, Enable and Disable
        /// use it without a check.
        /// </summary>
        [SerializeField]
        private List<OptionBundle> optionBundles;

        private ChoiceEvent activeDilemma;

        /// <summary>
        /// Sent to the shader as _TimeTick. x holds elapsed unscaled time and y holds a random
        /// offset.
        /// </summary>
        private Vector4 tick;

        /// <summary>
        /// Starts at 0 on Show and is tweened to 0.75 over 2.5 seconds once the intro finishes.
        /// RenderBackground forwards it as _RedLevel.
        /// </summary>
        private float redLevel;

        /// <summary>
        /// Countdown in unscaled seconds until the next random shader values. Starting at 1/12
        /// means the first refresh comes after about one twelfth of a second.
        /// </summary>
        private float currentRandomTick = 0.083333336f;

        /// <summary>
        /// True from ShowDilemmaInterface until an option is clicked or the interface is hidden.
        /// Escape handling, background rendering and the heartbeat fade all key off it.
        /// </summary>
        public static bool IsDilemmaResolving { get; private set; }

        private Dictionary<AgentWorldData, PhotoWorldControl> agentToPhoto = new Dictionary<AgentWorldData, PhotoWorldControl>();

        /// <summary>
        /// Holds the intro sequence while it plays. While it is non-empty, every pointer handler
        /// ignores input, so options cannot be chosen mid-intro.
        /// </summary>
        private List<Tween> activeTweens = new List<Tween>();

        /// <summary>
        /// Flash sequences for option texts. Each one's id is its TextMeshProUGUI, so the text can
        /// be reset to white when the sequence is killed.
        /// </summary>
        private List<Sequence> optionFlashTweens = new List<Sequence>();

        private void Start()
        {
            foreach (var bundle in optionBundles)
            {
                // The layout positions recorded here become the end points that Animate moves each
                // element back to. They must be captured before anything is offset.
                bundle.SaveStartPositions();
                bundle.Disable();
            }
        }

        /// <summary>
        /// Maps the clicked text back to its option key. ConfigureOptionBundles fills a bundle's
        /// text meshes in order and appends each key to OptionIndexes as it goes, so text slot i
        /// pairs with OptionIndexes[i]. For example, a bundle given keys 2 then 5 maps its first
        /// text to 2 and its second to 5.
        /// </summary>
        public void OnOptionClick(PointerEventData eventData)
        {
            if (activeTweens.Count > 0)
                return;

            var tm = eventData.GetTargetComponent<TextMeshProUGUI>();

            if (tm == null)
                return;

            var bundle = optionBundles.FirstOrDefault(x => x.OptionTextMeshes.Contains(tm), true);
            var oi = bundle.OptionIndexes[bundle.OptionTextMeshes.IndexOf(tm)];

            UserInterfaceManager.PlayInterfaceClick();

            activeDilemma.Execute(oi);

            // Clearing the flag after Execute stops background updates, and on the next Update it
            // makes CheckForHeartbeat fade the heartbeat out.
            IsDilemmaResolving = false;
        }

        public void OnOptionEnter(PointerEventData eventData)
        {
            if (activeTweens.Count > 0)
                return;

            var tm = eventData.GetTargetComponent<TextMeshProUGUI>();

            if (tm == null)
                return;

            // Hovering cancels any pending flashes and returns their texts to white, so only the
            // hovered option stays highlighted in pale red.
            if (optionFlashTweens.Count > 0)
            {
                foreach (var tween in optionFlashTweens)
                {
                    Tween t = tween;
                    tween.Kill(false);
                    var tweenedTextMesh = t.id as TextMeshProUGUI;
                    if (tweenedTextMesh != null)
                        tweenedTextMesh.color = Color.white;
                }
                optionFlashTweens.Clear();
            }

            tm.color = new Color(0.98431372549f, 0.60784313725f, 0.60784313725f);
        }

        public void OnOptionLeave(PointerEventData eventData)
        {
            if (activeTweens.Count > 0)
                return;

            var tm = eventData.GetTargetComponent<TextMeshProUGUI>();

            if (tm == null)
                return;

            tm.color = Color.white;
        }

        private void Update()
        {
            CheckForEscape();

            UpdateRenderBackgroundTick();

            CheckForHeartbeat();
        }

        /// <summary>
        /// Once the dilemma is no longer resolving, the heartbeat is faded over 0.5 seconds. The
        /// fading-out check means the fade is requested only once, not every frame.
        /// </summary>
        private void CheckForHeartbeat()
        {
            if (IsDilemmaResolving)
                return;

            if (sfxEmitter.IsSpecificSoundPlaying("Heartbeat") == false)
                return;

            if (sfxEmitter.IsSpecificSoundFadingOut("Heartbeat") == false)
                sfxEmitter.FadeOutSound("Heartbeat", 0.5f);
        }

        private bool wasEscapePressed;

        /// <summary>
        /// Escape jumps the intro to its end and stops option flashing. wasEscapePressed also stops
        /// any flash still scheduled by ConfigureOptionBundles from starting. Hide resets the flag.
        /// </summary>
        private void CheckForEscape()
        {
            if (IsDilemmaResolving == false)
                return;

            if (Input.GetKeyDown(KeyCode.Escape) == false)
                return;

            wasEscapePressed = true;

            // Force any hold out animations to complete
            if (activeTweens.Count > 0)
            {
                // The list is copied first because Complete fires the intro's OnComplete, which
                // clears activeTweens while the loop is still running.
                foreach (var tween in activeTweens.ToArray())
                    tween.Complete();
                activeTweens.Clear();
            }

            // Stop any tweens changing the text color to white
            if (optionFlashTweens.Count > 0)
            {
                foreach (var tween in optionFlashTweens.ToArray())
                {
                    Tween t = tween;
                    tween.Kill(false);
                    var tweenedTextMesh = t.id as TextMeshProUGUI;
                    if (tweenedTextMesh != null)
                        tweenedTextMesh.color = Color.white;
                }
                optionFlashTweens.Clear();
            }
        }

        /// <summary>
        /// With no texture passed, the background falls back to the event's portrait and then to
        /// the location's portrait. The scale offset returned with it is not used. Bundles and the
        /// description are set up before the intro is built, so Animate sees which bundles are
        /// enabled.
        /// </summary>
        public static void ShowDilemmaInterface(ChoiceEvent dilemmaData, Texture2D backgroundTexture = null)
        {
            if (backgroundTexture == null)
            {
                Vector4 temp;
                if (PortraitDirector.GetPortraitForEvent(dilemmaData, out backgroundTexture, out temp) == false)
                    PortraitDirector.GetPortraitForLocation(dilemmaData.Location, out backgroundTexture, out temp);
            }

            LightDirector.DisableVolumetricLighting();

            IsDilemmaResolving = true;

            // Re-allows sound playback, which HideDilemmaInterface switches off.
            Instance.sfxEmitter.IgnorePlayCommands = false;

            Instance.dilemmaObjects.Activate();

            Instance.activeDilemma = dilemmaData;

            Instance.ConfigureOptionBundles();

            Instance.ConfigureDescription();

            Instance.polaroidTexture = backgroundTexture;
            Instance.redLevel = 0f;

            Instance.sfxEmitter.PlayAttachedSound("Projector", 0f, 0.04f, WorldCamera.Instance.transform, true, 1f, 0f);

            Instance.updateBackground = true;

            //////////////////////////////////////////////////
            // Animate
            //////////////////////////////////////////////////

            var seq = DOTween.Sequence();

            // Everything after this starts at 3 seconds. Join attaches the bundle and photo tweens
            // to the fade, so they run alongside it. Each bundle adds its own 0.2-second delay,
            // which ends the whole sequence at about 3.95 seconds.
            seq.AppendInterval(3f);

            Instance.foregroundCanvasGroup.alpha = 0f;
            seq.Append(Instance.foregroundCanvasGroup.DOFade(1f, 0.75f));

            foreach (var bundle in Instance.optionBundles)
            {
                if (bundle.Enabled)
                {
                    var tween = bundle.Animate();
                    seq.Join(tween);
                }
            }

            // The focus photo is pushed 0.75 units back along local z and eased forward to where
            // it was placed.
            var toMove = Instance.focusPhoto.transform.localPosition - new Vector3(0f, 0f, 0.75f);
            var localPosition = Instance.focusPhoto.transform.localPosition;
            Instance.focusPhoto.transform.localPosition = toMove;
            seq.Join(Instance.focusPhoto.transform.DOLocalMove(localPosition, 0.75f).SetEase(Ease.OutCirc));



            // Registering the sequence here blocks option input until OnComplete clears the list,
            // or until Escape or SkipIntro completes it early.
            Instance.activeTweens.Add(seq);
            seq.OnComplete(() =>
            {
                Instance.activeTweens.Clear();

                // Skipped if an option was already chosen or the interface was hidden before the
                // intro ended. This avoids starting the heartbeat or the red tint after the
                // dilemma is over.
                if (IsDilemmaResolving)
                {
                    Instance.sfxEmitter.FadeOutSound("Projector", 4f);
                    Instance.sfxEmitter.PlayAttachedSound("Heartbeat", 1.5f, 0.15f, WorldCamera.Instance.transform, true, 2f, 0f);


                    DOTween.To(() => Instance.redLevel,
                                x =>
                                {
                                    Instance.redLevel = x;
                                },
                                0.75f,
                               2.5f);
                }
            });

            // RenderBackground registers itself again after each render. Its early returns skip
            // that re-registration once updateBackground or IsDilemmaResolving is false.
            WorldCamera.RegisterRenderImageCallback(Instance.RenderBackground);
        }

        /// <summary>
        /// Places each option in a bundle. An option whose speaker already owns an enabled bundle's
        /// leader photo joins that bundle. Otherwise the first disabled bundle is enabled for it.
        /// Options with no speaker can therefore share one bundle, because the leader photo's
        /// WorldData stays null and matches a null speaker.
        /// </summary>
        private void ConfigureOptionBundles()
        {
            // Disable each bundle completely.
            foreach (var bundle in optionBundles)
            {
                // Disable clears Options and OptionIndexes. The slot index used below starts from
                // zero only because of this.
                bundle.Disable();

                if (bundle.LeaderPhoto != null)
                    bundle.LeaderPhoto.Entity.WorldData = null;

                if (bundle.GroupPhotos != null)
                    bundle.GroupPhotos.ForEach(x =>
                    {
                        x.Entity.WorldData = null;
                        x.gameObject.Deactivate();
                    });

                if (bundle.ExtendedUnderlay != null)
                    bundle.ExtendedUnderlay.gameObject.Deactivate();

                bundle.OptionTextMeshes.ForEach(x =>
                {
                    x.text = string.Empty;
                    x.gameObject.Deactivate();
                });
            }


            foreach (var optionData in activeDilemma.Options)
            {
                // Look for a bundle with a photo for the option's speaker
                var bundle = optionBundles.FirstOrDefault(x => x.Enabled && x.LeaderPhoto != null && x.LeaderPhoto.Entity.WorldData == optionData.Value.Speaker, true);

                // A bundle with a photo doesn't exist, so let's find a bundle without one to use
                if (bundle == null)
                {
                    bundle = optionBundles.FirstOrDefault(x => x.Enabled == false, true);
                    bundle.Enable();

                    // There IS a speaker, so let's assign the speaker's photo
                    if (bundle.LeaderPhoto != null && optionData.Value.Speaker != null)
                    {
                        bundle.LeaderPhoto.gameObject.Activate();
                        bundle.LeaderPhoto.Entity.WorldData = optionData.Value.Speaker;
                    }

                    // There's no speaker
                    else if (bundle.LeaderPhoto != null)
                    {
                        bundle.LeaderPhoto.gameObject.Deactivate();
                    }
                }

                // A bundle with a photo DOES exist, so let's show its extended underlay for this option
                else if (bundle.ExtendedUnderlay != null)
                {
                    bundle.ExtendedUnderlay.gameObject.Activate();
                }

                if (bundle.GroupPhotos != null && bundle.GroupPhotos.Count > 0)
                {
                    // The speaker is excluded and agents already pictured are skipped. Each new
                    // supporter takes the first empty group photo, and supporters beyond the
                    // available photos are not shown.
                    foreach (var agent in optionData.Value.Supporters.Where(x => x != optionData.Value.Speaker).Consume())
                    {
                        if (bundle.GroupPhotos.Any(x => x.Entity.WorldData == agent))
                            continue;

                        var photo = bundle.GroupPhotos.FirstOrDefault(x => x.Entity.WorldData == null, true);
                        if (photo != null)
                        {
                            photo.gameObject.Activate();
                            photo.Entity.WorldData = agent;
                        }
                    }
                }

                // The next free text slot is the number of options already assigned to this
                // bundle. A bundle needs at least as many text meshes as the options routed to it.
                var optionText = bundle.OptionTextMeshes[bundle.OptionIndexes.Count];
                optionText.gameObject.Activate();
                optionText.text = string.Format("[{0}]", optionData.Value.Description);
                optionText.color = Color.white;
                // Rebuilds the text geometry now, so the layout rebuild at the end measures the
                // new strings.
                optionText.ForceMeshUpdate();

                // After 3.5 seconds each option flashes red and white, 0.33 seconds per step,
                // twice, for about 1.32 seconds. Then it removes itself from optionFlashTweens.
                Events.ScheduleActionAfterSeconds(() =>
                {
                    if (wasEscapePressed)
                        return;

                    var flash = DOTween.Sequence();
                    flash.SetId(optionText);
                    flash.Append(optionText.DOColor(Color.red, 0.33f));
                    flash.Append(optionText.DOColor(Color.white, 0.33f));
                    flash.SetLoops(2, LoopType.Restart);
                    flash.OnComplete(() =>
                    {
                        optionFlashTweens.Remove(flash);
                    });
                    optionFlashTweens.Add(flash);
                }, 3.5f);

                // The key and the option are appended together, keeping Options, OptionIndexes and
                // the text slots aligned by index.
                bundle.OptionIndexes.Add(optionData.Key);
                bundle.Options.Add(optionData.Value);
            }

            // Hide whatever was left unused
            foreach (var bundle in optionBundles)
            {
                if (bundle.GroupPhotos != null)
                {
                    foreach (var photo in bundle.GroupPhotos.Where(x => x.Entity.WorldData == null).Consume())
                        photo.gameObject.Deactivate();
                }

                if (bundle.OptionTextMeshes != null && bundle.OptionTextMeshes.Count > 0)
                {
                    // Texts still empty were not used by any option and are hidden.
                    foreach (var tm in bundle.OptionTextMeshes.Where(x => string.IsNullOrEmpty(x.text)).Consume())
                        tm.gameObject.Deactivate();

                    // The extended underlay shows only when the bundle has more than one visible
                    // option text.
                    if (bundle.ExtendedUnderlay != null)
                        bundle.ExtendedUnderlay.gameObject.SetActiveChecked(bundle.OptionTextMeshes.CountOf(x => x.gameObject.activeSelf, true) > 1);

                    // The parent of the first text mesh is marked for layout rebuild, so the
                    // resized texts are laid out again.
                    LayoutRebuilder.MarkLayoutForRebuild(bundle.OptionTextMeshes.FirstOrDefault().rectTransform.parent.GetComponent<RectTransform>());
                }
            }
        }

        /// <summary>
        /// The flag is cleared first, so the intro's OnComplete, Update and RenderBackground stop
        /// acting. The last temporary render texture is released before the objects are
        /// deactivated.
        /// </summary>
        public static void HideDilemmaInterface()
        {
            IsDilemmaResolving = false;
            Instance.wasEscapePressed = false;

            Instance.updateBackground = false;

            TweenUtilities.ClearTweens(Instance.activeTweens);

            Instance.sfxEmitter.FadeOutSound("Projector", 0.5f);
            Instance.sfxEmitter.FadeOutSound("Heartbeat", 0.5f);
            // Blocks later play requests until the next ShowDilemmaInterface.
            Instance.sfxEmitter.IgnorePlayCommands = true;

            Instance.redLevel = 0f;

            TweenUtilities.ClearTweens(Instance.optionFlashTweens);
            
            Instance.CleanUp();

            Instance.dilemmaObjects.gameObject.Deactivate();

            LightDirector.EnableVolumetricLighting();

            Instance.activeDilemma = null;
        }

        /// <summary>
        /// Completes the intro immediately, which triggers its OnComplete. Unlike Escape, it leaves
        /// scheduled flashes alone.
        /// </summary>
        public static void SkipIntro()
        {
            if (Instance.activeTweens.Count > 0)
            {
                foreach (var tween in Instance.activeTweens.ToArray())
                    tween.Complete();
                Instance.activeTweens.Clear();
            }
        }

        #region <---  Configure  --->

        /// <summary>
        /// With a pivot survivor, the focus photo shows that survivor. Otherwise it shows the
        /// location's portrait, with its scale offset and the location's address as the caption.
        /// </summary>
        private void ConfigureDescription()
        {
            if (activeDilemma.PivotSurvivor != null)
            {
                var survivor = activeDilemma.PivotSurvivor;
                focusPhoto.gameObject.Activate();
                focusPhoto.Entity.WorldData = survivor;
            }
            else
            {
                focusPhoto.gameObject.Activate();
                focusPhoto.Entity.WorldData = null;

                Texture2D texture;
                Vector4 offset;
                PortraitDirector.GetPortraitForLocation(activeDilemma.Location, out texture, out offset);
                focusPhoto.PhotoImage = texture;
                focusPhoto.ScaleOffset = offset;
                focusPhoto.PhotoText = activeDilemma.Location.Address;
            }

            // Builds the title from the location's article name, lowercased. For a place called
            // The Mill, it reads "Meanwhile, at the mill...".
            dilemmaTitle.text = string.Format("Meanwhile, at {0}...", activeDilemma.Location.NameWithArticle.ToLower());

            dilemmaDescription.Text = activeDilemma.IntroText.Trim().SingleToDoubleLineBreaks();
        }

        private void ConfigureOptions()
        {

        }

        private void ConfigurePhotos()
        {
        }

        #endregion

        #region <---  Effects  --->

        /// <summary>
        /// Only a RenderTexture is released to the temporary pool. Any other texture is just
        /// detached from the image.
        /// </summary>
        private void CleanUp()
        {
            var rt = polaroidCanvasImage.texture as RenderTexture;
            if (rt != null)
                RenderTexture.ReleaseTemporary(rt);

            polaroidCanvasImage.texture = null;
        }

        private void UpdateRenderBackgroundTick()
        {
            if (updateBackground == false)
                return;

            if (IsDilemmaResolving == false)
                return;

            // In edit mode the clock is replaced by the inspector's timeTick, so the effect can be
            // posed without playing.
            tick.x = Application.isPlaying ? Time.unscaledTime : timeTick;

            currentRandomTick -= Time.unscaledDeltaTime;

            if (currentRandomTick <= 0f)
            {
                tick.y = timeTick + Rng.Range(8f, 64f);
                backgroundProcessMaterial.SetVector("_Random", new Vector4(Rng.Value, Rng.Range(-1f, 1f), Rng.Range(-128f, 128f)));
                // Resets the countdown to 1/(12 + r) seconds. For example, r = 0 gives about 0.083
                // and r = -1 gives about 0.091, so the random values change roughly twelve times a
                // second.
                currentRandomTick = 1f / (12f + Rng.Range(-1, 1));
            }
        }

        private void RenderBackground()
        {
            if (updateBackground == false)
                return;

            if (IsDilemmaResolving == false)
                return;

            // The blur buffers are half size, so a 1024x768 polaroid blurs at 512x384. This is
            // cheaper, and the final upscale softens the result further.
            var buffer1 = RenderTexture.GetTemporary(polaroidTexture.width / 2, polaroidTexture.height / 2, 0, RenderTextureFormat.ARGB32);
            buffer1.wrapMode = TextureWrapMode.Repeat;

            var buffer2 = RenderTexture.GetTemporary(polaroidTexture.width / 2, polaroidTexture.height / 2, 0, RenderTextureFormat.ARGB32);
            buffer2.wrapMode = TextureWrapMode.Repeat;

            var processFirst = RenderTexture.GetTemporary(polaroidTexture.width, polaroidTexture.height, 0, RenderTextureFormat.ARGB32);
            processFirst.wrapMode = TextureWrapMode.Repeat;

            backgroundProcessMaterial.SetFloat("_RedLevel", redLevel);
            backgroundProcessMaterial.SetVector("_TimeTick", tick);

            // Pass 1 applies the red level and time effects at full size. The plain blit that
            // follows downsamples the result into buffer1.
            Graphics.Blit(polaroidTexture, processFirst, backgroundProcessMaterial, 1);
            Graphics.Blit(processFirst, buffer1);

            // Ping-pongs between the half-size buffers, horizontal into buffer2 and then vertical
            // back into buffer1, so the result always ends in buffer1.
            for (int i = 0; i < blurPasses; i++)
            {
                backgroundProcessMaterial.SetVector("_BlurXY", new Vector4(1, 0));
                Graphics.Blit(buffer1, buffer2, backgroundProcessMaterial, 0);

                backgroundProcessMaterial.SetVector("_BlurXY", new Vector4(0, 1));
                Graphics.Blit(buffer2, buffer1, backgroundProcessMaterial, 0);
            }

            // The final texture stays on screen and is not released here. The next CleanUp
            // releases it, either on the following frame or in Hide.
            var processFinal = RenderTexture.GetTemporary(polaroidTexture.width, polaroidTexture.height, 0, RenderTextureFormat.ARGB32);
            processFinal.wrapMode = TextureWrapMode.Clamp;
            processFinal.filterMode = FilterMode.Trilinear;
            processFinal.anisoLevel = 16;
            Graphics.Blit(buffer1, processFinal);

            // Release
            RenderTexture.ReleaseTemporary(buffer1);
            RenderTexture.ReleaseTemporary(buffer2);
            RenderTexture.ReleaseTemporary(processFirst);

            // The previous frame's texture is released only now, just before the new one replaces
            // it, so the image never points at a released texture.
            CleanUp();

            polaroidCanvasImage.texture = processFinal;;

            WorldCamera.RegisterRenderImageCallback(RenderBackground);
        }

        #endregion

        /// <summary>
        /// Groups the option texts, photos and underlays of one speaker's block. Serialized fields
        /// come from the inspector, while Options and OptionIndexes are filled at runtime.
        /// </summary>
        [Serializable]
        public class OptionBundle
        {
            private Sequence animation;

            /// <summary>
            /// Maps each animated transform to its laid-out local position. Add throws if the same
            /// transform is listed twice, for example as both a text and a photo.
            /// </summary>
            private Dictionary<Transform, Vector3> endPositions = new Dictionary<Transform, Vector3>();

            public List<TextMeshProUGUI> OptionTextMeshes;
        
            public PhotoWorldControl LeaderPhoto;

            public List<PhotoWorldControl> GroupPhotos;

            public Image Underlay;
            public Image ExtendedUnderlay;

            public bool Enabled { get; set; }

            public List<EventOption> Options { get; private set; }

            public List<int> OptionIndexes { get; private set; }

            public OptionBundle()
            {
                Options = new List<EventOption>();
                OptionIndexes = new List<int>();
            }

            public void SaveStartPositions()
            {
                // Clearing first lets this be called again without duplicate-key errors.
                endPositions.Clear();

                foreach (var tm in OptionTextMeshes)
                {
                    endPositions.Add(tm.rectTransform, tm.rectTransform.localPosition);
                }

                if (LeaderPhoto != null)
                    endPositions.Add(LeaderPhoto.transform, LeaderPhoto.transform.localPosition);

                endPositions.Add(Underlay.rectTransform, Underlay.rectTransform.localPosition);

                if (GroupPhotos != null && GroupPhotos.Count > 0)
                {
                    foreach (var photo in GroupPhotos)
                        endPositions.Add(photo.transform, photo.transform.localPosition);
                }
            }

            /// <summary>
            /// Shows every part of the bundle. ConfigureOptionBundles then hides the parts it does
            /// not use.
            /// </summary>
            public void Enable()
            {
                Enabled = true;

                foreach (var tm in OptionTextMeshes)
                    tm.gameObject.Activate();

                if (LeaderPhoto != null)
                    LeaderPhoto.gameObject.Activate();

                Underlay.gameObject.Activate();

                if (ExtendedUnderlay != null)
                    ExtendedUnderlay.gameObject.Activate();

                if (GroupPhotos != null && GroupPhotos.Count > 0)
                    GroupPhotos.ForEach(x => x.gameObject.Activate());
            }

            /// <summary>
            /// Besides hiding, this clears the texts and the option lists, so a disabled bundle
            /// holds no stale choices.
            /// </summary>
            public void Disable()
            {
                Enabled = false;

                Options.Clear();
                OptionIndexes.Clear();

                foreach (var tm in OptionTextMeshes)
                {
                    tm.text = string.Empty;
                    tm.gameObject.Deactivate();
                }
            
                if (LeaderPhoto != null)
                    LeaderPhoto.gameObject.Deactivate();

                Underlay.gameObject.Deactivate();

                if (ExtendedUnderlay != null)
                    ExtendedUnderlay.gameObject.Deactivate();

                if (GroupPhotos != null && GroupPhotos.Count > 0)
                    GroupPhotos.ForEach(x => x.gameObject.Deactivate());
            }

            /// <summary>
            /// The previous sequence is passed to NullTween before a new one replaces it. Each
            /// saved element is then pushed 0.75 units back along local z and moved to its saved
            /// position over 0.75 seconds, after a 0.2-second delay. The ease is set on the whole
            /// sequence.
            /// </summary>
            public Tween Animate()
            {
                TweenUtilities.NullTween(ref animation);
                animation = DOTween.Sequence();
            
                animation.AppendInterval(0.2f);

                foreach (var kp in endPositions)
                {
                    var transform = kp.Key;
                    var worldPosition = kp.Value - new Vector3(0f, 0f, 0.75f);
                    var localPosition = kp.Value;

                    transform.localPosition = worldPosition;
                    animation.Join(transform.DOLocalMove(localPosition, 0.75f));
                }

                animation.SetEase(Ease.OutCirc);

                return animation;
            }

            /// <summary>
            /// Reports only whether a leader photo is set. Group photos are not considered.
            /// </summary>
            public bool HasPhotos { get { return LeaderPhoto != null; } }
        }
    }
}
