/*
 * A paged picker of portraits from PortraitDirector, filtered by age and gender drop-downs. Show
 * activates the container, sets up lazily, registers Escape, fills the cache on first use and
 * draws the current page. Setup builds the drop-down options from a CustomAgentCreator's
 * demographics and hooks the buttons. Clicking a filled portrait selects it and closes the picker,
 * while cancel and Escape close it as cancelled. Hide hands the callback the cancelled flag and
 * the current selection, then drops the callback.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Directors;
using static ZafehouseDiaries.Unity.Directors.PortraitDirector;


namespace ZafehouseDiaries.Unity.UserInterface
{
    public class InBuiltPortraitBrowser : MonoBehaviourBase
    {
        [SerializeField]
        private GameObject container;
        [SerializeField]
        private List<RawImage> portraitImages;
        [SerializeField]
        private UIButton pageLeftButton;
        [SerializeField]
        private UIButton pageRightButton;
        [SerializeField]
        private UIButton acceptButton;
        [SerializeField]
        private UIButton cancelButton;
        [SerializeField]
        private DropDownMenu ageFilterDropDown;
        [SerializeField]
        private DropDownMenu genderFilterDropDown;

        /// <summary>
        /// Maps each filled RawImage on the current page to its portrait. UpdateUI rebuilds it and
        /// photo clicks read it.
        /// </summary>
        private Dictionary<RawImage, PortraitDirector.PortraitResult> imageToPortrait =
            new Dictionary<RawImage, PortraitDirector.PortraitResult>();
        /// <summary>
        /// Stays null until a portrait is clicked or a filter change resets it. Hide passes it
        /// along whatever the cancelled flag is.
        /// </summary>
        private PortraitDirector.PortraitResult? selectedPortrait;
        /// <summary>
        /// A page holds as many portraits as there are image slots.
        /// </summary>
        private int portraitsPerPage => portraitImages.Count;

        private int portraitPageIndex;
        /// <summary>
        /// Gives the index of the last page, not a count. With 10 slots and 25 results, (25-1)/10 =
        /// 2.4 floors to 2, so pages 0 to 2; an empty cache gives 0.
        /// </summary>
        private int portraitsPageCount
        {
            get
            {
                // -1 so for instance 25/25 would be 0 (first page) as page 1 starts at 0
                // if 25/26 = 1
                return Mathf.FloorToInt(
                    Mathf.Max(
                        0,
                        cachedPortraitResults.Count - 1)
                    / (float)portraitsPerPage);
            }
        }

        private List<AgeDemographic> ageDemographics;
        private List<GenderDemographic> genderDemographics;
        
        private bool initialised;
        private Action<bool, PortraitDirector.PortraitResult?> onAcceptCallback;
        private List<PortraitDirector.PortraitResult> cachedPortraitResults = new List<PortraitDirector.PortraitResult>();

        /// <summary>
        /// Runs once, from Show, after the container is activated.
        /// </summary>
        private void Initialise()
        {
            if (initialised)
            {
                return;
            }
            
            // Init drop downs
            {
                // We want to give the player options for filtering. For now, the filter will be
                // based on the vanilla game system since it is constrained.

                var a = new CustomAgentCreator();
                
                // The age options are the demographic names plus "None", which matches no age flag
                // in UpdatePortraitCache and so includes every age.
                this.ageDemographics = a.GetAgeDemographics();

                var ageOptions = new List<string>(
                    ageDemographics.Select(x => x.Name)
                        .ToList());
                ageOptions.Add("None");
                var ageObjects = ageOptions.CastTo<object>().ToList();
                
                ageFilterDropDown.UpdateDropDown(
                    ageOptions,
                    ageObjects);

                // Starts with no age filter.
                ageFilterDropDown.SelectedOption = "None";
                ageFilterDropDown.OnDropDownOptionChanged.AddListener(
                    OnFilterChanged);

                this.genderDemographics = a.GetGenderDemographics();
                
                var genderOptions = genderDemographics.Select(
                    x => x.Name).ToList();
                var genderObjects = genderOptions.CastTo<object>().ToList();
                
                genderFilterDropDown.UpdateDropDown(
                    genderOptions,
                    genderObjects);

                // The default gender is the NONE-flag demographic. UpdatePortraitCache treats any
                // name other than the male or female one as both genders.
                genderFilterDropDown.SelectedOption =
                    this.genderDemographics.FirstOrDefault(x => x.Flag == GenderDemographic.Flags.NONE).Name;
                genderFilterDropDown.OnDropDownOptionChanged.AddListener(
                    OnFilterChanged);

            }
            
            // Hook paging buttons
            {
                pageLeftButton.OnMouseButtonDown.AddListener(
                    OnPageLeft);
                // The page buttons accept only left clicks, so OnPageLeft and OnPageRight do no
                // click check of their own.
                pageLeftButton.LeftButtonOnly = true;

                pageRightButton.OnMouseButtonDown.AddListener(
                    OnPageRight);
                pageRightButton.LeftButtonOnly = true;
            }
            
            // The accept button is hidden because clicking a portrait already accepts it.
            acceptButton.gameObject.Deactivate();
            cancelButton.OnMouseButtonDown.AddListener(
                OnCancelMouseDown);

            // Hook events for buttons
            foreach (var pImage in portraitImages)
            {
                // Each portrait image needs a UIButton on the same GameObject. All of them share
                // OnPhotoMouseDown, which finds its image from the event target.
                var i = pImage;
                var button = i.GetComponent<UIButton>();
                button.OnMouseButtonDown.AddListener(
                    OnPhotoMouseDown);
            }

            initialised = true;
        }
        
        private void OnPhotoMouseDown(
            PointerEventData eventData)
        {
            if (eventData.WasLeftClicked() == false)
            {
                return;
            }
            
            // Clicks on anything without a RawImage, or on a slot that is empty on this page, are
            // ignored.
            var rawImage = eventData.GetTargetComponent<RawImage>();

            if (rawImage == null)
            {
                return;
            }

            if (imageToPortrait.TryGetValue(
                rawImage,
                out var portraitResult) == false)
            {
                return;
            }

            selectedPortrait = portraitResult;
            // Closes with false, which reports a real selection rather than a cancel.
            Hide(false);
        }

        private void OnFilterChanged(
            string text,
            object option)
        {
            // Update cache
            UpdatePortraitCache();
            
            // Reset to first page
            portraitPageIndex = 0;
            // The earlier pick is cleared because the results behind it have been rebuilt.
            selectedPortrait = null;
            
            UpdateUI();
        }

        private void OnPageLeft(PointerEventData eventData)
        {
            // Clamped at the first page.
            portraitPageIndex = Mathf.Max(
                portraitPageIndex - 1,
                0);
            this.UpdateUI();
        }

        private void OnPageRight(PointerEventData eventData)
        {
            // Clamped at the last page index from portraitsPageCount.
            portraitPageIndex = Mathf.Min(
                portraitPageIndex + 1,
                portraitsPageCount);
            this.UpdateUI();
        }

        /// <summary>
        /// Here count is an end index. With 8 slots, 20 results and page 2, startIndex is 16 and
        /// count is min(24, 20) = 20, so results 16–19 fill slots 0–3. Slots 4–7 stay grey and
        /// half-transparent with their buttons disabled and no map entry.
        /// </summary>
        private void UpdateUI()
        {
            var startIndex = portraitPageIndex * portraitsPerPage;
            var count = Mathf.Min(startIndex + portraitsPerPage, cachedPortraitResults.Count);
            var index = 0;

            imageToPortrait.Clear();
            foreach (var pImage in portraitImages)
            {
                // Clear it
                pImage.texture = null;
                pImage.color = new Color(72f / 255f, 72f / 255f, 72f / 255f, .5f);
                pImage.GetComponent<UIButton>().enabled = false;
            }

            for (var i = startIndex; i < count; i++)
            {
                var portraitResult = cachedPortraitResults[i];
                var pImage = portraitImages[index];
                pImage.texture = portraitResult.Texture;
                pImage.color = Color.white;
                pImage.GetComponent<UIButton>().enabled = true;
                imageToPortrait.Add(
                    pImage,
                    portraitResult);

                index++;
            }
            
            // Paging left shows only after the first page, and paging right only while a later
            // page exists.
            pageLeftButton.gameObject.SetActiveChecked(portraitPageIndex != 0);
            pageRightButton.gameObject.SetActiveChecked(portraitsPageCount > 0 && portraitPageIndex < portraitsPageCount);
        }

        /// <summary>
        /// Turns the drop-down texts into include flags by comparing them with the names of the
        /// demographics found by flag. It then builds one gender-and-age attribute per allowed
        /// pair: "None" with both genders gives six, and male only gives three (Young, MiddleAged,
        /// Elderly).
        /// </summary>
        private void UpdatePortraitCache()
        {
            using (var attributes = PooledList<PortraitDirector.PortraitAttributes>.GetFreeCollection())
            {
                var selectedAge = ageFilterDropDown.SelectedText;
                var addMale = true;
                var addFemale = true;
                var selectedGender = genderFilterDropDown.SelectedText;

                if (selectedGender == this.genderDemographics
                        .FirstOrDefault(x => x.Flag == GenderDemographic.Flags.MALE).Name)
                {
                    addFemale = false;
                }
                else if (selectedGender == this.genderDemographics
                             .FirstOrDefault(x => x.Flag == GenderDemographic.Flags.FEMALE).Name)
                {
                    addMale = false;
                }

                var addYoung = true;
                var addMiddleAged = true;
                var addElderly = true;
                
                if (selectedAge == this.ageDemographics
                        .FirstOrDefault(x => x.Flag == AgeDemographic.Flags.ELDERLY).Name)
                {
                    addMiddleAged = false;
                    addYoung = false;
                }
                else if (selectedAge == this.ageDemographics
                        .FirstOrDefault(x => x.Flag == AgeDemographic.Flags.MIDDLE_AGED).Name)
                {
                    addElderly = false;
                    addYoung = false;
                }
                else if (selectedAge == this.ageDemographics
                             .FirstOrDefault(x => x.Flag == AgeDemographic.Flags.YOUNG).Name)
                {
                    addElderly = false;
                    addMiddleAged = false;
                }

                // The cache is cleared before it is passed to GetPortraits as the results list.
                cachedPortraitResults.Clear();
                
                // Add
                if (addMale)
                {
                    if (addYoung)
                    {
                        attributes.Add(PortraitAttributes.Male | PortraitAttributes.Young);
                    }

                    if (addMiddleAged)
                    {
                        attributes.Add(PortraitAttributes.Male | PortraitAttributes.MiddleAged);
                    }

                    if (addElderly)
                    {
                        attributes.Add(PortraitAttributes.Male | PortraitAttributes.Elderly);
                    }
                }

                if (addFemale)
                {
                    if (addYoung)
                    {
                        attributes.Add(PortraitAttributes.Female | PortraitAttributes.Young);
                    }

                    if (addMiddleAged)
                    {
                        attributes.Add(PortraitAttributes.Female | PortraitAttributes.MiddleAged);
                    }

                    if (addElderly)
                    {
                        attributes.Add(PortraitAttributes.Female | PortraitAttributes.Elderly);
                    }
                }

                PortraitDirector.GetPortraits(
                    attributes,
                    false,
                    includeBuiltIn: true,
                    results: cachedPortraitResults);
            }
        }
        
        /// <summary>
        /// Initialise runs after the container is activated. The cache is built only when empty, so
        /// filters chosen earlier carry over between openings.
        /// </summary>
        public void Show(Action<bool, PortraitResult?> onAccept)
        {
            container.Activate();
            Initialise();

            UserInterfaceManager.AddToKeyQueue(
                KeyCode.Escape,
                HideInternal,
                false);
            this.onAcceptCallback = onAccept;

            // An empty cache also occurs when the current filters matched nothing, and then it is
            // rebuilt with those same filters.
            if (cachedPortraitResults.Count == 0)
            {
                UpdatePortraitCache();
            }
            
            UpdateUI();
        }

        private void OnCancelMouseDown(PointerEventData eventData)
        {
            if (eventData.WasLeftClicked() == false)
            {
                return;
            }
            
            Hide(true);
        }
        
        /// <summary>
        /// A bool-returning wrapper for the Escape key queue. Escape always counts as a cancel and
        /// returns true.
        /// </summary>
        public bool HideInternal()
        {
            // Cancelled here
            Hide(true);
            return true;
        }

        /// <summary>
        /// Clearing the callback after invoking it means a second Hide does not report again. The
        /// null-conditional call allows Hide when no callback is set.
        /// </summary>
        public void Hide(bool cancelled)
        {
            UserInterfaceManager.RemoveFromKeyQueue(
                KeyCode.Escape,
                HideInternal);
            onAcceptCallback?.Invoke(cancelled, selectedPortrait);
            container.Deactivate();
            onAcceptCallback = null;
        }
    }
}
