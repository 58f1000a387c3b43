/*
 * Draws one entrance on the location map and plays its map animations. SetPositionAndDimensions
 * lays out the sprite and overlay icons from the entity's rect and subscribes OnSectorLoad. For
 * windows and exterior doors, OnSectorLoad then sets the outward direction, moves the attack
 * arrows just outside, picks the default arrow and unsubscribes itself. SetShowState shows or
 * hides the portal and its status icons. Zombie icons are placed along ToOutsideDirection and
 * pooled between freeImages and activeImages. The attack and breach DOTween sequences stay in
 * runningTweens until they complete or CleanUpCinematics clears them.
 */
using Dalrolin.Linq;
using UnityEngine;
using UnityEngine.UI;
using Dalrolin.Unity.UserInterface;
using Dalrolin.Unity.GameStates;

using DG.Tweening;
using Assets.Scripts.WorldData.Places;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Core;
using System.Collections.Generic;
using UnityEngine.Events;
using static Dalrolin.Unity.UserInterface.UserInterfaceObject;

namespace ZafehouseDiaries.Unity.Entities
{
    using PortalTypes = PortalGameEntity.PortalTypes;

    public class PortalWorldControl : WorldControl<PortalGameEntity> {
        [CacheComponent]
        RectTransform rectTransform;

        [SerializeField]
        Image roomImage;
        [SerializeField]
        Sprite windowSprite, doorSprite, exDoorSprite;
        [SerializeField]
        Image doorSecured, doorFortified, trapIcon, breachedDoor;
        [SerializeField]
        Color doorColour;

        [SerializeField]
        List<Image> attackArrows;

        [CacheComponent]
        CanvasGroup portalCanvasGroup;

        /// <summary>
        /// Pool of deactivated zombie icons waiting for reuse; activeImages holds the icons
        /// currently placed, and CleanUpOutsideZombies moves them back here.
        /// </summary>
        Stack<Image> freeImages = new Stack<Image>();
        HashSet<Image> activeImages = new HashSet<Image>();

        protected override void OnWorldControlStart() {
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateActivation;

        }
        private void GameStateManager_OnGameStateDeactivation(GameState gameState) {
        }
        private void GameStateManager_OnGameStateActivation(GameState gameState) {
        }
        /// <summary>
        /// Uses the arrow chosen in OnSectorLoad, or index 0 if that has not run for this portal.
        /// </summary>
        public void ShowBreachingRoomArrow() {
            attackArrows[defaultArrowIndex].Enable();
        }
        public void HideBreachingRoomArrow() {
            attackArrows[defaultArrowIndex].Disable();
        }
        /// <summary>
        /// Hidden and TownMap both make the portal fully transparent; LocationMap shows it only
        /// when the location summary has ShowFloorplan set.
        /// </summary>
        public void SetShowState(LocationWorldControl.VisibilityStates state) {
            switch (state) {
                case LocationWorldControl.VisibilityStates.Hidden:
                    portalCanvasGroup.alpha = 0;
                    break;
                case LocationWorldControl.VisibilityStates.TownMap:
                    portalCanvasGroup.alpha = 0;
                    break;
                case LocationWorldControl.VisibilityStates.LocationMap:
                    bool isTrapped = Entity.EntranceWorldData.Trap != null;
                    // This is the image dimmed to 0.75 alpha when the entrance is trapped:
                    // roomImage normally, breachedDoor once the entrance is destroyed.
                    Image deactivatedImage = roomImage;
                    if (!Entity.EntranceWorldData.Entrances.Location.Summary.ShowFloorplan) {
                        portalCanvasGroup.alpha = 0;
                        break;
                    }
                    // Every overlay is reset to transparent first, so the status switch below
                    // turns on at most one of them; any other status leaves just the room image
                    // and the trap icon.
                    portalCanvasGroup.alpha = 1;
                    roomImage.color = roomImage.color.WithAlpha(1);
                    breachedDoor.color = breachedDoor.color.WithAlpha(0);
                    doorSecured.color = doorSecured.color.WithAlpha(0);
                    doorFortified.color = doorFortified.color.WithAlpha(0);
                    trapIcon.color = trapIcon.color.WithAlpha(isTrapped ? 1 : 0);


                    switch (Entity.EntranceWorldData.Status) {
                        case Entrance.Statuses.DESTROYED:
                            roomImage.color = roomImage.color.WithAlpha(0);
                            breachedDoor.color = breachedDoor.color.WithAlpha(1);
                            deactivatedImage = breachedDoor;
                            break;
                        case Entrance.Statuses.SECURED:
                            doorSecured.color = doorSecured.color.WithAlpha(1);
                            break;
                        case Entrance.Statuses.FORTIFIED:
                            doorFortified.color = doorFortified.color.WithAlpha(1);
                            break;
                    }

                    // Example: a trapped, destroyed door ends with the room image at alpha 0,
                    // breachedDoor at 0.75 and the trap icon at 1.
                    if (isTrapped) {
                        deactivatedImage.color = deactivatedImage.color.WithAlpha(0.75f);
                    }
                    break;
            }
        }

        protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState) {
            base.OnUserInterfaceObjectMouseButtonDown(inputState);
        }
        public void UpdatePriority() {
        }
        protected override void OnUserInterfaceObjectMouseExit() {
            base.OnUserInterfaceObjectMouseExit();
            // Scale is reset to 1 whenever the pointer leaves.
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Example: a 0.2 by 0.05 rect gives a dimension of 0.2. The secured and fortified icons
        /// are sized 0.2 and raised to y 0.2, the trap icon is sized 0.18 and centred, breachedDoor
        /// is sized 0.4, and each arrow is sized 0.8.
        /// </summary>
        public void SetPositionAndDimensions(Rect worldRect) {
            UI.SetSizeWithCurrentAnchors(rectTransform, worldRect.size);
            rectTransform.anchoredPosition = worldRect.center;

            // Undefined matches no case, so the sprite is left as it was.
            switch (Entity.PortalType) {
                case PortalTypes.DoorExterior:
                    roomImage.sprite = exDoorSprite;
                    break;
                case PortalTypes.DoorInterior:
                    roomImage.sprite = doorSprite;
                    break;
                case PortalTypes.Window:
                    roomImage.sprite = windowSprite;
                    break;
            }
            roomImage.color = doorColour;
            normalColour = doorColour;
            float dimension = Mathf.Max(worldRect.width, worldRect.height);
            UI.SetSizeWithCurrentAnchors(doorSecured.rectTransform, dimension);
            doorSecured.rectTransform.anchoredPosition = new Vector2(doorSecured.rectTransform.anchoredPosition.x, dimension);
            doorSecured.color = doorSecured.color.WithAlpha(0);

            UI.SetSizeWithCurrentAnchors(doorFortified.rectTransform, dimension);
            doorFortified.rectTransform.anchoredPosition = new Vector2(doorFortified.rectTransform.anchoredPosition.x, dimension);
            doorFortified.color = doorFortified.color.WithAlpha(0);

            UI.SetSizeWithCurrentAnchors(trapIcon.rectTransform, dimension * 0.9f);
            trapIcon.color = trapIcon.color.WithAlpha(0);
            // While the trap icon is detached, its zero local rotation is a zero world rotation.
            // Reattaching keeps that world rotation, so the icon stays upright even if the portal
            // is rotated.
            trapIcon.transform.SetParent(null);
            trapIcon.transform.localEulerAngles = Vector3.zero;
            trapIcon.transform.SetParent(transform);
            trapIcon.rectTransform.anchoredPosition = Vector2.zero;

            UI.SetSizeWithCurrentAnchors(breachedDoor.rectTransform, dimension * 2);


            // Arrows start disabled because PlayAttackAnimation only picks from disabled arrows.
            foreach (var arrow in attackArrows) {
                UI.SetSizeWithCurrentAnchors(arrow.rectTransform, dimension * 4);
                arrow.enabled = false;
            }
            Dalrolin.Unity.GameObjects.Activate(gameObject);
            // Fetches the CanvasGroup here if the cached component has not been filled in yet.
            if (portalCanvasGroup == null) {
                portalCanvasGroup = GetComponent<CanvasGroup>();
            }
            portalCanvasGroup.alpha = 1;

            // OnSectorLoad removes itself, so each call here yields at most one run after the next
            // sector load.
            MapGameEntity.OnPostSectorLoad.AddListener(OnSectorLoad);
        }


        /// <summary>
        /// Zero until OnSectorLoad sets it, and it is only ever set for windows and exterior doors.
        /// While it is zero, every zombie icon lands exactly on the portal.
        /// </summary>
        public Vector3 ToOutsideDirection { get; private set; }

        public void ReconDataToPlacedIcon(DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData.IconData data, LocationWorldControl location) {
            // Passes null recon data so the newly placed icon is not saved a second time.
            PlaceZombie(location,null);
        }
        void PlaceZombie(LocationWorldControl location, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData) {
            Image zombieIcon = null;
            // Reuses a pooled icon when one is free; otherwise it clones zombieTemplate.
            if(freeImages.Count == 0) {
                zombieIcon = zombieTemplate.Instantiate<Image>(false);
            } else zombieIcon = freeImages.Pop();

            float sss = MapGameEntity.CalculateMapCellSize();
            zombieIcon.transform.SetParent(location.transform);
            zombieIcon.gameObject.Activate();
            zombieIcon.transform.localPosition = Vector3.zero;
            zombieIcon.transform.localEulerAngles = zombieTemplate.transform.localEulerAngles;
            zombieIcon.transform.localScale = zombieTemplate.transform.localScale;
            zombieIcon.sprite = zombieTemplate.sprite;
            // The icon is sized to three quarters of a map cell.
            zombieIcon.rectTransform.SetSizeWithCurrentAnchors(sss * 0.75f);
            // The mean of two random values clusters around 0.5, so angles near the straight-out
            // direction are the most likely. For example, 0.5 gives 0° and 0.25 gives -40°, within
            // a spread of -80° to 80°.
            float random = (Rng.Value + Rng.Value)/2;
            float angle = Mathf.Lerp(-80f, 80f, random) ;
            Vector3 direction = Quaternion.Euler(0, 0, angle) * this.ToOutsideDirection;
            // The icon lands 0.25 to 3 map cells from the portal, measured in world space from the
            // portal's position.
            float offset = sss*Rng.Range(0.25f, 3);
            Vector3 targetPosition = this.transform.position + direction * offset;
            zombieIcon.transform.position = targetPosition;
            activeImages.Add(zombieIcon);
            if (reconData != null) {
                reconData.SaveIcon(zombieIcon, this.Entity.EntranceWorldData);
            }
        }
        public void DrawZombiesOutsideEntrance(int count, LocationWorldControl location, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData) {
            if (count == 0) {
                return;
            }
            // Draws at most 12 icons; a negative count skips the loop.
            count = Mathf.Min(count, 12);
            for (int i = 0; i < count; i++) {
                PlaceZombie(location, reconData);
            }
        }
        public void CleanUpOutsideZombies() {
            // Icons keep their location parent; PlaceZombie reparents them when they are reused.
            foreach (var img in activeImages) {
                freeImages.Push(img);
                img.gameObject.Deactivate();
            }
            activeImages.Clear();
        }
        static float portalColliderZ = -1;
        /// <summary>
        /// Static, so one dictionary is shared by every portal control; only
        /// ClearSharedTokenPlacementData empties it.
        /// </summary>
        static Dictionary<Partition, AgentTokenBase.TokenPlacementData> sharedTokenPlacementData = new Dictionary<Partition, AgentTokenBase.TokenPlacementData>();
        private void OnSectorLoad() {
            const float TOKEN_OUTSIDE_DISTANCE = 0.05f;
            // Interior doors skip this block, so their ToOutsideDirection and arrow positions stay
            // unchanged.
            if (Entity.PortalType == PortalTypes.Window || Entity.PortalType == PortalTypes.DoorExterior) {
                var sectorgameEnt = MapGameEntity.WorldDataToEntity(Entity.WorldData);

                Vector2 outsideDirection;
                Partition outsidePartition, insidePartition;
                // The direction's sign flips on RoomA.IsOutdoor: it is Position1 minus Position2
                // when that is true and the reverse otherwise, normalised to unit length.
                if (Entity.EntranceWorldData.RoomA.IsOutdoor) {
                    outsidePartition = Entity.EntranceWorldData.RoomB;
                     insidePartition = Entity.EntranceWorldData.RoomA;
                    outsideDirection = (Entity.EntranceWorldData.Position1 - Entity.EntranceWorldData.Position2).normalized;
                } else {
                    outsidePartition = Entity.EntranceWorldData.RoomA;
                    insidePartition = Entity.EntranceWorldData.RoomB;
                    outsideDirection = (Entity.EntranceWorldData.Position2 - Entity.EntranceWorldData.Position1).normalized;
                }
                ToOutsideDirection = outsideDirection;
                // Every arrow is moved to the same world point, 0.05 units along the direction
                // from the portal.
                Vector3 tokenPosition = transform.position + ((Vector3)outsideDirection * TOKEN_OUTSIDE_DISTANCE);
                foreach(var arrow in attackArrows) {
                    arrow.rectTransform.position = tokenPosition;
                }

                // This picks the arrow that ShowBreachingRoomArrow and HideBreachingRoomArrow use.
                defaultArrowIndex = NumericUtilities.Random(0,2,4);
            }
            // Unsubscribes for every portal type, including the ones skipped above.
            MapGameEntity.OnPostSectorLoad.RemoveListener(OnSectorLoad);
        }
        public static void ClearSharedTokenPlacementData() {
            sharedTokenPlacementData.Clear();
        }
        /// <summary>
        /// Because the test is "not DoorInterior", windows, exterior doors and Undefined portals
        /// all match.
        /// </summary>
        public static PortalGameEntity GetExteriorPortalForPartition(Partition partition) {
            // Returns the first portal touching the partition that is not an interior door,
            // or null if none does.
            return (GameEntityManager.GetEntitiesOfType<PortalGameEntity>().FirstOrDefault((x => x.PortalType != PortalTypes.DoorInterior &&
                (x.EntranceWorldData.RoomA == partition || x.EntranceWorldData.RoomB == partition))));
        }
        private AgentTokenBase.TokenPlacementData GetPlacementDataForInteriorPartition() {
            return null;
        }
        private PartitionGameEntity GetInteriorPartitionEntity() {
            var location = MapGameEntity.WorldDataToEntity(Entity.WorldData);
            // Uses RoomA if it is a room, otherwise RoomB.
            if (Entity.EntranceWorldData.RoomA.IsRoom)
                return location.WorldDataToEntity(Entity.EntranceWorldData.RoomA);
            return location.WorldDataToEntity(Entity.EntranceWorldData.RoomB);
        }
        private void PlaceTokenOnPortal(AgentTokenBase token, bool updateBreachRoom) {

        }
        HashSet<Sequence> runningTweens = new HashSet<Sequence>();
        /// <summary>
        /// True while any attack or breach sequence is still running.
        /// </summary>
        public bool IsAnimating => runningTweens.Count > 0;
        public void PlayAttackAnimation(float durationMod = 1, float vibration = 10) {
            // Picks at random among the arrows that are not already animating, and returns early
            // when the pick yields null.
            Image attackArrow = attackArrows.Where(x => x.enabled == false).Random();
            if (attackArrow == null) {
                return;
            }
            // Zero means "not cached yet", so the first call stores the start position and the
            // unit direction toward the anchor origin for all later calls.
            if (startArrowPosition == Vector2.zero) {
                startArrowPosition = attackArrow.rectTransform.anchoredPosition;
            }
            if (toEntranceVector == Vector2.zero) {
                toEntranceVector = (Vector2.zero - attackArrow.rectTransform.anchoredPosition).normalized;
            }
            attackArrow.rectTransform.anchoredPosition = startArrowPosition;
            // breachedDoor.enabled is set only by PlayBreachAnimation and cleared by
            // CleanUpCinematics; SetShowState changes only its alpha. A breached portal shows a
            // red arrow that passes the origin by half its height. Otherwise the arrow is blue and
            // stops at the origin.
            Color arrowColor = breachedDoor.enabled ? Color.red.WithAlpha(0) : Color.blue.WithAlpha(0);
            attackArrow.color = arrowColor;
            attackArrow.enabled = true;
            var arrowTween = DOTween.Sequence();
            Vector2 towardsEntrance = breachedDoor.enabled ? toEntranceVector * attackArrow.rectTransform.rect.height * 0.5f : Vector2.zero;
            // With durationMod 1, an unbreached attack runs 0.75 + 0.2 + 0.5 = 1.45 s, and a
            // breached one runs 1.125 + 0.2 + 0.75 = 2.075 s.
            float animTime = breachedDoor.enabled ? 1.5f : 1f;
            animTime *= durationMod;
            arrowTween.Append(attackArrow.DOFade(1, 0.75f * animTime))
                .Join(attackArrow.rectTransform.DOAnchorPos(towardsEntrance, 0.75f * animTime))
                .Append(rectTransform.DOShakeAnchorPos(0.2f, 0.05f, (int)vibration, randomness: 90))
                .Append(attackArrow.DOFade(0, 0.5f * animTime))
                .Join(attackArrow.rectTransform.DOAnchorPos(startArrowPosition, 0.5f * animTime))
                .SetEase(Ease.OutBack)
                .OnComplete(() => {
                    // Disabling the arrow makes it pickable again, and removing the sequence lets
                    // IsAnimating drop to false.
                    attackArrow.enabled = false;
                    runningTweens.Remove(arrowTween);
                });
            runningTweens.Add(arrowTween);
        }
        /// <summary>
        /// breachedDoor.enabled acts as a one-time guard until CleanUpCinematics. The animated path
        /// fades and shakes the door for 0.5 s, then fades in the breach over 0.75 s.
        /// </summary>
        public void PlayBreachAnimation(bool immediate = false) {
            if (breachedDoor.enabled == true) {
                return;
            }
            if (immediate) {
                roomImage.color = roomImage.color.WithAlpha(0);
                roomImage.enabled = false;
                breachedDoor.color = breachedDoor.color.WithAlpha(1);
                breachedDoor.enabled = true;
                return;
            }
            var breachTween = DOTween.Sequence();
            breachedDoor.color = breachedDoor.color.WithAlpha(0);
            // Enabled at the start, so repeated calls and attack animations already treat the
            // portal as breached while the fade runs.
            breachedDoor.enabled = true;
            breachTween.Append(roomImage.DOFade(0, 0.5f))
                .Join(rectTransform.DOShakeAnchorPos(0.5f, 0.025f, randomness: 90))
                .Append(breachedDoor.DOFade(1, 0.75f))
                .OnComplete(() => {
                    roomImage.enabled = false;
                    runningTweens.Remove(breachTween);
                });
            runningTweens.Add(breachTween);

        }

        Vector2 startArrowPosition;
        Vector2 toEntranceVector;
        Color normalColour;
        int defaultArrowIndex = 0;
        /// <summary>
        /// Kills every tracked sequence, returns the arrows to their start position, undoes the
        /// breach and pools all zombie icons.
        /// </summary>
        public void CleanUpCinematics() {

            runningTweens.ClearTweens();
            foreach (var arrow in attackArrows) {
                // If no attack has cached a start position yet, the first arrow's position is used
                // for all arrows.
                if (startArrowPosition == Vector2.zero) {
                    startArrowPosition = arrow.rectTransform.anchoredPosition;
                }
                arrow.enabled = false;
                arrow.rectTransform.anchoredPosition = startArrowPosition;
            }
            breachedDoor.enabled = false;
            roomImage.enabled = true;
            roomImage.color = roomImage.color.WithAlpha(1);
            CleanUpOutsideZombies();
        }
        [SerializeField]
        Image zombieTemplate;
    }
}
