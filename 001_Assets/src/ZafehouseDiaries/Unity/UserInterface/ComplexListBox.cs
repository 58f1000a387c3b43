/*
 * Implements a virtual list box: a fixed set of element views displays a scrolling window over a
 * longer list of items, each holding an arbitrary object reference. UpdateListBox loads references
 * into pooled items. The mouse wheel and scrollbar clicks move listBoxScrollIndex, and
 * UpdateScroll rebinds the elements to the items in that window through elementToListBoxItem.
 * Clicks and hovers resolve an element back to its item through that map. UpdateSelectedOption
 * places the selector, can scroll to the selection, and raises OnComplexListBoxItemSelected when
 * the selected item changes. Initialise must run before the elements are used, so Start, Refresh
 * and UpdateListBox all call it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Dalrolin.Unity.UserInterface;
using Dalrolin.Unity;
using Assets.Scripts.WorldData.Places.Data;
using Dalrolin.Linq;
using System;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class ComplexListBox : UIBehaviourBase
    {
        /// <summary>
        /// This is looked up with GetComponent on every access rather than cached.
        /// </summary>
        private RectTransform rectTransform => base.GetComponent<RectTransform>();

        [SerializeField]
        private List<ComplexListBoxElement> complexListBoxElements;
        [SerializeField]
        private Image selector;
        [SerializeField]
        private Image highlight;

        [SerializeField]
        private Image scrollGrip;
        [SerializeField]
        private Image scrollBar;

        [SerializeField]
        private ElementOrdering itemOrder;

        /// <summary>
        /// This is a pool of items, created in Start at four times the element count and grown in
        /// steps of MaxVisibleItems by UpdateListBox. Items past the loaded count hold a null
        /// reference and count as empty.
        /// </summary>
        private List<ComplexListBoxItem> listBoxItems = new List<ComplexListBoxItem>();
        /// <summary>
        /// This maps each visible element to the item it currently displays. UpdateListBox and
        /// UpdateScroll rebuild it, and clicks and hovers only work on elements present here.
        /// </summary>
        private Dictionary<ComplexListBoxElement, ComplexListBoxItem> elementToListBoxItem = new Dictionary<ComplexListBoxElement, ComplexListBoxItem>();

        private ComplexListBoxItem selectedListBoxOption;

        /// <summary>
        /// This is the index in listBoxItems of the item shown in the first element. Scrolling
        /// clamps it to the range 0 to AvailableItems - MaxVisibleItems.
        /// </summary>
        private int listBoxScrollIndex;

        private bool isOverOption;

        public ComplexListBoxElement SelectedElement
        {
            get
            {
                if (selectedListBoxOption == null) return null;
                return selectedListBoxOption.Element;
            }
        }

        public object SelectedOption
        {
            get
            {
                if (selectedListBoxOption == null) return null;
                return selectedListBoxOption.OptionReference;
            }
            set
            {
                // A null value clears the selection without scrolling. A value that no item holds
                // is ignored, and the current selection stays.
                if (value == null)
                {
                    UpdateSelectedOption(null, false);
                }
                else
                {
                    // The match uses reference equality on object, so an equal but distinct
                    // instance is not found.
                    var item = this.listBoxItems.FirstOrDefault(x => x.OptionReference == value);
                    if (item != null)
                    {
                        UpdateSelectedOption(item);
                    }
                }
            }
        }

        /// <summary>
        /// This counts the items holding a non-null reference, that is, the loaded list length.
        /// </summary>
        private int AvailableItems => listBoxItems.CountOf(x => !x.IsEmpty, true);
        /// <summary>
        /// One row is shown per element view, so this is the page size.
        /// </summary>
        private int MaxVisibleItems => complexListBoxElements.Count;

        [SerializeField]
        public ComplexListBoxItemEvent OnComplexListBoxItemSelected = new ComplexListBoxItemEvent();

        protected override void Start()
        {
            base.Start();
            Initialise();
            GenerateOptions(this.MaxVisibleItems * 4);
        }

        private void Initialise()
        {
            // The guard stops repeated calls from Refresh and UpdateListBox from registering the
            // click and hover handlers more than once.
            if (initialised) return;

            UIInteraction.OnClick(this.scrollBar, this.OnScrollBarClick, true);
            GameObjects.Deactivate(this.scrollBar.gameObject);

            // The selector and highlight are anchored top-left so that the element positions
            // copied into them line up.
            this.selector.rectTransform.anchorMin = new Vector2(0f, 1f);
            this.selector.rectTransform.anchorMax = new Vector2(0f, 1f);

            this.highlight.rectTransform.anchorMin = new Vector2(0f, 1f);
            this.highlight.rectTransform.anchorMax = new Vector2(0f, 1f);
            GameObjects.Deactivate(this.selector.gameObject);
            GameObjects.Deactivate(this.highlight.gameObject);

            // Every element starts hidden. GetElementSelector must be overridden, because the base
            // version throws.
            foreach (var element in this.complexListBoxElements)
            {
                element.HideElement();
                var selectorGraphic = element.GetElementSelector();
                UIInteraction.OnClick(selectorGraphic, this.OnListBoxItemClick, false);
                UIInteraction.OnEnter(selectorGraphic, this.OnListBoxItemMouseEnter, false);
                UIInteraction.OnLeave(selectorGraphic, this.OnListBoxItemMouseLeave, false);
            }

            this.initialised = true;
        }

        private bool initialised = false;

        private void Update()
        {
            // A positive wheel value scrolls up one row and a negative value scrolls down one row.
            if ((UserInterfaceManager.MouseWheel != 0f))
            {
                if (UserInterfaceManager.MouseWheel > 0f)
                {
                    ScrollUp();
                }
                else if (UserInterfaceManager.MouseWheel < 0f)
                {
                    ScrollDown();
                }
            }
        }

        /// <summary>
        /// Handles a left click on the scrollbar. It maps the click to a 0..1 fraction from the top
        /// of the bar and then into grip bounds. If that point lies below the current grip it pages
        /// down by MaxVisibleItems, otherwise it pages up. For example, with 4 elements, 10 items
        /// and index 0, clicking below gives min(4, 6) = 4, and clicking below again gives 6.
        /// </summary>
        private void OnScrollBarClick(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked()) return;

            Vector2 position2;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.scrollBar.rectTransform, eventData.position, eventData.pressEventCamera, out position2);

            var t = Mathf.InverseLerp(this.scrollBar.rectTransform.rect.yMax, this.scrollBar.rectTransform.rect.yMin, position2.y);

            var limits = this.ScrollGripBounds;
            var newScrollGrip = Mathf.Lerp(limits.x, limits.y, t);

            if(newScrollGrip < this.scrollGrip.rectTransform.anchoredPosition.y)
            {
                var index = Mathf.Min(this.listBoxScrollIndex + MaxVisibleItems, Mathf.Max(0, AvailableItems - MaxVisibleItems));
                this.listBoxScrollIndex = index;
            }
            else if (newScrollGrip > this.scrollGrip.rectTransform.anchoredPosition.y)
            {
                var index = Mathf.Max(0, this.listBoxScrollIndex - MaxVisibleItems);
                this.listBoxScrollIndex = index;
            }

            this.UpdateScroll();
        }

        private bool IsValidListItem(ComplexListBoxElement element)
        {
            ComplexListBoxItem _;
            return IsValidListItem(element, out _);
        }

        /// <summary>
        /// Returns true only when the element is currently bound to an item. Null, hidden or
        /// unbound elements return false and set item to null.
        /// </summary>
        private bool IsValidListItem(ComplexListBoxElement element, out ComplexListBoxItem item)
        {
            item = null;
            if(element == null) return false;

            if (!elementToListBoxItem.TryGetValue(element, out item))
            {
                return false;
            }

            return true;
        }

        private void OnListBoxItemClick(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked()) return;

            // The clicked element is found by matching its selector graphic against each element's
            // GetElementSelector.
            var selectorGraphic = eventData.GetTargetComponent<Graphic>();
            if(selectorGraphic == null) return;

            var element = complexListBoxElements.FirstOrDefault(x => x.GetElementSelector() == selectorGraphic);
            if (element == null)
            {
                return;
            }

            ComplexListBoxItem texture;
            if(!IsValidListItem(element, out texture))
            {
                return;
            }

            // No scroll is requested, because a clicked item is already on screen.
            UpdateSelectedOption(texture, false);
        }

        private void OnListBoxItemMouseEnter(PointerEventData eventData)
        {
            var selectorGraphic = eventData.GetTargetComponent<Graphic>();
            if (selectorGraphic == null) return;

            var element = complexListBoxElements.FirstOrDefault(x => x.GetElementSelector() == selectorGraphic);
            if (element == null)
            {
                return;
            }

            ComplexListBoxItem texture;
            // The highlight is hidden over an unbound row or over the selected row, so it never
            // sits on top of the selector.
            if (!IsValidListItem(element, out texture) || (selectedListBoxOption != null && texture == selectedListBoxOption))
            {
                GameObjects.Deactivate(highlight.gameObject);
                return;
            }

            GameObjects.Activate(this.highlight.gameObject);

            var position = element.GetSelectionHighlightPosition();
            this.highlight.rectTransform.anchoredPosition = position;
        }

        private void OnListBoxItemMouseLeave(PointerEventData eventData)
        {
            GameObjects.Deactivate(highlight.gameObject);
        }

        private void GenerateOptions(int count)
        {
            for(var index = 0; index < count; ++index)
            {
                var listItem = new ComplexListBoxItem();
                this.listBoxItems.Add(listItem);
            }
        }

        /// <summary>
        /// Records the option and moves the selector over the element showing it, or hides the
        /// selector when the option is off-screen. With updateScroll set, it scrolls so the
        /// selection is the top row, clamped to the last full page. For example, with 10 items, 4
        /// elements and the selection at index 8, the scroll index is min(8, 6) = 6, which shows
        /// items 6 to 9.
        /// </summary>
        private void UpdateSelectedOption(ComplexListBoxItem option, bool updateScroll = true)
        {
            // This is compared before the assignment; the event below depends on it.
            bool valueChanged = this.selectedListBoxOption != option;
            this.selectedListBoxOption = option;

            // A null option returns here, before the event is raised.
            if(option == null)
            {
                GameObjects.Deactivate(this.selector.gameObject);
                return;
            }

            // This is a reverse lookup by value. When no element shows the option, the default
            // pair gives a null Key.
            var element = this.elementToListBoxItem.FirstOrDefault(x => x.Value == option).Key;
            if (element != null)
            {
                GameObjects.Activate(this.selector.gameObject);
                var position = element.GetSelectionHighlightPosition();
                this.selector.rectTransform.anchoredPosition = position;
            }
            else
            {
                GameObjects.Deactivate(this.selector.gameObject);
            }

            if(updateScroll)
            {
                if (this.selectedListBoxOption != null)
                {
                    // IndexOf gives -1 for an item not in the pool, and Max turns that into 0.
                    this.listBoxScrollIndex = Mathf.Max(0, this.listBoxItems.IndexOf(this.selectedListBoxOption));
                    this.listBoxScrollIndex = Mathf.Min(this.listBoxScrollIndex, Mathf.Max(0, AvailableItems - MaxVisibleItems));
                }
                else
                {
                    this.listBoxScrollIndex = 0;
                }

                UpdateScroll();
            }

            if(valueChanged)
            {
                OnComplexListBoxItemSelected.Invoke(option?.Element, option?.OptionReference);
            }
        }

        /// <summary>
        /// Re-runs ConfigureFromObjectReference on every bound element with its current reference.
        /// This redraws rows whose objects changed while the list itself did not.
        /// </summary>
        public void Refresh()
        {
            this.Initialise();

            foreach (var element in this.complexListBoxElements)
            {
                ComplexListBoxItem item;
                if (this.elementToListBoxItem.TryGetValue(element, out item))
                {
                    element.ConfigureFromObjectReference(item.OptionReference);
                }
            }
        }

        /// <summary>
        /// Clears every pooled item, copies the new references in order and binds the first
        /// elements to the first items. The scrollbar is shown only when the items outnumber the
        /// elements. The previous selection is kept if the same reference is still present;
        /// otherwise the view returns to the top.
        /// </summary>
        public void UpdateListBox<T>(IList<T> items)
        {
            this.Initialise();

            var itemsCount = items.Count; 
            // The reference is saved here because the Clear calls below wipe it from the selected
            // item.
            var previousReference = this.selectedListBoxOption != null ? this.selectedListBoxOption.OptionReference : null;
            this.elementToListBoxItem.Clear();

            for (int optionsIndex = 0; optionsIndex < this.listBoxItems.Count; ++optionsIndex)
            {
                this.listBoxItems[optionsIndex].Clear();
            }

            for (int itemsIndex = 0; itemsIndex < itemsCount; itemsIndex++ )
            {
                if (itemsIndex >= this.listBoxItems.Count)
                {
                    GenerateOptions(this.MaxVisibleItems);
                }

                // The element is left null here; elements are bound in the loop below.
                this.listBoxItems[itemsIndex].Set(null, items[itemsIndex]);
            }

            int availableItems = AvailableItems;

            int elementItemsCount = this.complexListBoxElements.Count;
            for (int elementIndex = 0; elementIndex < elementItemsCount; ++elementIndex )
            {
                var element = this.complexListBoxElements[elementIndex];
                // With fewer items than elements, the remaining elements are hidden.
                if (elementIndex < availableItems)
                {
                    element.ShowElement();
                    var listBoxItem = this.listBoxItems[elementIndex];
                    listBoxItem.Set(element, listBoxItem.OptionReference);
                    element.ConfigureFromObjectReference(listBoxItem.OptionReference);

                    this.elementToListBoxItem.Add(element, listBoxItem);
                }
                else
                {
                    element.HideElement();
                }
            }

            GameObjects.SetActiveChecked(this.scrollBar.gameObject, availableItems > MaxVisibleItems);

            if (this.selectedListBoxOption != null)
            {
                // The non-null check stops a null previous reference from matching an empty pooled
                // item.
                var keptOption = this.listBoxItems.FirstOrDefault(x => x.OptionReference != null && x.OptionReference == previousReference);
                if (keptOption == null)
                {
                    UpdateSelectedOption(null, false);
                }
                else
                {
                    // The field is assigned directly, so the UpdateSelectedOption call below sees
                    // no change and raises no event when the same reference has only moved
                    // position.
                    this.selectedListBoxOption = keptOption;
                }
            }

            if (this.selectedListBoxOption != null)
            {
                UpdateSelectedOption(this.selectedListBoxOption);
            }
            else
            {
                // UpdateScroll returns early when every item fits, which leaves the bindings made
                // above in place.
                this.listBoxScrollIndex = 0;
                UpdateScroll();
            }
        }

        private void ScrollDown()
        {       
            // For example, with 10 items and 4 elements the index stops at 6.
            var index = Mathf.Min(this.listBoxScrollIndex + 1, Mathf.Max(0, AvailableItems - MaxVisibleItems));
            this.listBoxScrollIndex = index;

            UpdateScroll();
        }

        private void ScrollUp()
        {
            var index = Mathf.Max(this.listBoxScrollIndex - 1, 0);
            this.listBoxScrollIndex = index;

            UpdateScroll();
        }

        /// <summary>
        /// Gives the top (x) and bottom (y) limits for the grip's anchored y. They are symmetric
        /// around zero: 47.5% of the bar height minus half the grip height. A 200-unit bar with a
        /// 40-unit grip gives 95 - 20 = 75, so the grip moves between 75 and -75.
        /// </summary>
        private Vector2 ScrollGripBounds
        {
            get
            {
                var barSize = this.scrollBar.rectTransform.rect.height * 0.475f;
                var gripSize = (this.scrollGrip.rectTransform.rect.height * 0.5f);
                var limits = barSize - gripSize;

                return new Vector2(limits, -limits);
            }
        }

        /// <summary>
        /// Runs only when the items exceed the elements. It sizes the grip by the visible share of
        /// the list and positions it by the scroll fraction. It then unbinds all rows, binds the
        /// elements in order to the items starting at listBoxScrollIndex, and reapplies the
        /// selector without scrolling.
        /// </summary>
        private void UpdateScroll()
        {
            int availableItems = AvailableItems;
            int maxVisibleItems = MaxVisibleItems;

            if (availableItems <= maxVisibleItems) return;

            var scrollSize = this.scrollBar.rectTransform.rect.height;                      // size of the scroll bar
            var rawGripSize = (float)maxVisibleItems / (float)availableItems;               // how much of the bar should the grip fill, based off visibile items vs items existing
            var realGripSize = scrollSize * rawGripSize;                                    // multiplied by scroll bar size 
            var minGripSize = scrollSize * 0.15f;
            var maxGripSize = scrollSize;
            // For example, with a 200-unit bar, 4 of 10 items give an 80-unit grip, while 4 of 100
            // give 8, which is clamped up to 30.
            realGripSize = Mathf.Clamp(realGripSize, minGripSize, maxGripSize);             // clamp the range from 15% of the size to the explicit size of the element
            this.scrollGrip.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, realGripSize);

            // For example, index 3 with a maximum of 6 gives 0.5, which puts the grip at the
            // middle of its bounds.
            var scrollYPos = Mathf.Clamp01((float)this.listBoxScrollIndex / (float)Mathf.Max(0, availableItems - MaxVisibleItems));        // being a scrolling index, we know from what point among the total we should resume from
            var limits = this.ScrollGripBounds;
            this.scrollGrip.rectTransform.anchoredPosition = new Vector2(0f, Mathf.Lerp(limits.x, limits.y, scrollYPos));

            foreach (var item in this.complexListBoxElements)
            {
                item.HideElement();
            }

            // The old bindings are dropped so that items scrolled out of view no longer point at
            // an element.
            foreach (var boundItem in this.elementToListBoxItem.Values)
            {
                boundItem.Set(null, boundItem.OptionReference);
            }

            this.elementToListBoxItem.Clear();

            // This relies on listBoxScrollIndex being at most AvailableItems - maxVisibleItems, so
            // every index read here is a loaded item.
            for (int index = listBoxScrollIndex; index < listBoxScrollIndex + maxVisibleItems; ++index)
            {
                var listBoxItem = listBoxItems[index];
                var activeElement = complexListBoxElements[index - listBoxScrollIndex];

                activeElement.ShowElement();
                activeElement.ConfigureFromObjectReference(listBoxItem.OptionReference);
                listBoxItem.Set(activeElement, listBoxItem.OptionReference);
                this.elementToListBoxItem.Add(activeElement, listBoxItem);
            }

            // Passing false keeps this call from re-entering UpdateScroll; it hides the selector
            // when the selected item is out of view.
            UpdateSelectedOption(selectedListBoxOption, false);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        /// <summary>
        /// Pairs a list reference with the element displaying it. Element is null while the item is
        /// off-screen, and a null reference marks an unused pool slot.
        /// </summary>
        private class ComplexListBoxItem
        {
            public ComplexListBoxElement Element { get; private set; }
            public object OptionReference { get; private set; }
            public bool IsEmpty => this.OptionReference == null;

            public void Set(ComplexListBoxElement element, object reference)
            {
                this.Element = element;
                this.OptionReference = reference;
            }

            public void Clear()
            {
                this.Element = null;
                this.OptionReference = null;
            }
        }

        public enum ElementOrdering
        {
            Default,
            Alphabetical
        }

        /// <summary>
        /// The event carries the element showing the new selection and that selection's reference.
        /// </summary>
        [System.Serializable]
        public class ComplexListBoxItemEvent : UnityEvent<ComplexListBoxElement, object> { }
    }
}
