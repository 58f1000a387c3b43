/*
 * A scrollable list that shows a fixed set of text rows over a longer list of item slots.
 * UpdateListBox copies caller items into the slots, fills the rows from the top and tries to keep
 * the previous selection by reference. listBoxScrollIndex is the slot shown in the first row, and
 * UpdateScroll redraws the rows, the grip size and the grip position from it.
 * textMeshToListBoxItem maps each filled row to its slot, so clicks and hovers on blank rows are
 * ignored. Selecting moves a selector image over the chosen row and raises OnListBoxItemSelected
 * when the selected slot changes to a non-null one.
 */
namespace ZafehouseDiaries.Unity.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dalrolin.Core;
    using Dalrolin.Linq;
    using Dalrolin.Unity;
    using Dalrolin.Unity.UserInterface;
    using TMPro;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    using UnityEngine.UI;
    
    public class ListBox : UIBehaviourBase
    {
        #region Inspector Variables

        /// <summary>
        /// Invoked with the selected text and its reference. Clearing the selection does not raise
        /// it, because UpdateSelectedOption returns before reaching the invoke.
        /// </summary>
        [SerializeField] public OnListBoxItemEvent OnListBoxItemSelected = new OnListBoxItemEvent();

        /// <summary>
        /// One row per entry; their count sets how many items are visible at once.
        /// </summary>
        [SerializeField] private List<TextMeshProUGUI> listBoxTextMeshes;
        [SerializeField] private Image selector;
        [SerializeField] private Image highlight;
        [SerializeField] private Image scrollGrip;
        [SerializeField] private Image scrollBar;
        [SerializeField] private ElementOrdering itemOrder;
        #endregion
        
        #region Computed Properties
        
        private RectTransform rectTransform
        {
            get
            {
                return this.GetComponent<RectTransform>();
            }
        }

        public String SelectedText
        {
            get
            {
                if (this.selectedListBoxOption == null)
                {
                    return String.Empty;
                }

                return this.selectedListBoxOption.Text;
            }
        }

        public object SelectedOption
        {
            get
            {
                if (this.selectedListBoxOption == null)
                {
                    return null;
                }
                return this.selectedListBoxOption.OptionReference;
            }
            set
            {
                // Null clears the selection without scrolling and without raising the event.
                if (value == null)
                {
                    this.UpdateSelectedOption(null, false);
                    return;
                }
                // Matched with object ==, which is reference identity, so a freshly boxed value
                // type does not match. A value not in the list leaves the selection as it was.
                var option = this.listBoxItems.FirstOrDefault(x => x.OptionReference == value);

                if (option != null)
                {
                    this.UpdateSelectedOption(option, true);
                }
            }
        }

        private Int32 AvailableItems
        {
            get
            {
                // Counts slots holding both non-empty text and a non-null reference, wherever they
                // sit in the list.
                return this.listBoxItems.CountOf(x => !x.IsEmpty);
            }
        }

        private Int32 MaxVisibleItems
        {
            get
            {
                return this.listBoxTextMeshes.Count;
            }
        }

        #endregion
        #region Private Variables

        /// <summary>
        /// Data slots, reused between refreshes: they are cleared rather than removed, so the list
        /// only grows.
        /// </summary>
        private List<ListBoxItem> listBoxItems = new List<ListBoxItem>();
        private Dictionary<TextMeshProUGUI, ListBoxItem> textMeshToListBoxItem = new Dictionary<TextMeshProUGUI, ListBoxItem>();
        private ListBoxItem selectedListBoxOption;
        /// <summary>
        /// Index of the slot in the first row, kept within 0 and max(0, AvailableItems -
        /// MaxVisibleItems) by the paths that change it.
        /// </summary>
        private Int32 listBoxScrollIndex;
        private Boolean initialised;
        private Boolean isOverOption;

        #endregion

        #region MonoBehaviour Events

        protected override void Start()
        {
            base.Start();
            this.Initialise();
            // Starts with four rows' worth of empty slots; UpdateListBox adds more in blocks of
            // MaxVisibleItems when needed.
            this.GenerateOptions(this.MaxVisibleItems * 4);
        }

        #endregion

        #region Private

        private void Initialise()
        {
            // Guarded because UpdateListBox also calls it and may run before Start.
            if (this.initialised)
            {
                return;
            }
            
            UIInteraction.OnClick(this.scrollBar, this.OnScrollBarClick, true);
            this.scrollBar.gameObject.Deactivate();
            
            // Pins the selector's anchors to the top-left corner, the reference point for the
            // anchoredPosition later copied onto it from rows.
            this.selector.rectTransform.anchorMin = new Vector2(0f, 1f);
            this.selector.rectTransform.anchorMax = new Vector2(0f, 1f);
            this.selector.gameObject.Deactivate();
            this.highlight.gameObject.Deactivate();            
            
            foreach (var listBoxTextMesh in this.listBoxTextMeshes)
            {
                listBoxTextMesh.text = " ";
                UIInteraction.OnClick(listBoxTextMesh, this.OnListBoxItemClick, false);
                UIInteraction.OnEnter(listBoxTextMesh, this.OnListBoxItemMouseEnter, false);
                UIInteraction.OnLeave(listBoxTextMesh, this.OnListBoxItemMouseLeave, false);
            }

            this.initialised = true;
        }
                      
        private void Update()
        {
            // Reads the shared wheel value each frame with no pointer check, so every active list
            // moves one item on each frame the wheel turns; a positive value scrolls up.
            if (UserInterfaceManager.MouseWheel != 0)
            {
                if (UserInterfaceManager.MouseWheel > 0)
                {
                    this.ScrollUp();
                }
                else if (UserInterfaceManager.MouseWheel < 0)
                {
                    this.ScrollDown();
                }
            }
        }

        private void OnScrollBarClick(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
            {
                return;
            }

            var localScrollPosition = default(Vector2);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.scrollBar.rectTransform, eventData.position, eventData.pressEventCamera, out localScrollPosition);


            // t runs from 0 at the bar's top to 1 at its bottom, matching grip bounds that run
            // from the upper limit down to the lower one.
            var t = Mathf.InverseLerp(this.scrollBar.rectTransform.rect.yMax, this.scrollBar.rectTransform.rect.yMin, localScrollPosition.y);


            Vector2 boundaries = this.ScrollGripBounds;
            Single scrollTarget = Mathf.Lerp(boundaries.x, boundaries.y, t);            
            // Clicking below the grip pages down by a full set of rows, clamped to the last page;
            // clicking above pages up, clamped to 0. Example: 20 items, 5 rows and index 12 give
            // min(17, 15) = 15 on a page down. A click exactly at the grip's position changes
            // nothing.
            if (scrollTarget < this.scrollGrip.rectTransform.anchoredPosition.y)
            {
                this.listBoxScrollIndex = Math.Min(this.listBoxScrollIndex + this.MaxVisibleItems, Math.Max(0, this.AvailableItems - this.MaxVisibleItems));
            }
            else if (scrollTarget > this.scrollGrip.rectTransform.anchoredPosition.y)
            {
                this.listBoxScrollIndex = Math.Max(0, this.listBoxScrollIndex - this.MaxVisibleItems);
            }
                
            this.UpdateScroll();
        }

        private Boolean IsValidListItem(TextMeshProUGUI textMesh)
        {
            ListBoxItem item;
            return this.IsValidListItem(textMesh, out item);
        }

        /// <summary>
        /// Succeeds only for rows currently mapped to a slot, so rows past the last item are
        /// rejected.
        /// </summary>
        private Boolean IsValidListItem(TextMeshProUGUI textMesh, out ListBoxItem item)
        {
            item = null;
            if (textMesh == null)
            {
                return false;
            }

            if (!this.textMeshToListBoxItem.TryGetValue(textMesh, out item))
            {
                return false;
            }

            return true;
        }

        private void OnListBoxItemClick(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
            {
                return;
            }

            var textMesh = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (textMesh == null)
            { 
                return;
            }

            ListBoxItem item;
            if (!this.IsValidListItem(textMesh, out item))
            {
                return;
            }

            //Perform the selection
            this.UpdateSelectedOption(item);            
        }

        private void OnListBoxItemMouseEnter(PointerEventData eventData)
        {
            var textMesh = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (textMesh == null)
            {
                return;
            }

            ListBoxItem item;
            // No highlight over unmapped rows, and none over the selected row, where the selector
            // already shows.
            if (!this.IsValidListItem(textMesh, out item) || (this.selectedListBoxOption != null && item == this.selectedListBoxOption))
            {
                this.highlight.gameObject.Deactivate();
                return;
            }
            this.highlight.gameObject.Activate();
            this.highlight.rectTransform.anchoredPosition = textMesh.rectTransform.anchoredPosition;
        }

        private void OnListBoxItemMouseLeave(PointerEventData eventData)
        {
            this.highlight.gameObject.Deactivate();
        }

        private void GenerateOptions(Int32 count)
        {
            // Adds empty slots; they count as available only once Set gives them text and a
            // reference.
            for (var i = 0; i < count; i++)
            {
                var listBoxItem = new ListBoxItem();
                this.listBoxItems.Add(listBoxItem);
            }
        }
        
        private void UpdateSelectedOption(ListBoxItem option, Boolean updateScroll = false)
        {
            // Measured before assignment. The event below fires only on a change, and the null
            // branch returns before reaching it.
            Boolean itemChanged = this.selectedListBoxOption != option;

            this.selectedListBoxOption = option;
            if (option == null)
            {
                this.selector.gameObject.Deactivate();
                return;
            }

            // The selector appears only when the option sits in a visible row; an option scrolled
            // out of view hides it.
            var mesh = this.textMeshToListBoxItem.FirstOrDefault(x => x.Value == option).Key;
            if (mesh != null)
            {                
                this.selector.gameObject.Activate();
                this.selector.rectTransform.anchoredPosition = mesh.rectTransform.anchoredPosition;                
            }
            else
            {
                this.selector.gameObject.Deactivate();
            }

            if (updateScroll)
            {
                if (selectedListBoxOption != null)
                {
                    // Scrolls so the selection is in the first row, unless that would pass the
                    // last page. Example: 20 items, 5 rows and a selection at 18 give min(18, 15)
                    // = 15; an IndexOf of -1 becomes 0.
                    this.listBoxScrollIndex = Math.Max(0, this.listBoxItems.IndexOf(selectedListBoxOption));
                    this.listBoxScrollIndex = Math.Min(listBoxScrollIndex, Math.Max(0, this.AvailableItems - this.MaxVisibleItems));
                }
                else
                {
                    this.listBoxScrollIndex = 0;
                }

                // UpdateScroll calls back into this method with the same option and without
                // updateScroll, so the recursion ends there and raises no second event.
                this.UpdateScroll();
            }

            if (itemChanged)
            {
                this.OnListBoxItemSelected.Invoke(option != null ? option.Text : string.Empty, option != null ? option.OptionReference : null);
            }
        }

        public void UpdateListBox<T>(IList<T> items, Func<T, String> nameSelector)
        {
            // Called first because this may run before Start has set up the rows.
            this.Initialise();
             
            var itemCount = items.Count;
            // Taken before the slots are cleared, since clearing wipes the reference held by the
            // selected slot.
            var previousReference = this.selectedListBoxOption != null ? this.selectedListBoxOption.OptionReference : null;
            this.textMeshToListBoxItem.Clear();

            for (var i = 0; i < this.listBoxItems.Count; i++)
            {
                this.listBoxItems[i].Clear();
            }
            
            for (var i = 0; i < itemCount; i++)
            {
                // Slots grow in blocks of MaxVisibleItems; for example, with 5 rows, 20 slots and
                // 23 items, 5 more slots are added at index 20.
                if (i >= this.listBoxItems.Count)
                {
                    this.GenerateOptions(this.MaxVisibleItems);
                }

                this.listBoxItems[i].Set(nameSelector(items[i]), items[i]);
            }

            var availableItems = this.AvailableItems;
            for (var i = 0; i < this.listBoxTextMeshes.Count; i++)
            {
                var textMesh = this.listBoxTextMeshes[i];

                // Rows are filled from the first item; after scrolling, UpdateScroll redraws them
                // from listBoxScrollIndex.
                if (i < availableItems)
                {
                    var item = this.listBoxItems[i];
                    textMesh.text = item.Text;
                    textMesh.ForceMeshUpdate();

                    this.textMeshToListBoxItem.Add(textMesh, item);
                }
                else
                {
                    textMesh.text = " ";
                }
            }

            var myVerticalLayout = this.GetComponent<VerticalLayoutGroup>();
            // Half of the summed left and right padding: for example, 10 and 6 give 8 taken off
            // the selector width.
            var leftRightPadding = (myVerticalLayout.padding.left + myVerticalLayout.padding.right) * 0.5f;

            this.selector.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.rectTransform.rect.width - leftRightPadding);
            this.highlight.rectTransform.sizeDelta = this.selector.rectTransform.sizeDelta;
            // The scroll bar appears only when items outnumber rows.
            this.scrollBar.gameObject.SetActiveChecked(availableItems > this.MaxVisibleItems);
            LayoutRebuilder.MarkLayoutForRebuild(this.rectTransform);
            
            if (this.selectedListBoxOption != null)
            {
                // The new slot holding the same reference object takes over the selection. Without
                // one, the selection is cleared, which raises no event.
                var keptOption = this.listBoxItems.FirstOrDefault(x => x.OptionReference != null && x.OptionReference == previousReference);
                if (keptOption == null)
                {
                    this.UpdateSelectedOption(null);
                }
                else
                {
                    // Assigned directly so the call below sees no change and raises no event for a
                    // selection that survives the refresh.
                    this.selectedListBoxOption = keptOption;
                }
            }

            if (this.selectedListBoxOption != null)
            {
                this.UpdateSelectedOption(this.selectedListBoxOption, true);
            }
            else
            {
                // With no selection the list returns to the top; rows already filled above stay
                // when all items fit.
                this.listBoxScrollIndex = 0;
                this.UpdateScroll();
            }
        }
        
        private void ScrollDown()
        {
            this.listBoxScrollIndex = Math.Min(this.listBoxScrollIndex + 1, Math.Max(0, this.AvailableItems - this.MaxVisibleItems));
            this.UpdateScroll();
        }

        private void ScrollUp()
        {
            this.listBoxScrollIndex = Math.Max(this.listBoxScrollIndex - 1, 0);
            this.UpdateScroll();
        }

        private Vector2 ScrollGripBounds
        {
            get
            {
                // Example: a bar 200 high and a grip 40 high give 95 - 20 = 75, so the grip centre
                // travels from +75 down to -75.
                var upperBounds = this.scrollBar.rectTransform.rect.height * 0.475f - this.scrollGrip.rectTransform.rect.height * 0.5f;
                return new Vector2(upperBounds, -1 * upperBounds);
            }
        }

        private void UpdateScroll()
        {
            var totalItems = this.AvailableItems;
            var totalShown = this.MaxVisibleItems;

            // When every item fits, nothing is redrawn here, and the grip and rows keep what was
            // last set.
            if (totalItems <= totalShown)
            {
                return;
            }

            Single fullSize = this.scrollBar.rectTransform.rect.height;
            // Grip size follows the visible share. With 5 rows of 20 items on a bar 200 high the
            // grip is 50; with 5 of 100 it is 10, raised to the 15% floor of 30.
            Single pc = (Single)totalShown / (Single)totalItems;
            Single newSize = fullSize * pc;

           var minGripSize = fullSize * 0.15f;
            var maxGripSize = fullSize;     

            newSize = Mathf.Clamp(newSize, minGripSize, maxGripSize);
            this.scrollGrip.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize);
            
            // Fraction of the way down; the divisor is at least 1 here because totalItems exceeds
            // totalShown. Example: index 5 with 15 scrollable slots gives 1/3, which places the
            // grip at 25 with bounds ±75.
            var p = Mathf.Clamp01((Single)this.listBoxScrollIndex / Mathf.Max(0, totalItems - this.MaxVisibleItems));

            var bounds = this.ScrollGripBounds;
            
            this.scrollGrip.rectTransform.anchoredPosition = new Vector2(0f, Mathf.Lerp(bounds.x, bounds.y, p));

            //Update options
            for (var i = 0; i < this.listBoxTextMeshes.Count; i++)
            {
                this.listBoxTextMeshes[i].text = " ";
            }

            this.textMeshToListBoxItem.Clear();
            // With the index clamped to AvailableItems - MaxVisibleItems, the last row reads slot
            // index + totalShown - 1, which is at most AvailableItems - 1.
            for (var i = this.listBoxScrollIndex; i < this.listBoxScrollIndex + totalShown; i++)
            {
                var item = this.listBoxItems[i];
                var mesh = this.listBoxTextMeshes[i - this.listBoxScrollIndex];
                mesh.text = item.Text;
                this.textMeshToListBoxItem.Add(mesh, item);
            }

            // Re-places or hides the selector to match the new row layout.
            this.UpdateSelectedOption(this.selectedListBoxOption);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

        }

        #endregion
    
        #region Nested Classes

        private class ListBoxItem
        {
            public String Text
            {
                get;
                private set;
            }

            public object OptionReference
            {
                get;
                private set;
            }

            public Boolean IsEmpty
            {
                get
                {
                    // Slots with no text or no reference are not counted by AvailableItems, so an
                    // item whose name selector returns an empty string is left out of the count.
                    return String.IsNullOrEmpty(this.Text) || this.OptionReference == null;
                }
            }

            public void Set(String text, object reference)
            {
                this.Text = text;
                this.OptionReference = reference;
            }

            public void Clear()
            {
                this.Text = null;
                this.OptionReference = null;
            }
        }

        /// <summary>
        /// Serializable so listeners can be wired in the Inspector; the arguments are the selected
        /// text and reference.
        /// </summary>
        [Serializable]
        public class OnListBoxItemEvent : UnityEvent<String, object>
        {
        }
        
        public enum ElementOrdering
        {
            Default,
            Alphabetical
        }

        #endregion
    }
}
