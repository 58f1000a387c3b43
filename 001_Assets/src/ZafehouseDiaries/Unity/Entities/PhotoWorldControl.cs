/*
 * Drives the material of a photo mesh and its frame from a set of look properties, and recolours
 * survivor photos as the game screen and selected map location change. Each look setter stores its
 * value and calls UpdatePhotoImage. That schedules a single UpdatePhotoImageImmediate for the next
 * update frame, however many setters run first. That call writes either to the renderer's own
 * material or to per-renderer property blocks. Entity data changes reload the portrait and name
 * through OnAgentChanged, FlashPhoto tweens an emission value on the picture, and mouse input is
 * forwarded to three UnityEvents that carry this control.
 */
using System;
using System.Linq;
using DG.Tweening;
using Dalrolin.Unity;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Directors;
using UnityEngine;
using UnityEngine.Events;

namespace ZafehouseDiaries.Unity.Entities
{
    public class PhotoWorldControl : WorldControl<PhotoGameEntity>
    {

        #region Public Event Delegates

        #region MouseEvent (UnityEvent)

        /// <summary>
        /// A UnityEvent subclass marked Serializable, so listeners taking these two arguments can
        /// be assigned in the inspector.
        /// </summary>
        [Serializable] public class MouseEventHandler : UnityEvent<PhotoWorldControl, UserInterfaceObject.MouseInputState> { }

        #endregion // MouseEvent (UnityEvent)

        #endregion // Public Event Delegates

        #region Public Events

        public MouseEventHandler OnMouseDown = new MouseEventHandler();
        public MouseEventHandler OnMouseEnter = new MouseEventHandler();
        public MouseEventHandler OnMouseExit = new MouseEventHandler();

        #endregion // Public Events

       
        #region Serialized Fields\

        /// <summary>
        /// When true during play, UpdatePhotoImageImmediate writes to the renderer's own material
        /// instead of to property blocks.
        /// </summary>
        [SerializeField] private bool useOwnMaterial;
        [SerializeField] private MeshRenderer photoPicture;
        private MeshRenderer photoFrame;
        [SerializeField] private Texture2D photoImage;
        [SerializeField] private TMPro.TextMeshProUGUI nameTextMesh;
        [SerializeField] private Color photoColour = Color.white;
        [SerializeField, Range(0, 1)] private float saturation = 1;
        [SerializeField] private bool sepia;
        /// <summary>
        /// Not serialized; set by OnAgentChanged and the ScaleOffset setter, and sent to the shader
        /// as _ScaleOffset.
        /// </summary>
        private Vector4 scaleOffset = new Vector4(0, 0, 1, 1);
        [SerializeField] private Texture2D overlayImage;
        [SerializeField] private Texture2D overlayImage2;
        [SerializeField] private Color overlayImage2Colour = Color.white;

        #endregion
        
        #region Private Fields

        /// <summary>
        /// True from the moment an update is scheduled until UpdatePhotoImageImmediate runs, so
        /// repeated setter calls in one frame queue only one update.
        /// </summary>
        private bool updateQueued;

        /// <summary>
        /// Looked up once on first use from a child named Frame, then cached. That child must exist
        /// and carry a MeshRenderer.
        /// </summary>
        private MeshRenderer PhotoFrame
        {
            get
            {
                if (photoFrame == null)
                {
                    photoFrame = transform.FindChild("Frame").GetComponent<MeshRenderer>();
                }
                return photoFrame;
            }
        }

        #endregion // Private Properties

        #region Public Properties

        public Texture2D PhotoImage
        {
            get { return photoImage; }
            set
            {
                photoImage = value;
                UpdatePhotoImage();
            }
        }

        /// <summary>
        /// Writes the text mesh directly and queues no material update.
        /// </summary>
        public string PhotoText
        {
            get { return nameTextMesh.text; }
            set
            {
                nameTextMesh.text = value;
            }
        }

        public Color PhotoColour
        {
            get { return photoColour; }
            set
            {
                photoColour = value;
                UpdatePhotoImage();
            }
        }

        public float Saturation
        {
            get { return saturation; }
            set
            {
                // Out-of-range input is clamped: 1.4 becomes 1 and -0.2 becomes 0.
                saturation = Mathf.Clamp01(value);
                UpdatePhotoImage();
            }
        }
        
        public bool Sepia
        {
            get { return sepia; }
            set
            {
                sepia = value;
                UpdatePhotoImage();
            }
        }

        public Vector4 ScaleOffset
        {
            get { return scaleOffset; }
            set
            {
                scaleOffset = value;
                UpdatePhotoImage();
            }
        }

        public Texture2D OverlayImage
        {
            get { return overlayImage; }
            set
            {
                overlayImage = value;
                UpdatePhotoImage();
            }
        }

        public Texture2D OverlayImage2
        {
            get { return overlayImage2; }
            set
            {
                overlayImage2 = value;
                UpdatePhotoImage();
            }
        }

        public Color OverlayImage2Colour
        {
            get { return overlayImage2Colour; }
            set
            {
                overlayImage2Colour = value;
                UpdatePhotoImage();
            }
        }

