/*
 * Manages the world-space view of one shelf item entity. It switches between an undiscovered
 * placeholder child and the item itself as the entity is added to the scene, discovered, recycled
 * or the game ends, and it shows tooltips when either object is hovered. It can also move a camera
 * to a fixed angle above the item, play an emission-pulse reveal that swaps the placeholder for
 * the item, and render a cropped polaroid photo of the item on its own. All of this shares
 * undiscoveredItemChildControl, which OnWorldControlStart creates, so the event handlers and photo
 * code rely on start having run first. The cached photo lives in discoveryPhoto and is destroyed
 * on recycle, and revealAnimationCoroutine marks a running reveal.
 */
using DG.Tweening;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
    public class ShelfItemWorldControl : WorldControl<ShelfItemGameEntity>, IChildWorldControlParent
    {
        /// <summary>
        /// Only the direction counts, because CalculateCameraLook normalizes it. The camera sits at
        /// lookPosition minus this direction, so with the default (0.3015, -0.9045, 0.3015), which
        /// is already about unit length, the camera ends up above the item looking down.
        /// </summary>
        [SerializeField]
        Vector3 photoCameraVector = new Vector3(0.3015f, -0.9045f, 0.3015f);

        /// <summary>
        /// Distance in world units from the averaged look point back to the camera.
        /// </summary>
        [SerializeField]
        float photoCameraDistance = 0.5f;

        /// <summary>
        /// Placeholder shown while the item is undiscovered. A ChildWorldControl is added to it at
        /// start.
        /// </summary>
        [SerializeField]
        GameObject undiscoveredItem;

        /// <summary>
        /// Used only when it contains "{0}". Otherwise the label is just the item text.
        /// </summary>
        [SerializeField]
        string itemLabelFormat;

        [SerializeField]
        TextMeshProUGUI itemLabel;

        /// <summary>
        /// Hidden only while the discovery photo is being rendered, then reactivated.
        /// </summary>
        [SerializeField]
        List<GameObject>  photoObjectsToDisable;

        /// <summary>
        /// Disabled only while the discovery photo is being rendered, then re-enabled.
        /// </summary>
        [SerializeField]
        List<MeshRenderer>  photoRenderersToDisable;


        /// <summary>
        /// Null until OnWorldControlStart runs. Every visibility handler and the photo code
        /// dereference it.
        /// </summary>
        ChildWorldControl undiscoveredItemChildControl;
        /// <summary>
        /// Lazily built polaroid, cached until the entity is recycled.
        /// </summary>
        Sprite discoveryPhoto;

        /// <summary>
        /// Non-null from PlayRevealAnimation until DoRevealAnimation finishes; IsAnimating reads
        /// it.
        /// </summary>
        Coroutine revealAnimationCoroutine;

        /// <summary>
        /// Finds the first shelf item entity whose item flag matches and returns its control's
        /// photo, rendering it first if needed. Throws InvalidOperationException when no entity
        /// matches.
        /// </summary>
        public static Sprite GetDiscoveryPhotoForShelfItem(Assets.Scripts.WorldData.Player.Shelf.ShelfData.ShelfItemFlags flag)
        {
            var shelfItemEntity = GameEntityManager.GetEntitiesOfType<ShelfItemGameEntity>().FirstOrDefault(x=> x.ShelfItem!=null && x.ShelfItem.Flag == flag);

            if (shelfItemEntity == null)
            {
                throw new InvalidOperationException("Shelf item does not exist, can't get photo.");
            }

            // Rendering happens synchronously here, so the first request per item pays the render
            // cost and later requests reuse the cache.
            if (shelfItemEntity.UserInterface.discoveryPhoto == null)
            {
                shelfItemEntity.UserInterface.GenerateDiscoveryPhotoImmediate();
            }      

            return shelfItemEntity.UserInterface.discoveryPhoto;
        }

        /// <summary>
        /// Subscribes to game-state, watch and entity events, sets up the placeholder as a
        /// hoverable child, and hides both objects until OnAddedToScene or OnDiscovery shows one of
        /// them.
        /// </summary>
        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();

            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;

            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);

            Entity.OnGameEntityRecycleEvent.AddListener(OnGameEntityRecycle);
            Entity.OnDiscovery.AddListener(OnDiscovery);
            Entity.OnAddToScene.AddListener(OnAddedToScene);

            // Must happen before any handler runs, since they all use
            // undiscoveredItemChildControl.
            undiscoveredItemChildControl = undiscoveredItem.AddComponent<ChildWorldControl>();
            // Makes this control the placeholder's parent, so hover events on the placeholder
            // arrive at the IChildWorldControlParent members below.
            undiscoveredItemChildControl.SetParentWorldControl(this, false);

            undiscoveredItemChildControl.GlowOnHover = true;
            undiscoveredItemChildControl.GlowTime = 0.1f;
            undiscoveredItemChildControl.GlowIntensity = 0.3f;

            Components.TryAddComponent<BoxCollider>(undiscoveredItemChildControl);
            Components.TryAddComponent<BoxCollider>(this);

            GameObjects.Deactivate(gameObject);
            GameObjects.Deactivate(undiscoveredItem);
        }

        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            // On game over, both the item and its placeholder are hidden.
            if (gameState is GameOverGameState)
            {
                GameObjects.Deactivate(gameObject);
                GameObjects.Deactivate(undiscoveredItemChildControl.gameObject);
            }
        }

        protected override void OnUserInterfaceObjectMouseEnter()
        {
            base.OnUserInterfaceObjectMouseEnter();

            DoMouseEnter(this);
        }

        protected override void OnUserInterfaceObjectMouseExit()
        {
            base.OnUserInterfaceObjectMouseExit();

            DoMouseExit();
        }

        /// <summary>
        /// Shared by the item and the placeholder. Comparing the sender with the placeholder
        /// control picks the "(undiscovered)" title. Nothing is shown when the entity has no
        /// ShelfItem.
        /// </summary>
        void DoMouseEnter(WorldControl control)
        {
            if (Entity.ShelfItem == null)
            {
                return;
            }

            var shelfItem = Entity.ShelfItem;

            if (control == undiscoveredItemChildControl)
            {
                GenericTooltip.Show($"{shelfItem.Name} (undiscovered)",
                                    shelfItem.Desc);
            }
            else
            {
                GenericTooltip.Show($"{shelfItem.Name}",
                                    shelfItem.Desc);
            }
        }

        void DoMouseExit()
        {
            GenericTooltip.Hide();
        }

        /// <summary>
        /// The label is refreshed only once acceleration reports it has finished.
        /// </summary>
        void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
        {
            if (watchData.IsAccelerationFinished)
            {
                UpdateItemLabel();
            }
        }

        void UpdateItemLabel()
        {
            if (itemLabel == null)
            {
                return;
            }

            if (Entity.ShelfItem == null)
            {
                return;
            }

            // Example: with the format "Found: {0}" and FinalText " Key ", the label becomes
            // "Found: Key". With an empty format, or one lacking "{0}", it becomes "Key".
            string fmtString = string.IsNullOrEmpty(itemLabelFormat) || !itemLabelFormat.Contains("{0}") ? "{0}" : itemLabelFormat;
            itemLabel.text = string.Format(fmtString, Entity.ShelfItem.FinalText.Trim());

            // The true argument tells TextMesh Pro to rebuild even while the object is inactive,
            // which matters because the label is often updated while this GameObject is
            // deactivated.
            itemLabel.ForceMeshUpdate(true);
        }

        /// <summary>
        /// Discovery swaps the placeholder out and shows the item with a fresh label.
        /// </summary>
        void OnDiscovery()
        {
            GameObjects.Activate(gameObject);
            UpdateItemLabel();

            GameObjects.Deactivate(undiscoveredItemChildControl.gameObject);
        }

        /// <summary>
        /// A newly added item starts undiscovered: the item is hidden and the placeholder is shown.
        /// </summary>
        void OnAddedToScene()
        {
            GameObjects.Deactivate(gameObject);
            UpdateItemLabel();

            GameObjects.Activate(undiscoveredItemChildControl.gameObject);
        }

        /// <summary>
        /// Hides both objects, clears per-renderer material property overrides such as reveal
        /// emission, and destroys the cached photo so a reused entity renders a new one.
        /// </summary>
        void OnGameEntityRecycle()
        {
            GameObjects.Deactivate(gameObject);
            GameObjects.Deactivate(undiscoveredItemChildControl.gameObject);

            foreach (var child in gameObject.GetComponentsInChildren<Renderer>())
            {
                child.StartSettingMaterialProperties().Clear().Apply();
            }

            foreach (var child in undiscoveredItemChildControl.GetComponentsInChildren<Renderer>())
            {
                child.StartSettingMaterialProperties().Clear().Apply();
            }

            if (discoveryPhoto != null)
            {
                UnityEngine.Object.Destroy(discoveryPhoto);
                discoveryPhoto = null;
            }
        }

        /// <summary>
        /// The look point is the average of the root position and its direct children's positions;
        /// verts starts at 1 to count the root. Example: root (0,0,0) with children (1,0,0) and
        /// (0,2,0) gives (1,2,0)/3 ≈ (0.33,0.67,0). With the defaults, the camera sits at that
        /// point plus about (-0.15,0.45,-0.15), facing along photoCameraVector.
        /// </summary>
        void CalculateCameraLook(out Vector3 cameraPosition, out Vector3 lookPosition, out Quaternion cameraRotation)
        {
            var verts = 1;

            lookPosition = gameObject.transform.position;

            foreach (Transform child in gameObject.transform)
            {
                lookPosition += child.position;
                verts++;
            }

            lookPosition /= verts;
            Vector3 camDir = photoCameraVector.normalized;

            cameraPosition = lookPosition - (camDir * photoCameraDistance);
            cameraRotation = Quaternion.LookRotation(lookPosition - cameraPosition);
        }

        /// <summary>
        /// Moves the given camera, or the world camera when none is given, to the fixed photo
        /// angle. Unless moveOnly is set, it also starts the reveal animation. Calls without
        /// moveOnly made while a reveal is running are ignored.
        /// </summary>
        public void LookAtShelfItem(Transform camTransform = null, bool moveOnly = false)
        {
            if (IsAnimating && !moveOnly)
            {
                return;
            }

            // With no camera given, the world camera singleton is moved.
            if (camTransform == null)
            {
                camTransform = Singleton<ZafehouseDiaries.Unity.Cameras.WorldCamera>.Instance.transform;
            }

            Vector3 lookPos, pos;
            Quaternion rot;

            CalculateCameraLook(out pos, out lookPos, out rot);

            camTransform.position = pos;
            camTransform.rotation = rot;

            // Photo rendering passes moveOnly so that positioning the snapshot camera does not
            // start a reveal.
            if (!moveOnly)
            {
                PlayRevealAnimation();
            }
        }

        public bool IsAnimating => revealAnimationCoroutine != null;

        /// <summary>
        /// Any reveal already running is stopped first, so only one coroutine writes emission at a
        /// time. It is not started on this component, because the reveal's first step deactivates
        /// this GameObject, and that stops coroutines run by its own MonoBehaviours.
        /// </summary>
        void PlayRevealAnimation()
        {
            if (revealAnimationCoroutine != null)
            {
                Dalrolin.Unity.Events.StopGlobalCoroutine(revealAnimationCoroutine);
            }

            revealAnimationCoroutine = Dalrolin.Unity.Events.StartGlobalCoroutine(DoRevealAnimation());
        }

        /// <summary>
        /// Shows the placeholder, turns off hover glow and zeroes emission on both objects, and
        /// waits one second. It then plays the sting and tweens emission 0 → 0.8 over 0.75s and
        /// back to 0 over 0.75s, applying it each frame. At the peak it swaps the placeholder for
        /// the item. Escape or Tab jumps straight to the final state.
        /// </summary>
        IEnumerator DoRevealAnimation()
        {
            GameObjects.Deactivate(gameObject);
            GameObjects.Activate(undiscoveredItemChildControl.gameObject);

            UpdateItemLabel();

            GlowOnHover = false;
            SuppressGlowLogic = true;

            undiscoveredItemChildControl.GlowOnHover = false;
            undiscoveredItemChildControl.SuppressGlowLogic = true;

            // The true argument includes renderers on inactive objects, since the item itself was
            // just deactivated.
            var childRenders = undiscoveredItemChildControl.GetComponentsInChildren<Renderer>(true);
            var parentRenders = gameObject.GetComponentsInChildren<Renderer>(true);

            foreach (var child in childRenders)
            {
                child.StartSettingMaterialProperties().Clear().Emission(0f).Apply();
            }

            var colors = childRenders.Select(x => x.sharedMaterial.color).ToArray();

            foreach (var child in parentRenders)
            {
                child.StartSettingMaterialProperties().Clear().Emission(0f).Apply();
            }

            // One combined list lets each frame push the same emission to the placeholder and the
            // item.
            var renderers = childRenders.ToQuery().Concat(parentRenders).ToList();

            yield return new WaitForSeconds(1f);

            var emission = 0f;

            var maxEmission = 0.8f;

            var sequence = DOTween.Sequence();

            Directors.CinematicDirector.PlayItemFoundSting();

            sequence.Append(DOTween.To(() => emission,
                                       x => emission = x,
                                       maxEmission,
                                       0.75f).SetEase(Ease.OutQuad));

            sequence.Append(DOTween.To(() => emission,
                                       x => emission = x,
                                       0f,
                                       0.75f).SetEase(Ease.InQuad));

            bool skipped = false;

            // The sequence stops being active when it completes (DOTween kills tweens on
            // completion by default) or when it is killed on skip.
            while (sequence.IsActive())
            {
                if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Tab))
                {
                    // On a skip, the placeholder is swapped for the item and emission is reset to
                    // 0, so the item does not stay lit.
                    sequence.Kill();

                    GameObjects.Deactivate(undiscoveredItemChildControl.gameObject);
                    GameObjects.Activate(gameObject);

                    foreach (var child in renderers)
                    {
                        child.StartSettingMaterialProperties().Emission(0f).Apply();
                    }

                    skipped = true;

                    break;
                }

                foreach (var child in renderers)
                {
                    child.StartSettingMaterialProperties().Emission(emission).Apply();
                }

                // Half of the 1.5s sequence is 0.75s, where emission peaks at 0.8. The activeSelf
                // check makes the swap happen only once.
                if (!gameObject.activeSelf && sequence.ElapsedPercentage(true) >= 0.5f)
                {
                    GameObjects.Deactivate(undiscoveredItemChildControl.gameObject);
                    GameObjects.Activate(gameObject);
                }

                yield return null;
            }

            undiscoveredItemChildControl.GlowOnHover = true;
            undiscoveredItemChildControl.SuppressGlowLogic = false;

            GlowOnHover = true;
            SuppressGlowLogic = false;

            // A skipped reveal ends without the trailing one-second pause.
            if (!skipped)
            {
                yield return new WaitForSeconds(1f);
            }

            // The coroutine is cleared only after the optional trailing pause. IsAnimating stays
            // true until then, so LookAtShelfItem ignores repeat reveal calls during the whole reveal.
            revealAnimationCoroutine = null;
        }
        
        /// <summary>
        /// Hides decorations and every other shelf item, shows only this item with zero emission,
        /// and renders it through the snapshot camera at one third resolution under fixed lighting.
        /// It then restores the camera, lighting and hidden objects and turns a centered crop into
        /// a polaroid. It returns at once if a photo is already cached.
        /// </summary>
        void GenerateDiscoveryPhotoImmediate()
        {
            if (discoveryPhoto != null)
            {
                return;
            }

            photoObjectsToDisable
                .ForEach(x => GameObjects.Deactivate(x.gameObject));

            photoRenderersToDisable
                .ForEach(x => x.enabled = false);


            // Each other item's prior activeSelf is recorded, so only those that were visible are
            // reactivated afterwards.
            var hiddenEntities = GameEntityManager.GetEntitiesOfType<ShelfItemGameEntity>()
                .Where(x=> x!=Entity)
                .ToDictionary(x => x,
                              x => x.gameObject.activeSelf);

            foreach (var pair in hiddenEntities)
            {
                GameObjects.Deactivate(pair.Key.gameObject);
            }

            var materials = gameObject.GetComponentsInChildren<Renderer>(true);

            foreach (var child in materials)
            {
                child.StartSettingMaterialProperties().Clear().Emission(0f).Apply();
            }

            GameObjects.Deactivate(undiscoveredItemChildControl.gameObject);
            GameObjects.Activate(gameObject);

            var camera = ZafehouseDiaries.Unity.Cameras.WorldCamera.SnapshotCamera;
            // The snapshot camera's transform is saved and loaded back after rendering, so the
            // photo angle does not stick.
            var cameraSave = camera.transform.Save();

            LookAtShelfItem(camera.transform, true);

            // Example: a 1920×1080 camera gives a 640×360 target, with a 24-bit depth buffer.
            var renderTexture = RenderTexture.GetTemporary((int)camera.pixelWidth / 3,
                                                           (int)camera.pixelHeight / 3,
                                                           24);

            camera.targetTexture = renderTexture;

            GameObjects.Activate(camera.gameObject);

            // Lighting is saved and restored around the render, so the photo uses DayProgress -1
            // with no rain without changing the live scene.
            var timeOfDay = Directors.LightDirector.GetLastTimeOfDaySettings();

            Directors.LightDirector.SetTimeOfDay(new Directors.LightDirector.TimeOfDaySettings
            {
                DayProgress = -1f,
                IsRaining = false
            }, true);

            // The camera is enabled just for this one manual render and disabled right after.
            camera.enabled = true;

            camera.Render();

            camera.enabled = false;

            Directors.LightDirector.SetTimeOfDay(timeOfDay, true);
            
            GameObjects.Deactivate(camera.gameObject);
            camera.targetTexture = null;

            camera.transform.Load(cameraSave);

            // Example: with a height of 360, the crop is ceil(360 × 1.0448) = 377 wide and 360
            // high. For a 640-wide target it starts at x = 320 − 188.5 = 131.5, y = 0.
            var tw = Mathf.CeilToInt(renderTexture.height * 1.0448f);
            var th = renderTexture.height;

            var tex = new Texture2D(tw, th, TextureFormat.RGB24, true);

            var targetRect = new Rect(renderTexture.width * 0.5f - (tw * 0.5f),
                                      renderTexture.height * 0.5f - (th * 0.5f),
                                      tw, th);

            tex.ReadPixels(renderTexture, targetRect, true);
            tex.Apply();

            discoveryPhoto = ZafehouseDiaries.Unity.Cameras.DiaryImageCamera.GeneratePolaroid(tex,
                                                                                              Directors.PortraitDirector.DefaultPortraitScaleOffset,
                                                                                              Entity.ShelfItem.FinalText);

            // The intermediate texture is destroyed once the polaroid has been built from it.
            UnityEngine.Object.Destroy(tex);

            RenderTexture.ReleaseTemporary(renderTexture);

            // Only items that were active before the render are reactivated.
            foreach (var pair in hiddenEntities)
            {
                if (pair.Value)
                {
                    GameObjects.Activate(pair.Key.gameObject);
                }
            }

            photoObjectsToDisable
                .ForEach(x => GameObjects.Activate(x.gameObject));

            photoRenderersToDisable
                .ForEach(x => x.enabled = true);
        }

        /// <summary>
        /// Downscales the given texture to a quarter size through a blit, crops a centered 1.0448:1
        /// slice back into it and builds the polaroid. The caller's texture is destroyed, so it
        /// must not be used afterwards. Example: 1024×768 becomes 256×192, and the crop is ceil(192
        /// × 1.0448) = 201 × 192.
        /// </summary>
        void GenerateDiscoveryPhoto(Texture2D tex)
        {
            var rt = RenderTexture.GetTemporary(tex.width / 4, tex.height / 4);
            Graphics.Blit(tex, rt);

            var tw = Mathf.CeilToInt(rt.height * 1.0448f);
            var th = rt.height;

            tex.Resize(tw, th);

            var targetRect = new Rect(rt.width * 0.5f - (tw * 0.5f),
                                      rt.height * 0.5f - (th * 0.5f),
                                      tw, th);

            tex.ReadPixels(rt, targetRect, true);
            tex.Apply();

            discoveryPhoto = ZafehouseDiaries.Unity.Cameras.DiaryImageCamera.GeneratePolaroid(tex,
                                                                                              Directors.PortraitDirector.DefaultPortraitScaleOffset,
                                                                                              Entity.ShelfItem.FinalText);

            UnityEngine.Object.Destroy(tex);

            RenderTexture.ReleaseTemporary(rt);
        }

        /// <summary>
        /// Presses on the placeholder have no effect.
        /// </summary>
        void IChildWorldControlParent.OnChildWorldControlMouseDown(UserInterfaceObject.MouseInputState inputState, ChildWorldControl child) 
        { 
        }

        void IChildWorldControlParent.OnChildWorldControlMouseUp(UserInterfaceObject.MouseInputState inputState, ChildWorldControl child) 
        { 
        }

        void IChildWorldControlParent.OnChildWorldControlMouseOver(Vector3 mousePosition, Vector3 localPosition, ChildWorldControl child) { }

        /// <summary>
        /// Passing the child makes DoMouseEnter show the "(undiscovered)" title.
        /// </summary>
        void IChildWorldControlParent.OnChildWorldControlMouseEnter(ChildWorldControl child)
        {
            DoMouseEnter(child);
        }

        /// <summary>
        /// Leaving the placeholder hides the tooltip, just as leaving the item does.
        /// </summary>
        void IChildWorldControlParent.OnChildWorldControlMouseExit(ChildWorldControl child)
        {
            DoMouseExit();
        }
    }
}
