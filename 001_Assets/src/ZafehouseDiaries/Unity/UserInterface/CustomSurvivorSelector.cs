/*
 * Shows pages of custom survivor portraits and reports the one the player picks, or a
 * cancellation, through a single callback. Show loads the survivors, drops the excluded ones and
 * draws the first page. It also registers Escape with UserInterfaceManager's key queue. Paging and
 * filter changes redraw the page through UpdateUI, which rebuilds the image-to-agent map that
 * photo clicks use for lookup. Hide removes Escape, calls the callback once with the cancel flag
 * and the selected agent, then deactivates the container.
 */
using System.Collections.Generic;
using Dalrolin.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Unity;
using Dalrolin.Unity.UserInterface;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.Directors;


namespace ZafehouseDiaries.Unity.UserInterface
{
    public class CustomSurvivorSelector : MonoBehaviourBase
    {
        [SerializeField] private GameObject container;
        [SerializeField] private List<RawImage> portraitImages;
        /// <summary>
        /// One entry per portrait image, in the same order. An entry is null when the image has no
        /// child label.
        /// </summary>
        private List<TextMeshProUGUI> portraitTextMeshes;
        [SerializeField] private UIButton pageLeftButton;
        [SerializeField] private UIButton pageRightButton;
        [SerializeField] private UIButton acceptButton;
        [SerializeField] private UIButton cancelButton;

        [SerializeField] private DropDownMenu ageFilterDropDown;
        [SerializeField] private DropDownMenu genderFilterDropDown;

        private List<CustomContentDirector.SurvivorEditor.CustomAgentData> cachedAgents = new List<CustomContentDirector.SurvivorEditor.CustomAgentData>();
        /// <summary>
        /// Holds only the portraits filled on the current page, so clicks on empty slots find no
        /// agent.
        /// </summary>
        private Dictionary<RawImage, CustomContentDirector.SurvivorEditor.CustomAgentData> imageToAgent = new Dictionary<RawImage, CustomContentDirector.SurvivorEditor.CustomAgentData>();
        private CustomContentDirector.SurvivorEditor.CustomAgentData selectedAgent = null;

        private int portraitPageIndex = 0;
        private int portraitsPerPage { get { return portraitImages.Count; } }
        /// <summary>
        /// This is the last page index, not the page count. For example, with 6 portraits per page,
        /// 13 agents give 12/6 = 2, so pages 0 to 2. 12 agents give floor(11/6) = 1, so pages 0 and
        /// 1.
        /// </summary>
        private int portraitsPageCount { get { return Mathf.FloorToInt((float)Mathf.Max(0, cachedAgents.Count - 1) / (float)portraitsPerPage); } }

        private List<AgeDemographic> ageDemographics;
        private List<GenderDemographic> genderDemographics;

        private bool initialised = false;

        private void Initialise()
        {
            // Listener wiring and material cloning happen only once, however often Show runs.
            if (initialised)
                return;

            GameObjects.Deactivate(ageFilterDropDown.gameObject);
            GameObjects.Deactivate(genderFilterDropDown.gameObject);

            pageLeftButton.OnMouseButtonDown.AddListener(OnPageLeft);
            pageLeftButton.LeftButtonOnly = true;
            pageRightButton.OnMouseButtonDown.AddListener(OnPageRight);
            pageRightButton.LeftButtonOnly = true;

            GameObjects.Deactivate(acceptButton.gameObject);
            cancelButton.OnMouseButtonDown.AddListener(OnCancelMouseDown);

            portraitTextMeshes = new List<TextMeshProUGUI>();
            for (int i = 0; i < portraitImages.Count; i++)
            {
                RawImage image = portraitImages[i];
                // Each portrait gets its own material copy, so setting _ScaleOffset on one
                // portrait leaves the others unchanged.
                image.material = Instantiate<Material>(image.material, false);
                
                UIButton button = image.GetComponent<UIButton>();
                button.OnMouseButtonDown.AddListener(OnPhotoMouseDown);

                TextMeshProUGUI tmp = image.GetComponentsInChildren<TextMeshProUGUI>(true).FirstOrDefault();
                portraitTextMeshes.Add(tmp);
            }

            initialised = true;
        }

        private void OnPhotoMouseDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            RawImage image = eventData.GetTargetComponent<RawImage>();
            if (image == null)
                return;

            CustomContentDirector.SurvivorEditor.CustomAgentData data;
            if (!imageToAgent.TryGetValue(image, out data))
                return;

            // The selection is stored before Hide, because Hide passes it to the callback.
            selectedAgent = data;
            Hide(false);
        }

