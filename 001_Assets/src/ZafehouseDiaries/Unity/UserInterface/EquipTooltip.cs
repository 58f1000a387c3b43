/*
 * A singleton popup that lets the player choose an artifact for a PRIMARY (weapon) or SECONDARY
 * (protection) slot. Show stores the candidate list, the currently equipped item and a callback.
 * Populate lays the candidates out as a paged grid of pooled ItemEquipBox widgets, and the popup
 * is placed near the mouse and faded in with a DOTween sequence. Clicking a box, Cancel or Unequip
 * invokes the callback and starts HideInternal, which clears that state and fades out. Sort and
 * filter buttons cycle enum modes and rebuild the grid from the stored list. Arrows, Left/Right
 * input and the mouse wheel change pages. Close keys are queued in UserInterfaceManager on show
 * and removed on hide.
 */
using static Assets.Scripts.WorldData.Agents.InventoryData;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates.Artifacts;
using DG.Tweening;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.UserInterface
{
    /// <summary>
    /// Static Show, Hide and SetCloseKeys all act on the Singleton Instance, so only one equip
    /// popup exists at a time.
    /// </summary>
    public class EquipTooltip : Singleton<EquipTooltip>
    {
        /// <summary>
        /// Drives show/hide gating: ShowInternal proceeds only from FadingOut or Invisible, and
        /// HideInternal only from FadingIn or Visible.
        /// </summary>
        private enum FadeStates
        {
            FadingIn,
            Visible,
            FadingOut,
            Invisible
        }

        /// <summary>
        /// The sort and filter click handlers cycle these by casting the current value to int and
        /// adding one, so the members must stay numbered contiguously from zero.
        /// </summary>
        private enum WeaponFilterModes
        {
            All,
            Melee,
            Ranged,
            Tool
        }

        /// <summary>
        /// Best orders by the sum of the combat, breaching and sniping scores; the other members
        /// order by one score, or by name.
        /// </summary>
        private enum WeaponSortModes
        {
            Name,
            Combat,
            Breach,
            Snipe,
            Best
        }

        /// <summary>
        /// Sort modes used when the popup is opened for the SECONDARY slot.
        /// </summary>
        private enum ProtectionSortModes
        {
            Name,
            Best
        }

        #region Fields
        [MonoBehaviourBase.CacheComponent]
        private RectTransform rectTransform;
        /// <summary>
        /// x and y are added to the mouse position as an offset; z and w let the tooltip overhang
        /// the right and bottom canvas edges by that much when clamping.
        /// </summary>
        [SerializeField]
        private Vector4 borders;
        /// <summary>
        /// Faded separately from the main CanvasGroup, up to the alpha it had in the scene, which
        /// Start records.
        /// </summary>
        [SerializeField]
        private CanvasGroup sliderBackground;
        [SerializeField]
        private TextMeshProUGUI titleText;
        [SerializeField]
        private UIButton previousPageArrow;
        [SerializeField]
        private UIButton nextPageArrow;
        [SerializeField]
        private UIButton unequipButton;
        [SerializeField]
        private UIButton cancelButton;
        [SerializeField]
        private RectTransform itemContainer;
        /// <summary>
        /// Cloned by GetItemBox whenever the pool is empty; the template itself stays deactivated.
        /// </summary>
        [SerializeField]
        private ItemEquipBox itemEquipBoxTemplate;
        [SerializeField]
        private TextMeshProUGUI pageIndexText;
        [SerializeField]
        private TextMeshProUGUI sortTitle;
        [SerializeField]
        private UIButton sortButton;
        [SerializeField]
        private TextMeshProUGUI filterTitle;
        [SerializeField]
        private UIButton filterButton;
        /// <summary>
        /// Enum.GetValues results filled in Start and indexed by (int)currentMode + 1 when cycling.
        /// </summary>
        WeaponFilterModes[] cachedWeaponFilters;
        WeaponSortModes[] cachedWeaponSorts;
        ProtectionSortModes[] cachedProtectionSorts;
        private WeaponFilterModes currentWeaponFilter;
        private WeaponSortModes currentWeaponSort;
        private ProtectionSortModes currentProtectionSort;
        /// <summary>
        /// Both are set by Populate; after any Populate the page count is at least 1, even with no
        /// artifacts.
        /// </summary>
        private int currentItemPageIndex;
        private int currentPageCount;
        /// <summary>
        /// Decides which filter and sort modes Populate applies and which button labels UpdateUI
        /// writes.
        /// </summary>
        private Slots forSlot;
        private float maxBackgroundAlpha;
        /// <summary>
        /// Receives (artifact, false) for a pick, (null, true) for Cancel and (null, false) for
        /// Unequip; HideInternal sets it to null.
        /// </summary>
        private Action<ArtifactWorldData, bool> artifactSelectedCallback;
        /// <summary>
        /// Compared by Name only, so every box whose artifact shares that name gets the equipped
        /// tag.
        /// </summary>
        private ArtifactWorldData currentEquipped;

        /// <summary>
        /// Page lists are emptied by Populate but never removed, so this can hold more (empty)
        /// pages than currentPageCount.
        /// </summary>
        private List<List<ItemEquipBox>> itemBoxPages = new List<List<ItemEquipBox>>();
        /// <summary>
        /// Pool of deactivated boxes returned by Populate and reused by GetItemBox.
        /// </summary>
        private Stack<ItemEquipBox> freeItemBoxes = new Stack<ItemEquipBox>();
        /// <summary>
        /// Copy of the artifacts passed to Show, so sort and filter changes can rebuild the grid
        /// without the caller.
        /// </summary>
        private List<ArtifactWorldData> sourceArtifacts = new List<ArtifactWorldData>();
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Parent canvas and its rect, snapshotted by CacheComponents and reset to null on a
        /// resolution change.
        /// </summary>
        private Canvas cachedCanvas;
        private Rect cachedRect;
        List<KeyCode> closeKeys = new List<KeyCode>();

        /// <summary>
        /// Starts as Visible so the HideInternal(0, 0) call in Start passes its guard and runs.
        /// </summary>
        private FadeStates fadeState = FadeStates.Visible;
        private Sequence fadeTween;

        /// <summary>
        /// Pooled boxes already carry the click listener, so it is added only when a new box is
        /// instantiated; adding it again would fire OnEquipBoxMouseDown more than once per click.
        /// </summary>
        private ItemEquipBox GetItemBox(ArtifactWorldData artifact, int count)
        {
            ItemEquipBox result;
            if (freeItemBoxes.Count > 0)
            {
                result = freeItemBoxes.Pop();
            }
            else
            {
                result = Instantiate(itemEquipBoxTemplate, true);
                result.OnMouseButtonDown.AddListener(OnEquipBoxMouseDown);
            }
            // Pooled boxes were deactivated when Populate returned them to the pool.
            GameObjects.Activate(result.gameObject);

            // Rich-text suffix that marks the box green when its name matches the equipped
            // artifact; otherwise empty.
            string color = currentEquipped != null && currentEquipped.Name == artifact.Name ? " <#00FF00>(equipped)</color>" : "";

            result.ConfigureFromArtifact(artifact, count, color);

            return result;
        }

        #endregion Fields

        #region Methods
        /// <summary>
        /// Replaces the key list; the keys are registered in ShowInternal, so a new list applies
        /// from the next Show.
        /// </summary>
        public static void SetCloseKeys(params KeyCode[] keys)
        {
            Instance.closeKeys.Clear();
            Instance.closeKeys.AddRange(keys);
        }

        protected RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                {
                    rectTransform = GetComponent<RectTransform>();
                }
                return rectTransform;
            }
        }

        /// <summary>
        /// Searches the hierarchy on every access; CacheComponents keeps the result.
        /// </summary>
        protected Canvas ParentCanvas
        {
            get
            {
                return GetComponentInParent<Canvas>();
            }
        }

        /// <summary>
        /// Adds a CanvasGroup when none exists, because both fade sequences tween its alpha.
        /// </summary>
        protected CanvasGroup CanvasGroup
        {
            get
            {
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                    if (canvasGroup == null)
                    {
                        canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }
                }
                return canvasGroup;
            }
        }

        protected virtual void Start()
        {
            // Read before HideInternal starts fading the background to 0, so the scene alpha is
            // kept for fade-ins.
            maxBackgroundAlpha = sliderBackground.alpha;
            GameObjects.Deactivate(itemEquipBoxTemplate.gameObject);
            // Zero delay and duration: the popup starts hidden and is deactivated once the tween
            // completes.
            HideInternal(0, 0);

            nextPageArrow.OnMouseButtonDown.AddListener(OnNextPageMouseDown);
            previousPageArrow.OnMouseButtonDown.AddListener(OnPreviousPageMouseDown);
            cancelButton.OnMouseButtonDown.AddListener(OnCancelMouseDown);
            unequipButton.OnMouseButtonDown.AddListener(OnUnequipMouseDown);

            GameObjects.Deactivate(itemEquipBoxTemplate.gameObject);

            filterButton.OnMouseButtonDown.AddListener(OnFilterMouseDown);
            sortButton.OnMouseButtonDown.AddListener(OnSortMouseDown);
            // Cached once so the click handlers do not call Enum.GetValues on each click.
            cachedWeaponFilters = (WeaponFilterModes[])Enum.GetValues(typeof(WeaponFilterModes));
            cachedWeaponSorts = (WeaponSortModes[])Enum.GetValues(typeof(WeaponSortModes));
            cachedProtectionSorts = (ProtectionSortModes[])Enum.GetValues(typeof(ProtectionSortModes));

            // Clearing the cached canvas makes the next positioning call re-read the canvas size.
            Events.OnResolutionChangedEvent += Events_OnResolutionChangedEvent;
            SetCloseKeys(KeyCode.Escape, KeyCode.Tab, KeyCode.Space);
        }

        private void Events_OnResolutionChangedEvent()
        {
            cachedCanvas = null;
        }

        /// <summary>
        /// Input is read only while fading in or visible; a negative wheel value pages back and a
        /// positive one pages forward.
        /// </summary>
        protected virtual void Update()
        {
            if (!IsVisible)
            {
                return;
            }


            if (InputManager.GetBasicInputDown(InputManager.BasicInputs.Left) || UserInterfaceManager.MouseWheel < 0)
            {
                OnPreviousPageMouseDown(null);
            }

            if (InputManager.GetBasicInputDown(InputManager.BasicInputs.Right) || UserInterfaceManager.MouseWheel > 0)
            {
                OnNextPageMouseDown(null);
            }
        }

        /// <summary>
        /// Only PRIMARY has filters: for example Tool (3) + 1 = 4 reaches Length 4 and wraps to
        /// All. Other slots keep their filter but still rebuild the grid.
        /// </summary>
        private void OnFilterMouseDown(PointerEventData eventData)
        {
            switch (forSlot)
            {
                case Slots.PRIMARY:
                    {
                        int index = (int)currentWeaponFilter + 1;
                        if (index >= cachedWeaponFilters.Length)
                        {
                            index = 0;
                        }
                        currentWeaponFilter = cachedWeaponFilters[index];
                        break;
                    }

                case Slots.SECONDARY:
                default:
                    {
                        break;
                    }
            }

            UpdateSortAndFilter();
        }

        /// <summary>
        /// Wraps the same way: weapon Best (4) + 1 wraps to Name, protection Best (1) + 1 wraps to
        /// Name. Slots other than PRIMARY and SECONDARY change nothing but still rebuild.
        /// </summary>
        private void OnSortMouseDown(PointerEventData eventData)
        {
            switch (forSlot)
            {
                case Slots.PRIMARY:
                    {
                        int index = (int)currentWeaponSort + 1;
                        if (index >= cachedWeaponSorts.Length)
                        {
                            index = 0;
                        }
                        currentWeaponSort = cachedWeaponSorts[index];
                        break;
                    }
                case Slots.SECONDARY:
                    {
                        int index = (int)currentProtectionSort + 1;
                        if (index >= cachedProtectionSorts.Length)
                        {
                            index = 0;
                        }
                        currentProtectionSort = cachedProtectionSorts[index];
                        break;
                    }
            }

            // Rebuilding resets the view to the first page.
            UpdateSortAndFilter();
        }

        private void OnPreviousPageMouseDown(PointerEventData eventData)
        {
            // Clamped at 0, so at the first page this reapplies page 0 and refreshes the UI.
            currentItemPageIndex = Mathf.Max(0, currentItemPageIndex - 1);
            SetPageIndex(currentItemPageIndex);
        }

        private void OnNextPageMouseDown(PointerEventData eventData)
        {
            // With 3 pages at index 2 this stays 2. If no page was ever built, the count is 0 and
            // this gives -1, which SetPageIndex ignores.
            currentItemPageIndex = Mathf.Min(currentPageCount - 1, currentItemPageIndex + 1);
            SetPageIndex(currentItemPageIndex);
        }

        /// <summary>
        /// All boxes share this handler, so the clicked box is found from the event target.
        /// </summary>
        private void OnEquipBoxMouseDown(PointerEventData eventData)
        {
            ItemEquipBox box = eventData.GetTargetComponent<ItemEquipBox>();
            if (box == null)
            {
                return;
            }

            ArtifactWorldData artifactWorldData = box.Artifact;
            if (artifactWorldData == null)
            {
                return;
            }

            // The callback must run before HideInternal, which sets it to null.
            artifactSelectedCallback?.Invoke(artifactWorldData, false);
            HideInternal(0, 0.1f);
        }

        private void OnCancelMouseDown(PointerEventData eventData)
        {
            // The true flag tells the caller this was Cancel, not Unequip, since both pass a null
            // artifact.
            artifactSelectedCallback?.Invoke(null, true);
            HideInternal(0, 0.1f);
        }

        private void OnUnequipMouseDown(PointerEventData eventData)
        {
            artifactSelectedCallback?.Invoke(null, false);
            HideInternal(0, 0.1f);
        }

        /// <summary>
        /// The canvas rect stays stale until the resolution event clears cachedCanvas.
        /// </summary>
        private void CacheComponents()
        {
            if (cachedCanvas == null)
            {
                cachedCanvas = ParentCanvas;
                cachedRect = cachedCanvas.GetComponent<RectTransform>().rect;
            }
        }

        /// <summary>
        /// Places the anchor at the object's position converted to canvas space, without the border
        /// clamping PositionOverMouse applies.
        /// </summary>
        public void PositionOver(GameObject obj)
        {
            CacheComponents();
            Vector2 canvasPoint = UI.WorldToCanvasPoint(cachedCanvas, obj.transform.position);
            RectTransform.anchoredPosition = canvasPoint;

        }

        /// <summary>
        /// Example with a 1920x1080 canvas, a 400x300 tooltip and borders (10, -10, 20, 20): x 1800
        /// becomes 1810 and is clamped to 1920 - 380 = 1540. y is kept within [-(1080 - 280), 0] =
        /// [-800, 0].
        /// </summary>
        public void PositionOverMouse(Vector2 offset = default(Vector2))
        {
            CacheComponents();
            Vector2 mouseCanvasPoint = UI.ScreenToCanvasPoint(cachedCanvas, Input.mousePosition) + offset;
            Rect tooltipRect = RectTransform.rect;
            Rect cachedRect = this.cachedRect;

            mouseCanvasPoint.x = Mathf.Clamp(mouseCanvasPoint.x + borders.x, 0, cachedRect.width - (tooltipRect.width - borders.z));
            mouseCanvasPoint.y = Mathf.Clamp(mouseCanvasPoint.y + borders.y, -(cachedRect.height - (tooltipRect.height - borders.w)), 0);

            RectTransform.anchoredPosition = mouseCanvasPoint;
        }

        /// <summary>
        /// Out-of-range indices are ignored; otherwise only the boxes on the chosen page are
        /// active, and the arrows and page text are refreshed.
        /// </summary>
        private void SetPageIndex(int index)
        {
            if (index < 0 || index >= currentPageCount)
            {
                return;
            }

            currentItemPageIndex = index;

            for (int i = 0; i < currentPageCount; i++)
            {
                List<ItemEquipBox> page = itemBoxPages[i];
                foreach (ItemEquipBox box in page)
                {
                    GameObjects.SetActiveChecked(box.gameObject, currentItemPageIndex == i);
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Rebuilds every page from scratch: returns all boxes to the pool, filters and sorts the
        /// distinct artifacts for the slot, then flows boxes left to right and top to bottom,
        /// opening a new page when the container height runs out.
        /// </summary>
        private void Populate(List<ArtifactWorldData> artifacts)
        {
            // The page lists are kept and only emptied, so their objects are reused in the layout
            // below.
            foreach (var itemBoxPage in itemBoxPages)
            {
                foreach (var itemBox in itemBoxPage)
                {
                    GameObjects.Deactivate(itemBox.gameObject);
                    freeItemBoxes.Push(itemBox);
                }
                itemBoxPage.Clear();
            }

            float containerWidth = itemContainer.rect.width;
            float containerHeight = itemContainer.rect.height;
            Vector2 startPosition = Vector2.zero;
            // Horizontal gap of 6 and vertical gap of 16 between boxes, also used as the margin
            // before the first box.
            Vector2 offsetPosition = new Vector2(6, 16);
            Vector2 currentItemPosition = Vector2.zero;
            float maxHeight = 0;
            int pageIndex = 0;
            List<ItemEquipBox> currentPage;

            // Page 0 must exist before the first box is placed.
            if (itemBoxPages.Count == 0)
            {
                currentPage = new List<ItemEquipBox>();
                itemBoxPages.Add(currentPage);
            }
            else
            {
                currentPage = itemBoxPages[0];
            }

            // One box per artifact name; duplicates are counted later instead of shown separately.
            Query<ArtifactWorldData> query = artifacts.ToQuery().DistinctBy(x => x.Name);

            switch (forSlot)
            {
                case Slots.PRIMARY:
                    {
                        switch (currentWeaponFilter)
                        {
                            case WeaponFilterModes.Melee:
                                {
                                    // Melee and Ranged use the equipment weapon classification,
                                    // while Tool uses the template's primary category.
                                    query = query.Where(x => SurvivorManagerGameEntity.Equipment.GetWeaponTypeForItem(x) == SurvivorManagerGameEntity.Equipment.WeaponTypes.Melee);
                                    break;
                                }
                            case WeaponFilterModes.Ranged:
                                {
                                    query = query.Where(x => SurvivorManagerGameEntity.Equipment.GetWeaponTypeForItem(x) == SurvivorManagerGameEntity.Equipment.WeaponTypes.Ranged);
                                    break;
                                }
                            case WeaponFilterModes.Tool:
                                {
                                    query = query.Where(x => x.Template.PrimaryCategory == ArtifactCategory.Flags.TOOL);
                                    break;
                                }
                            case WeaponFilterModes.All:
                            default:
                                break;
                        }

                        // A missing bonus scores 0, so items without it sort last in a descending
                        // order.
                        Func<ArtifactWorldData, ArtifactWorldData.FinalBonuses, float> getScore = (item, bonus) => { return item.HasFinalBonus(bonus) ? item.GetFinalBonus(bonus) : 0; };
                        // Example: combat 5, no breaching bonus and sniping 2 give a Best score of
                        // 7.
                        Func<ArtifactWorldData, float> getBestScore = (item) =>
                        {
                            return getScore(item, ArtifactWorldData.FinalBonuses.COMBAT) + getScore(item, ArtifactWorldData.FinalBonuses.BREACHING) + getScore(item, ArtifactWorldData.FinalBonuses.SNIPING);
                        };
                        switch (currentWeaponSort)
                        {
                            case WeaponSortModes.Combat:
                                {
                                    query = query.OrderByDescending(x => { return getScore(x, ArtifactWorldData.FinalBonuses.COMBAT); });
                                    break;
                                }
                            case WeaponSortModes.Breach:
                                {
                                    query = query.OrderByDescending(x => { return getScore(x, ArtifactWorldData.FinalBonuses.BREACHING); });
                                    break;
                                }
                            case WeaponSortModes.Snipe:
                                {
                                    query = query.OrderByDescending(x => { return getScore(x, ArtifactWorldData.FinalBonuses.SNIPING); });
                                    break;
                                }
                            case WeaponSortModes.Best:
                                {
                                    query = query.OrderByDescending(x => { return getBestScore(x); });
                                    break;
                                }
                            case WeaponSortModes.Name:
                            default:
                                {
                                    query = query.OrderBy(x => x.Name);
                                    break;
                                }
                        }

                        break;
                    }
                case Slots.SECONDARY:
                    {
                        Func<ArtifactWorldData, ArtifactWorldData.ProtectiveBonuses, float> getBonus = (item, bonus) =>
                        {
                            float val = 0;
                            item.ProtectionSummary.TryGetValue(bonus, out val);
                            return val;
                        };

                        switch (currentProtectionSort)
                        {
                            case ProtectionSortModes.Best:
                                {
                                    // Sums every value in the item's protection summary, whatever
                                    // the bonus type.
                                    Func<ArtifactWorldData, float> getBestScore = (item) =>
                                    {
                                        return item.ProtectionSummary.ToQuery().Sum(x => x.Value);
                                    };
                                    query = query.OrderByDescending(x => getBestScore(x));
                                    break;
                                }
                            case ProtectionSortModes.Name:
                            default:
                                {
                                    query = query.OrderBy(x => x.Name);
                                    break;
                                }
                        }
                        break;
                    }
            }




            // Consume runs the query once; each result gets exactly one box.
            foreach (ArtifactWorldData artifact in query.Consume())
            {
                // Counted over the full unfiltered list: three entries named the same give one box
                // showing 3.
                int artifactCount = artifacts.CountOf(x => x.Name == artifact.Name);
                
                ItemEquipBox itemBox = GetItemBox(artifact, artifactCount);
                RectTransform itemRect = itemBox.GetComponent<RectTransform>();
                Rect rect = itemRect.rect;
                Rect itemRect2;

                // Tries the next slot and repeats until the box fits: wrap to a new row if it is
                // too wide, start a new page if it is too low, otherwise stop.
                while (true)
                {
                    itemRect2 = rect;
                    // x grows to the right from the 6 px margin; y is negative and grows downward
                    // from the 16 px margin.
                    itemRect2.x = startPosition.x + (currentItemPosition.x + offsetPosition.x);
                    itemRect2.y = startPosition.y - (currentItemPosition.y + offsetPosition.y);

                    // The currentItemPosition.x > 0 test keeps the first box of a row from
                    // wrapping again when it alone is wider than the container.
                    if (currentItemPosition.x > 0 && itemRect2.xMax > containerWidth)
                    {
                        currentItemPosition.x = 0;
                        // The next row starts below the tallest box of this row plus the vertical
                        // gap.
                        currentItemPosition.y += maxHeight + offsetPosition.y;
                        maxHeight = 0;
                    }
                    else if (-itemRect2.y + rect.height > containerHeight)
                    {
                        // A new page reuses a cleared list from an earlier build when there is
                        // one, and layout restarts at its top-left.
                        pageIndex++;
                        if (pageIndex >= itemBoxPages.Count)
                        {
                            currentPage = new List<ItemEquipBox>();
                            itemBoxPages.Add(currentPage);
                        }
                        else
                        {
                            currentPage = itemBoxPages[pageIndex];
                        }
                        currentItemPosition.x = 0;
                        currentItemPosition.y = 0;
                        maxHeight = 0;
                    }
                    else
                    {
                        break;
                    }
                }

                itemRect.anchoredPosition = itemRect2.position;
                currentPage.Add(itemBox);

                // Advances by the box width plus the gap; maxHeight tracks the tallest box for the
                // next row break.
                currentItemPosition.x += (rect.width + offsetPosition.x);
                maxHeight = Mathf.Max(maxHeight, rect.height);
                // Only first-page boxes are shown; SetPageIndex toggles the others later.
                GameObjects.SetActiveChecked(itemBox.gameObject, pageIndex == 0);
            }

            currentItemPageIndex = 0;
            // Pages are counted from the last index used, so an empty list still yields one page.
            currentPageCount = pageIndex + 1;
        }

        /// <summary>
        /// Arrows show only when a page exists in that direction; the text reads, for example, "2 /
        /// 3". The filter label is written only for PRIMARY, since the filter button is hidden
        /// otherwise.
        /// </summary>
        private void UpdateUI()
        {
            GameObjects.SetActiveChecked(previousPageArrow.gameObject, currentItemPageIndex > 0);
            GameObjects.SetActiveChecked(nextPageArrow.gameObject, currentItemPageIndex < currentPageCount - 1);
            pageIndexText.text = $"{Mathf.Min(currentPageCount, currentItemPageIndex + 1)} / {currentPageCount}";

            switch (forSlot)
            {
                case Slots.PRIMARY:
                    sortButton.GetComponentInChildren<TextMeshProUGUI>().text = currentWeaponSort.GetFriendlyName();
                    filterButton.GetComponentInChildren<TextMeshProUGUI>().text = currentWeaponFilter.GetFriendlyName();
                    break;
                case Slots.SECONDARY:
                    sortButton.GetComponentInChildren<TextMeshProUGUI>().text = currentProtectionSort.GetFriendlyName();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds from the stored copy, so the caller's collection is not enumerated again.
        /// </summary>
        private void UpdateSortAndFilter()
        {
            Populate(sourceArtifacts);
            UpdateUI();
        }

        /// <summary>
        /// onArtifactSelected gets the picked artifact, or null with a cancel flag; see
        /// OnEquipBoxMouseDown, OnCancelMouseDown and OnUnequipMouseDown.
        /// </summary>
        public static void Show(string title, ArtifactWorldData current, IEnumerable<ArtifactWorldData> artifacts, Action<ArtifactWorldData, bool> onArtifactSelected, Slots slot)
        {
            Instance.ShowInternal(title, current, artifacts, onArtifactSelected, slot);
        }

        private void ShowInternal(string title, ArtifactWorldData current, IEnumerable<ArtifactWorldData> artifacts, Action<ArtifactWorldData, bool> onArtifactSelected, Slots slot)
        {
            // Already visible/visibling, we don't want to update its contents.
            if (fadeState == FadeStates.FadingIn || fadeState == FadeStates.Visible)
            {
                return;
            }

            // Transition is running.
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            // We can't do anything if there is no message!
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException("Title cannot be null.");
            }

            // Each close key runs TryClose while the popup is open; HideInternal removes them
            // again.
            foreach (KeyCode key in closeKeys)
            {
                UserInterfaceManager.AddToKeyQueue(key, TryClose, false);
            }

            // The filter is reset on every show, but both sort modes persist between shows.
            currentWeaponFilter = WeaponFilterModes.All;
            forSlot = slot;
            currentEquipped = current;
            sourceArtifacts.Clear();
            // The artifacts are copied here, so later changes to the caller's collection do not
            // affect the grid.
            sourceArtifacts.AddRange(artifacts);
            artifactSelectedCallback = onArtifactSelected;

            // Clears the previous fade sequence before a new one is assigned to the same field.
            TweenUtilities.NullTween(ref fadeTween);
            CanvasGroup canvasGroup = CanvasGroup;
            // Set the bubble as active and initial position.
            sliderBackground.alpha = 0;
            GameObjects.Activate(sliderBackground.gameObject);
            GameObjects.Activate(gameObject);
            titleText.text = title;

            // Must run before UpdateUI, which reads the page index and count that Populate sets.
            Populate(sourceArtifacts);

            // Filter controls appear only for weapons; SECONDARY shows the sort button alone.
            switch (slot)
            {
                case Slots.PRIMARY:
                    {
                        GameObjects.Activate(filterTitle.gameObject);
                        GameObjects.Activate(filterButton.gameObject);
                        break;
                    }
                case Slots.SECONDARY:
                    {
                        GameObjects.Deactivate(filterTitle.gameObject);
                        GameObjects.Deactivate(filterButton.gameObject);
                        break;
                    }
                default:
                    break;
            }

            UpdateUI();
            // Positioned after the content is built, using the tooltip's current rect for
            // clamping.
            PositionOverMouse();

            // Fade in the bubble and the text.
            fadeTween = DOTween.Sequence();
            // Both alphas rise over 0.1 s; the Visible state is set only when the sequence
            // completes.
            fadeTween.Append(canvasGroup.DOFade(1f, 0.1f).SetDelay(0f));
            fadeTween.Join(sliderBackground.DOFade(maxBackgroundAlpha, 0.1f).SetDelay(0f));
            fadeTween.OnComplete(() =>
            {
                fadeTween = null;
                fadeState = FadeStates.Visible;
            });

            // Set at once, so further Show calls during the fade-in are ignored by the guard
            // above.
            fadeState = FadeStates.FadingIn;
            // Closes the other tooltips so they do not overlap this popup.
            ItemDetailsTooltip.Hide();
            GenericTooltip.Hide();
        }

        public static void Hide(float fadeOutDelay = 0f, float fadeDuration = 0.1f)
        {
            Instance.HideInternal(fadeOutDelay, fadeDuration);
        }

        /// <summary>
        /// Also starts with the popup hidden: Start calls it with zero delay and duration.
        /// </summary>
        private void HideInternal(float fadeOutDelay = 0f, float fadeDuration = 0.1f)
        {
            // Already hiding or invisible, we don't want to hide again as this can cause weird flicker issues.
            if (fadeState == FadeStates.FadingOut || fadeState == FadeStates.Invisible)
            {
                return;
            }

            // Removes the TryClose handlers that ShowInternal queued for each close key.
            foreach (KeyCode key in closeKeys)
            {
                UserInterfaceManager.RemoveFromKeyQueue(key, TryClose);
            }

            // Clearing the callback means a click that arrives during the fade-out invokes
            // nothing.
            currentEquipped = null;
            sourceArtifacts.Clear();
            artifactSelectedCallback = null;

            ItemDetailsTooltip.Hide();

            TweenUtilities.NullTween(ref fadeTween);
            CanvasGroup canvasGroup = CanvasGroup;
            // Create the fading sequence.
            fadeTween = DOTween.Sequence();

            // Both alphas wait fadeOutDelay and then fade to 0 over fadeDuration.
            fadeTween.Append(canvasGroup.DOFade(0f, fadeDuration).SetDelay(fadeOutDelay));
            fadeTween.Join(sliderBackground.DOFade(0f, fadeDuration).SetDelay(fadeOutDelay));
            // The objects are deactivated only after the fade completes, so the fade-out stays
            // visible until then.
            fadeTween.OnComplete(() =>
            {
                fadeTween = null;
                fadeState = FadeStates.Invisible;
                GameObjects.Deactivate(sliderBackground.gameObject);
                GameObjects.Deactivate(gameObject);
            });

            // Set at once, so ShowInternal may run again while this fade-out is still in progress.
            fadeState = FadeStates.FadingOut;
        }

        /// <summary>
        /// A popup that is fading out already counts as not visible, so Update stops handling page
        /// input.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return gameObject.activeSelf && (fadeState == FadeStates.Visible || fadeState == FadeStates.FadingIn);
            }
        }

        /// <summary>
        /// Used as the key-queue handler; it starts the fade-out and always returns true.
        /// </summary>
        private bool TryClose()
        {
            HideInternal(0, 0.1f);
            return true;
        }

        #endregion Methods
    }
}