        #endregion // Public Properties
        
        #region WorldControl Overrides

        protected override void OnWorldControlAwake()
        {
            base.OnWorldControlAwake();

            // Subscribes on awake so the portrait and name follow any later change to the entity's
            // world data.
            Entity.OnWorldDataChangedEvent.AddListener(OnAgentChanged);
        }

        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();

            // Queues the first material write for the next update frame.
            UpdatePhotoImage();

            // Only survivor photos subscribe to screen, location and folder changes, and each of
            // those leads to UpdateSurvivorPhotoColour.
            if (Entity.IsSurvivorPhoto)
            {
                LocationWorldControl.OnLocationSelected.AddListener(OnLocationSelected);
                GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
                GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateActivation;

                AgentFolderWorldControl.OnActiveFolderChanged.AddListener(OnActiveFolderChanged);
            }
        }

        /// <summary>
        /// Dossier view always shows full colour. On the map, once a location is selected, a
        /// survivor away from it is grey and desaturated, and a resting survivor is tinted and sepia but keeps
        /// full saturation. Other screens leave the look unchanged.
        /// </summary>
        private void UpdateSurvivorPhotoColour()
        {
            if (Entity.WorldData == null)
                return;

            // The map branch checks the state stack, not only the active state, so it also applies
            // while another state sits above the map.
            var state = GameStateManager.GetActiveGameState();
            var status = Entity.WorldData.Status;
            // grayed holds the resting flag and decides both the tint and the sepia below.
            var grayed = status.IsResting;
            var color = new Color(0.75f, 0.75f, 0.75f);
            if (state is DossierWorldGameState)
            {
                PhotoColour = Color.white;
                Sepia = false;
                // Each of the three setters calls UpdatePhotoImage, but only the first schedules
                // an update; the rest find updateQueued already set.
                Saturation = 1;
            }
            else if (GameStateManager.IsGameStateOnStack<MapWorldGameState>() && MapWorldControl.IsLocationSelected)
            {
                var home = MapWorldControl.SelectedLocation.Entity.IsSurvivorHere(Entity.WorldData);
                // Traced: home and not resting gives white, saturation 1, no sepia. Away and not
                // resting gives Color.grey, saturation 0. Home and resting gives the 0.75 grey
                // tint with sepia at saturation 1. Away and resting gives Color.grey with sepia at
                // saturation 1.
                PhotoColour = home ? (grayed ? color : Color.white) : Color.grey;
                Sepia = grayed;
                if (!grayed)
                {
                    Saturation = home ? 1 : 0;
                }
                else
                {
                    Saturation = 1;
                }
            }
        }

        /// <summary>
        /// Handles both activation and reactivation events, so returning to a state also recolours
        /// the photo.
        /// </summary>
        private void GameStateManager_OnGameStateActivation(Dalrolin.Unity.GameStates.GameState gameState)
        {
            UpdateSurvivorPhotoColour();
        }

        private void OnActiveFolderChanged(AgentFolderWorldControl.FolderTypes type, AgentFolderWorldControl.FolderPositions position)
        {
            UpdateSurvivorPhotoColour();
        }

        private void OnLocationSelected(LocationWorldControl location)
        {
            UpdateSurvivorPhotoColour();
        }

        #endregion // WorldControl Overrides

        #region Public Methods
        
        /// <summary>
        /// With no world data, the picture, name and scale offset go back to defaults. Otherwise
        /// the portrait director fills photoImage and scaleOffset through out parameters, which
        /// bypasses the setters, so one explicit UpdatePhotoImage follows. The name appears as
        /// first name and second name on two lines.
        /// </summary>
        public void OnAgentChanged()
        {
            if (Entity.WorldData == null)
            {
                photoImage = null;
                scaleOffset = PortraitDirector.DefaultPortraitScaleOffset;
                nameTextMesh.text = "";
                UpdatePhotoImage();
                return;
            }

            PortraitDirector.GetPortraitForAgent(Entity.WorldData, false, out photoImage, out scaleOffset);
            UpdatePhotoImage();
            nameTextMesh.text = string.Format("{0}\n{1}", Entity.WorldData.Identity.FirstName, Entity.WorldData.Identity.SecondName);
        }

        public void RenderShadows(bool enabled)
        {
            // Applies to both the picture and the frame so they cast shadows together.
            photoPicture.castShadows = enabled;
            PhotoFrame.castShadows = enabled;
        }

        [Obsolete]
        public void SetPhotoImage(Texture2D image)
        {
            photoImage = image;
            UpdatePhotoImage();
        }

        /// <summary>
        /// Deferring merges changes: setting colour, sepia and saturation in a row produces one
        /// material write next frame carrying all three values.
        /// </summary>
        private void UpdatePhotoImage()
        {
            if (updateQueued)
                return;

            updateQueued = true;
            Events.ScheduleActionForNextUpdateFrame(UpdatePhotoImageImmediate);
        }