        private void OnFilterChanged(string text, object option)
        {
            // The page index goes back to 0 because the old index may exceed the new page range.
            portraitPageIndex = 0;
            selectedAgent = null;
            UpdateUI();
        }

        private void OnPageLeft(UnityEngine.EventSystems.PointerEventData eventData)
        {
            portraitPageIndex = Mathf.Max(portraitPageIndex - 1, 0);
            UpdateUI();
        }

        private void OnPageRight(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Capped at the last page index, not at a page count.
            portraitPageIndex = Mathf.Min(portraitPageIndex + 1, portraitsPageCount);
            UpdateUI();
        }

        private void UpdateUI()
        {
            // Update portraits.
            int startIndex = portraitPageIndex * portraitsPerPage;
            int endIndex = Mathf.Min(startIndex + portraitsPerPage, cachedAgents.Count);

            int cursor = 0;
            imageToAgent.Clear();

            // Reset portraits and labels, and disable their buttons.
            for (int i = 0; i < portraitImages.Count; i++)
            {
                RawImage image = portraitImages[i];
                image.texture = null;
                image.color = new Color(0.28235295f, 0.28235295f, 0.28235295f, 0.5f);
                image.material.SetVector("_ScaleOffset", PortraitDirector.DefaultPortraitScaleOffset);
                image.GetComponent<UIButton>().enabled = false;
                
                if (portraitTextMeshes[i] != null)
                    portraitTextMeshes[i].text = "";
            }
            for (int i = startIndex; i < endIndex; i++)
            {
                CustomContentDirector.SurvivorEditor.CustomAgentData data = cachedAgents[i];
                RawImage image =  portraitImages[cursor];
                TextMeshProUGUI tmp = portraitTextMeshes[cursor];

                image.texture = data.PhotoTexture;
                // A custom photo uses its own scale and offset. Other photos use the portrait
                // default.
                image.material.SetVector("_ScaleOffset", data.IsCustomPhoto ? data.ScaleOffset : PortraitDirector.DefaultPortraitScaleOffset);
                image.color = Color.white;
                image.GetComponent<UIButton>().enabled = true;
                if (tmp != null)
                    tmp.text = SurvivorManagerGameEntity.ParseSurvivorUIName(data.AgentCreator.AgentInProgress, true);

                imageToAgent.Add(image, data);
                cursor++;
            }

            // Update page buttons.
            pageLeftButton.gameObject.SetActiveChecked(portraitPageIndex != 0);
            // The right button is shown only when there is more than one page and the current page
            // is not the last.
            pageRightButton.gameObject.SetActiveChecked(portraitsPageCount > 0 && portraitPageIndex < portraitsPageCount);
        }

        private void UpdateAgentCache(HashSet<CustomContentDirector.SurvivorEditor.CustomAgentData> exclude)
        {
            cachedAgents.Clear();
            CustomContentDirector.GetCustomAgents(cachedAgents);
            if (exclude != null)
            {
                // Walking backward means each removal cannot shift entries that have not been
                // visited yet.
                for (int i = cachedAgents.Count - 1; i >= 0; i--)
                {
                    CustomContentDirector.SurvivorEditor.CustomAgentData data = cachedAgents[i];
                    if (exclude.Contains(data))
                        cachedAgents.Remove(data);
                }
            }
        }

        System.Action<bool, CustomContentDirector.SurvivorEditor.CustomAgentData> onAcceptCallback;

        public void Show(System.Action<bool, CustomContentDirector.SurvivorEditor.CustomAgentData> onAccept, HashSet<CustomContentDirector.SurvivorEditor.CustomAgentData> exclude)
        {
            GameObjects.Activate(container);
            Initialise();

            // Escape is routed to HideInternal, which counts as a cancel.
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, HideInternal);

            onAcceptCallback = onAccept;

            UpdateAgentCache(exclude);
            // With no survivors left after exclusion, the callback fires at once with cancelled
            // set to true.
            if (cachedAgents.Count == 0)
            {
                Hide(true);
                Dalrolin.Unity.Debugging.Log("[SURVIVOR SELECTOR] No custom survivors available, aborting.", Dalrolin.Unity.Debugging.MessageTypes.Warning);
            }

            UpdateUI();
        }

        private void OnCancelMouseDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            Hide(true);
        }

        public bool HideInternal()
        {
            Hide(true);
            return true;
        }

        public void Hide(bool cancelled)
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, HideInternal);

            // The callback is cleared after its first call, so later Hide calls do not report
            // again.
            if (onAcceptCallback != null)
                onAcceptCallback(cancelled, this.selectedAgent);

            GameObjects.Deactivate(container);
            onAcceptCallback = null;
        }
    }
}
