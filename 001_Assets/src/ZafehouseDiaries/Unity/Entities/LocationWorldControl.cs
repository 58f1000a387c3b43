/*
 * Drives one location's marker on the town map and the plan drawn when that location is opened. It
 * sizes the icon, overlays, annotations, zombie sprites and agent-token slots from the location's
 * world data. It builds a cell grid and border outline from the location's partitions. It reacts
 * to game-state changes, watch acceleration and order events to switch between hidden, town-map
 * and location-map views. It handles clicks, context-menu notes and marks, and token drops that
 * turn into missions. It also redraws diary snapshots of breaches and defences, either recording
 * them into reconstruction data or replaying it. Event subscriptions follow the entity's recycle
 * and reuse cycle.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Collections.Generic;
using DG.Tweening;
using Dalrolin.Data;
using UnityEngine.Events;
using Vectrosity;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.UserInterface;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using Assets.Scripts.WorldData.Agents.Injuries;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// One instance per location entity. It serves as the virtual-screen input target, as the drop
    /// target for agent tokens, and as the parent that receives input forwarded from its location
    /// selector child control.
    /// </summary>
    public class LocationWorldControl : WorldControl<LocationGameEntity>, IVirtualScreenUserInterfaceObject, IAcceptsAgentToken, IChildWorldControlParent
    {
        /// <summary>
        /// Serializable UnityEvent subclass carrying the location control, so listeners can be
        /// wired in code or in the inspector.
        /// </summary>
        [Serializable]
        public class LocationControlEvent : UnityEvent<LocationWorldControl> { }
        /// <summary>
        /// Static events shared by every location control. DoMouseUpSelectionActions fires the
        /// pre-selection event and then the selection event, in that order, whenever a different
        /// location becomes selected.
        /// </summary>
        public static LocationControlEvent OnPreLocationSelected = new LocationControlEvent();
        public static LocationControlEvent OnLocationSelected = new LocationControlEvent();

        /// <summary>
        /// Undefined is only the starting and post-recycle state. It guarantees that the first
        /// SetVisibilityState call is never skipped as a repeat.
        /// </summary>
        public enum VisibilityStates { Undefined, Hidden, TownMap, LocationMap }

        /// <summary>
        /// Inspector table entry that maps a location photo flag to its art. UpdateLocationUIData
        /// picks a random icon from LocationIcons and uses LocationSymbol as the overlay symbol. A
        /// null symbol hides the symbol image.
        /// </summary>
        [Serializable]
        public class LocationIconData
        {
            [SerializeField]
            public Location.PhotoFlags LocationFlag;
            [SerializeField]
            public List<Sprite> LocationIcons;
            [SerializeField]
            public Sprite LocationSymbol;
        }

        #region Inspector fields
        [SerializeField]
        private GameObject locationSelectorWidget ;
        [SerializeField]
        private Color borderColour;
        [SerializeField]
        private Material borderMaterial;

        [SerializeField]
        private CanvasGroup iconsCanvasGroup;
        [SerializeField]
        private CanvasGroup internalsCanvasGroup;

        [SerializeField]
        private List<LocationIconData> locationIconData;
        [SerializeField]
        private UnityEngine.UI.Image locationIcon;
        [SerializeField]
        private UnityEngine.UI.Image locationSymbol;
        [SerializeField]
        private UnityEngine.UI.Image selectionReticle;
        [SerializeField]
        private CanvasGroup utilitySymbolContainer;
        [SerializeField]
        private List<UnityEngine.UI.Image> improvementSymbols;
        [SerializeField]
        private UnityEngine.UI.Image generatorSymbol;
        [SerializeField]
        private UnityEngine.UI.Image powerSymbol;
        [SerializeField]
        private UnityEngine.UI.Image fenceSymbol;
        [SerializeField]
        private UnityEngine.UI.Image watchTowerSymbol;
        [SerializeField]
        private UnityEngine.UI.Image snipeNestSymbol;
        [SerializeField]
        private UnityEngine.UI.Image spotlightSymbol;
        [SerializeField]
        private UnityEngine.UI.Image greenhouseSymbol;
        [SerializeField]
        private UnityEngine.UI.Image medSuppliesSymbol;
        [SerializeField]
        private UnityEngine.UI.Image ammoReloaderSymbol;
        [SerializeField]
        private Sprite powerSprite;
        [SerializeField]
        private Sprite powerGeneratorSprite;

        [SerializeField]
        private CanvasGroup mapAnnotationSymbols;
        [SerializeField]
        private UnityEngine.UI.Image mapAnnotationNoteNew;
        [SerializeField]
        private UnityEngine.UI.Image mapAnnotationNote;
        [SerializeField]
        private UnityEngine.UI.Image mapAnnotationMark;
        [SerializeField]
        private List<Sprite> mapAnnotationCircleSprites;
        [SerializeField]
        private List<Sprite> mapAnnotationCrossSprites;
        [SerializeField]
        private List<Sprite> mapAnnotationSquareSprites;

        [SerializeField]
        private CanvasGroup summaryOverlayCanvasGroup;
        [SerializeField]
        private SpriteGraphBar summaryBarricadeGraph;
        [SerializeField]
        private UnityEngine.UI.Image summaryBarricadeIcon;
        [SerializeField]
        private Sprite summaryBarricadeSecuredSprite;
        [SerializeField]
        private Sprite summaryBarricadeUnsecuredSprite;
        [SerializeField]
        private SpriteGraphBar summarySearchGraph;
        [SerializeField]
        private SpriteGraphBar summaryWasteGraph;
        [SerializeField]
        private Material defaultLocationIconMaterial;
        [SerializeField]
        private Material selectedLocationIconMaterial;
        [SerializeField]
        private DalrolinImage splat;
        [SerializeField]
        private DalrolinImage snipingArc;
        [SerializeField]
        private List<Sprite> inaccessibleSplats;
        #endregion

        /// <summary>
        /// Static, so one bag is shared by every location control. Its contents come from the
        /// inaccessibleSplats list of whichever control first needs a splat.
        /// </summary>
        private static ShuffleBag<Sprite> inaccessibleSplatsShuffleBag;
        /// <summary>
        /// Builds the shared shuffle bag lazily on first use, then pops one sprite per call. Later
        /// callers' own inaccessibleSplats lists are ignored once the bag exists.
        /// </summary>
        private static Sprite GetInaccessibleSplat(LocationWorldControl location)
        {
            if (inaccessibleSplatsShuffleBag == null)
            {
                inaccessibleSplatsShuffleBag = new ShuffleBag<Sprite>(location.inaccessibleSplats);
            }

            return inaccessibleSplatsShuffleBag.Pop();
        }

        /// <summary>
        /// Static entry point for selecting a location from outside the control. It always
        /// crossfades and cancels any active map overlay first.
        /// </summary>
        public static void InvokeLocationSelectionEvent(LocationWorldControl location)
        {
            location.TrySelectLocation(true);
        }

        [CacheComponent]
        private BoxCollider boxCollider;

        public UnityEngine.UI.Image LocationIcon { get { return locationIcon; } }
        public UnityEngine.UI.Image LocationSymbol { get { return locationSymbol; } }

        public RectTransform InternalsAnchor { get { return internalsCanvasGroup.GetComponent<RectTransform>(); } }

        public BoxCollider BoxCollider { get { return boxCollider; } }
        /// <summary>
        /// Created by InitialiseLocationSelector. Several private methods read this field directly
        /// rather than through the property, so UpdateLocationUIData must have run before they are
        /// called.
        /// </summary>
        private ChildWorldControl locationSelector;
        /// <summary>
        /// Lazily creates and positions the selector the first time it is read, so outside callers
        /// always get an initialised child control.
        /// </summary>
        public ChildWorldControl LocationSelector
        {
            get
            {
                if (locationSelector == null) { InitialiseLocationSelector(); }
                return locationSelector;

            }
        }
        /// <summary>
        /// Rebuilt by UpdateLocationUIData from five pentagram points projected onto the virtual
        /// screen. It tracks which token holds which slot.
        /// </summary>
        private AgentTokenBase.TokenPlacementData tokenPlacement;
        public AgentTokenBase.TokenPlacementData TokenPlacement { get { return tokenPlacement; } }

        /// <summary>
        /// Rebuilt by GenerateLocationBorder. The first set holds every grid cell that belongs to a
        /// partition. The second holds only the outdoor cells with no indoor neighbour, which
        /// UpdateZombies uses as spawn spots.
        /// </summary>
        private HashSet<Cell> allValidLocationCells = new HashSet<Cell>();
        private HashSet<Cell> allZombieExteriorCells = new HashSet<Cell>();

        private const int maximumTokens = 5;

        public Vector2 WorldSize { get; set; }
        public Vector2 WorldSizeTight { get; set; }
        public Vector2 WorldSizeLot { get; set; }

        #region MonoBehaviour hooks 
        /// <summary>
        /// Subscribes to the entity's recycle and reuse events, then calls the reuse handler once
        /// directly. That direct call makes the first use of the entity register its listeners just
        /// as later reuses do.
        /// </summary>
        protected override void OnWorldControlAwake()
        {
            base.OnWorldControlAwake();
            
            // When a model is set, refresh our location data
            Entity.OnGameEntityRecycleEvent.AddListener(OnGameEntityRecycle);
            Entity.OnGameEntityReuseEvent.AddListener(OnGameEntityReuse);
            OnGameEntityReuse();
        }

        /// <summary>
        /// Handles both activation and reactivation of game states. It is ignored once the entity
        /// no longer exists. The location-map states only re-check the selector and switch views.
        /// The town-map states first refresh the summary, sniping arc, utility symbols and
        /// annotations. Annotations refresh without flashing. The view is switched only after the
        /// refresh, so it shows current data.
        /// </summary>
        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (Dalrolin.Unity.Entities.GameEntityManager.DoesEntityExist(Entity) == false) { return; }
            TypeStatements.Switch(gameState)
                .Case<LocationMapWorldGameState, MissionPlanningWorldGameState>(() =>
                {
                    LocationSelectorVisibilityCheck();
                    SetVisibilityState(VisibilityStates.LocationMap);
                })
                .Case<WorldGameState, MapWorldGameState>(() =>
                {
                    ShowLocationSummary();
                    ShowSnipingArc();
                    UpdateLocationSymbolsAndUtilities();
                    UpdateAnnotations(false);
                    LocationSelectorVisibilityCheck();
                    SetVisibilityState(LocationWorldControl.VisibilityStates.TownMap);
                });
        }
        #endregion

        /// <summary>
        /// Shows a splat over inaccessible locations. A sprite is drawn from the shared bag only
        /// when none is set, so the splat stays the same across refreshes. Clearing it when the
        /// location becomes accessible again means a fresh splat is drawn next time.
        /// </summary>
        private void UpdateAccessibility()
        {
            if (DomainGameEntity.IsDomainLoaded == false)
            {
                return;
            }

            if (Entity.IsInaccessible)
            {
                if (splat.sprite == null)
                {
                    splat.sprite = GetInaccessibleSplat(this);
                }
                splat.Enable();

            }
            else
            {
                if (splat.sprite != null)
                {
                    splat.sprite = null;
                }
                splat.Disable();
            }
        }

        /// <summary>
        /// Derives the icon tint. Missing world data gives opaque black, and inaccessible gives
        /// black at 0.2 alpha. Otherwise selection gives Lerp(white, red, 0.75) = (1, 0.25, 0.25),
        /// hover gives (0.75, 0, 0), and anything else stays black.
        /// </summary>
        private Color GetLocationIconColour()
        {
            var colour = Color.black;
            if (Entity.WorldData == null) { return colour; }

            if (Entity.IsInaccessible)
            {
                colour.a = 0.2f;
                return colour;
            }

            var selected = MapWorldControl.SelectedLocation == this;

            if(selected)
            {
                colour = Color.Lerp(Color.white, Color.red, .75f);
            }
            else if(IsMouseOver)
            {
                colour = Color.Lerp(Color.black, Color.red, .75f);
            }

            // Alpha is chosen separately from the hue. Both info overlays fade every icon to 0.2.
            // In the default view, an unvisited location is 0.75 when selected and 0.5 otherwise,
            // and visited locations are fully opaque.
            switch (MapWorldControl.MapOverlayMode)
            {
                case MapWorldControl.MapOverlayModes.TrapsAndSnipe:
                case MapWorldControl.MapOverlayModes.LocationInfo:
                    {
                        colour.a = 0.2f;
                    } break;

                default:
                    {
                        colour.a = Entity.WorldData.VisitState == Location.VisitStates.UNVISITED ? selected ? 0.75f : 0.5f : 1f;
                    } break;
            }

            return colour;
        }

        /// <summary>
        /// Only drawn in the traps-and-snipe overlay, for the first available Snipe order that has
        /// agents assigned. In every other case the arc is deactivated, as it is when world data is
        /// missing or the location is inaccessible.
        /// </summary>
        public void ShowSnipingArc()
        {
            if (DomainGameEntity.IsDomainLoaded == false) { return; }

            if (Entity.WorldData == null || Entity.IsInaccessible)
            {
                snipingArc.gameObject.Deactivate();
                return;
            }

            if (MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.TrapsAndSnipe)
            {
                var snipe = Entity.WorldData.Orders.Available.FirstOfTypeOrDefault<Snipe>(x => x.Assigned.Count > 0);
                if (snipe == null)
                {
                    snipingArc.gameObject.Deactivate();
                    return;
                }

                // Opacity scales with the number of assigned snipers over five. Two snipers give
                // Lerp(0, 0.9, 0.4) = 0.36. Five or more reach 0.9, because Mathf.Lerp clamps its
                // factor.
                snipingArc.color = snipingArc.color.WithAlpha(Mathf.Lerp(0, 0.9f, snipe.Assigned.Count / 5f));
                snipingArc.rectTransform.localScale = Vector3.one * 0.66f;
                // ANYWHERE draws a full circle at half the computed alpha. Each compass option
                // draws a half circle, rotated 0, 90, 180 or 270 degrees about Z for west, south,
                // east and north.
                switch (snipe.SnipeOption)
                {
                    case Snipe.SnipeOptions.ANYWHERE:
                    {
                        snipingArc.fillAmount = 1;
                        snipingArc.rectTransform.localEulerAngles = Vector3.zero;
                        snipingArc.color = snipingArc.color.WithAlpha(snipingArc.color.a * 0.5f);
                    }break;

                    case Snipe.SnipeOptions.WEST:
                    {
                        snipingArc.fillAmount = 0.5f;
                        snipingArc.rectTransform.localEulerAngles = new Vector3(0, 0, 0);
                    }break;
                    
                    case Snipe.SnipeOptions.SOUTH:
                    {
                        snipingArc.fillAmount = 0.5f;
                        snipingArc.rectTransform.localEulerAngles = new Vector3(0, 0, 90);
                    }break;

                    case Snipe.SnipeOptions.EAST:
                    {
                        snipingArc.fillAmount = 0.5f;
                        snipingArc.rectTransform.localEulerAngles = new Vector3(0, 0, 180);
                    }break;

                    case Snipe.SnipeOptions.NORTH:
                    {
                        snipingArc.fillAmount = 0.5f;
                        snipingArc.rectTransform.localEulerAngles = new Vector3(0, 0, 270);
                    }break;
                }

                snipingArc.gameObject.Activate();
            }
            else
            {
                snipingArc.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Restores the icon tint, since the overlay that showed the arc used a faded alpha, then
        /// hides the arc and re-checks the selector.
        /// </summary>
        public void HideSnipingArc()
        {
            locationIcon.color = GetLocationIconColour();
            snipingArc.gameObject.Deactivate();
            LocationSelectorVisibilityCheck();
        }

        /// <summary>
        /// The summary only appears in the location-info overlay for a breached, accessible
        /// location. The box collider is turned off while it shows, so the summary graphs' tooltips
        /// get the pointer instead of the location. It is turned back on otherwise.
        /// </summary>
        public void ShowLocationSummary()
        {
            locationIcon.color = GetLocationIconColour();
            if (MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.LocationInfo && Entity.WorldData.VisitState == Location.VisitStates.BREACHED && Entity.IsInaccessible == false)
            {
                BoxCollider.enabled = false;

                summaryOverlayCanvasGroup.gameObject.Activate();

                var status = Entity.WorldData.Summary.GetSecurityLevel();

                if (status == Entrance.Statuses.SECURED || status == Entrance.Statuses.FORTIFIED)
                {
                    summaryBarricadeIcon.sprite = summaryBarricadeSecuredSprite;
                }
                else
                {
                    summaryBarricadeIcon.sprite = summaryBarricadeUnsecuredSprite;
                }

                summaryBarricadeGraph.Value = Entity.WorldData.Summary.GetFortificationPercent();
                // The tooltip label comes from the same security status as the icon. Fortified and
                // secured map to their own words, and every other status reads Unsecured. The
                // percentage is truncated, so 0.876 reads 87%.
                summaryBarricadeGraph.GetComponent<UIButton>().SetTooltip("Barricades", String.Format("{0}, {1}% complete.", status == Entrance.Statuses.FORTIFIED ? "Fortified" : status == Entrance.Statuses.SECURED ? "Secured" : "Unsecured", (int)(summaryBarricadeGraph.Value * 100)), false);

                summarySearchGraph.Value = Entity.WorldData.Summary.GetSearchPercent();
                summarySearchGraph.GetComponent<UIButton>().SetTooltip("Searched", String.Format("{0}% complete.", (int)(summarySearchGraph.Value * 100)), false);

                // Waste is the plain mean of the spoilage, corpse and junk fractions. For example,
                // 0.3, 0.6 and 0.0 give 0.3, shown as "30% full".
                summaryWasteGraph.Value = (Entity.WorldData.Summary.GetSpoilageToPercent() + Entity.WorldData.Summary.GetCorpsesToPercent() + Entity.WorldData.Summary.GetJunkToPercent()) / 3f;
                summaryWasteGraph.GetComponent<UIButton>().SetTooltip("Waste", String.Format("{0}% full", (int)(summaryWasteGraph.Value * 100)), false);
            }
            else
            {
                summaryOverlayCanvasGroup.gameObject.Deactivate();
                BoxCollider.enabled = true;
            }
            LocationSelectorVisibilityCheck();
        }

        public void HideLocationSummary()
        {
            locationIcon.color = GetLocationIconColour();
            summaryOverlayCanvasGroup.gameObject.Deactivate();
            LocationSelectorVisibilityCheck();
            BoxCollider.enabled = true;
        }

        #region Visibility Changes
        /// <summary>
        /// Last applied view. SetVisibilityState compares against it to skip redundant switches,
        /// and recycling resets it to Undefined.
        /// </summary>
        public VisibilityStates CurrentVisibilityState { get; private set; } = VisibilityStates.Undefined;
        /// <summary>
        /// Nothing is applied until world data exists and the border line has been generated.
        /// Repeating the current state is also a no-op, which means forceRoomNames has no effect
        /// unless the state actually changes. Each state sets the alpha of the three canvas groups,
        /// collider use and border visibility. It then pushes the same state to every partition and
        /// portal.
        /// </summary>
        public void SetVisibilityState(VisibilityStates state, bool forceRoomNames = false)
        {
            if (Entity.WorldData == null)
            {
                // Not set up yet
                return;
            }
            // The border line is created by GenerateLocationBorder during UpdateLocationUIData and
            // destroyed on recycle. Until it exists, visibility changes are dropped, and
            // CurrentVisibilityState stays unchanged so a later call can still apply them.
            if (locationBorderLines == null)
            {
                return;
            }
            if (CurrentVisibilityState == state)
            {
                return;
            }

            switch (state)
            {
                case VisibilityStates.Hidden:
                {
                    iconsCanvasGroup.alpha = 0;
                    internalsCanvasGroup.alpha = 0;
                    summaryOverlayCanvasGroup.alpha = 0;
                    BoxCollider.enabled = false;
                    locationBorderLines.active = false;

                }break;

                case VisibilityStates.TownMap:
                {
                    iconsCanvasGroup.alpha = 1;
                    internalsCanvasGroup.alpha = 0;
                    summaryOverlayCanvasGroup.alpha = 1;

                    HideInternals();
                    locationIcon.color = GetLocationIconColour();
                    BoxCollider.enabled = true;
                    locationBorderLines.active = false;

                }break;

                case VisibilityStates.LocationMap:
                {
                    iconsCanvasGroup.alpha = 0;
                    internalsCanvasGroup.alpha = 1;
                    summaryOverlayCanvasGroup.alpha = 0;
                    
                    HideInternals();
                    BoxCollider.enabled = false;
                    locationBorderLines.active = true;
                    
                }break;
            }


            // Partitions also receive the room-name flag, while portals only receive the state.
            foreach(var p in Entity.Partitions)
            {
                p.UserInterface.SetShowState(state, forceRoomNames );
            }
            foreach(var p in Entity.Portals)
            {
                p.UserInterface.SetShowState(state);
            }

            CurrentVisibilityState = state;
        }
        

        public void ShowInternals()
        {
            internalsCanvasGroup.gameObject.Activate();
        }

        public void HideInternals()
        {
            internalsCanvasGroup.gameObject.Deactivate();
        }
        #endregion

        #region Entering/exiting UI
        /// <summary>
        /// Appends sprite data for this location's zombies to a list supplied by the caller.
        /// Interior sleepers are scattered inside each partition's drawing bounds, with alpha
        /// following that partition's knowledge freshness. Exterior zombies are placed on spawn
        /// cells near each border that has a positive zombie count. The method returns early,
        /// skipping the exterior pass, when no border has zombies.
        /// </summary>
        public void UpdateZombies(List<ParticleSprites.SpriteData> zombieData)
        {
            var mapGameEntity = UserInterfaceManager.Controller<MapWorldControl>.Instance.Entity;
            // All sprite sizes are based on the width of one spawn cell. If there are no spawn
            // cells, the default Cell has a zero-size rect, so this size is zero.
            var edgeZombieSize = allZombieExteriorCells.FirstOrDefault().WorldBounds.width;
            var zombieSpriteColour = MapWorldControl.ZombieSpriteColour;

            // Interior zombies
            foreach (var worldPartition in Entity.Partitions)
            {
                var count = mapGameEntity.WorldData.Zombies.GetSleepers(worldPartition.WorldData);
                var bounds = worldPartition.UserInterface.DrawingBounds;
                var alpha = worldPartition.WorldData.Knowledge.FreshnessPercent;
               
                for (int i = 0; i < count; ++i)
                {
                    var internalPosition = bounds.RandomPositionInBounds(edgeZombieSize * 0.6f);
                    internalPosition.z = transform.position.z - 0.001f;
                    zombieData.Add(new ParticleSprites.SpriteData(internalPosition, zombieSpriteColour.WithAlpha(alpha), edgeZombieSize * Rng.Range(0.75f, 1f), "internal"));
                }
            }

            // External zombies
            {
                // Only borders with at least one zombie remain. The pooled query is recycled
                // before the early return because Consume is never reached on that path.
                var bordersWithZombiesAtThem = Entity.WorldData.Borders.ZombiesAtBorders.Where(x => x.Value > 0);
                if (bordersWithZombiesAtThem.Count == 0)
                {
                    bordersWithZombiesAtThem.Recycle();
                    return;
                }

                var borderTolerance = 0.4f;

                foreach (var border in bordersWithZombiesAtThem.Consume())
                {
                    // A fresh pooled query over the spawn cells is built for each border and
                    // recycled at the end of the iteration. The switch below applies that
                    // direction's edge filter, using a 0.4 tolerance on the position weights, and
                    // orders cells by distance from the edge's midpoint.
                    var allCells = allZombieExteriorCells.ToQuery();
                    switch (border.Key)
                    {
                        case BoxSpatial.Directions.NORTH:
                            allCells
                                .Where(x => x.PositionWeights.y >= 1 - borderTolerance)
                                .OrderBy(x => Mathf.Abs(x.PositionWeights.x - 0.5f));
                            break;
                        case BoxSpatial.Directions.SOUTH:
                            allCells
                                .Where(x => x.PositionWeights.y <= borderTolerance)
                                .OrderBy(x => Mathf.Abs(x.PositionWeights.x - 0.5f));
                            break;
                        case BoxSpatial.Directions.WEST:
                            allCells
                                .Where(x => x.PositionWeights.x <= borderTolerance)
                                .OrderBy(x => Mathf.Abs(x.PositionWeights.y - 0.5f));
                            break;
                        case BoxSpatial.Directions.EAST:
                            allCells
                                .Where(x => x.PositionWeights.x >= 1 - borderTolerance)
                                .OrderBy(x => Mathf.Abs(x.PositionWeights.y - 0.5f));
                            break;
                    }

                    // Cells are drawn from the first or the last quarter of the list, never the
                    // middle half. For example, with 20 cells start is 5 and end is 15. Seventy
                    // percent of zombies take an index from the range starting at 0 and bounded by
                    // 5, and the rest from the range starting at 15 and bounded by 20. With fewer
                    // than four cells, start is 0 and end equals the count.
                    var start = allCells.Count / 4;
                    var end = allCells.Count - start;
                    for (int aggregator = 0; aggregator < border.Value; ++aggregator)
                    {
                        int cellIndex = 0;
                        // Pick a border position (reduce chance of spawning as center)
                        if (Rng.Value <= 0.7f)
                        {
                            cellIndex = Rng.Range(0, start);
                        }
                        else
                        {
                            cellIndex = Rng.Range(end, allCells.Count);
                        }
                        var cell = allCells[cellIndex];
                        // Jitter is up to a quarter of the cell's width or height either way, so a
                        // sprite stays near its cell. Exterior sprites are red with random alpha
                        // between 0.7 and 1, and are up to 15 percent wider than the cell.
                        var randomOffset = new Vector3(Rng.Range(-cell.WorldBounds.width, cell.WorldBounds.width) * 0.25f, Rng.Range(-cell.WorldBounds.height, cell.WorldBounds.height) * 0.25f);
                        zombieData.Add(new ParticleSprites.SpriteData(cell.WorldPosition + randomOffset, UnityEngine.Color.red.WithAlpha(Rng.Range(0.7f, 1f)), cell.WorldBounds.width * Rng.Range(1f, 1.15f), "external"));


                    }


                    allCells.Recycle();

                }

            }
        }
        #endregion

        /// <summary>
        /// Rebuilds everything that depends on the location's world data. The steps run in a fixed
        /// order: token slots, virtual-screen input position, the selector (created and hidden),
        /// then the border grid, which SetVisibilityState and UpdateZombies rely on. It throws when
        /// the inspector table has no entry for the location's photo flag.
        /// </summary>
        public void UpdateLocationUIData()
        {
            var virtualScreen = UserInterfaceManager.Controller<MapWorldControl>.Instance.VirtualScreen;
            var tokenPositions = SurvivorManagerUserInterfaceObject.GeneratePentagramPoints(transform.position, 1.5f, 0f, false);
            var tokenNormals = new List<Vector3>();
            Vector3 virtualScreenWorldNormal = Vector3.zero;
            Vector3 worldSpace = Vector3.zero;

            // Each pentagram point is replaced with its projection onto the virtual screen, and
            // the surface normal is kept at the same index. The later slot data therefore pairs
            // positions and normals one to one.
            for (int i = 0; i < tokenPositions.Count; ++i)
            {
                tokenPositions[i] = virtualScreen.GetWorldPositionAndNormalForVirtualPosition(tokenPositions[i], out virtualScreenWorldNormal);
                tokenNormals.Add(virtualScreenWorldNormal);
            }
            // Pentagram points are adjusted after projection and before the placement data is
            // built.
            AgentTokenBase.FixPentagramPoints(tokenPositions);
            tokenPlacement = new AgentTokenBase.TokenPlacementData(tokenPositions, tokenNormals, false);

            worldSpace = virtualScreen.GetWorldPositionAndNormalForVirtualPosition(transform.position, out virtualScreenWorldNormal);
            SetVirtualScreenInputParameters(worldSpace, worldSpace, virtualScreenWorldNormal);

            InitialiseLocationSelector();
            HideLocationSelector();
            GenerateLocationBorder();

            // The icon table is searched by photo flag. The throw stops a location from silently
            // showing no icon when the table lacks its flag.
            var iconData = locationIconData.FirstOrDefault(x => x.LocationFlag == Entity.WorldData.PhotoFlag);
            if (iconData == null)
            {
                throw new NullReferenceException("No image data found for location flag " + Entity.WorldData.PhotoFlag);
            }

            // Clearing the splat sprite before UpdateAccessibility forces a new splat to be drawn
            // if the location is inaccessible.
            splat.sprite = null;
            splat.enabled = false;
            UpdateAccessibility();

            locationIcon.sprite = iconData.LocationIcons.Random();
            locationSymbol.sprite = iconData.LocationSymbol;
            locationSymbol.gameObject.SetActiveChecked(iconData.LocationSymbol != null);

            var iconsTransform = iconsCanvasGroup.GetComponent<RectTransform>();
            var annotationsTransform = mapAnnotationSymbols.GetComponent<RectTransform>();

            // Importance 0 and 1 share the smallest scale, and anything above 3 gets the largest.
            // Each band is randomised, so icons of equal importance vary slightly in size.
            float importanceScale = 1f;
            switch (Entity.WorldData.TownMapImportance)
            {
                case 0:
                case 1:
                    importanceScale = Rng.Range(0.4f, 0.5f);
                    break;
                case 2:
                    importanceScale = Rng.Range(0.6f, 0.7f);
                    break;
                case 3:
                    importanceScale = Rng.Range(0.8f, 0.9f);
                    break;
                default:
                    importanceScale = Rng.Range(1.05f, 1.15f);
                    break;
            }

            // Both sizes use the longer lot side. For a 4 by 3 lot at importance 2 with a scale of
            // 0.65, the icon is 4 × 0.65 × 1.25 = 3.25 and the annotations are 4 × 0.65 × 1.5 =
            // 3.9.
            float iconSize = Mathf.Max(WorldSizeLot.x, WorldSizeLot.y) * importanceScale * 1.25f;
            float annotationSize = Mathf.Max(WorldSizeLot.x, WorldSizeLot.y) * importanceScale * 1.5f;

            iconsTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, iconSize);
            iconsTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, iconSize);
            locationIcon.color = GetLocationIconColour();
            annotationsTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, annotationSize);
            annotationsTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, annotationSize);
        }

        /// <summary>
        /// One square of the location's model grid. A default Cell has no parent and counts as
        /// void, which marks grid slots that no partition covers. PositionWeights are the cell's
        /// model X and Y divided by the real model size. UpdateZombies uses them to find cells near
        /// each edge.
        /// </summary>
        private struct Cell : IEquatable<Cell>
        {
            public bool IsVoid { get { return Parent == null; } }

            public Partition Parent;
            public Dalrolin.Core.Point LocalModelPosition;
            public Vector3 WorldPosition;
            public Rect WorldBounds;
            public Vector2 PositionWeights;

            /// <summary>
            /// Both Equals overloads and the operators compare parent, model position, world
            /// position and world bounds. PositionWeights is left out of equality and hashing.
            /// </summary>
            public override bool Equals(System.Object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                return Equals((Cell)obj);
            }

            public bool Equals(Cell other)
            {
                return this == other;
            }

            public static bool operator ==(Cell c1, Cell c2)
            {
                if (c1.Parent != c2.Parent) { return false; }
                if (c1.LocalModelPosition != c2.LocalModelPosition) { return false; }
                if (c1.WorldPosition != c2.WorldPosition) { return false; }
                if (c1.WorldBounds != c2.WorldBounds) { return false; }
                return true;
            }

            public static bool operator !=(Cell c1, Cell c2)
            {
                return !(c1 == c2);
            }

            /// <summary>
            /// Combines the four compared fields with the usual 17/23 multiply-and-add.
            /// Parent.GetHashCode is called directly. The hash sets therefore only ever receive
            /// non-void cells, which GenerateLocationBorder checks before adding.
            /// </summary>
            public override int GetHashCode()
            {
                return ((((unchecked(17 * 23)
                    + Parent.GetHashCode()) * 23
                    + LocalModelPosition.GetHashCode()) * 23
                    + WorldPosition.GetHashCode()) * 23
                    + WorldBounds.GetHashCode());
            }
        }

        #region Generate the location 2D border
        /// <summary>
        /// Created on the first border generation and destroyed on recycle. Its point array is
        /// sized to the points produced at creation.
        /// </summary>
        private Vectrosity.VectorLine locationBorderLines;
        /// <summary>
        /// Indexed [model X, model Y] and sized to the square model bounds. Slots outside every
        /// partition keep the default void Cell.
        /// </summary>
        private Cell[,] visualLocationGrid;

        /// <summary>
        /// Builds the location's cells and outline in three passes. First, every partition's cells
        /// are placed into the grid with world bounds, and the non-void and outdoor sets are
        /// collected. Second, outdoor cells with no indoor neighbour in the eight surrounding slots
        /// become zombie spawn cells. Third, each outdoor cell edge that faces an indoor cell
        /// across a side is collected. Those edges are drawn as one discrete line. Both cell sets
        /// are cleared first, so repeated calls do not accumulate.
        /// </summary>
        private void GenerateLocationBorder()
        {
            float mapZone = Dalrolin.Unity.Entities.GameEntityManager.Controller<MapGameEntity>.Instance.UserInterface.MapAnchor.position.z;
            var partitions = Entity.WorldData.Hierarchy.Children;

            // The grid follows ModelBounds, while RealModelBounds may be smaller. The real model
            // is centred inside the square grid using offsetModelSpace below.
            visualLocationGrid = new Cell[(int)Entity.ModelBounds.x, (int)Entity.ModelBounds.y];
            allValidLocationCells.Clear();
            allZombieExteriorCells.Clear();

            Rect locationWorldRect = new Rect(0, 0, Entity.WorldBounds.x, Entity.WorldBounds.y);
            locationWorldRect.center = transform.position;

            var xBounds = visualLocationGrid.GetUpperBound(0);
            var yBounds = visualLocationGrid.GetUpperBound(1);
            
            // Cell size as a fraction of the location rect, assuming a square root model. Ten
            // cells across give 0.1. edgeSize is half one cell's world width, so it serves as the
            // offset from a cell's corner to its centre.
            float partitionEdgeSize = 1f / Entity.ModelBounds.x; // Root model is square
            float edgeSize = Mathf.Abs(locationWorldRect.x - locationWorldRect.Lerp(partitionEdgeSize, 0f).x) * 0.5f;
            Vector2 offsetModelSpace = new Vector2();
            // Half the difference between grid size and real size, in cells. With ModelBounds 10
            // and RealModelBounds 8 this is 1. Multiplied by edgeSize × 2, one full cell width, it
            // shifts every cell one cell inward to centre the real model.
            offsetModelSpace.x = (Entity.ModelBounds.x - Entity.RealModelBounds.x) * 0.5f;
            offsetModelSpace.y = (Entity.ModelBounds.y - Entity.RealModelBounds.y) * 0.5f;

            HashSet<Cell> validOutdoorCellsNotOnBorder = new HashSet<Cell>();

            foreach (Partition child in partitions)
            {

                int startX = (int)child.Spatial.X;
                int startY = (int)child.Spatial.Y;
                int endX   = (int)child.Spatial.X + (int)child.Spatial.Width;
                int endY   = (int)child.Spatial.Y + (int)child.Spatial.Length;

                // The outer variable named y walks the partition's X range, and the inner x walks
                // its Y range. LocalModelPosition and the grid index are both (model X, model Y).
                // The neighbour passes below depend on that.
                for (int y = startX; y < endX; ++y)
                {
                    for (int x = startY; x < endY; ++x)
                    {
                        Cell cell = new Cell();
                        cell.Parent = child;
                        cell.LocalModelPosition = new Dalrolin.Core.Point(y, x);

                        float localOffsetX = ((y) * partitionEdgeSize);
                        float localOffsetY = (x) * partitionEdgeSize;
                        
                        Vector3 cellCenter = locationWorldRect.Lerp(localOffsetX, localOffsetY);
                        cellCenter += Vector3.one * edgeSize;
                        cellCenter += (Vector3)offsetModelSpace * edgeSize * 2;

                        cellCenter.z = mapZone;
                        var cellSpace = Rect.MinMaxRect(
                            cellCenter.x - edgeSize,
                            cellCenter.y - edgeSize,
                            cellCenter.x + edgeSize,
                            cellCenter.y + edgeSize
                        );

                        cell.WorldBounds = cellSpace;
                        cell.WorldPosition = cellCenter;
                        // Weights divide by the real model size, not the grid size. A cell at
                        // model X 4 in a real model 8 wide gets weight 0.5.
                        cell.PositionWeights = new Vector2(y / Entity.RealModelBounds.x, x / Entity.RealModelBounds.y);

                        // punch it
                        visualLocationGrid[y, x] = cell;

                        // Only non-void cells enter the sets. This keeps the hash code's Parent
                        // access safe. The outdoor set feeds both later passes.
                        if (!cell.IsVoid)
                        {
                            allValidLocationCells.Add(cell);
                             
                            if (cell.Parent.IsOutdoor)
                            {
                                validOutdoorCellsNotOnBorder.Add(cell);
                            }
                        }
                    }
                }
            }

            // Now make a second pass of ONLY the known outdoor partitions and collate them into zombie spawn cells
            foreach (var cell in validOutdoorCellsNotOnBorder)
            {
                // Assume the cell is enclosed, and clear the flag on the first indoor neighbour
                // found among the eight surrounding slots. The outer break stops the scan as soon
                // as one is found.
                var pt = cell.LocalModelPosition;
                bool cellIsCompletelyEnclosedByOuterCells = true;
                for (int localX = -1; localX < 2; ++localX)
                {
                    for (int localY = -1; localY < 2; ++localY)
                    {
                        if (localX == 0 && localY == 0) { continue; }
                        var offset = new Dalrolin.Core.Point(pt.X + localX, pt.Y + localY);
                        // Neighbours beyond the grid and void neighbours do not count against a
                        // cell. Outdoor cells on the lot's outer edge, or next to gaps, can still
                        // become spawn cells.
                        if (offset.X < 0 || offset.X > xBounds || offset.Y < 0 || offset.Y > yBounds)
                        {
                            continue;
                        }

                        var checkCell = visualLocationGrid[offset.X, offset.Y];

                        if (checkCell.IsVoid)
                        {
                            continue;
                        }
                        if (checkCell.Parent.IsOutdoor == false)
                        {
                            cellIsCompletelyEnclosedByOuterCells = false;
                            break;
                        }
                    }
                    if (cellIsCompletelyEnclosedByOuterCells == false)
                    {
                        break;
                    }
                }

                // Only outdoor cells with no indoor cell around them are spawn candidates, so
                // exterior zombies never appear hugging a building wall.
                if (cellIsCompletelyEnclosedByOuterCells)
                {
                    allZombieExteriorCells.Add(cell);
                }
            }

            // Do a final pass for just the outdoor/valid cells and get their border edges
            HashSet<Geometry.Edge> outerEdgesForOutdoorCell = new HashSet<Geometry.Edge>(Geometry.Edge.IndiscriminateEdgeComparer.Comparer);
            // Diagonals are skipped here, so only the four side neighbours are tested. An outdoor
            // cell gets an edge only where it shares a full side with an indoor cell.
            foreach (var outdoorValidCell in validOutdoorCellsNotOnBorder)
            {
                var pt = outdoorValidCell.LocalModelPosition;
                for (int localX = -1; localX < 2; ++localX)
                {
                    for (int localY = -1; localY < 2; ++localY)
                    {
                        if (localX == 0 && localY == 0) { continue; }
                        if ((localX == 1 || localX == -1) && (localY == 1 || localY == -1))
                        {
                            // Diagonals ignored
                            continue;
                        }

                        var offset = new Dalrolin.Core.Point(pt.X + localX, pt.Y + localY);
                        if (offset.X < 0 || offset.X > xBounds || offset.Y < 0 || offset.Y > yBounds)
                        {
                            continue;
                        }

                        var checkCell = visualLocationGrid[offset.X, offset.Y];
                        if (checkCell.IsVoid) { continue; }

                        if (checkCell.Parent.IsOutdoor) { continue; }


                        // This valid cell is not outdoors, thus we need to look at its edge
                        var localOriginEdges = Geometry.Edges(outdoorValidCell.WorldBounds);

                        // Picks which of the outdoor cell's four rect edges faces the indoor
                        // neighbour. A lower model Y takes edge 0, and a higher one takes edge 2.
                        // A lower model X takes edge 3, and a higher one takes edge 1. The edge
                        // set's comparer merges edges it treats as equal.
                        if (offset.X == pt.X)
                        {
                            // X match, this is either north or south
                            if (offset.Y < pt.Y)
                            {
                                outerEdgesForOutdoorCell.Add(localOriginEdges[0]);

                            }
                            else if (offset.Y > pt.Y)
                            {
                                outerEdgesForOutdoorCell.Add(localOriginEdges[2]);
                            }
                            else
                            {
                                Dalrolin.Unity.Debugging.Log("Couldn't determine edge.");
                            }
                        }
                        else if (offset.Y == pt.Y)
                        {
                            // Y match, this is either east or west
                            if (offset.X < pt.X)
                            {
                                outerEdgesForOutdoorCell.Add(localOriginEdges[3]);

                            }
                            else if (offset.X > pt.X)
                            {
                                outerEdgesForOutdoorCell.Add(localOriginEdges[1]);
                            }
                            else
                            {
                                Dalrolin.Unity.Debugging.Log("Couldn't determine edge.");
                            }
                        }
                    }
                }
            }

            // Each edge contributes a start and end point, converted to this transform's local
            // space. They sit just above the map plane, so the line draws over the map at that
            // depth.
            using (var pooledPoints = PooledList<Vector3>.GetFreeCollection(outerEdgesForOutdoorCell.Count * 4))
            {
                // Generate comprehensive mesh from edges
                foreach (var e in outerEdgesForOutdoorCell)
                {
                    var start = (Vector3)e.Vertex0;
                    var end = (Vector3)e.Vertex1;
                    start.z = mapZone + 0.0001f;
                    end.z = mapZone + 0.0001f;
                    pooledPoints.Add(transform.InverseTransformPoint(start));
                    pooledPoints.Add(transform.InverseTransformPoint(end));
                }

                // With no outdoor-to-indoor boundaries, no line is created and locationBorderLines
                // stays null. SetVisibilityState then keeps returning early for this location.
                if (pooledPoints.Count == 0)
                {
                    Dalrolin.Unity.Debugging.Log("[LOCATION UI GENERATION] Skipped border generation, no outline points could be generated.", Dalrolin.Unity.Debugging.MessageTypes.Default);
                    return;
                }

                // The line is configured once and parented to this transform at zero offset, so
                // the local-space points line up. It renders through the virtual screen's camera
                // on this object's layer.
                if (locationBorderLines == null)
                {
                    locationBorderLines = new VectorLine("Location Border", new Vector3[pooledPoints.Count], borderMaterial, 1, LineType.Discrete, Joins.None);
                    locationBorderLines.textureScale = 8;
                    locationBorderLines.continuousTexture = true;
                    locationBorderLines.layer = gameObject.layer;
                    locationBorderLines.renderCamera = UserInterfaceManager.Controller<MapWorldControl>.Instance.VirtualScreen.VirtualCamera;
                    locationBorderLines.maxWeldDistance = 32;
                    locationBorderLines.vectorObject.transform.parent = transform;
                    locationBorderLines.vectorObject.transform.localPosition = Vector3.zero;
                }
                for (int i = 0; i < pooledPoints.Count; ++i)
                {
                    locationBorderLines.points3[i] = pooledPoints[i];
                }
                locationBorderLines.SetColor(borderColour);
                locationBorderLines.DrawFixed3D(-Vector3.forward, 0.0225f, 0.5f);
                // The border is always built hidden. Only the location-map view turns it on.
                locationBorderLines.active = false;
            }
        }
        #endregion


        /// <summary>
        /// Hover recolours the icon and, if this location has a text note, shows it as a tooltip.
        /// Inaccessible locations ignore hover entirely.
        /// </summary>
        protected override void OnUserInterfaceObjectMouseEnter()
        {
            base.OnUserInterfaceObjectMouseEnter();
            if (Entity.IsInaccessible) { return; }
            locationIcon.color = GetLocationIconColour();
            // The first map note for this location with non-empty text is used, which is the same
            // rule UpdateAnnotations applies.
            var note = DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.GetMapNotes().FirstOrDefault(x => x.Location == Entity.WorldData && string.IsNullOrEmpty(x.Text) == false);
            if(note != null)
            {
                GenericTooltip.Show(String.Format("Note", Entity.WorldData.Name), note.Text);
            }
        }

        protected override void OnUserInterfaceObjectMouseExit()
        {
            base.OnUserInterfaceObjectMouseExit();
            if (Entity.IsInaccessible) { return; }
            locationIcon.color = GetLocationIconColour();
            GenericTooltip.Hide(false);
        }

        private void OnLocationSelectorMouseDown(UserInterfaceObject.MouseInputState inputState)
        {
            Dalrolin.Unity.Debugging.Log("[LOCATION] Location selector mouse down was called... from somewhere.");
        }

        /// <summary>
        /// Triggers location selection, trying to cancel any other MapOverlayMode going on
        /// </summary>
        public void TrySelectLocation(bool crossfade)
        {
            if(MapWorldControl.MapOverlayMode != MapWorldControl.MapOverlayModes.Default)
            {
                UserInterfaceManager.Controller<MapWorldControl>.Instance.CancelMapOverlay();
            }
            DoMouseUpSelectionActions(crossfade);
        }

        /// <summary>
        /// A left press arms overLocation so the matching release can select. A right press disarms
        /// it and opens the context menu instead. Presses on inaccessible locations are ignored.
        /// </summary>
        protected override void OnUserInterfaceObjectMouseButtonDown(UserInterfaceObject.MouseInputState inputState)
        {
            base.OnUserInterfaceObjectMouseButtonDown(inputState);
            if (Entity.IsInaccessible) { return; }
            if (inputState.LeftMouseButton) { overLocation = true; }
            if (inputState.RightMouseButton) { overLocation = false; ShowLocationContextMenu(); }
        }

        /// <summary>
        /// Running flash sequence for an unseen note. While it is non-null, UpdateAnnotations
        /// leaves the note images alone, and the completion callback sets it back to null.
        /// </summary>
        private DG.Tweening.Sequence mapNoteTween;

        /// <summary>
        /// A mark is any note at this location with a circle, cross or square symbol. Text notes
        /// use the question-mark symbol and are never returned here.
        /// </summary>
        private MapNote GetMapNoteMark()
        {
            return DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.GetMapNotes().FirstOrDefault(x => x.Location == Entity.WorldData && (x.Symbol == WorldNote.Symbols.CIRCLE || x.Symbol == WorldNote.Symbols.CROSS || x.Symbol == WorldNote.Symbols.SQUARE));
        }

        /// <summary>
        /// Syncs the mark and note images with the sector's map notes. A mark's sprite is chosen at
        /// random only when the mark image is inactive, so it stays fixed across refreshes. With
        /// flashNewNotes set and no flash already running, an unseen text note blinks three times
        /// and is then marked seen. Without a text note, any flash is stopped and both note images
        /// are hidden.
        /// </summary>
        private void UpdateAnnotations(bool flashNewNotes)
        {
            var mapNotes = DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.GetMapNotes();
            var lastNote = mapNotes.FirstOrDefault(x => x.Location == Entity.WorldData && string.IsNullOrEmpty(x.Text) == false);
            var mark = GetMapNoteMark();
            if(mark != null)
            {
                mapAnnotationSymbols.gameObject.Activate();
                // The inactive check keeps the chosen random sprite. AddLocationMark deactivates
                // the image before refreshing, so changing a mark picks a new sprite.
                if(mapAnnotationMark.gameObject.activeSelf == false)
                {
                    var image = mapAnnotationMark;
                    switch (mark.Symbol)
                    {
                        default: image.sprite = mapAnnotationCircleSprites.Random();break;
                        case WorldNote.Symbols.CROSS: image.sprite = mapAnnotationCrossSprites.Random();break;
                        case WorldNote.Symbols.SQUARE: image.sprite = mapAnnotationSquareSprites.Random();break;

                    }
                    

                    image.gameObject.Activate();
                }
            }
            else
            {
                mapAnnotationSymbols.gameObject.Deactivate();

                mapAnnotationMark.gameObject.Deactivate();
            }
            if (lastNote != null)
            {
                // When a flash is requested but one is already running, neither branch acts. The
                // running sequence finishes and applies the final state itself.
                if(lastNote.IsSeen == false && flashNewNotes)
                {
                    if(mapNoteTween == null)
                    {
                        mapAnnotationNote.gameObject.Deactivate();

                        mapAnnotationNoteNew.gameObject.Activate();
                        var canvasGroup = mapAnnotationNoteNew.GetComponent<CanvasGroup>();
                        canvasGroup.alpha = 0;
                        // Timeline: a 1.75 s wait, three fade-in and fade-out pairs of 0.5 s each,
                        // then 0.1 s. The whole sequence runs 1.75 + 3.0 + 0.1 = 4.85 s.
                        mapNoteTween = DOTween.Sequence();

                        mapNoteTween.AppendInterval(1.75f);

                        mapNoteTween.Append(canvasGroup.DOFade(1, 0.5f).SetEase(Ease.OutQuad));
                        mapNoteTween.Append(canvasGroup.DOFade(0, 0.5f).SetEase(Ease.InQuad));

                        mapNoteTween.Append(canvasGroup.DOFade(1, 0.5f).SetEase(Ease.OutQuad));
                        mapNoteTween.Append(canvasGroup.DOFade(0, 0.5f).SetEase(Ease.InQuad));
            
                        mapNoteTween.Append(canvasGroup.DOFade(1, 0.5f).SetEase(Ease.OutQuad));
                        mapNoteTween.Append(canvasGroup.DOFade(0, 0.5f).SetEase(Ease.InQuad));
                        mapNoteTween.AppendInterval(.1f);

                        // On completion the plain note image shows only for question-mark notes,
                        // and the blinking image is hidden.
                        mapNoteTween.OnComplete(() =>
                        {
                            mapNoteTween = null;
                            mapAnnotationNote.gameObject.SetActiveChecked(lastNote.Symbol == WorldNote.Symbols.QUESTION_MARK);
                            mapAnnotationNoteNew.gameObject.Deactivate();
                        });

                        // The note is marked seen as soon as the flash starts, so a later refresh
                        // will not flash it again.
                        lastNote.MakeSeen();
                        return;
                    }

                }
                else
                {
                    // Outside a flash, the note image reflects the note's symbol directly, unless
                    // a flash is still running.
                    if (mapNoteTween == null)
                    {
                        mapAnnotationNote.gameObject.SetActiveChecked(lastNote.Symbol == WorldNote.Symbols.QUESTION_MARK);
                        mapAnnotationNoteNew.gameObject.Deactivate();
                    }
                }
            }
            else
            {
                // No text note remains, so any running flash is stopped before the images are
                // hidden.
                TweenUtilities.NullTween(ref mapNoteTween);

                mapAnnotationNote.gameObject.Deactivate();

                mapAnnotationNoteNew.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Reused between menus and cleared on each open. Labels are keys, so each label can appear
        /// only once per menu.
        /// </summary>
        Dictionary<string, Action> contextMenuOptions = new Dictionary<string, Action>(StringComparer.Ordinal);
        /// <summary>
        /// Builds the right-click menu from the current note and mark. Add or Edit opens the text
        /// prompt, and Delete appears only with an existing note. Each mark shape is offered except
        /// the one already applied, and Clear appears only when a mark exists.
        /// </summary>
        private void ShowLocationContextMenu()
        {
            var note = DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.GetMapNotes().FirstOrDefault(x => x.Location == Entity.WorldData && x.Symbol == WorldNote.Symbols.QUESTION_MARK);
            var mark = GetMapNoteMark();
            contextMenuOptions.Clear();
            contextMenuOptions.Add( note == null ? "Add note..." : "Edit note...", ShowMapNoteInputTooltip);
            if (note != null)
            {
                contextMenuOptions.Add("Delete note...", DeleteLocationNote);
            }
            if( mark == null || mark.Symbol != WorldNote.Symbols.CIRCLE)
            {
                contextMenuOptions.Add("Mark with circle", () => AddLocationMark(WorldNote.Symbols.CIRCLE));

            }
            if (mark == null || mark.Symbol != WorldNote.Symbols.CROSS)
            {
                contextMenuOptions.Add("Mark with cross", () => AddLocationMark(WorldNote.Symbols.CROSS));
            }
            if (mark == null || mark.Symbol != WorldNote.Symbols.SQUARE)
            {
                contextMenuOptions.Add("Mark with square", () => AddLocationMark(WorldNote.Symbols.SQUARE));
            }
            if (mark != null)
            {
                contextMenuOptions.Add("Clear mark", () => AddLocationMark(WorldNote.Symbols.NONE));
            }
            GenericContextMenu.Instance.SetCloseKeys(new KeyCode[] { KeyCode.Escape, KeyCode.Space, KeyCode.Tab });
            
            GenericContextMenu.Show(contextMenuOptions);
        }

        /// <summary>
        /// Opens the text prompt, prefilled with the existing question-mark note's text or empty.
        /// Submitting calls AddLocationNote.
        /// </summary>
        private void ShowMapNoteInputTooltip()
        {
            var note = DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.GetMapNotes().FirstOrDefault(x => x.Location == Entity.WorldData && x.Symbol == WorldNote.Symbols.QUESTION_MARK);
            TextInputTooltip.Instance.SetCloseKeys(new KeyCode[] { KeyCode.Escape, KeyCode.Tab });
            TextInputTooltip.Instance.ShowTooltip(String.Format("Note", Entity.WorldData.Name), note == null ? "" : note.Text, AddLocationNote);
        }

        /// <summary>
        /// Replaces the location's text note. All existing text notes are deleted first, so
        /// submitting blank or whitespace-only text removes the note. New notes are marked seen
        /// straight away, so the player's own note never flashes.
        /// </summary>
        private void AddLocationNote(string text)
        {
            DeleteLocationNote();
            text = text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            var note = new PlayerPointOfInterest(Entity.WorldData, text, WorldNote.Symbols.QUESTION_MARK, TimeManager.GameWorldTime);
            note.MakeSeen();
            DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.RegisterMapNote(note);
            UpdateAnnotations(false);
        }

        /// <summary>
        /// Removes every note here with non-empty text. Marks are registered with empty text, so
        /// they survive.
        /// </summary>
        private void DeleteLocationNote()
        {
            foreach (var note in DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.GetMapNotes().Where(x => x.Location == Entity.WorldData && string.IsNullOrEmpty(x.Text) == false).Consume())
            {
                DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.RemoveMapNote(note);
            }
            UpdateAnnotations(false);
        }

        /// <summary>
        /// Choosing the current mark does nothing. NONE removes the mark. Any other shape replaces
        /// the old mark with a new empty-text note of that symbol. The mark image is deactivated so
        /// UpdateAnnotations picks a fresh random sprite for the new shape.
        /// </summary>
        private void AddLocationMark(WorldNote.Symbols markType)
        {
            var old = GetMapNoteMark();
            if(old != null && old.Symbol == markType)
            {
                return;
            }

            if (markType == WorldNote.Symbols.NONE)
            {
                if(old != null)
                {
                    DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.RemoveMapNote(old);
                }
            }
            else
            {
                if(old != null)
                {
                    DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.RemoveMapNote(old);
                }
                var note = new PlayerPointOfInterest(Entity.WorldData, "", markType, TimeManager.GameWorldTime);
                DomainGameEntity.CurrentModel.ActiveSector.TownMap.MapNotes.RegisterMapNote(note);
                mapAnnotationMark.gameObject.Deactivate();
            }


            UpdateAnnotations(false);
        }

        /// <summary>
        /// Set by a left press on this location and consumed by the next release. A release only
        /// selects if the press started here.
        /// </summary>
        private bool overLocation = false;
        /// <summary>
        /// Ignores releases without a matching press, releases that ended a drag selection this
        /// frame, and inaccessible locations. Clicking the already selected location tries to open
        /// its location map. Every other left click selects this location.
        /// </summary>
        protected override void OnUserInterfaceObjectMouseButtonUp(UserInterfaceObject.MouseInputState inputState)
        {
            base.OnUserInterfaceObjectMouseButtonUp(inputState);
            if (overLocation == false) { return; }
            overLocation = false;
            if (SelectionRectangle.WasSelectionDroppedThisFrame) { return; }
            if (Entity.IsInaccessible) { return; }
            if (inputState.LeftMouseButton)
            {
                UserInterfaceManager.PlayInterfaceClick();
                // A click on the selected location opens its location map.
                if (MapWorldControl.SelectedLocation == this && LocationMapWorldGameState.TryShowLocationMap(this)) { return; }
                TrySelectLocation(true);
            }
        }

        /// <summary>
        /// Refuses to select while any agent token is being dragged or animated. It also skips
        /// selection when this location is already selected.
        /// </summary>
        private void DoMouseUpSelectionActions(bool crossfade)
        {
            if (Entity.IsInaccessible) { return; }
            if (Dalrolin.Unity.Entities.GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>().Any(x => x.UserInterface.IsTokenBeingDragged || x.UserInterface.IsTokenAnimating))
            {
                return;
            }
            if (MapWorldControl.SelectedLocation == this)
            {
                return;
            }
            
            // The previous selection is read before the events fire. This location's colour is
            // recomputed after them, because GetLocationIconColour compares
            // MapWorldControl.SelectedLocation with this control.
            var oldLocation = MapWorldControl.SelectedLocation;
            OnPreLocationSelected.Invoke(this);
            OnLocationSelected.Invoke(this);
            LocationIcon.material = selectedLocationIconMaterial;
            LocationIcon.color = GetLocationIconColour();

            // The reticle is only shown while no map overlay is active.
            // UpdateLocationSymbolsAndUtilities applies the same rule.
            selectionReticle.gameObject.SetActiveChecked(MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Default);
            
            // The old location gets its default material, recomputed tint and hidden reticle back,
            // so only one location looks selected.
            if(oldLocation != null)
            {
                oldLocation.LocationIcon.material = defaultLocationIconMaterial;
                oldLocation.LocationIcon.color = oldLocation.GetLocationIconColour();
                oldLocation.selectionReticle.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Updates improvement and utility icon visibility without selecting/deselecting icons
        /// </summary>
        public void UpdateLocationSymbolsAndUtilities()
        {
            // The whole symbol container is hidden when world data is missing. Otherwise each
            // symbol is switched on or off individually below.
            if(Entity.WorldData == null)
            {
                utilitySymbolContainer.gameObject.Deactivate();
                return;
            }
            else
            {
                utilitySymbolContainer.gameObject.Activate();
            }

            // Off-grid locations show no power symbols. On the grid, the generator's own location
            // always shows the generator at full alpha. Other locations show the power symbol only
            // in the power overlay or when agents are present. It is full alpha when powered and
            // 0.25 when not.
            if(Entity.WorldData.Power.IsOnGrid == false)
            {
                generatorSymbol.gameObject.Deactivate();
                powerSymbol.gameObject.Deactivate();
            }
            else
            {
                var generatorLocation = DomainGameEntity.CurrentModel.ActiveSector.TownMap.PowerGrid.GeneratorLocation;
                var showPowerStatus = MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Power || Entity.WorldData.Agents.AgentsHere.Count > 0;

                if (generatorLocation == Entity.WorldData)
                {
                    generatorSymbol.gameObject.Activate();
                    powerSymbol.gameObject.Deactivate();
                    generatorSymbol.color = generatorSymbol.color.WithAlpha(1f);
                }
                else if(showPowerStatus)
                {
                    generatorSymbol.gameObject.Deactivate();
                    powerSymbol.gameObject.Activate();
                    powerSymbol.color = powerSymbol.color.WithAlpha( Entity.WorldData.Power.IsPowered ? 1f : 0.25f);
                }
                else
                {
                    generatorSymbol.gameObject.Deactivate();
                    powerSymbol.gameObject.Deactivate();
                }
            }

            var locationSummary = Entity.WorldData.Summary;
            var showStructuresChecked = locationSummary.ShowStructuresAndImprovements;

            // Each structure or improvement symbol needs three things: the default overlay, the
            // summary's show-structures flag, and that structure being present at the location.
            snipeNestSymbol.gameObject.SetActiveChecked((MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Default) & showStructuresChecked && locationSummary.HasSniperNest);
            fenceSymbol.gameObject.SetActiveChecked((MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Default) & showStructuresChecked && locationSummary.HasFence);
            watchTowerSymbol.gameObject.SetActiveChecked((MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Default) & showStructuresChecked && locationSummary.HasWatchTower);

            spotlightSymbol.gameObject.SetActiveChecked((MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Default) & showStructuresChecked && locationSummary.HasSpotlight);
            greenhouseSymbol.gameObject.SetActiveChecked((MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Default) & showStructuresChecked && locationSummary.HasGreenhouse);
            ammoReloaderSymbol.gameObject.SetActiveChecked((MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Default) & showStructuresChecked && locationSummary.HasAmmoReloader);
            medSuppliesSymbol.gameObject.SetActiveChecked((MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Default) & showStructuresChecked && locationSummary.HasMedicalEquipment);

            selectionReticle.gameObject.SetActiveChecked(MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.Default && MapWorldControl.SelectedLocation == this);

        }
        #region Location selector
        /// <summary>
        /// Adds the ChildWorldControl only once and sets its glow behaviour. Every call re-projects
        /// the selector onto the virtual screen and nudges it 0.015 along the surface normal, so it
        /// sits in front of the map for picking.
        /// </summary>
        private void InitialiseLocationSelector()
        {
            if(locationSelector == null)
            {
                // Create the location selector and configure it
                locationSelector = locationSelectorWidget.AddComponent<ChildWorldControl>();
                locationSelector.SetParentWorldControl(this);
                locationSelector.GlowOnHover = true;
                locationSelector.GlowIntensity = .35f;
                locationSelector.GlowTime = .08f;
                locationSelector.ClearGlowEmission();
            }
            var virtualScreen = UserInterfaceManager.Controller<MapWorldControl>.Instance.VirtualScreen;
            Vector3 virtualScreenWorldNormal = Vector3.zero;
            Vector3 worldSpace = virtualScreen.GetWorldPositionAndNormalForVirtualPosition(transform.position, out virtualScreenWorldNormal);
            worldSpace = worldSpace + (virtualScreenWorldNormal * 0.015f);
            // This is for location selection, since it's out widest selection plane (and our highest) put child above the entire map
            locationSelector.transform.position = worldSpace;
            locationSelector.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Both info overlays hide the selector outright. Otherwise it shows only while the
        /// location is a mission destination. The activeSelf checks avoid redundant show and hide
        /// calls, which would also reset the glow.
        /// </summary>
        private void LocationSelectorVisibilityCheck()
        {
            if (MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.LocationInfo || MapWorldControl.MapOverlayMode == MapWorldControl.MapOverlayModes.TrapsAndSnipe)
            {
                if (locationSelector.gameObject.activeSelf)
                {
                    HideLocationSelector();
                }
                return;
            }
            // If we are a mission destination, show the selector, hide otherwise 
            var isMissionDestination = Entity.IsMissionDestination;

            if (locationSelector.gameObject.activeSelf == false && isMissionDestination)
            {
                ShowLocationSelector();
            }
            else if (locationSelector.gameObject.activeSelf && isMissionDestination == false)
            {
                HideLocationSelector();
            }

        }

        /// <summary>
        /// Both show and hide clear the glow first, so a selector that vanished while highlighted
        /// does not come back glowing. Both throw if the selector was never created.
        /// </summary>
        private void ShowLocationSelector()
        {
            if (locationSelector == null)
            {
                throw new System.NullReferenceException("Location selector has not been initialised (no world data set?)");
            }
            locationSelector.ClearGlowEmission();
            locationSelector.gameObject.SetActive(true);
        }

        private void HideLocationSelector()
        {
            if(locationSelector == null)
            {
                throw new System.NullReferenceException("Location selector has not been initialised (no world data set?)");
            }
            locationSelector.ClearGlowEmission();
            locationSelector.gameObject.SetActive(false);
        }
        #endregion

        #region Virtual screen data
        public Vector3 VirtualScreenHitPosition { get; private set; }
        public Vector3 VirtualScreenTransformPosition { get; private set; }
        
        public Vector3 VirtualScreenNormal { get; private set; }
        /// <summary>
        /// Stores the virtual-screen position and normal used for input. UpdateLocationUIData
        /// passes the same projected point as both the hit position and the transform position.
        /// </summary>
        public void SetVirtualScreenInputParameters(Vector3 virtualScreenHitPosition, Vector3 virtualScreenTransformPosition, Vector3 virtualScreenWorldNormal)
        {
            VirtualScreenHitPosition = virtualScreenHitPosition;
            VirtualScreenTransformPosition = virtualScreenTransformPosition;
            VirtualScreenNormal = virtualScreenWorldNormal;
        }
        #endregion

        #region Token Placement
        IAcceptsAgentToken IAcceptsAgentToken.ActingAgentTokenHolder
        {
            get { return this; }
        }
        /// <summary>
        /// Location controls accept tokens in every game state and allow any token to be picked up,
        /// with no failure callback.
        /// </summary>
        bool IAcceptsAgentToken.IsValidForGameState<TGameState>(TGameState gameState)
        {
            return true;
        }

        bool IAcceptsAgentToken.TryPickUpToken(AgentTokenBase agentToken, out Action<AgentTokenBase> onPlacementFailure)
        {
            onPlacementFailure = null;
            return true;
        }

        /// <summary>
        /// Moves the token under the map's object anchor, keeping its world transform unchanged by
        /// the reparent. It then puts the token in the first free slot and updates map-backed
        /// tokens. If no slot is free, the token is reparented but not moved.
        /// </summary>
        void PlaceTokenOnLocation(AgentTokenBase agentToken)
        {
            
            agentToken.transform.SetParent(UserInterfaceManager.Controller<MapWorldControl>.Instance.WorldMapObjectsAnchor, false);
            Vertex freePosition;
            if (tokenPlacement.AssignTokenToFreePosition(agentToken, out freePosition))
            {
                var tokenPosition = freePosition.Position;

                var normal = Quaternion.FromToRotation(Vector3.zero, freePosition.Normal);

                agentToken.transform.position = tokenPosition;
                agentToken.transform.rotation = normal;
                if(agentToken is AgentTokenWorldControl)
                {
                    var withMapPosition = agentToken as AgentTokenWorldControl;
                    withMapPosition.UpdateMapPosition();
                }
            }

        }

        /// <summary>
        /// Handles a token dropped here. Inaccessible locations refuse it, and a full location
        /// throws unless this token already holds a slot. Dropping an agent on its own current
        /// location removes it from all missions and seats it. Otherwise a mission to this location
        /// is created. Returns false when the token already held a slot here.
        /// </summary>
        bool IAcceptsAgentToken.TryPlaceToken(AgentTokenBase agentToken)
        {
            if (Entity.IsInaccessible) { return false; }

            var wasLocationTokenAlready = tokenPlacement.IsAssigned(agentToken);
            if (tokenPlacement.IsFull && wasLocationTokenAlready == false)
            {
                throw new InvalidOperationException("Agent token placement failed on this location -- no free spots and agent is not already assigned!");
            }

            var agent = agentToken.Entity.WorldData;
            if(agentToken.Entity.WorldData.Place.CurrentLocation == Entity.WorldData)
            {
                // If the token belongs on this location already, no need to check or do anything
                SurvivorManagerGameEntity.Orders.RemoveAgentFromAllMissions(agent);
                PlaceTokenOnLocation(agentToken);
                return true;
            }

            // Whether survivors are already here is checked before the mission is created. Only a
            // mission into an empty location opens the mission-select tooltip and tutorial, and
            // only when this agent is its sole assignee.
            var alreadyOccupied = Entity.WorldData.Agents.AgentsHere.Count > 0;
            SurvivorManagerGameEntity.Orders.CreateMissionAtLocationAndAssignAgent(agent.Place.CurrentLocation, Entity.WorldData, agent, alreadyOccupied);
            Mission mo;
            if(alreadyOccupied == false && SurvivorManagerGameEntity.Orders.TryGetMissionForAgent(agent, out mo) && mo.Assigned.Count == 1)
            {
                ZafehouseDiaries.Unity.UserInterface.MissionSelectTooltip.Show(mo);
                Directors.TutorialDirector.TriggerTutorial<TutorialDirector.MissionSelectTutorial>();
            }
            
            if (wasLocationTokenAlready)
            {
                return false;
            }

            PlaceTokenOnLocation(agentToken);
            return true;
        }

        /// <summary>
        /// Frees the token's slot so the placement data can give it to another token.
        /// </summary>
        void IAcceptsAgentToken.RemoveToken(AgentTokenBase agentToken)
        {
            tokenPlacement.ReleaseFreePosition(agentToken);
        }

        /// <summary>
        /// Hover feedback for token drags. The icon grows to 1.25 while a token from another
        /// location is over it. isTokenOver stays true until the shrink-back tween completes.
        /// </summary>
        Tween tokenOverTween;
        bool isTokenOver;
        /// <summary>
        /// Ignored for inaccessible locations, for tokens without an agent, and for agents already
        /// at this location, because dropping those does not start a mission.
        /// </summary>
        void IAcceptsAgentToken.OnTokenEnter(AgentTokenBase agentToken)
        {
            if (Entity.IsInaccessible) { return; }

            if(agentToken.Entity.WorldData == null)
            {
                return;
            }

            if(agentToken.Entity.WorldData.Place.CurrentLocation == Entity.WorldData)
            {
                return;
            }

            // Re-entering before the previous enter settled completes the old tween. A new grow
            // tween then starts from a scale of 1.25.
            if(isTokenOver && tokenOverTween != null)
            {
                tokenOverTween.Complete();
                tokenOverTween = null;
            }

            if(tokenOverTween == null)
            {
                tokenOverTween = locationIcon.rectTransform.DOScale(1.25f, 0.125f);
            }
            isTokenOver = true;
        }

        /// <summary>
        /// Replaces any running tween with a 0.125 s shrink back to scale 1.
        /// </summary>
        void IAcceptsAgentToken.OnTokenLeave(AgentTokenBase agentToken)
        {
            TweenUtilities.NullTween(ref tokenOverTween);
            tokenOverTween = locationIcon.rectTransform.DOScale(1f, 0.125f).OnComplete(()=>
            {
                tokenOverTween = null;
                isTokenOver = false;
            });
        }
        #endregion
        #region IChildWorldControlParent
        /// <summary>
        /// A press on the location selector goes to its own handler. A press on any other child is
        /// treated as a press on the location itself.
        /// </summary>
        void IChildWorldControlParent.OnChildWorldControlMouseDown(UserInterfaceObject.MouseInputState inputState, ChildWorldControl child)
        {
            if (child == locationSelector)
            {
                OnLocationSelectorMouseDown(inputState);
            }
            else
            {
                OnUserInterfaceObjectMouseButtonDown(inputState);
            }
        }
        void IChildWorldControlParent.OnChildWorldControlMouseUp(UserInterfaceObject.MouseInputState inputState, ChildWorldControl child) { }
        void IChildWorldControlParent.OnChildWorldControlMouseOver(Vector3 mousePosition, Vector3 localPosition, ChildWorldControl child) { }
        /// <summary>
        /// Hovering any child tints it red through a per-material colour property. Leaving removes
        /// that property again.
        /// </summary>
        void IChildWorldControlParent.OnChildWorldControlMouseEnter(ChildWorldControl child)
        {
            child.ApplyPerMaterialProperty("_Color", Color.red);
        }
        void IChildWorldControlParent.OnChildWorldControlMouseExit(ChildWorldControl child)
        {
            child.RemovePerMaterialProperty("_Color");
        }

        #endregion

        #region Diary Screenshot Recon
        /// <summary>
        /// Maps each agent involved in the result to the rooms where it died, plus the rooms where
        /// it was injured unless excludeInjuries is set. Agents with neither still get an empty
        /// set, so later lookups by agent find an entry.
        /// </summary>
        private Dictionary<AgentWorldData, HashSet<Partition>> CreateAgentDeathInjuriesRoomFromResult(DefenseResult result, bool excludeInjuries)
        {
            var agentToDeathDictionary = new Dictionary<AgentWorldData, HashSet<Partition>>();
            // The pooled set of zombie room fights is disposed after the loop. Each per-agent
            // query is recycled as soon as its rooms are merged.
            using (var fights = result.Sequence.OfType<ZombieRoomFight>().ToPooledHashSet())
            {
                foreach (var agent in result.AgentsInvolved)
                {
                    var roomCollection = new HashSet<Partition>();
                    agentToDeathDictionary.Add(agent, roomCollection);
                    if (excludeInjuries == false)
                    {
                        var injuries = fights.Where(x => x.Injuries.ContainsKey(agent)).Select(x => x.Room);
                        roomCollection.UnionWith(injuries);
                        injuries.Recycle();
                    }

                    var deaths = fights.Where(x => x.Deaths.ContainsKey(agent)).Select(x => x.Room);
                    roomCollection.UnionWith(deaths);
                    deaths.Recycle();
                }
            }

            return agentToDeathDictionary;
        }
        /// <summary>
        /// Draws a weapon token in each room where a surviving agent started the fight. Start rooms
        /// come from the breach plan for breaches and from the first snapshot otherwise. Agents who
        /// died in that room are skipped. Nothing is drawn when the result has no snapshot,
        /// including for breaches.
        /// </summary>
        private void PlaceSurvivorWeaponTokensInPartitions(DefenseResult result, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData)
        {
            var startingWeapons = result.StartingWeapons;
            var firstSnapshot = result.Sequence.FirstOfTypeOrDefault<Snapshot>();

            Dictionary<Partition, HashSet<AgentWorldData>> locationToAgent = null;

            // For breaches, only agents with no recorded death are grouped by their planned start
            // room. Several agents can share one room.
            if (result is MissionBreachResult)
            {
                locationToAgent = new Dictionary<Partition, HashSet<AgentWorldData>>();
                var breachResult = result as MissionBreachResult;
                foreach (var agent in result.AgentsInvolved)
                {
                    if (result.TotalDeaths.ContainsKey(agent) == false)
                    {
                        var room = breachResult.Plan.GetAgentStartRoom(agent);
                        HashSet<AgentWorldData> hash;
                        if (locationToAgent.TryGetValue(room, out hash) == false)
                        {
                            hash = new HashSet<AgentWorldData>();
                            locationToAgent.Add(room, hash);
                        }
                        hash.Add(agent);
                    }
                }
            }
            else
            {
                locationToAgent = firstSnapshot != null ? firstSnapshot.AgentsInRooms : null;
            }

            // Deaths only are considered, so an agent injured in a room still gets a weapon token
            // there.
            var deathMap = CreateAgentDeathInjuriesRoomFromResult(result, true);
            if (firstSnapshot != null)
            {
                foreach (var kvp in locationToAgent)
                {
                    var partition = Entity.WorldDataToEntity(kvp.Key);

                    foreach (var agent in kvp.Value)
                    {
                        if (deathMap[agent].Contains(kvp.Key) == false)
                        {
                            ArtifactWorldData weapon;
                            // An agent missing from the starting weapons leaves weapon at its
                            // default, which is passed on to the partition as is.
                            startingWeapons.TryGetValue(agent, out weapon);
                            partition.UserInterface.DrawWeaponTokenInPartition(weapon, reconData);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Draws one skull per death per fight in each death room. Injuries are drawn only in
        /// fights whose room has no deaths, so injuries never appear in death rooms.
        /// </summary>
        private void PlaceDeathAndInjurySymbolsInPartitions(DefenseResult result, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData)
        {
            var deathRooms = result.DeathRooms;
            foreach (var kvp in deathRooms)
            {
                var room = Entity.WorldDataToEntity(kvp.Key);
                foreach (var fight in kvp.Value)
                {
                    for (int i = 0; i < fight.Deaths.Count; ++i)
                    {
                        room.UserInterface.DrawSkullInPartition(reconData);
                    }
                }
            }

            var agentsWhoWereInjured = result.Fights.Where(x => x.Injuries.Count > 0 && deathRooms.ContainsKey(x.Room) == false);
            foreach (var fight in agentsWhoWereInjured)
            {
                var room = Entity.WorldDataToEntity(fight.Room);
                foreach (var injury in fight.Injuries.ToQuery().Select(x => x.Value).SelectMany(x => x).Consume())
                {
                    room.UserInterface.DrawInjuryInPartition(injury, reconData);

                }
            }
        }
        /// <summary>
        /// Scores carnage per room. Each death counts 1, each entry in the injuries map counts
        /// 0.25, and each kill counts 0.1. For example, 1 death, 2 injured agents and 10 kills
        /// score 2.5. Any room with a death is added to deathRooms as a side effect.
        /// </summary>
        private float GetCarnageScoreForFights(List<RoomFight> fights, HashSet<Partition> deathRooms)
        {
            var count = 0f;
            for (int i = 0; i < fights.Count; ++i)
            {
                var fight = fights[i];
                count += fight.Deaths.Count * 1;
                count += fight.Injuries.Count * 0.25f;
                count += fight.Kills.ToQuery().SelectMany(x => x.Value.Values).Sum(true) * 0.1f;
                if (fight.Deaths.Count > 0)
                {
                    deathRooms.Add(fight.Room);
                }
            }

            return count;
        }
        /// <summary>
        /// deathRooms is filled while the scores are computed, which is why it must exist before
        /// the dictionary is built. Death rooms get full blood. Other rooms scale between 0.3 and
        /// 0.7 by their share of the top score. With a top score of 2.5, a room scoring 1.25 gets
        /// 0.5. Rooms scoring zero get none. Each level is saved for replay.
        /// </summary>
        private void SetCarnageBloodInPartitions(DefenseResult result, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData)
        {
            if (result.CarnageRooms.Count == 0) { return; }

            var deathRooms = new HashSet<Partition>();

            var carnageRooms = result.CarnageRooms.ToDictionary(x => x.Key, x => GetCarnageScoreForFights(x.Value, deathRooms));
            // The top score is the divisor for the others. It is positive whenever any room passes
            // the kvp.Value > 0 check below.
            var highestFactor = carnageRooms.OrderByDescending(x => x.Value).FirstOrDefault().Value;
            foreach (var kvp in carnageRooms)
            {
                var partitionEntity = Entity.WorldDataToEntity(kvp.Key);
                if (kvp.Value > 0)
                {

                    var showBloodLevel = 0f;
                    if (deathRooms.Contains(kvp.Key))
                    {
                        showBloodLevel = 1f;
                    }
                    else
                    {
                        showBloodLevel = Mathf.Lerp(0.3f, 0.7f, kvp.Value / highestFactor);
                    }
                    partitionEntity.UserInterface.ShowBlood(true, showBloodLevel);
                    reconData.SaveBloodPartition(partitionEntity.WorldData, showBloodLevel);
                }
            }
        }

        /// <summary>
        /// For each entrance zombies came through, a clump is drawn outside it. This only applies
        /// to exterior doors and windows belonging to this location.
        /// </summary>
        private void ShowZombieClumpsAtExternalEntrances(ZombieDefenseResult result, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData)
        {
            foreach (var entrance in result.TotalZsThroughBreach)
            {
                var portal = Entity.Portals.FirstOrDefault(x => x.EntranceWorldData == entrance.Key);
                if (portal != null)
                {
                    if (portal.PortalType == PortalGameEntity.PortalTypes.DoorExterior || portal.PortalType == PortalGameEntity.PortalTypes.Window)
                    {
                        portal.UserInterface.DrawZombiesOutsideEntrance(entrance.Value, this, reconData);
                    }

                }
            }
        }

        /// <summary>
        /// Replay matches saved rooms by centre position within 0.0001 units. It returns null on a
        /// null entry or when nothing matches.
        /// </summary>
        private PartitionGameEntity ReconDataToPartition(DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData.PartitionData data)
        {
            if (data == null) { return null; }
            foreach (var partition in Entity.Partitions)
            {
                if (Vector3.Distance(partition.WorldData.Spatial.GetCentre(), data.Position) <= 0.0001f)
                {
                    return partition;
                }
            }
            return null;
        }

        /// <summary>
        /// Portals are matched when both saved endpoints lie within 0.0001 units of the portal's
        /// own endpoints.
        /// </summary>
        private PortalGameEntity ReconDataToPortal(DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData.DoorData data)
        {
            if (data == null) { return null; }
            foreach (var portal in Entity.Portals)
            {
                var pos1 = portal.EntranceWorldData.Position1;
                var pos2 = portal.EntranceWorldData.Position2;
                if (Vector3.Distance(pos1, data.Position1) <= 0.0001f && Vector3.Distance(pos2, data.Position2) <= 0.0001f)
                {
                    return portal;
                }
            }
            return null;
        }

        /// <summary>
        /// Saved icons belong to either a room or a door, with the room checked first. Icons whose
        /// target cannot be found are dropped.
        /// </summary>
        private void ReconDataToPlacedIcon(DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData.IconData data)
        {
            if (data == null) { return; }

            if (data.Partition != null)
            {
                var target = ReconDataToPartition(data.Partition);

                if (target != null)
                {
                    target.UserInterface.ReconDataToPlacedIcon(data);
                }
            }
            else if (data.Door != null)
            {
                var target = ReconDataToPortal(data.Door);
                if (target != null)
                {
                    target.UserInterface.ReconDataToPlacedIcon(data, this);
                }
            }

        }

        /// <summary>
        /// Works in two modes. With reconstruction data that is not in saving mode, it replays the
        /// saved icons, blood levels and door arrows or breach animations. Otherwise it draws the
        /// snapshot from a breach or defence entry and records each element into the data. With no
        /// entry, that second path does nothing.
        /// </summary>
        public void ConfigureFromEntry(Entry entry, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData)
        {
            if (reconData != null && reconData.InSavingMode == false)
            {
                foreach (var iconData in reconData.Icons)
                {
                    ReconDataToPlacedIcon(iconData);
                }

                foreach(var bloodData in reconData.BloodPartitions)
                {
                    var room = ReconDataToPartition(bloodData);
                    room.UserInterface.ShowBlood(true, bloodData.Level);
                }

                foreach (var doorData in reconData.BreachedDoors)
                {
                    var portal = ReconDataToPortal(doorData);
                    if (doorData.Arrow)
                    {
                        portal.UserInterface.ShowBreachingRoomArrow();
                    }
                    if (doorData.Breached)
                    {
                        portal.UserInterface.PlayBreachAnimation(true);
                    }
                }
            }
            else
            {
                if (entry != null)
                {
                    // Generating from an entry needs somewhere to record the drawing. An entry
                    // with no data to save into throws.
                    if (reconData == null)
                    {
                        throw new ArgumentNullException("Can't generate breach or defend image without reconstruction data to save to.");
                    }

                    // Breach drawing order: weapons, then arrows on windows of each breach or
                    // start room, then death and injury symbols, then blood. Windows are searched
                    // among every portal entity, not only this location's portals.
                    var breach = entry as MissionBreachEntry;
                    if (breach != null)
                    {
                        PlaceSurvivorWeaponTokensInPartitions(breach.Result, reconData);
                        foreach (var room in breach.Cinematic.BreachOrStartRooms)
                        {
                            var partitionEntity = Entity.WorldDataToEntity(room);
                            foreach (var portal in GameEntityManager.GetEntitiesOfType<PortalGameEntity>().Where(x => x.EntranceWorldData is Window && x.EntranceWorldData.IsBetweenRoom(room)).Consume())
                            {
                                portal.UserInterface.ShowBreachingRoomArrow();
                                reconData.SaveBreachedDoor(portal.EntranceWorldData, false, true);
                            }
                        }
                        PlaceDeathAndInjurySymbolsInPartitions(breach.Result, reconData);
                        SetCarnageBloodInPartitions(breach.Result, reconData);
                        return;
                    }

                    // Defence drawing adds arrows and breach animations on exterior doors and
                    // windows zombies came through, then zombie clumps outside them. Arrows,
                    // animations and clumps are drawn only for those two portal types.
                    var defend = entry as ZombieDefenseEntry;
                    if (defend != null)
                    {
                        PlaceSurvivorWeaponTokensInPartitions(defend.Result, reconData);
                        foreach (var entrance in defend.Result.TotalZsThroughBreach)
                        {
                            var portal = GameEntityManager.GetEntitiesOfType<PortalGameEntity>().FirstOrDefault(x => x.EntranceWorldData == entrance.Key);
                            if (portal != null)
                            {
                                if (portal.PortalType == PortalGameEntity.PortalTypes.DoorExterior || portal.PortalType == PortalGameEntity.PortalTypes.Window)
                                {
                                    portal.UserInterface.ShowBreachingRoomArrow();
                                    portal.UserInterface.PlayBreachAnimation(true);
                                    reconData.SaveBreachedDoor(portal.EntranceWorldData, true, true);

                                }

                            }
                        }
                        PlaceDeathAndInjurySymbolsInPartitions(defend.Result, reconData);
                        SetCarnageBloodInPartitions(defend.Result, reconData);
                        ShowZombieClumpsAtExternalEntrances(defend.Result, reconData);
                        return;
                    }

                    // Entries that are neither breaches nor defences throw. This applies only when
                    // an entry was actually passed.
                    throw new ArgumentException("Entry could not be cast to breach or defend.");
                }
            }
        }

        /// <summary>
        /// Undoes snapshot drawing on every portal and room of this location, so the next
        /// ConfigureFromEntry starts from a clean plan.
        /// </summary>
        public void ResetFromEntryConfiguration()
        {
            foreach (var portal in Entity.Portals)
            {
                portal.UserInterface.HideBreachingRoomArrow();
                portal.UserInterface.CleanUpCinematics();
            }
            foreach (var room in Entity.Partitions)
            {
                room.UserInterface.HideBlood(true);
                room.UserInterface.ReleaseImages();
            }
        }
        #endregion

        /// <summary>
        /// Tears down per-use state so a pooled entity can be reused. It destroys the border line,
        /// drops every subscription made in OnGameEntityReuse, clears the cell grid and sets, stops
        /// the hover tween and resets the icon and reticle.
        /// </summary>
        private void OnGameEntityRecycle()
        {
            VectorLine.Destroy(ref locationBorderLines);
            locationBorderLines = null;
            GameStateManager.OnGameStateActivation -= GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateReactivation -= GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation -= GameStateManager_OnGameStateDeactivation;

            SurvivorManagerGameEntity.OnAgentAddedToOrder.RemoveListener(OnOrderAdd);
            SurvivorManagerGameEntity.OnAgentRemovedFromOrder.RemoveListener(OnOrderRemove);
            WatchGameEntity.OnWatchEndTimeAcceleration.RemoveListener(OnWatchEnd);
            
            visualLocationGrid = null;
            allValidLocationCells.Clear();
            allZombieExteriorCells.Clear();

            TweenUtilities.NullTween(ref tokenOverTween);
            
            locationIcon.material = defaultLocationIconMaterial;
            locationIcon.transform.localScale = Vector3.one;

            selectionReticle.gameObject.Deactivate();

            // Resetting to Undefined ensures the next SetVisibilityState after reuse is applied
            // rather than skipped as a repeat.
            CurrentVisibilityState = VisibilityStates.Undefined;
        }
        /// <summary>
        /// Subscribes to game-state, order and watch events, matching OnGameEntityRecycle one for
        /// one. It points the canvas and summary raycaster at the map camera and virtual screen.
        /// Transient overlays are hidden and the icon is reset to white until UpdateLocationUIData
        /// recolours it.
        /// </summary>
        private void OnGameEntityReuse()
        {
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;

            SurvivorManagerGameEntity.OnAgentAddedToOrder.AddListener(OnOrderAdd);
            SurvivorManagerGameEntity.OnAgentRemovedFromOrder.AddListener(OnOrderRemove);
            WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);

            GetComponent<Canvas>().worldCamera = CameraManager.MapCamera;
            summaryOverlayCanvasGroup.GetComponent<VirtualScreenRaycaster>().VirtualScreen = UserInterfaceManager.Controller<MapWorldControl>.Instance.VirtualScreen;
            
            snipingArc.gameObject.Deactivate();
            selectionReticle.gameObject.Deactivate();
            mapAnnotationSymbols.gameObject.Deactivate();
            mapAnnotationMark.gameObject.Deactivate();

            locationIcon.color = Color.white;
            
        }

        /// <summary>
        /// Leaving the diary refreshes annotations with flashing allowed, so notes added while
        /// reading blink once. It also refreshes accessibility.
        /// </summary>
        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is DiaryWorldGameState)
            {
                UpdateAnnotations(true);
                UpdateAccessibility();
            }
        }

        /// <summary>
        /// Order changes only matter for missions whose destination is this location. They may turn
        /// the selector on or off.
        /// </summary>
        private void OnOrderAdd(AgentWorldData agent, Order order)
        {
            var orderAsMission = order as Mission;
            if(orderAsMission == null)
            {
                return;
            }

            if(orderAsMission.Destination == Entity.WorldData)
            {
                LocationSelectorVisibilityCheck();
            }
        }

        private void OnOrderRemove(AgentWorldData agent, Order order)
        {
            var orderAsMission = order as Mission;
            if (orderAsMission == null)
            {
                return;
            }

            if (orderAsMission.Destination == Entity.WorldData)
            {
                LocationSelectorVisibilityCheck();
            }
        }

        /// <summary>
        /// Once time acceleration finishes, the summary and sniping arc are always refreshed.
        /// Annotations, with flashing, and accessibility are refreshed only while the map state is
        /// active.
        /// </summary>
        private void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
        {
            if (watchData.IsAccelerationFinished)
            {
                ShowLocationSummary();
                ShowSnipingArc();
                if (GameStateManager.IsGameStateActive<MapWorldGameState>())
                {
                    UpdateAnnotations(true);
                    UpdateAccessibility();
                }
            }
        }
    }
}