        private void UpdatePhotoImageImmediate()
        {
            // Cleared before the null check so later changes can schedule again, even when there
            // is no picture renderer.
            updateQueued = false;

            if (photoPicture == null)
            {
                return;
            }

            // A missing overlay is replaced by a transparent texture, so the shader always
            // receives a texture in both slots.
            var overlay = overlayImage == null ? Rendering.TransparentTexture : overlayImage;
            var overlay2 = overlayImage2 == null ? Rendering.TransparentTexture : overlayImage2;

            if (Application.isPlaying && useOwnMaterial)
            {
                // Clears any property block first, so values left by the other branch do not
                // override what is written to the material.
                photoPicture.SetPropertyBlock(null);
                // Renderer.material gives this renderer its own material instance, so these writes
                // do not reach other renderers sharing the asset.
                var material = photoPicture.material;
                material.mainTexture = photoImage;
                material.color = photoColour;
                material.SetTexture("_OverlayTex", overlay);
                material.SetTexture("_OverlayTex2", overlay2);
                material.SetColor("_OverlayTex2Color", overlayImage2Colour);
                material.SetFloat("_Saturation", saturation);
                material.SetVector("_ScaleOffset", scaleOffset);
                material.SetFloat("_Sepia", sepia ? 1 : 0);

                // The frame receives only the overlay values, not the photo, colour or filters.
                PhotoFrame.material.SetTexture("_OverlayTex", overlay);
                PhotoFrame.material.SetTexture("_OverlayTex2", overlay2);
                PhotoFrame.material.SetColor("_OverlayTex2Color", overlayImage2Colour);
            }
            else
            {
                // When neither the photo nor the first overlay is set, the block is cleared
                // whatever the other fields hold, leaving the material's own values in effect.
                if (photoImage == null && overlayImage == null)
                {
                    photoPicture.SetPropertyBlock(null);
                }
                else
                {
                    Rendering.StartSettingMaterialProperties(photoPicture)
                        .MainTexture(photoImage)
                        .Colour(photoColour)
                        .Set("_OverlayTex", overlay)
                        .Set("_OverlayTex2", overlay2)
                        .Set("_OverlayTex2Color", overlayImage2Colour)
                        .Set("_Saturation", saturation)
                        .Set("_ScaleOffset", scaleOffset)
                        .Set("_Sepia", sepia ? 1f : 0f)
                        .Apply();

                    Rendering.StartSettingMaterialProperties(PhotoFrame)
                        .Set("_OverlayTex", overlay)
                        .Set("_OverlayTex2", overlay2)
                        .Set("_OverlayTex2Color", overlayImage2Colour)
                        .Apply();
                }
            }
        }

        #endregion // Public Methods

        
        #region Event Handlers

        #region UserInterfaceObject Events

        #region UIAttribute Change Events

        protected override void OnUserInterfaceObjectValidate()
        {

        }

        #endregion // UIAttribute Change Events

        #endregion // UserInterfaceObject Events

        #endregion // Event Handlers

        #region Photo Flash

        private float flashValue;
        private Sequence flashTween;
        private Color flashColour;

        public void FlashPhoto(Color colour)
        {
            // The previous sequence goes to NullTween before a new one replaces it, and the new
            // rise begins from whatever flashValue had been reached.
            TweenUtilities.NullTween(ref flashTween);

            flashColour = colour;
            flashTween = DOTween.Sequence();
            // Rises to 0.75 over 0.5 s, holds for 0.1 s, then falls to 0 over 0.5 s: 1.1 s in all,
            // with UpdateFlash applied on each tween update.
            flashTween.Append(DOTween.To(() => flashValue, x => flashValue = x, 0.75f, 0.5f));
            flashTween.AppendInterval(0.1f);
            flashTween.Append(DOTween.To(() => flashValue, x => flashValue = x, 0, 0.5f));
            flashTween.OnUpdate(UpdateFlash);
            flashTween.OnComplete(() =>
            {
                // Clearing the field marks the flash as finished for UpdateFlash and for the next
                // FlashPhoto.
                flashTween = null;
            });
        }

        private void UpdateFlash()
        {
            // Writes nothing once the sequence has completed and been cleared.
            if (flashTween == null)
                return;

            Rendering.StartSettingMaterialProperties(photoPicture)
                    .Emission(flashValue)
                    .Set("_EmissionColor", flashColour)
                    .Apply();
        }

        protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
        {
            base.OnUserInterfaceObjectMouseButtonDown(inputState);

            OnMouseDown.Invoke(this, inputState);
         
        }

        protected override void OnUserInterfaceObjectMouseEnter()
        {
            base.OnUserInterfaceObjectMouseEnter();

            // Enter and exit pass a fresh default MouseInputState, since no button is involved.
            OnMouseEnter.Invoke(this, new UserInterfaceObject.MouseInputState());
        }

        protected override void OnUserInterfaceObjectMouseExit()
        {
            base.OnUserInterfaceObjectMouseExit();

            OnMouseExit.Invoke(this, new UserInterfaceObject.MouseInputState());
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Writes the material immediately on enable instead of waiting a frame, and resets
            // updateQueued as it does so.
            UpdatePhotoImageImmediate();
        }

        #endregion
    }
}
