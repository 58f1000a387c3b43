/*
 * Draws and drives one partition (a room, corridor or outdoor area) of a location map on a Unity
 * UI canvas, and acts as a drop target for agent tokens. SetPositionAndDimensions sizes the rect
 * and collider and randomises the per-instance background and blood materials. It also subscribes
 * to the map's post-sector-load event, whose handler builds the four-sided Vectrosity border once
 * and then unsubscribes. SetShowState later reveals the floorplan and lays out the room name, and
 * the blood methods tween a shader level on the blood overlay. Icons for skulls, injuries, weapons
 * and arrows come from one shared pool of images. Dropped tokens fill placement slots: in
 * location-map or defence-plan states they record a start room in the parent location's defence
 * plan, and in mission planning they record it in the selected Breach mission's plan.
 */
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using DG.Tweening;
using Dalrolin.Core;
using Dalrolin.Data;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using ZafehouseDiaries.GameStates;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// Pairs the partition entity with its on-screen view, and is the target IAcceptsAgentToken
    /// callers use for hover, placement and removal of tokens.
    /// </summary>
    public class PartitionWorldControl : WorldControl<PartitionGameEntity>, IAcceptsAgentToken
    {
        /// <summary>
        /// Pool of icon images that are not in use. Every draw method pops from here before
        /// instantiating a new copy of a template, so skull and arrow images are interchangeable
        /// once pooled. Each draw therefore resets the sprite and transform.
        /// </summary>
        private Stack<Image> freeImages = new Stack<Image>();
        /// <summary>
        /// Images currently shown. ReleaseImages moves all of them back to freeImages.
        /// </summary>
        private HashSet<Image> activeImages = new HashSet<Image>();

        [SerializeField] private Image skullTemplate;
        [SerializeField] private Image arrowTemplate;

        /// <summary>
        /// Rebuilds one saved icon from snapshot data. The sprite is matched by name: the skull
        /// template's sprite first, then an injury sprite, then a map weapon sprite. Position,
        /// rotation, scale and size come straight from the saved values.
        /// </summary>
        public void ReconDataToPlacedIcon(DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData.IconData data)
        {
            // Null data places nothing and leaves the pool untouched.
            if (data == null)
                return;

            Image skullImage = null;

            if (freeImages.Count == 0)
                skullImage = MonoBehaviourBase.Instantiate(skullTemplate, false);
            else
                skullImage = freeImages.Pop();

            // Skull icons are recognised by comparing names, so the saved ImageName must equal the
            // skull template sprite's name exactly.
            if (data.ImageName == skullTemplate.sprite.name)
                skullImage.sprite = skullTemplate.sprite;
            else
            {
                // An injury lookup that returns null falls through to the weapon lookup with the
                // same name.
                Sprite sprite = SurvivorManagerUserInterfaceObject.SpriteHelper.GetSpriteForInjury(data.ImageName);
                if (sprite == null)
                    skullImage.sprite = SurvivorManagerUserInterfaceObject.SpriteHelper.GetMapWeaponSprite(data.ImageName);
                else
                    skullImage.sprite = sprite;
            }

            // A name that matches neither lookup leaves the sprite null and aborts with an
            // exception, so saved names must stay in step with the sprite helpers.
            if (skullImage.sprite == null)
                throw new Exception("Couldn't find sprite image for " + data.ImageName + ".");

            // Parenting under the template's parent puts the saved local values in the same space
            // the icon was recorded in.
            skullImage.rectTransform.SetParent(skullTemplate.transform.parent);
            skullImage.gameObject.Activate();

            skullImage.rectTransform.localPosition = data.LocalPosition;
            skullImage.rectTransform.localEulerAngles = data.LocalRotation;
            skullImage.rectTransform.localScale = data.Scale;
            skullImage.rectTransform.sizeDelta = data.Size;

            activeImages.Add(skullImage);
        }

        /// <summary>
        /// Stretches an arrow image between this partition and another. Its width is a quarter of
        /// the template's width, and its length is the world distance between the two transforms.
        /// Example: partitions at (0,0,0) and (4,0,0) give length 4, centre (2,0,0) and an up axis
        /// pointing along +x.
        /// </summary>
        public void DrawArrowToRoom(PartitionGameEntity otherPartition)
        {
            Image image = null;

            if (freeImages.Count == 0)
                image = MonoBehaviourBase.Instantiate(arrowTemplate, false);
            else
                image = freeImages.Pop();

            image.rectTransform.SetParent(arrowTemplate.transform.parent);
            image.gameObject.Activate();
            image.rectTransform.localPosition = Vector3.zero;
            image.rectTransform.localEulerAngles = arrowTemplate.rectTransform.localEulerAngles;
            image.rectTransform.localScale = arrowTemplate.rectTransform.localScale;

            image.sprite = arrowTemplate.sprite;

            // Measured between the two partition pivots in world units, and this value is used
            // directly as the arrow's length.
            float worldDistance = Vector3.Distance(transform.position, otherPartition.transform.position);

            image.rectTransform.SetSizeWithCurrentAnchors(arrowTemplate.rectTransform.rect.width * 0.25f, worldDistance);

            // The arrow sits at the midpoint so that, when centred on its pivot, it spans both
            // partitions.
            image.rectTransform.position = Vector3.Lerp(transform.position, otherPartition.transform.position, 0.5f);
            // This must run after the position is set, because the direction is taken from the
            // arrow's new position toward the other partition.
            image.transform.up = otherPartition.transform.position - image.transform.position;

            activeImages.Add(image);
        }

        /// <summary>
        /// Drops a skull at a random spot inside this partition and records it in reconData, so a
        /// later snapshot can rebuild it through ReconDataToPlacedIcon.
        /// </summary>
        public void DrawSkullInPartition(DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData)
        {
            Image skullImage = null;

            if (freeImages.Count == 0)
                skullImage = MonoBehaviourBase.Instantiate(skullTemplate, false);
            else
                skullImage = freeImages.Pop();

            // Icon size follows the map grid, so icons scale with the map rather than the
            // partition.
            float cellSize = MapGameEntity.CalculateMapCellSize();

            skullImage.transform.SetParent(skullTemplate.transform.parent);
            skullImage.gameObject.Activate();
            skullImage.transform.localPosition = Vector3.zero;
            skullImage.transform.localEulerAngles = skullTemplate.transform.localEulerAngles;
            skullImage.transform.localScale = skullTemplate.transform.localScale;

            skullImage.sprite = skullTemplate.sprite;

            // The icon is 2.5 map cells across; for example, a cell size of 0.1 gives 0.25.
            skullImage.rectTransform.SetSizeWithCurrentAnchors(cellSize * 2.5F);

            // The second argument is a quarter of the icon's width, handed to the random placement
            // alongside the partition's world bounds.
            Vector3 position = Vector.RandomPositionInBounds(DrawingBounds, skullImage.rectTransform.rect.width * 0.25F);
            // Only x and y are randomised; the icon keeps its own z depth.
            position.z = skullImage.transform.position.z;
            skullImage.transform.position = position;

            activeImages.Add(skullImage);

            // Called after the icon is fully placed, so the recorded transform matches what is on
            // screen.
            reconData.SaveIcon(skullImage, null, Entity.WorldData);
        }

        /// <summary>
        /// Scratch array shared by every instance, so DrawingBounds fills the same four slots on
        /// each call instead of allocating; four matches the corners GetWorldCorners writes.
        /// </summary>
        private static Vector3[] sharedVectors = new Vector3[4];

        /// <summary>
        /// Identical to DrawSkullInPartition apart from the sprite, which is the injury's map
        /// sprite.
        /// </summary>
        public void DrawInjuryInPartition(Assets.Scripts.WorldData.Agents.Injuries.Injury injury, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData)
        {
            Image skullImage = null;

            if (freeImages.Count == 0)
                skullImage = MonoBehaviourBase.Instantiate(skullTemplate, false);
            else
                skullImage = freeImages.Pop();

            float cellSize = MapGameEntity.CalculateMapCellSize();

            skullImage.transform.SetParent(skullTemplate.transform.parent);
            skullImage.gameObject.Activate();
            skullImage.transform.localPosition = Vector3.zero;
            skullImage.transform.localEulerAngles = skullTemplate.transform.localEulerAngles;
            skullImage.transform.localScale = skullTemplate.transform.localScale;

            // The second argument selects a variant of the injury sprite from the helper; the
            // result is not null-checked here.
            skullImage.sprite = SurvivorManagerUserInterfaceObject.SpriteHelper.GetSpriteForInjury(injury, true);

            skullImage.rectTransform.SetSizeWithCurrentAnchors(cellSize * 2.5F);

            Vector3 position = Vector.RandomPositionInBounds(DrawingBounds, skullImage.rectTransform.rect.width * 0.25F);
            position.z = skullImage.transform.position.z;
            skullImage.transform.position = position;

            activeImages.Add(skullImage);

            reconData.SaveIcon(skullImage, null, Entity.WorldData);
        }

        /// <summary>
        /// Identical to DrawSkullInPartition apart from the sprite, which is taken from the
        /// artifact's map weapon sprite.
        /// </summary>
        public void DrawWeaponTokenInPartition(Assets.Scripts.WorldData.Artifacts.ArtifactWorldData artifact, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData)
        {
            Image skullImage = null;

            if (freeImages.Count == 0)
                skullImage = MonoBehaviourBase.Instantiate(skullTemplate, false);
            else
                skullImage = freeImages.Pop();

            float cellSize = MapGameEntity.CalculateMapCellSize();

            skullImage.transform.SetParent(skullTemplate.transform.parent);
            skullImage.gameObject.Activate();
            skullImage.transform.localPosition = Vector3.zero;
            skullImage.transform.localEulerAngles = skullTemplate.transform.localEulerAngles;
            skullImage.transform.localScale = skullTemplate.transform.localScale;

            skullImage.sprite = SurvivorManagerUserInterfaceObject.SpriteHelper.GetMapWeaponSprite(artifact);

            skullImage.rectTransform.SetSizeWithCurrentAnchors(cellSize * 2.5F);

            Vector3 position = Vector.RandomPositionInBounds(DrawingBounds, skullImage.rectTransform.rect.width * 0.25F);
            position.z = skullImage.transform.position.z;
            skullImage.transform.position = position;

            activeImages.Add(skullImage);

            reconData.SaveIcon(skullImage, null, Entity.WorldData);
        }

        /// <summary>
        /// Returns every shown icon to the pool and hides it. The set is cleared after the loop,
        /// because a HashSet cannot be changed while it is being enumerated.
        /// </summary>
        public void ReleaseImages()
        {
            foreach (Image image in activeImages)
            {
                freeImages.Push(image);
                image.gameObject.Deactivate();
            }
            activeImages.Clear();
        }

        /// <summary>
        /// World-space axis-aligned box around the partition's rect. It starts as a zero-size box
        /// at the pivot and grows to the four world corners, so the pivot is always inside it. A
        /// rotated rect yields the box around its rotated corners.
        /// </summary>
        public Bounds DrawingBounds
        {
            get
            {
                Bounds bounds = new Bounds();
                bounds.center = rectTransform.position;

                rectTransform.GetWorldCorners(sharedVectors);

                for (int i = 0; i < sharedVectors.Length; i++)
                    bounds.Encapsulate(sharedVectors[i]);
                return bounds;
            }
        }

        /// <summary>
        /// Initialise runs first so the materials, border line and canvas group exist before
        /// anything uses them. The reuse handler is also called directly, so token drag listeners
        /// and the options listener are set up on the first start too.
        /// </summary>
        protected override void OnWorldControlStart()
        {
            Initialise();

            Entity.OnGameEntityReuseEvent.AddListener(OnGameEntityReuse);
            Entity.OnGameEntityRecycleEvent.AddListener(OnGameEntityRecycle);
            OnGameEntityReuse();
        }

        /// <summary>
        /// Runs after the map sector loads, when neighbouring partitions are in place. It builds
        /// the border points once and then removes itself. An entity that no longer exists is
        /// skipped before any drawing.
        /// </summary>
        private void OnPostSectorLoad()
        {
            if (!GameEntityManager.DoesEntityExist(Entity))
                return;

            GeneratePartitionBorders();

            MapGameEntity.OnPostSectorLoad.RemoveListener(OnPostSectorLoad);
        }

        [MonoBehaviourBase.CacheComponent] private RectTransform rectTransform;
        [MonoBehaviourBase.CacheComponent] private BoxCollider boxCollider;

        /// <summary>
        /// Multiplies the room name's font size, together with the parent location's model-to-world
        /// scale, in SetPositionName's layout.
        /// </summary>
        private const float roomNameScalingFactor = 16;

        /// <summary>
        /// Static and shared by every instance; -1 means not captured yet. The first
        /// SetPartitionName call stores the prefab's font size, so every later call scales from
        /// that base rather than from an already scaled size.
        /// </summary>
        private static float baseRoomNameScale = -1;
        [SerializeField] private Color colour;
        [SerializeField] private Color roomBorderColour;
        [SerializeField] private Color backgroundColour;
        [SerializeField] private Color onSelectionBackgroundColour;
        [SerializeField] private Image backgroundImage;
        /// <summary>
        /// Per-instance copy of the background image's material, made in Initialise, so texture
        /// scale and offset changes affect this partition only.
        /// </summary>
        private Material backgroundMaterial;
        [SerializeField] private Image bloodImage;
        [SerializeField] private Color bloodColour;

        [SerializeField] private Sprite woodSprite;
        [SerializeField] private Color woodColour;

        /// <summary>
        /// Blood sprite remembered from the blood image in Initialise, so UseBloodTexture can
        /// switch back after UseWoodTexture replaced it.
        /// </summary>
        private Sprite bloodSprite;
        /// <summary>
        /// Per-instance copy of the blood image's material; every blood effect drives its
        /// _BloodLevel float.
        /// </summary>
        private Material bloodMaterial;

        [SerializeField] private Sprite singleLine;
        [SerializeField] private Material borderLineMaterial;

        /// <summary>
        /// Eight points drawn as discrete pairs, one segment for each side of the partition.
        /// </summary>
        private VectorLine borderLines;

        [SerializeField] private TextMeshProUGUI roomName;

        private Color normalColour;

        /// <summary>
        /// Set after the first name layout in the LocationMap state, so the text is measured only
        /// once; cleared on recycle and ignored by the options-changed handler.
        /// </summary>
        private bool partitionNameGenerated;

        /// <summary>
        /// True while a blood sequence is running; each sequence sets bloodTween back to null in
        /// its OnComplete.
        /// </summary>
        public bool IsAnimating
        {
            get { return bloodTween != null; }
        }

        /// <summary>
        /// Drag highlight state: preTokenDragColour is the background colour saved when a token
        /// drag starts and restored when it ends.
        /// </summary>
        private bool tokenIsBeingDragged = false;
        private Color preTokenDragColour;

        /// <summary>
        /// -1 means not computed yet; GetMaximumTokens fills it lazily and recycling resets it.
        /// </summary>
        private int maxTokensOnPartition = -1;

        [MonoBehaviourBase.CacheComponent] private CanvasGroup partitionCanvasGroup;

        public void UseBloodTexture()
        {
            bloodImage.sprite = bloodSprite;
            bloodImage.color = bloodColour;
        }

        public void UseWoodTexture()
        {
            bloodImage.sprite = woodSprite;
            bloodImage.color = woodColour;
        }

        private Sequence bloodTween;

        /// <summary>
        /// Crossfades from blood to wood over two seconds: _BloodLevel falls to 0 in one second,
        /// the sprite swaps to wood, then the level rises back to 1. The OutSine ease is set on the
        /// whole sequence.
        /// </summary>
        public void BloodToWood()
        {
            // The field is passed by ref so the helper can deal with any running sequence before a
            // new one is stored in it.
            TweenUtilities.NullTween(ref bloodTween);

            UseBloodTexture();

            bloodTween = DOTween.Sequence()
                .Append(bloodMaterial.DOFloat(0, "_BloodLevel", 1))
                .AppendCallback(() =>
                {
                    UseWoodTexture();
                })
                .Append(bloodMaterial.DOFloat(1, "_BloodLevel", 1))
                .SetEase(Ease.OutSine)
                        .OnComplete(()=>
                        {
                            bloodTween = null;
                        })
            ;
        }

        /// <summary>
        /// Mirror of BloodToWood: it starts on the wood sprite, fades to 0, swaps to blood and
        /// rises to 1.
        /// </summary>
        public void WoodToBlood()
        {
            TweenUtilities.NullTween(ref bloodTween);

            UseWoodTexture();

            bloodTween = DOTween.Sequence()
                .Append(bloodMaterial.DOFloat(0, "_BloodLevel", 1))
                .AppendCallback(() =>
                {
                    UseBloodTexture();
                })
                .Append(bloodMaterial.DOFloat(1, "_BloodLevel", 1))
                .SetEase(Ease.OutSine)
                .OnComplete(() =>
                {
                    bloodTween = null;
                })
            ;
        }

        /// <summary>
        /// The immediate branch only disables the image and leaves _BloodLevel at its last value.
        /// The animated branch fades the level to 0 over two seconds and disables the image when
        /// the sequence ends.
        /// </summary>
        public void HideBlood(bool immediate)
        {
            TweenUtilities.NullTween(ref bloodTween);

            if (immediate)
            {
                bloodImage.enabled = false;
                return;
            }

            bloodTween = DOTween.Sequence()
                .Append(bloodMaterial.DOFloat(0, "_BloodLevel", 2))
                .SetEase(Ease.OutSine)
                .OnComplete(() =>
                {
                    bloodTween = null;
                    bloodImage.enabled = false;
                })
            ;
        }

        /// <summary>
        /// Intensity is clamped to 0..1 and becomes both the target _BloodLevel and, doubled, the
        /// duration in seconds. For example, 0.5 fades to 0.5 over one second, and 0 gives a
        /// zero-length tween.
        /// </summary>
        public void ShowBlood(bool immediate, float intensity)
        {
            TweenUtilities.NullTween(ref bloodTween);

            intensity = Mathf.Clamp01(intensity);

            if (immediate)
            {
                bloodMaterial.SetFloat("_BloodLevel", intensity);
                bloodImage.enabled = true;
                return;
            }

            // The image is enabled before tweening so that the fade from the current level is
            // visible.
            bloodImage.enabled = true;

            bloodTween = DOTween.Sequence()
                .Append(bloodMaterial.DOFloat(intensity, "_BloodLevel", intensity * 2))
                .SetEase(Ease.OutSine)
                .OnComplete(() =>
                {
                    bloodTween = null;
                })
            ;
        }

        /// <summary>
        /// Lays out the room name to fit the partition. It tries the full name in the default
        /// orientation, then rotated by 90 degrees, and finally an abbreviation. A room counts as
        /// tall when its height is at least 1.75 times its width. Tall rooms start rotated so the
        /// text runs along the height. Non-room partitions get empty text and a disabled label.
        /// </summary>
        private void SetPartitionName()
        {
            Rect roomRect = rectTransform.rect;
            var room = Entity.WorldData;

            if (baseRoomNameScale < 0)
                baseRoomNameScale = roomName.fontSize;

            var parentLocation = Entity.ParentLocation;
            // For example, a base size of 2 and a model-to-world scale of 0.01 give 2 × 0.01 × 16
            // = 0.32.
            roomName.fontSize = baseRoomNameScale * parentLocation.ModelToWorldScale * roomNameScalingFactor;

            Vector3 tempEuler = Vector3.zero;
            Vector3 rotEuler = new Vector3(0, 0, 90);
            // The text must fit inside the rect less 0.025 on each axis; a 0.3 × 0.5 room gives
            // 0.275 × 0.475.
            Vector2 fittingSize = new Vector2(roomRect.width - 0.025F, roomRect.height - 0.025F);
            Func<bool> getWidthExceedsBounds = () => roomName.bounds.size.x >= fittingSize.x;

            // For tall rooms the two rotations are swapped, so 90 degrees becomes the default. The
            // overflow test is also switched to compare the text width against the fitting height.
            if (roomRect.height >= roomRect.width * 1.75F)
            {
                GeneralUtilities.Swap(ref tempEuler, ref rotEuler);
                getWidthExceedsBounds = () => roomName.bounds.size.x >= fittingSize.y;
            }

            roomName.Enable();

            roomName.color = Color.black;
            roomName.rectTransform.anchoredPosition = Vector2.zero;
            roomName.rectTransform.localEulerAngles = tempEuler;
            roomName.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, roomRect.width);
            roomName.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, roomRect.height);
            roomName.enableWordWrapping = false;
            roomName.OverflowMode = TextOverflowModes.Overflow;

            if (room.IsRoom)
            {
                roomName.text = Entity.WorldData.Template.Name;
                roomName.hasChanged = true;
                // Forces the mesh to rebuild so roomName.bounds reflects the new text before it is
                // measured.
                roomName.ForceMeshUpdate();

                // The text is wider than the fitting width. If it is also wider than the fitting
                // height, it will not fit in either orientation, so the abbreviation is used,
                // rotated only for tall rooms.
                if (roomName.bounds.size.x >= fittingSize.x)
                {
                    if (roomName.bounds.size.x >= fittingSize.y)
                    {
                        roomName.transform.localEulerAngles = roomRect.height >= roomRect.width * 1.75F ? new Vector3(0, 0, 90) : Vector3.zero;
                        // Abbreviations are shown with a trailing full stop.
                        roomName.text = Entity.WorldData.Template.AbbreviatedName + ".";

                        roomName.hasChanged = true;
                        roomName.ForceMeshUpdate();
                        return;
                    }

                    // Reached only when the text fits the fitting height. In a 0.3 × 0.5 room (not
                    // tall), 0.4-wide text exceeds 0.275, so it rotates to 90 degrees to run along
                    // the 0.475 height. In tall rooms this test is false here, so the name stays
                    // at its 90-degree default.
                    if (getWidthExceedsBounds())
                        {
                            roomName.transform.localEulerAngles = rotEuler;
                            roomName.hasChanged = true;
                            roomName.ForceMeshUpdate();

                            return;
                        }
                }
            }
            else
            {
                roomName.text = "";
                roomName.ForceMeshUpdate();
                roomName.Disable();
            }
        }

        /// <summary>
        /// Static check used before a breach token is placed. It needs world data, and falls back
        /// to the selected mission when none is given. Investigate missions pass before the
        /// breachable check. Breachability is checked only after that. Capacity is checked only
        /// when a token is supplied, and a full partition still accepts a token already assigned to
        /// it.
        /// </summary>
        public static bool CanPartitionBeBreached(PartitionWorldControl ui, Mission mission = null, AgentTokenBase agentToken = null)
        {
            PartitionGameEntity partition = ui.Entity;

            if (partition.WorldData == null)
                return false;

            if (mission == null)
                mission = MissionPlanningWorldControl.SelectedMission;

            if (mission is Investigate)
                return true;

            if (!partition.IsBreachable)
                return false;

            if (agentToken != null)
            {
                // Breach placement data is built lazily, in the mission planning virtual screen's
                // local space.
                if (ui.breachTokenPlacement == null)
                    ui.GenerateTokenPlacementData(ref ui.breachTokenPlacement, MissionPlanningMapWorldControl.Instance.VirtualScreen, true, tokenSpacing);

                if (ui.breachTokenPlacement.IsFull)
                {
                    if (!ui.breachTokenPlacement.IsAssigned(agentToken))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fills the eight border points in four passes, one per side. Side k runs from corner k to
        /// corner k+1, with corner 3 wrapping back to corner 0. Corridors get each pair set to
        /// zero, which leaves empty segments instead of borders.
        /// </summary>
        private void GeneratePartitionBorders()
        {
            var corners = Geometry.Corners(rectTransform.rect);

            const int offset = 0;
            const int points = 8;

            bool isCorridor = Entity.WorldData.IsCorridor;

            int tempIndex = 0;
            int indexOffsetTemp = 0;

            Vector3 localOffset = new Vector3(0, 0, -0.0001F);

            for (int i = offset; i < points; i += 2)
            {
                BoxSpatial.Adjacencies adjacency = BoxSpatial.Adjacencies.NONE;
                switch (i)
                {
                    case 0:
                        adjacency = BoxSpatial.Adjacencies.IS_NORTH_OF;
                        break;
                    case 2:
                        adjacency = BoxSpatial.Adjacencies.IS_WEST_OF;
                        break;
                    case 4:
                        adjacency = BoxSpatial.Adjacencies.IS_SOUTH_OF;
                        break;
                    case 6:
                        adjacency = BoxSpatial.Adjacencies.IS_EAST_OF;
                        break;
                }

                Entity.GetPartitionInDirection(adjacency, out var adjacentPartition);

                bool shouldHaveBorder = true;
                if (isCorridor)
                    shouldHaveBorder = false;

                if (shouldHaveBorder)
                {
                    borderLines.points3[tempIndex] = (Vector3)corners[indexOffsetTemp] + localOffset;
                    borderLines.points3[tempIndex + 1] = (Vector3)corners[indexOffsetTemp == 3 ? 0 : indexOffsetTemp + 1] + localOffset;
                }
                else
                {
                    borderLines.points3[tempIndex] = Vector3.zero;
                    borderLines.points3[tempIndex + 1] = Vector3.zero;
                }

                tempIndex += 2;
                indexOffsetTemp++;
            }

            // Outdoor partitions keep their points but the line is switched off.
            borderLines.active = !Entity.WorldData.IsOutdoor;
            borderLines.SetColor(roomBorderColour);
            borderLines.DrawFixed3D(-Vector3.forward, 0.01F, 0.5f);
        }

        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
        }

        protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
        {
            base.OnUserInterfaceObjectMouseButtonDown(inputState);

            // Any button reaches the base handler above, but only the left button goes on to the
            // defence plan.
            if (!inputState.LeftMouseButton)
                return;

            Entity.OutputDebugString();
            // On the location map of the survivors' building, a click on a room opens its defence
            // plan.
            DefensePlanWorldGameState.TryShowDefensePlan(Entity.WorldData.Hierarchy.Parent as Location);
        }

        protected override void OnUserInterfaceObjectMouseEnter()
        {
            base.OnUserInterfaceObjectMouseEnter();
        }

        protected override void OnUserInterfaceObjectMouseExit()
        {
            base.OnUserInterfaceObjectMouseExit();
        }

        /// <summary>
        /// Initialise is called first so the canvas group and border line exist even before start.
        /// Outdoor partitions stay invisible and return before the room name is touched. Hidden and
        /// TownMap both hide the floorplan. LocationMap lays out the name once and follows the
        /// location's ShowFloorplan flag.
        /// </summary>
        public void SetShowState(LocationWorldControl.VisibilityStates state, bool forceRoomNames)
        {
            Initialise();

            if (Entity.WorldData == null)
                return;

            if (Entity.WorldData.IsOutdoor)
            {
                partitionCanvasGroup.alpha = 0;
                return;
            }

            // Requires the partition's hierarchy parent to be a Location; anything else makes this
            // a null dereference.
            var shouldShowFloorplan = (Entity.WorldData.Hierarchy.Parent as Location).Summary.ShowFloorplan;

            switch (state)
            {
                case LocationWorldControl.VisibilityStates.Hidden:
                    partitionCanvasGroup.alpha = 0;
                    borderLines.active = false;
                    break;
                case LocationWorldControl.VisibilityStates.TownMap:
                    partitionCanvasGroup.alpha = 0;
                    borderLines.active = false;
                    break;
                case LocationWorldControl.VisibilityStates.LocationMap:
                    if (!partitionNameGenerated)
                    {
                        SetPartitionName();
                        partitionNameGenerated = true;
                    }

                    partitionCanvasGroup.alpha = shouldShowFloorplan ? 1 : 0;
                    borderLines.active = shouldShowFloorplan;
                    break;
            }

            // Forced names show whenever text exists. Otherwise they also need the floorplan shown
            // and a map configuration other than LocationSnapshot.
            if (forceRoomNames)
                roomName.SetEnabledChecked(!string.IsNullOrEmpty(roomName.text));
            else
                roomName.SetEnabledChecked(shouldShowFloorplan && !string.IsNullOrEmpty(roomName.text) && MapWorldControl.MapConfiguration != MapWorldControl.MapConfigurations.LocationSnapshot);
        }

        /// <summary>
        /// Never means a token can't target this partition in the current state, and
        /// CanAcceptButFull means it is a valid target but at capacity.
        /// </summary>
        public enum PartitionTokenAcceptionStates
        {
            Never,
            CanAccept,
            CanAcceptButFull
        }

        /// <summary>
        /// The checks run in order and the first match wins: no loaded domain, no world data, not a
        /// room, or outdoor give Never. Defence states report full at MaximumTokens defending
        /// agents. Mission planning accepts only Breach or Investigate; Investigate always accepts.
        /// Breach needs the room in the plan's accessible rooms and counts the agents whose start
        /// room is this one. Any other state accepts.
        /// </summary>
        public PartitionTokenAcceptionStates PartitionTokenAcceptionState
        {
            get
            {
                if (!DomainGameEntity.IsDomainLoaded)
                    return PartitionTokenAcceptionStates.Never;

                if (Entity.WorldData == null)
                    return PartitionTokenAcceptionStates.Never;

                if (!Entity.WorldData.IsRoom)
                    return PartitionTokenAcceptionStates.Never;

                if (Entity.WorldData.IsOutdoor)
                    return PartitionTokenAcceptionStates.Never;

                if (GameStateManager.IsGameStateActive<LocationMapWorldGameState, DefensePlanWorldGameState>())
                {
                    // MaximumTokens is at least 1 here, because the domain-loaded check above
                    // rules out its -1 result.
                    if (Entity.AgentsDefendingInPartition >= MaximumTokens)
                        return PartitionTokenAcceptionStates.CanAcceptButFull;
                }
                else if (GameStateManager.IsGameStateActive<MissionPlanningWorldGameState>())
                {
                    Mission selectedMission = MissionPlanningWorldControl.SelectedMission;
                    if (!(selectedMission is Breach) && (!(selectedMission is Investigate)))
                        return PartitionTokenAcceptionStates.Never;

                    Investigate i = selectedMission as Investigate;
                    if (i != null)
                        return PartitionTokenAcceptionStates.CanAccept;

                    Breach b = selectedMission as Breach;

                    // Counts the Breach mission's assigned agents whose planned start room is this
                    // partition's room.
                    int startRoomsOnThisPartition = b.Assigned.CountOf(x => b.Plan.GetAgentStartRoom(x) == Entity.WorldData);
                    if (!b.Plan.AccessibleRooms.Contains(Entity.WorldData))
                        return PartitionTokenAcceptionStates.Never;

                    if (startRoomsOnThisPartition >= MaximumTokens)
                        return PartitionTokenAcceptionStates.CanAcceptButFull;
                }

                return PartitionTokenAcceptionStates.CanAccept;
            }
        }

        /// <summary>
        /// Tints the background as a drop hint while any token is dragged, but only in the three
        /// token states and when this partition can take tokens. The current colour is saved for
        /// OnTokenEndDrag.
        /// </summary>
        private void OnTokenStartDrag()
        {
            if (!GameStateManager.IsGameStateActive<LocationMapWorldGameState, MissionPlanningWorldGameState, DefensePlanWorldGameState>())
                return;

            if (PartitionTokenAcceptionState == PartitionTokenAcceptionStates.Never)
                return;

            tokenIsBeingDragged = true;
            preTokenDragColour = backgroundImage.color;
            backgroundImage.color = onSelectionBackgroundColour.WithAlpha(0.5F);
        }

        /// <summary>
        /// Restores the colour saved at drag start and clears the hover flag under the same two
        /// conditions as OnTokenStartDrag.
        /// </summary>
        private void OnTokenEndDrag()
        {
            if (!GameStateManager.IsGameStateActive<LocationMapWorldGameState, MissionPlanningWorldGameState, DefensePlanWorldGameState>())
                return;

            if (PartitionTokenAcceptionState == PartitionTokenAcceptionStates.Never)
                return;

            isTokenOver = false;
            tokenIsBeingDragged = false;
            backgroundImage.color = preTokenDragColour;
        }

        /// <summary>
        /// Each step is guarded by a null check, so this can be called from start, SetShowState and
        /// SetPositionAndDimensions in any order. The blood level starts at 0, so no blood shows
        /// until a blood method raises it.
        /// </summary>
        private void Initialise()
        {
            if (backgroundMaterial == null)
            {
                backgroundMaterial = MonoBehaviourBase.Instantiate(backgroundImage.material, false);
                backgroundImage.material = backgroundMaterial;
            }

            if (bloodMaterial == null)
            {
                bloodSprite = bloodImage.sprite;
                bloodMaterial = MonoBehaviourBase.Instantiate(bloodImage.material, false);
                bloodImage.material = bloodMaterial;
                bloodMaterial.SetFloat("_BloodLevel", 0);
            }

            if (borderLines == null)
            {
                // Eight points with the Discrete line type, so each consecutive pair is drawn as
                // an independent segment.
                borderLines = new VectorLine("Partition Border", new Vector3[8], borderLineMaterial, 1, LineType.Discrete, Joins.None);
                borderLines.textureScale = 8;
                borderLines.continuousTexture = true;
                borderLines.layer = gameObject.layer;
                // Drawn with the map's virtual camera on this object's layer and parented here, so
                // it moves with the partition.
                borderLines.renderCamera = MapWorldControl.Instance.VirtualScreen.VirtualCamera;
                borderLines.maxWeldDistance = 32;
                borderLines.vectorObject.transform.parent = transform;
                borderLines.vectorObject.transform.localPosition = Vector3.zero;
            }

            if (partitionCanvasGroup == null)
                partitionCanvasGroup = GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Matches the rect and collider to the given rect, keeping the collider's depth, and
        /// centres it on the rect's centre. Outdoor areas get no visuals. Corridors get a faint
        /// fixed-pattern background. Rooms get random texture scale and offset on both materials so
        /// that neighbours differ. The partition starts fully transparent until SetShowState
        /// reveals it.
        /// </summary>
        public void SetPositionAndDimensions(Rect worldRect)
        {
            Initialise();

            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, worldRect.width);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, worldRect.height);
            rectTransform.anchoredPosition = worldRect.center;

            boxCollider.size = new Vector3(worldRect.width, worldRect.height, boxCollider.size.z);

            PartitionGameEntity p = Entity;
            Color c = colour;

            if (p.WorldData.IsOutdoor)
            {
                backgroundImage.Disable();
                bloodImage.Disable();
                roomName.Disable();
            }
            else
            {
                // Corridors keep 30% of the background colour's alpha; with a base alpha of 1 that
                // is 0.3.
                backgroundImage.color = p.WorldData.IsCorridor ? backgroundColour.WithAlpha(backgroundColour.a * 0.3F) : backgroundColour;

                if (p.WorldData.IsCorridor)
                {
                    backgroundMaterial.mainTextureScale = Vector2.one * 0.3F;
                    backgroundMaterial.mainTextureOffset = Vector2.one;
                }
                else
                {
                    // Scale is drawn from 0.5 to 0.75 and each offset axis from -8 to 8,
                    // independently for the background and the blood material.
                    backgroundMaterial.mainTextureScale = Vector2.one * Rng.Range(0.5F, 0.75F);
                    backgroundMaterial.mainTextureOffset = new Vector2(Rng.Range(-8F, 8F), Rng.Range(-8F, 8F));

                    bloodMaterial.mainTextureScale = Vector2.one * Rng.Range(0.5F, 0.75F);
                    bloodMaterial.mainTextureOffset = new Vector2(Rng.Range(-8F, 8F), Rng.Range(-8F, 8F));
                }

                backgroundImage.Enable();
                roomName.SetEnabledChecked(!string.IsNullOrEmpty(roomName.text));
            }

            normalColour = c;

            partitionCanvasGroup.alpha = 0;

            // Borders are built only once the sector has loaded, through OnPostSectorLoad, which
            // then removes this listener.
            MapGameEntity.OnPostSectorLoad.AddListener(OnPostSectorLoad);
        }

        /// <summary>
        /// Hooks the drag start and end events of every AgentTokenGameEntity found in the root at
        /// this moment, and subscribes to options changes so the room name is relaid out.
        /// OnGameEntityRecycle undoes the same subscriptions.
        /// </summary>
        private void OnGameEntityReuse()
        {
            GameStateManager.OnGameStateActivation -= GameStateManager_OnGameStateActivation;
            GameOptionsManager.OnGameOptionsChanged += GameOptionsManager_OnGameOptionsChanged;

            IEnumerable<AgentTokenGameEntity> gameEntityComponents = MonoBehaviourBase.FindComponentsInRootOfType<AgentTokenGameEntity>();
            foreach (var c in gameEntityComponents)
            {
                c.UserInterface.OnTokenStartDragOperation.AddListener(OnTokenStartDrag);
                c.UserInterface.OnTokenEndDragOperation.AddListener(OnTokenEndDrag);
            }
        }

        /// <summary>
        /// Returns the partition to its unused state: it stops the blood sequence, hides the border
        /// and drops both placement data sets so they are rebuilt for new dimensions. It clears the
        /// name flag and the cached capacity, and removes the subscriptions made in
        /// OnGameEntityReuse.
        /// </summary>
        private void OnGameEntityRecycle()
        {
            TweenUtilities.NullTween(ref bloodTween);

            borderLines.active = false;

            defenseTokenPlacement = null;
            breachTokenPlacement = null;

            partitionNameGenerated = false;

            maxTokensOnPartition = -1;

            GameOptionsManager.OnGameOptionsChanged -= GameOptionsManager_OnGameOptionsChanged;
            IEnumerable<AgentTokenGameEntity> gameEntityComponents = MonoBehaviourBase.FindComponentsInRootOfType<AgentTokenGameEntity>();
            foreach (var c in gameEntityComponents)
            {
                c.UserInterface.OnTokenStartDragOperation.RemoveListener(OnTokenStartDrag);
                c.UserInterface.OnTokenEndDragOperation.RemoveListener(OnTokenEndDrag);
            }
        }

        /// <summary>
        /// Skips entities that no longer exist; otherwise it relays out the room name so font scale
        /// and fitting follow the new options.
        /// </summary>
        private void GameOptionsManager_OnGameOptionsChanged()
        {
            if (!GameEntityManager.DoesEntityExist(Entity))
                return;

            SetPartitionName();
        }

        public void GenerateBreachingTokenPlacementData(ref AgentTokenBase.TokenPlacementData placementData, VirtualScreenWorldControl mapVirtualScreen)
        {
            if (placementData != null)
                return;
        }

        /// <summary>
        /// Capacity is how many spacing steps fit along the longer side, clamped to 1..5. The same
        /// step, along transform.right or up, becomes the slot offset. Example: map scale 1 gives a
        /// step of 0.04, so a 0.15 × 0.1 room fits floor(3.75) = 3 tokens along right, and a
        /// 0.5-wide room clamps 12 down to 5. With no domain loaded it returns -1 without caching.
        /// </summary>
        private int GetMaximumTokens()
        {
            if (!DomainGameEntity.IsDomainLoaded)
                return -1;

            if (maxTokensOnPartition < 0)
            {
                float actualTokenSpacingSize = GameEntityManager.Controller<MapGameEntity>.Instance.ModelToWorldScale * tokenSpacing;

                if (rectTransform.rect.width > rectTransform.rect.height)
                {
                    defensePlanPlacementOffset = transform.right * actualTokenSpacingSize;
                    maxTokensOnPartition = (int)(rectTransform.rect.width / actualTokenSpacingSize);
                }
                else
                {
                    defensePlanPlacementOffset = transform.up * actualTokenSpacingSize;
                    maxTokensOnPartition = (int)(rectTransform.rect.height / actualTokenSpacingSize);
                }
                maxTokensOnPartition = Mathf.Clamp(maxTokensOnPartition, 1, 5);
            }
            return maxTokensOnPartition;
        }

        public int MaximumTokens
        {
            get
            {
                return GetMaximumTokens();
            }
        }

        /// <summary>
        /// Centre of the partition as projected onto the virtual screen, stored when defence
        /// placement data is generated.
        /// </summary>
        private VirtualScreenWorldControl.VirtualScreenPositionData defensePlanPartitionCentre;
        /// <summary>
        /// Distance and direction between neighbouring token slots. It is set only by
        /// GetMaximumTokens, so MaximumTokens must be read before this is used.
        /// </summary>
        private Vector3 defensePlanPlacementOffset;

        /// <summary>
        /// Token spacing in model units; GetMaximumTokens multiplies it by the map's model-to-world
        /// scale.
        /// </summary>
        private const float tokenSpacing = 0.04F;
        /// <summary>
        /// Lazily built slot sets: defenceTokenPlacement is in world space on the map's virtual
        /// screen, and breachTokenPlacement is local to the mission planning virtual screen.
        /// Recycling sets both to null.
        /// </summary>
        private AgentTokenBase.TokenPlacementData defenseTokenPlacement;
        private AgentTokenBase.TokenPlacementData breachTokenPlacement;

        /// <summary>
        /// Builds the token slots once; existing data is left as is. Slots are spaced evenly around
        /// the partition centre along the placement offset. Odd counts include the centre, and even
        /// counts sit on half steps, so four slots land at -1.5, -0.5, 0.5 and 1.5 steps. Each slot
        /// is projected through the virtual screen to a world position and normal.
        /// </summary>
        public void GenerateDefensePlanTokenPlacementData(ref AgentTokenBase.TokenPlacementData placementData, VirtualScreenWorldControl mapVirtualScreen, float spacing = 0.04F, bool local = false)
        {
            if (placementData != null)
                return;

            defensePlanPartitionCentre = mapVirtualScreen.GetWorldPositionAndNormalForVirtualPosition(transform.position);

            // Read before the offset is used, because this call is what sets
            // defensePlanPlacementOffset.
            int maxTokensOnGround = MaximumTokens;

            List<Vector3> positions = new List<Vector3>();
            switch (maxTokensOnGround)
            {
                case 1:
                    positions.Add(transform.position);
                    break;
                case 2:
                    positions.Add(transform.position + defensePlanPlacementOffset * 0.5F);
                    positions.Add(transform.position - defensePlanPlacementOffset * 0.5F);
                    break;
                case 3:
                    positions.Add(transform.position);
                    positions.Add(transform.position + defensePlanPlacementOffset);
                    positions.Add(transform.position - defensePlanPlacementOffset);
                    break;
                case 4:
                    positions.Add(transform.position + defensePlanPlacementOffset * 0.5F);
                    positions.Add(transform.position - defensePlanPlacementOffset * 0.5F);
                    positions.Add(transform.position + defensePlanPlacementOffset * 1.5F);
                    positions.Add(transform.position - defensePlanPlacementOffset * 1.5F);
                    break;
                case 5:
                    positions.Add(transform.position);
                    positions.Add(transform.position + defensePlanPlacementOffset);
                    positions.Add(transform.position - defensePlanPlacementOffset);
                    positions.Add(transform.position + defensePlanPlacementOffset * 2F);
                    positions.Add(transform.position - defensePlanPlacementOffset * 2F);
                    break;
                default:
                    // Reached when MaximumTokens returns -1 because no domain is loaded.
                    throw new InvalidOperationException("Max token placement count is invalid! Should be between 1-5, was" + maxTokensOnGround);
            }

            List<Vertex> vertexLayouts = new List<Vertex>();

            for (int i = 0; i < positions.Count; i++)
            {
                VirtualScreenWorldControl.VirtualScreenPositionData positionAndNormalData = mapVirtualScreen.GetWorldPositionAndNormalForVirtualPosition(positions[i]);
                // Local data is stored relative to the virtual screen's transform;
                // PlaceTokenOnPartition converts it back to world space.
                Vector3 calculatedPosition = local ? mapVirtualScreen.transform.InverseTransformPoint(positionAndNormalData.WorldPosition) : positionAndNormalData.WorldPosition;
                vertexLayouts.Add(new Vertex(calculatedPosition, positionAndNormalData.Normal));
            }

            placementData = new AgentTokenBase.TokenPlacementData(vertexLayouts, local);
        }

        /// <summary>
        /// Creates the data only when the reference is null, by building the evenly spaced slot
        /// layout.
        /// </summary>
        public void GenerateTokenPlacementData(ref AgentTokenBase.TokenPlacementData placementData, VirtualScreenWorldControl mapVirtualScreen, bool local, float spacing = 0.04F)
        {
            if (placementData != null)
                return;

            GenerateDefensePlanTokenPlacementData(ref placementData, mapVirtualScreen, spacing, local);
        }

        /// <summary>
        /// Makes sure slots exist, parents the token, and moves it to the first free slot if one
        /// can be assigned. It can also record this room as the agent's start room in the parent
        /// location's defence plan. The breach arrows are refreshed at the end.
        /// </summary>
        public void PlaceTokenOnPartition( AgentTokenBase agentToken, ref AgentTokenBase.TokenPlacementData placementData, VirtualScreenWorldControl mapVirtualScreen, Transform parent, bool updateDefensePlan, bool local)
        {
            GenerateTokenPlacementData(ref placementData, mapVirtualScreen,local, tokenSpacing);

            agentToken.transform.SetParent(parent, false);

            Vertex pos;
            if (placementData.AssignTokenToFreePosition(agentToken, out pos))
            {
                Vector3 actualPosition = pos.Position;
                var rot = Quaternion.FromToRotation(Vector3.zero, pos.Normal);

                // Local slots are stored in the virtual screen's space, so they are converted back
                // to world space before being applied.
                if (local)
                    actualPosition = mapVirtualScreen.transform.TransformPoint(actualPosition);

                agentToken.transform.position = actualPosition;
                agentToken.transform.rotation = rot;
            }

            if (updateDefensePlan)
            {
                var worldData = agentToken.Entity.WorldData;
                var parentLocation = Entity.WorldData.Hierarchy.Parent as Location;
                parentLocation.Combat.ZombieDefensePlan.SetAgentStartRoom(worldData, Entity.WorldData);
            }

            UpdateBreachArrows();
        }

        IAcceptsAgentToken IAcceptsAgentToken.ActingAgentTokenHolder
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Tokens can be dropped here only in location-map, mission-planning or defence-plan
        /// states.
        /// </summary>
        bool IAcceptsAgentToken.IsValidForGameState<TGameState>(TGameState gameState)
        {
            return gameState is LocationMapWorldGameState || gameState is MissionPlanningWorldGameState || gameState is DefensePlanWorldGameState;
        }

        /// <summary>
        /// Picking a token up from a partition is always allowed and needs no failure callback.
        /// </summary>
        bool IAcceptsAgentToken.TryPickUpToken(AgentTokenBase agentToken, out Action<AgentTokenBase> onPlacementFailure)
        {
            onPlacementFailure = null;
            return true;
        }

        /// <summary>
        /// Accepts only rooms. In defence states, a full partition or a token already here is
        /// refused, and otherwise the token is placed and the defence plan updated. In mission
        /// planning the room must be breachable and must have a free slot, and the selected mission
        /// must be a Breach. The token is placed without touching the defence plan, and the start
        /// room is recorded in the breach plan. Defence states are checked first; any other state
        /// returns false.
        /// </summary>
        bool IAcceptsAgentToken.TryPlaceToken(AgentTokenBase agentToken)
        {
            if (!Entity.WorldData.IsRoom)
                return false;

            if (GameStateManager.IsGameStateActive<LocationMapWorldGameState, DefensePlanWorldGameState>())
            {
                GenerateTokenPlacementData(ref defenseTokenPlacement, MapWorldControl.Instance.VirtualScreen, false, tokenSpacing);

                bool tokenAlreadyAssignedToPartition = defenseTokenPlacement.IsAssigned(agentToken);

                if (defenseTokenPlacement.IsFull && !tokenAlreadyAssignedToPartition)
                {
                    Debugging.Log("[TOKEN] Token not placed on partition, no spots available.");
                    return false;
                }
                else if (tokenAlreadyAssignedToPartition)
                    return false;

                PlaceTokenOnPartition(agentToken, ref defenseTokenPlacement, MapWorldControl.Instance.VirtualScreen, MapWorldControl.Instance.WorldMapObjectsAnchor, true, false);

                return true;
            }

            if (GameStateManager.IsGameStateActive<MissionPlanningWorldGameState>())
            {
                if (!CanPartitionBeBreached(this, null, agentToken))
                    return false;

                GenerateTokenPlacementData(ref breachTokenPlacement, MissionPlanningMapWorldControl.Instance.VirtualScreen, true, tokenSpacing);

                bool tokenAlreadyAssignedToPartition = breachTokenPlacement.IsAssigned(agentToken);

                if (breachTokenPlacement.IsFull && !tokenAlreadyAssignedToPartition)
                {
                    Debugging.Log("[TOKEN] Token not placed on partition, no spots available.");
                    return false;
                }
                else if (tokenAlreadyAssignedToPartition)
                    return false;

                var breachMission = MissionPlanningWorldControl.SelectedMission as Breach;

                if (breachMission == null)
                    return false;

                // Placed under the mission planning control with local slots, and
                // updateDefensePlan is false so the location's defence plan is left unchanged.
                PlaceTokenOnPartition(agentToken, ref breachTokenPlacement, MissionPlanningMapWorldControl.Instance.VirtualScreen, MissionPlanningWorldControl.Instance .transform, false, true);

                breachMission.Plan.SetAgentStartRoom(agentToken.Entity.WorldData, Entity.WorldData);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Frees the token's slot in the placement data for the active state, creating the data if
        /// it is missing. Only mission planning refreshes the breach arrows. Neither plan's start
        /// room is changed here.
        /// </summary>
        void IAcceptsAgentToken.RemoveToken(AgentTokenBase agentToken)
        {
            if (GameStateManager.IsGameStateActive<LocationMapWorldGameState, DefensePlanWorldGameState>())
            {
                GenerateTokenPlacementData(ref defenseTokenPlacement, MapWorldControl.Instance.VirtualScreen, false, tokenSpacing);
                defenseTokenPlacement.ReleaseFreePosition(agentToken);
            }
            else if (GameStateManager.IsGameStateActive<MissionPlanningWorldGameState>())
            {
                GenerateTokenPlacementData(ref breachTokenPlacement, MissionPlanningMapWorldControl.Instance.VirtualScreen, true, tokenSpacing);
                breachTokenPlacement.ReleaseFreePosition(agentToken);

                UpdateBreachArrows();
            }
        }

        /// <summary>
        /// In mission planning, a partition that can never accept tokens is dimmed: the name to 30%
        /// alpha and the background to 15%. Otherwise the name returns to full alpha and the
        /// background to the drag tint or the base colour. Passing true skips the state check and
        /// always restores.
        /// </summary>
        public void UpdateBreachAccessibility(bool ignoreGameState = false)
        {
            bool setUnusable = false;

            if (!ignoreGameState)
            {
                if (GameStateManager.IsGameStateActive<MissionPlanningWorldGameState>())
                    setUnusable = PartitionTokenAcceptionState == PartitionTokenAcceptionStates.Never;
            }


            if (setUnusable)
            {
                roomName.color = roomName.color.WithAlpha(0.3F);
                backgroundImage.color = backgroundImage.color.WithAlpha(0.15F);
            }
            else
            {
                roomName.color = roomName.color.WithAlpha(1);
                backgroundImage.color = tokenIsBeingDragged ? onSelectionBackgroundColour.WithAlpha(0.5F) : backgroundColour;
            }
        }

        /// <summary>
        /// Shows breaching arrows on as many of this room's adjacent windows as there are used
        /// breach slots, and hides the rest. Arrows appear only while planning a Breach mission
        /// with at least one token placed. Example: 2 placed tokens and 3 windows give arrows on
        /// the first two windows in query order and none on the third.
        /// </summary>
        private void UpdateBreachArrows()
        {
            bool isBreach = GameStateManager.IsGameStateActive<MissionPlanningWorldGameState>()
                && MissionPlanningMapWorldControl.CurrentMissionMapPosition == MissionPlanningMapWorldControl.MissionMapPositions.Planning
                && breachTokenPlacement != null
                && breachTokenPlacement.UsedPositions > 0
                && MissionPlanningWorldControl.SelectedMission is Breach;

            // A window counts as adjacent when this room is on either side of its entrance.
            Query<PortalGameEntity> adjacentWindows = GameEntityManager.GetEntitiesOfType<PortalGameEntity>().Where(x => x.EntranceWorldData != null && x.PortalType == PortalGameEntity.PortalTypes.Window
                && (x.EntranceWorldData.RoomA == Entity.WorldData || x.EntranceWorldData.RoomB == Entity.WorldData));

            int remainingWindowsToHide = isBreach && breachTokenPlacement != null ? breachTokenPlacement.UsedPositions : 0;

            foreach (var window in adjacentWindows.Consume())
            {
                if (isBreach && remainingWindowsToHide > 0)
                {
                    window.UserInterface.ShowBreachingRoomArrow();
                }
                else
                {
                    window.UserInterface.HideBreachingRoomArrow();
                }

                // Decremented on every pass, so it can go negative; any value of 0 or below hides
                // the arrow.
                remainingWindowsToHide--;
            }
        }

        /// <summary>
        /// Hover flag, so repeated enter or leave calls don't reapply the tint. Entering shows the
        /// full selection colour, leaving returns to the half-alpha drag tint, and OnTokenEndDrag
        /// clears it.
        /// </summary>
        private bool isTokenOver = false;
        void IAcceptsAgentToken.OnTokenEnter(AgentTokenBase agentToken)
        {
            if (PartitionTokenAcceptionState == PartitionTokenAcceptionStates.Never)
                return;

            if (isTokenOver)
                return;

            isTokenOver = true;
            backgroundImage.color = onSelectionBackgroundColour;
        }

        void IAcceptsAgentToken.OnTokenLeave(AgentTokenBase agentToken)
        {
            if (PartitionTokenAcceptionState == PartitionTokenAcceptionStates.Never)
                return;

            if (!isTokenOver)
                return;

            isTokenOver = false;
            backgroundImage.color = onSelectionBackgroundColour.WithAlpha(0.5F);
        }
    }
}
