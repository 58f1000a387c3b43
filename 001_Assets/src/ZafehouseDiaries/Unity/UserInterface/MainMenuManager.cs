/*
 * Drives the game's front-end menu: when the main menu game state activates it builds either the
 * title screen or the in-game pause menu, and when it deactivates it tears that setup down. On the
 * title screen, screens are switched by rotating the world camera and cross-fading canvas
 * overlays, and activeMenuMode records which screen is showing. Nested option panels form a stack:
 * forward pushes and cross-fades, back pops. Most animations are DOTween sequences held in fields
 * such as cameraTween, panelTween and scenarioSelectionTween; while a field is non-null, new
 * requests of that kind are refused. cameraTween and panelTween also register a completion
 * predicate with TransitionManager, so other handlers can wait on them. Starting, continuing,
 * restarting or abandoning a game hands the chosen scenario, difficulty and custom group to
 * WorldGenerationGameState and then switches game state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Agents;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Cinematics;
using ZafehouseDiaries.Unity.UserInterface;
using Dalrolin.Core;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.UserInterface;
using Dalrolin.Collections.Generic;
using Assets.Scripts.Managers;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace ZafehouseDiaries.Unity.UserInterface
{
    /// <summary>
    /// Singleton component; static helpers reach per-scene fields through Instance, so they only
    /// work once the singleton instance exists in the scene.
    /// </summary>
    public class MainMenuManager : Dalrolin.Unity.Singleton<MainMenuManager>
    {
        #region Data classes
        /// <summary>
        /// Links a scenario label to its banner sprite. The list is searched both ways: label to
        /// banner when filling the carousel, and banner sprite to label when a banner is clicked.
        /// Sprites therefore need to be distinct per scenario for a click to resolve to the
        /// intended label, because FirstOrDefault returns the first match.
        /// </summary>
        [Serializable]
        public class ScenarioImageData
        {
            public ScenarioTemplate.Labels Scenario;
            public Sprite Banner;
        }
        /// <summary>
        /// Plain serialisable helper, not a component, that backs the scenario customisation
        /// screen. It pages a fixed set of difficulty option selectors over the options of one
        /// DifficultySettings instance it owns, and pages a fixed set of group elements over the
        /// custom groups reported by CustomContentDirector. Most public entry points call
        /// Initialise themselves; PopulateGroups and GetCustomGroupWithId do not, so the owner
        /// calls Initialise first, as ShowScenarioCustomisation does.
        /// </summary>
        [Serializable]
        public class ScenarioCustomisationMenu
        {
            /// <summary>
            /// Selectors that allow the player to customise their scenario by changing the current value for specific options.
            /// </summary>
            [SerializeField]
            private List<DifficultyOptionSelector> diffSelectors;
            /// <summary>
            /// Navigate to the next page of options in the scenario customisation menu.
            /// </summary>
            [SerializeField]
            private UIButton nextPageButton;
            /// <summary>
            /// Navigate to the previous page of options in the scenario customisation menu.
            /// </summary>
            [SerializeField]
            private UIButton previousPageButton;
            /// <summary>
            /// Elements that represent a custom user-made group for the custom content editor.
            /// </summary>
            [SerializeField]
            private List<GroupElement> groupElements;
            /// <summary>
            /// Selectors that allow the player to browse the list of custom groups in the custom content editor.
            /// </summary>
            [SerializeField]
            private UIButton nextGroupPageButton;
            /// <summary>
            /// Steps back one page of custom groups; PopulateGroups shows it only when the current
            /// group page index is above zero.
            /// </summary>
            [SerializeField]
            private UIButton previousGroupPageButton;
            /// <summary>
            /// Parent of the group elements; PopulateGroups activates it whenever at least one
            /// custom group exists.
            /// </summary>
            [SerializeField]
            private GameObject customGroupsContainer;
            /// <summary>
            /// Indicator in the custom content editor that shows which group the player is currently hovering the mouse cursor over.
            /// </summary>
            [SerializeField]
            private RectTransform groupHighlight;
            /// <summary>
            /// Indicator in the custom content editor that shows which group the player has selected, to apply to the next game.
            /// </summary>
            [SerializeField]
            private RectTransform groupSelector;
            /// <summary>
            /// Click this button to create a new group when no other groups are located in the custom content editor.
            /// </summary>
            [SerializeField]
            private UIButton createGroupButton;
            /// <summary>
            /// The page number that the user is currently browsing in the custom content editor.
            /// </summary>
            [SerializeField]
            private TextMeshProUGUI difficultyPageText;
            /// <summary>
            /// A warning that this group is not compatible with Steam achievements.
            /// </summary>
            [SerializeField]
            private GameObject steamAchievementWarning;

            /// <summary>
            /// Added to each element's selection-highlight position for both the hover highlight
            /// and the selection marker, so the two markers line up at the same spot on an element.
            /// </summary>
            private Vector3 selectorOffset = new Vector3(-20.6f, -4.2f);
            /// <summary>
            /// Zero-based page of the custom group list. A refresh of the group list leaves it
            /// unchanged; the next-page handler caps it at customGroups.Count / groupsPerPage.
            /// </summary>
            private int currentGroupPageIndex;
            /// <summary>
            /// Cached copy of the custom groups. It is reloaded from CustomContentDirector only
            /// when PopulateGroups is called with refresh set; page buttons reuse the cache.
            /// </summary>
            private List<CustomContentDirector.GroupEditor.CustomGroupData> customGroups = new List<CustomContentDirector.GroupEditor.CustomGroupData>();
            /// <summary>
            /// Maps each element showing a group on the current page to that group. Click and hover
            /// handlers look elements up here, so hidden slots, which are left out of the map,
            /// ignore pointer input.
            /// </summary>
            private Dictionary<GroupElement, CustomContentDirector.GroupEditor.CustomGroupData> elementToGroup = new Dictionary<GroupElement, CustomContentDirector.GroupEditor.CustomGroupData>();
            /// <summary>
            /// Zero-based page of the difficulty option list; the next-page handler caps it at
            /// Options.Count / diffOptionsPerPage.
            /// </summary>
            private int currentDiffPageIndex;
            /// <summary>
            /// Group chosen for the next game, or null for none; handlers compare it by reference
            /// with the group under the cursor.
            /// </summary>
            private CustomContentDirector.GroupEditor.CustomGroupData selectedGroup;
            /// <summary>
            /// Created by Initialise and never replaced afterwards. Selectors are configured with
            /// its DiffOption objects, so changes to option states are made on those objects in
            /// place.
            /// </summary>
            private DifficultySettings diffSettings;
            /// <summary>
            /// Guards Initialise so the button and pointer listeners are attached only once.
            /// </summary>
            private bool initialised;

            /// <summary>
            /// Page size equals the number of element slots, so paging arithmetic follows the
            /// layout. With zero slots the integer divisions below would throw.
            /// </summary>
            private int groupsPerPage
            {
                get
                {
                    return groupElements.Count;
                }
            }
            /// <summary>
            /// Page size equals the number of selector slots, so the option pages follow the
            /// layout.
            /// </summary>
            private int diffOptionsPerPage
            {
                get
                {
                    return diffSelectors.Count;
                }
            }

            /// <summary>
            /// Custom group to apply to a new game: the creator of the selected group entry, or
            /// null when no entry is selected.
            /// </summary>
            public CustomGroup CurrentCustomGroup
            {
                get
                {
                    if (selectedGroup == null)
                    {
                        return null;
                    }

                    return selectedGroup.CustomGroupCreator;
                }
            }
            /// <summary>
            /// Looks up a custom group by database id, used when restarting a game that was created
            /// with a group. It queries CustomContentDirector afresh instead of reading the cached
            /// list, so it works even if the customisation screen was never opened. Negative ids
            /// return null before any query. A match needs a non-null creator whose DbRef, cast to
            /// int, equals the id. The pooled list is disposed at the end of the using block; only
            /// the matching entry's creator is returned.
            /// </summary>
            public CustomGroup GetCustomGroupWithId(int id)
            {
                if (id < 0)
                {
                    return null;
                }

                CustomContentDirector.GroupEditor.CustomGroupData matchingCreator = null;
                using (PooledList<CustomContentDirector.GroupEditor.CustomGroupData> existingGroups = PooledList<CustomContentDirector.GroupEditor.CustomGroupData>.GetFreeCollection())
                {
                    CustomContentDirector.GetCustomGroups(existingGroups);
                    matchingCreator = existingGroups.FirstOrDefault(x => x.CustomGroupCreator != null && (int)x.CustomGroupCreator.DbRef == id);
                }

                if (matchingCreator != null)
                {
                    return matchingCreator.CustomGroupCreator;
                }
                return null;
            }

            public DifficultySettings CurrentDifficultySettings
            {
                get
                {
                    return diffSettings;
                }
            }
            /// <summary>
            /// Copies option states from another settings object into the menu's own options, key
            /// by key. Keys missing from the source keep their current state, and keys only in the
            /// source are ignored. The menu's DiffOption objects stay the same, so selectors bound
            /// by PopulateDifficultyOptions only need UpdateOptionButtons to show the new states.
            /// Example: if the source has states for flags A and B and the menu has A, B and C,
            /// then A and B take the source values and C is left as it was.
            /// </summary>
            public void SetDifficultySettings(DifficultySettings settings)
            {
                Initialise();
                foreach (var pair in diffSettings.Options)
                {
                    DiffOption correspondingSetting;
                    if (settings.Options.TryGetValue(pair.Key, out correspondingSetting))
                    {
                        pair.Value.State = correspondingSetting.State;
                    }
                }
                foreach (DifficultyOptionSelector selector in diffSelectors)
                {
                    selector.UpdateOptionButtons();
                }
            }

            /// <summary>
            /// Performs one-time setup and is safe to call repeatedly; the flag stops listeners
            /// from being attached again. Each group element's selector graphic gets click, enter
            /// and leave handlers. The create-group button calls the static editor jump, which does
            /// nothing unless the menu is in ScenarioCustomisation mode. The achievement warning
            /// starts hidden.
            /// </summary>
            public void Initialise()
            {
                if (initialised)
                {
                    return;
                }

                if (diffSettings == null)
                {
                    diffSettings = new DifficultySettings();
                }

                nextPageButton.OnMouseButtonDown.AddListener(OnNextDiffPageMouseDown);
                previousPageButton.OnMouseButtonDown.AddListener(OnPreviousDiffPageMouseDown);
                nextGroupPageButton.OnMouseButtonDown.AddListener(OnNextGroupPageMouseDown);
                previousGroupPageButton.OnMouseButtonDown.AddListener(OnPreviousGroupPageMouseDown);
                foreach (GroupElement element in groupElements)
                {
                    Graphic selector = element.GetElementSelector();
                    selector.OnClick(OnGroupClick);
                    selector.OnEnter(OnGroupEnter);
                    selector.OnLeave(OnGroupLeave);
                }
                createGroupButton.OnMouseButtonDown.AddListener(delegate (PointerEventData eventData)
                {
                    MainMenuManager.GotoCustomContentEditorFromScenarioCustomisation();
                });

                steamAchievementWarning.Deactivate();

                initialised = true;
            }
            /// <summary>
            /// Fills the group slots for the current page. With refresh, it reloads the cache from
            /// CustomContentDirector, clears the selection and hides both markers; without refresh,
            /// as when paging, it reuses the cache and keeps the selection. Example with 7 groups
            /// and 3 slots: page 0 shows groups 0 to 2, page 1 shows 3 to 5, and page 2 shows group
            /// 6 with the other two slots hidden. The next button shows while the page index is
            /// below 7 / 3 = 2.
            /// </summary>
            public void PopulateGroups(bool refresh)
            {
                if (refresh)
                {
                    customGroups.Clear();
                    selectedGroup = null;
                    groupHighlight.gameObject.Deactivate();
                    groupSelector.gameObject.Deactivate();

                    CustomContentDirector.GetCustomGroups(customGroups);
                }

                // With no groups, every slot and both page buttons are hidden and only the
                // create-group button shows. The method returns before the element map is rebuilt.
                if (customGroups.Count == 0)
                {
                    groupElements.ForEach(x => x.HideElement());
                    previousGroupPageButton.gameObject.Deactivate();
                    nextGroupPageButton.gameObject.Deactivate();
                    createGroupButton.gameObject.Activate();
                    return;
                }

                createGroupButton.gameObject.Deactivate();
                customGroupsContainer.Activate();

                // The map and both markers are reset before the page is laid out, so each marker
                // reappears only if its element is on the page being shown.
                elementToGroup.Clear();
                groupHighlight.gameObject.Deactivate();
                groupSelector.gameObject.Deactivate();

                // Index of the first group on this page in the cached list; slot i shows group
                // customGroupIndex + i.
                int customGroupIndex = currentGroupPageIndex * groupsPerPage;
                for (int i = 0; i < groupElements.Count; i++)
                {
                    GroupElement element = groupElements[i];
                    int groupIndex = customGroupIndex + i;
                    if (groupIndex < customGroups.Count)
                    {
                        CustomContentDirector.GroupEditor.CustomGroupData group = customGroups[groupIndex];
                        element.ShowElement();
                        element.ConfigureFromObjectReference(group);

                        elementToGroup.Add(element, group);

                        // The selection marker is placed only when the selected group is on the
                        // current page, so it stays hidden while the player browses other pages.
                        if (selectedGroup != null && (selectedGroup == group))
                        {
                            groupSelector.gameObject.Activate();
                            groupSelector.anchoredPosition =
                                element.GetSelectionHighlightPosition() + selectorOffset;
                        }
                    }
                    else
                    {
                        element.HideElement();
                    }
                }
                previousGroupPageButton.gameObject.SetActiveChecked(currentGroupPageIndex > 0);
                nextGroupPageButton.gameObject.SetActiveChecked(currentGroupPageIndex < (customGroups.Count / groupsPerPage));
            }
            /// <summary>
            /// Binds the option selectors to the current page of options. Options are sorted by
            /// Name on every call, so pages follow name order and not dictionary order. Slots past
            /// the end are configured with null. Page text example with 10 options and 4 selectors:
            /// the total is 10 / 4 + 1 = 3, so page index 0 reads "1 / 3" and the next button shows
            /// on pages 0 and 1.
            /// </summary>
            public void PopulateDifficultyOptions()
            {
                Initialise();

                List<KeyValuePair<DiffOption.DiffFlags, DiffOption>> diffOptions =
                    diffSettings.Options.OrderBy(x => x.Value.Name).ToList();
                int diffOptionIndex = currentDiffPageIndex * diffOptionsPerPage;
                for (int i = 0; i < diffSelectors.Count; i++)
                {
                    DifficultyOptionSelector selector = diffSelectors[i];
                    int optionIndex = diffOptionIndex + i;
                    if (optionIndex < diffOptions.Count)
                    {
                        KeyValuePair<DiffOption.DiffFlags, DiffOption> option = diffOptions[optionIndex];
                        selector.Configure(option.Value);
                    }
                    else
                    {
                        selector.Configure(null);
                    }
                }
                previousPageButton.gameObject.SetActiveChecked(currentDiffPageIndex > 0);
                nextPageButton.gameObject.SetActiveChecked(currentDiffPageIndex < (diffOptions.Count / diffOptionsPerPage));
                difficultyPageText.text =
                    string.Format("{0} / {1}", currentDiffPageIndex + 1, (diffOptions.Count / diffOptionsPerPage) + 1);
            }
            /// <summary>
            /// Sets every option to one state, refreshes all selectors and records that state as
            /// the current scenario difficulty on ChallengeDirector. The difficulty popup buttons
            /// and the restore-to-default step use it, so the recorded difficulty follows the last
            /// bulk change and not individual selector edits.
            /// </summary>
            public void SetAllOptionsForDifficulty(DiffOption.States newOption)
            {
                Initialise();

                foreach (var pair in diffSettings.Options)
                {
                    pair.Value.State = newOption;
                }
                foreach (DifficultyOptionSelector selector in diffSelectors)
                {
                    selector.UpdateOptionButtons();
                }

                ChallengeDirector.CurrentScenarioDifficulty = newOption;
            }
            /// <summary>
            /// Steps forward one group page and redraws from the cache. Non-left clicks and clicks
            /// during any transition are ignored. Example: 7 groups and 3 slots cap the page at 7 /
            /// 3 = 2.
            /// </summary>
            private void OnNextGroupPageMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                {
                    return;
                }
                if (TransitionManager.AreTransitionsRunning)
                {
                    return;
                }

                Initialise();

                currentGroupPageIndex = Mathf.Min(customGroups.Count / groupsPerPage, currentGroupPageIndex + 1);
                PopulateGroups(false);
            }
            /// <summary>
            /// Steps back one group page, not below zero, and redraws from the cache without
            /// reloading.
            /// </summary>
            private void OnPreviousGroupPageMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                {
                    return;
                }
                if (TransitionManager.AreTransitionsRunning)
                {
                    return;
                }

                Initialise();

                currentGroupPageIndex = Mathf.Max(0, currentGroupPageIndex - 1);
                PopulateGroups(false);
            }
            /// <summary>
            /// Steps forward one option page, capped at Options.Count / diffOptionsPerPage, then
            /// rebinds the selectors.
            /// </summary>
            private void OnNextDiffPageMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                {
                    return;
                }
                if (TransitionManager.AreTransitionsRunning)
                {
                    return;
                }

                Initialise();

                currentDiffPageIndex = Mathf.Min(diffSettings.Options.Count / diffOptionsPerPage, currentDiffPageIndex + 1);
                PopulateDifficultyOptions();
            }
            /// <summary>
            /// Steps back one option page, not below zero, then rebinds the selectors.
            /// </summary>
            private void OnPreviousDiffPageMouseDown(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                {
                    return;
                }
                if (TransitionManager.AreTransitionsRunning)
                {
                    return;
                }

                Initialise();

                currentDiffPageIndex = Mathf.Max(0, currentDiffPageIndex - 1);
                PopulateDifficultyOptions();
            }
            /// <summary>
            /// Toggles the group under the cursor. The clicked graphic is matched back to its slot
            /// and then to its group through elementToGroup; a click that matches neither is
            /// ignored. Clicking the selected group clears the selection and shows the hover
            /// highlight on it instead, because the cursor is still over it. Clicking any other
            /// group moves the selection marker there and hides the hover highlight.
            /// </summary>
            private void OnGroupClick(PointerEventData eventData)
            {
                if (!eventData.WasLeftClicked())
                {
                    return;
                }

                Graphic selector = eventData.GetTargetComponent<Graphic>();
                if (selector == null)
                {
                    return;
                }
                GroupElement element = groupElements.FirstOrDefault(x => x.GetElementSelector() == selector);
                if (element == null)
                {
                    return;
                }
                CustomContentDirector.GroupEditor.CustomGroupData group;
                if (!elementToGroup.TryGetValue(element, out group))
                {
                    return;
                }

                if (selectedGroup == group)
                {
                    UserInterfaceManager.PlayInterfaceClick();
                    selectedGroup = null;
                    groupSelector.gameObject.Deactivate();
                    groupHighlight.gameObject.Activate();
                    groupHighlight.anchoredPosition =
                        element.GetSelectionHighlightPosition() + selectorOffset;
                    return;
                }

                UserInterfaceManager.PlayInterfaceClick();
                selectedGroup = group;
                groupHighlight.gameObject.Deactivate();
                groupSelector.gameObject.Activate();
                groupSelector.anchoredPosition =
                    element.GetSelectionHighlightPosition() + selectorOffset;
            }
            /// <summary>
            /// Shows the hover highlight over a populated slot. It is skipped for the selected
            /// group so the highlight is not drawn on top of the selection marker.
            /// </summary>
            private void OnGroupEnter(PointerEventData eventData)
            {
                Graphic selector = eventData.GetTargetComponent<Graphic>();
                if (selector == null)
                {
                    return;
                }
                GroupElement element = groupElements.FirstOrDefault(x => x.GetElementSelector() == selector);
                if (element == null)
                {
                    return;
                }
                CustomContentDirector.GroupEditor.CustomGroupData group;
                if (!elementToGroup.TryGetValue(element, out group))
                {
                    return;
                }

                if (selectedGroup == group)
                {
                    return;
                }

                groupHighlight.gameObject.Activate();
                groupHighlight.anchoredPosition =
                    element.GetSelectionHighlightPosition() + selectorOffset;
            }
            /// <summary>
            /// Hides the hover highlight whenever the cursor leaves any slot, populated or not.
            /// </summary>
            private void OnGroupLeave(PointerEventData eventData)
            {
                groupHighlight.gameObject.Deactivate();
            }
        }
        #endregion

        /// <summary>
        /// Default is the title screen; GameInProgress is the pause menu opened over a running
        /// game.
        /// </summary>
        public enum MenuConfigurations
        {
            Default,
            GameInProgress
        }
        /// <summary>
        /// Static so it can be set before the main menu state activates, as
        /// TryShowGameInProgressMenu does. Deactivation and DoAbandonGame set it back to Default.
        /// </summary>
        public static MenuConfigurations ActiveMenuConfiguration { get; private set; }

        /// <summary>
        /// Screens reachable from the title screen; the value changes when a camera or overlay
        /// transition finishes, or at once on an immediate transition.
        /// </summary>
        public enum MenuModes
        {
            MainMenu,
            ScenarioSelection,
            ScenarioCustomisation,
            CustomContent
        }
        /// <summary>
        /// During an animated transition this still names the screen being left, because OnComplete
        /// callbacks update it. Key handling and StartNewGame read it to decide what applies.
        /// </summary>
        private MenuModes activeMenuMode;

        [SerializeField]
        private ScenarioCustomisationMenu scenarioCustomisationMenu;
        /// <summary>
        /// Top-level overlays. rootOverlay holds the whole menu, mainMenuOverlay holds the panel
        /// stack, and the scenario overlays are cross-faded against them.
        /// </summary>
        [SerializeField]
        private CanvasGroup rootOverlay, mainMenuOverlay, mainMenuBlackBackground, scenarioSelectionOverlay, scenarioCustomisationOverlay;
        [CacheComponent]
        private SoundEmitter sfxEmitter;
        [SerializeField]
        private GameObject bookProp;
        /// <summary>
        /// Menu panels that Start lists in allPanels; each activation of the menu state hides all
        /// of them before showing the root panel.
        /// </summary>
        [SerializeField]
        private CanvasGroup mainMenuPanel, gameInProgressPanel, optionsPanel, videoSettingsPanel, audioSettingsPanel, accessibilitySettingsPanel, gameplaySettingsPanel, creditsPanel, confirmationPanel, specialAbandonPanel;
        [SerializeField]
        private GameObject gameInProgressMenuItemsContainer, saveProgressBarContainer;
        [SerializeField]
        private Image saveProgressBar;
        /// <summary>
        /// Panels reset to hidden with alpha 0 on every activation, so a panel left open last time
        /// does not show again.
        /// </summary>
        private List<CanvasGroup> allPanels = new List<CanvasGroup>();
        /// <summary>
        /// Navigation history of panels. The bottom entry is the root panel pushed on activation,
        /// main or in-progress, and the top entry is the visible panel. Deactivation clears it.
        /// </summary>
        private Stack<CanvasGroup> panelStack = new Stack<CanvasGroup>();
        [SerializeField]
        private PhotoWorldControl diaryPhoto;
        [SerializeField]
        private Image nextScenarioButton, currentScenarioButton, previousScenarioButton;
        [SerializeField]
        private TextMeshProUGUI scenarioDetailsText, scenarioNameText, scenarioDescriptionText, previousScenarioNameText, nextScenarioNameText, difficultyText, starRating;
        /// <summary>
        /// Continue is enabled only when a saved domain exists. The update item and the credits
        /// item are never both shown.
        /// </summary>
        [SerializeField]
        private MenuItemLogic continueGameMenuItem, customContentEditorMenuItem, updateGameMenuItem;
        /// <summary>
        /// Objects hidden when the build is the classification build.
        /// </summary>
        [SerializeField]
        private List<GameObject> disableForClassification;
        [SerializeField]
        private TextMeshProUGUI buildSubheadText;
        [SerializeField]
        private DalrolinImage disabledStamp;
        [SerializeField]
        private CanvasGroup newsBox;
        [SerializeField]
        private TextMeshProUGUI newsBoxTitle, newsBoxText;
        [SerializeField]
        private GameObject creditsMenuItem;
        [SerializeField]
        private CanvasGroup tutorialCheckbox;
        [SerializeField]
        private GameObject tutorialCheckboxSkull;
        [SerializeField]
        private CanvasGroup selectDifficultyPopup;
        [SerializeField]
        private UIButton difficultyAndStarRater;
        /// <summary>
        /// Banner lookup table; see ScenarioImageData for how it is searched in both directions.
        /// </summary>
        [SerializeField]
        private List<ScenarioImageData> scenarioImages;
        [SerializeField]
        private GameObject customErrorCanvas;
        /// <summary>
        /// Scenario labels sorted by template difficulty in Start; this order sets which banners
        /// appear as previous and next.
        /// </summary>
        private List<ScenarioTemplate.Labels> availableScenarios;
        /// <summary>
        /// Scenario shown in the carousel and used for starting, saving settings and tooltips. It
        /// starts at the enum's default value until a banner is chosen.
        /// </summary>
        private ScenarioTemplate.Labels currentScenario;
        /// <summary>
        /// True while the intro camera and overlay fade can be skipped with Escape; CancelFadeIn
        /// clears it.
        /// </summary>
        private bool allowStartFadeCancel;
        /// <summary>
        /// mainMenuTween is the intro sequence; panelTween is the cross-fade between stacked
        /// panels. A non-null value means that animation is running.
        /// </summary>
        private Sequence mainMenuTween, panelTween;
        /// <summary>
        /// World camera rotation at rest, captured the first time a rotation method runs. The zero
        /// vector means it has not been captured yet.
        /// </summary>
        private Vector3 cameraStartRotation;
        /// <summary>
        /// Shared by every screen-to-screen rotation and overlay fade, so only one such transition
        /// can run at a time.
        /// </summary>
        private Sequence cameraTween;
        private Tween progressBarAnimationTween;
        /// <summary>
        /// Set by keyboard navigation so the synthetic click does not play the interface click; the
        /// click handler clears it after each accepted click.
        /// </summary>
        private bool suppressClickNoise;
        /// <summary>
        /// Hover animations on the scenario banners, each tagged with its image through SetId so
        /// that a later enter or leave on the same banner can find it.
        /// </summary>
        private HashSet<Sequence> runningImageTweens = new HashSet<Sequence>();
        /// <summary>
        /// Shared by the carousel swap animation and the difficulty popup fades. While non-null,
        /// carousel input, popup buttons and several screen changes are refused.
        /// </summary>
        private Sequence scenarioSelectionTween;

        #region Lifecycle
        /// <summary>
        /// Subscribes to game state events, caches the scenario order, sets the subtitle text for
        /// the build, decides between the update and credits items, and records the panels that
        /// activation resets.
        /// </summary>
        private void Start()
        {
            GameStateManager.OnGameStateInitialisation += GameStateManager_OnGameStateInitialisation;
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;

            // Orders scenarios by their Difficulty value; equal difficulties keep the collection's
            // enumeration order.
            availableScenarios = Singleton<DataManager>.Instance.AvailableScenarios.OrderBy(x => x.Difficulty).Select(x => x.Label).ToList();

            #region Content limits
            // Every branch activates the subtitle; special builds show a fixed label, and all
            // other builds show Game.Version.
            switch (Game.Build)
            {
                case Game.Builds.TechDemo:
                    buildSubheadText.gameObject.Activate();
                    buildSubheadText.text = "Technical Demo";
                    break;
                case Game.Builds.GOGEvaluation:
                    buildSubheadText.gameObject.Activate();
                    buildSubheadText.text = "Evaluation Version (GOG) - Do Not Distribute";
                    break;
                case Game.Builds.Classification:
                    buildSubheadText.gameObject.Activate();
                    buildSubheadText.text = "Classification Only";
                    break;
                default:
                    buildSubheadText.gameObject.Activate();
                    buildSubheadText.text = Game.Version;
                    break;
            }
            #endregion

            disabledStamp.gameObject.Deactivate();
            // The credits item mirrors the update item: it shows only when no update is reported.
            updateGameMenuItem.gameObject.SetActiveChecked(Game.IsUpdateAvailable());
            creditsMenuItem.gameObject.SetActiveChecked(!updateGameMenuItem.gameObject.activeSelf);
            allPanels.Add(mainMenuPanel);
            allPanels.Add(creditsPanel);
            allPanels.Add(gameInProgressPanel);
            allPanels.Add(confirmationPanel);
            allPanels.Add(optionsPanel);
            allPanels.Add(videoSettingsPanel);
            allPanels.Add(audioSettingsPanel);
            allPanels.Add(accessibilitySettingsPanel);
            allPanels.Add(specialAbandonPanel);
            allPanels.Add(gameplaySettingsPanel);
        }
        /// <summary>
        /// Handles keyboard input while the main menu state is active. Arrow keys drive the
        /// scenario carousel, Enter starts the shown scenario, and Escape closes the difficulty
        /// popup or skips the intro fade.
        /// </summary>
        private void Update()
        {
            if (!GameStateManager.IsGameStateActive<MainMenuGameState>())
            {
                return;
            }

            #region Input handling
            // Carousel keys are ignored while a tutorial message or the difficulty popup is open,
            // outside scenario selection, and during any transition or carousel swap.
            if (!(TutorialDirector.IsTutorialMessageVisible || selectDifficultyPopup.gameObject.activeSelf))
            {
                if (activeMenuMode == MenuModes.ScenarioSelection && !TransitionManager.AreTransitionsRunning && scenarioSelectionTween == null)
                {
                    // Builds a left-button pointer event whose selectedObject is the neighbouring
                    // banner and sends it through the same handler a mouse click uses, without the
                    // click sound.
                    if (InputManager.GetBasicInputDown(InputManager.BasicInputs.Left))
                    {
                        var newEvent = new PointerEventData(EventSystem.current);
                        newEvent.button = PointerEventData.InputButton.Left;
                        newEvent.selectedObject = previousScenarioButton.gameObject;
                        suppressClickNoise = true;
                        OnScenarionSelectionMouseDown(newEvent);
                    }
                    if (InputManager.GetBasicInputDown(InputManager.BasicInputs.Right))
                    {
                        var newEvent = new PointerEventData(EventSystem.current);
                        newEvent.button = PointerEventData.InputButton.Left;
                        newEvent.selectedObject = nextScenarioButton.gameObject;
                        suppressClickNoise = true;
                        OnScenarionSelectionMouseDown(newEvent);
                    }
                    else if (UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter) || UnityEngine.Input.GetKeyDown(KeyCode.Return))
                    {
                        OnScenarioStartGameClick();
                    }
                }
            }
            // Escape closes the open difficulty popup once its fade has finished. The early return
            // keeps the same key press from also skipping the intro fade below.
            if (selectDifficultyPopup.gameObject.activeSelf && ((scenarioSelectionTween == null) && UnityEngine.Input.GetKeyDown(KeyCode.Escape)))
            {
                HideDifficultySelector();
                return;
            }

            if (!TutorialDirector.IsTutorialMessageVisible && allowStartFadeCancel)
            {
                if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                {
                    CancelFadeIn();
                }
            }
            #endregion
        }
        #endregion

        #region Transitions
        private void GameStateManager_OnGameStateInitialisation(GameState gameState)
        {
        }
        /// <summary>
        /// Builds the menu for the configuration chosen before activation. Default plays the intro:
        /// theme music, book prop, every panel reset, the main panel pushed as the stack root, the
        /// root overlay at 0 alpha, and a camera dolly followed by an overlay fade. GameInProgress
        /// shows the pause panel at once over a black background, with Escape bound to return to
        /// the game.
        /// </summary>
        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is MainMenuGameState)
            {
                if (Game.Build == Game.Builds.Classification)
                {
                    disableForClassification.ForEach(x => x.gameObject.Deactivate());
                }

                if (ActiveMenuConfiguration == MenuConfigurations.Default)
                {
                    FadeInThemeMusic();

                    mainMenuBlackBackground.gameObject.Deactivate();
                    bookProp.Activate();

                    #region Panel init
                    foreach (var panel in allPanels)
                    {
                        panel.alpha = 0f;
                        panel.gameObject.Deactivate();
                    }
                    mainMenuPanel.alpha = 1f;
                    mainMenuPanel.gameObject.Activate();
                    #endregion

                    #region Main menu state init
                    rootOverlay.alpha = 0f;
                    rootOverlay.gameObject.Activate();
                    mainMenuOverlay.alpha = 1f;
                    mainMenuOverlay.gameObject.Activate();
                    panelStack.Push(mainMenuPanel);
                    #endregion

                    // The camera starts 2 units along its own right axis and slides back. Example:
                    // a camera at (0, 0, 0) facing so that right is (1, 0, 0) starts at (2, 0, 0)
                    // and eases to the origin.
                    Vector3 zoomedPosition = WorldCamera.Instance.transform.position;
                    Vector3 unzoomedPosition = zoomedPosition + WorldCamera.Instance.transform.right * 2f;
                    WorldCamera.Instance.transform.position = unzoomedPosition;
                    // Cuts to black at once and enables the camera only on the next update frame,
                    // so the repositioned camera is not drawn before the fade-from-black below
                    // starts.
                    WorldCamera.FadeToColour(Color.black, after: null, duration: 0f);
                    Events.ScheduleActionForNextUpdateFrame(WorldCamera.Enable);

                    // Intro timing: 4 s camera dolly with OutQuad easing, a 0.1 s pause, then a
                    // 2.5 s root overlay fade-in; about 6.6 s in total unless Escape skips it.
                    mainMenuTween = DOTween.Sequence();
                    mainMenuTween.Append(WorldCamera.Instance.transform.DOMove(zoomedPosition, 4f).SetEase(Ease.OutQuad));
                    mainMenuTween.AppendInterval(0.1f);
                    mainMenuTween.Append(rootOverlay.DOFade(1f, 2.5f));
                    // On completion it runs the same cleanup as a manual skip, so the forced
                    // camera fade and the cleared skip flag are the same either way.
                    mainMenuTween.OnComplete(delegate ()
                    {
                        CancelFadeIn();
                        mainMenuTween = null;
                    });

                    // Starts the self-rescheduling spawn loop; deactivation cancels it.
                    SpawnZombie();

                    continueGameMenuItem.ItemEnabled = DomainGameEntity.IsSavedDomainAvailable;

                    if (Game.IsNewsAvailable())
                    {
                        newsBox.gameObject.Activate();
                        newsBoxTitle.text = Game.ServerMessageTitle;
                        newsBoxText.text = Game.ServerMessage;
                    }
                    else
                    {
                        newsBox.gameObject.Deactivate();
                    }


                    // Fades the camera in from black over 1 s while the intro tween plays, and
                    // enables Escape skipping.
                    WorldCamera.FadeFromColour(after: null, duration: 1f);
                    allowStartFadeCancel = true;
                }
                else if (ActiveMenuConfiguration == MenuConfigurations.GameInProgress)
                {
                    // Pause menu: the black background hides the world, the in-progress panel
                    // becomes the stack root, and the root overlay is opaque at once with no
                    // intro. The news box is hidden.
                    mainMenuBlackBackground.gameObject.Activate();

                    #region Panel init
                    foreach (var panel in allPanels)
                    {
                        panel.alpha = 0f;
                        panel.gameObject.Deactivate();
                    }
                    gameInProgressPanel.alpha = 1f;
                    gameInProgressPanel.gameObject.Activate();
                    #endregion

                    #region Main menu state init
                    rootOverlay.alpha = 1f;
                    rootOverlay.gameObject.Activate();
                    mainMenuOverlay.alpha = 1f;
                    mainMenuOverlay.gameObject.Activate();
                    panelStack.Push(gameInProgressPanel);
                    #endregion

                    #region Popup init
                    newsBox.gameObject.Deactivate();
                    #endregion

                    // Escape returns to the running game; deactivation removes this binding.
                    UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, ReturnToGame, false);
                }
            }
        }
        /// <summary>
        /// Undoes what activation added for the current configuration, then always restores Default
        /// and empties the panel stack. A later activation that is not preceded by
        /// TryShowGameInProgressMenu therefore shows the title screen with a fresh stack.
        /// </summary>
        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is MainMenuGameState)
            {
                rootOverlay.gameObject.Deactivate();
                if (ActiveMenuConfiguration == MenuConfigurations.Default)
                {
                    CancelFadeIn();
                    bookProp.Deactivate();
                    // Stops the spawn loop, which otherwise keeps rescheduling itself.
                    Events.CancelAction(SpawnZombie);
                }
                else if (ActiveMenuConfiguration == MenuConfigurations.GameInProgress)
                {
                    mainMenuBlackBackground.gameObject.Deactivate();
                    UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, ReturnToGame);
                }

                SetMenuConfiguration(MenuConfigurations.Default);
                panelStack.Clear();
            }
        }
        #endregion

        #region Custom content error
        /// <summary>
        /// Shows the custom content error canvas through the singleton instance.
        /// </summary>
        public static void ShowCustomContentError()
        {
            Instance.customErrorCanvas.Activate();
        }
        /// <summary>
        /// Disables the camera now and, on the next update frame, hides the error canvas and tells
        /// StartupGameState to continue.
        /// </summary>
        public void OnCustomErrorContinueClick()
        {
            WorldCamera.Disable();
            Events.ScheduleActionForNextUpdateFrame(delegate()
            {
                Instance.customErrorCanvas.Deactivate();
                StartupGameState.ContinueAfterCustomContentError(true);
            });
        }
        public void OnCustomErrorExitClick()
        {
            Events.Quit();
        }
        #endregion

        #region Main menu states
        /// <summary>
        /// Only records the configuration; it takes effect when the main menu state next activates
        /// or deactivates.
        /// </summary>
        public static void SetMenuConfiguration(MenuConfigurations configuration)
        {
            ActiveMenuConfiguration = configuration;
        }

        /// <summary>
        /// Hides the root overlay without changing game state, mode or configuration.
        /// </summary>
        public static void HideMainMenuInternal()
        {
            Instance.rootOverlay.gameObject.Deactivate();
        }

        /// <summary>
        /// Opens the pause menu from the map. It refuses, returning false, during a game over,
        /// during transitions, while the diary controller is busy, or when the map state is not
        /// active. On success it selects GameInProgress before switching state, because activation
        /// reads the configuration.
        /// </summary>
        public static bool TryShowGameInProgressMenu()
        {
            if (GameOverManager.GameOverState != GameOverManager.GameOverStates.None)
            {
                return false;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return false;
            }
            if (UserInterfaceManager.Controller<DiaryWorldControl>.Instance.IsBusy)
            {
                return false;
            }
            if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
            {
                return false;
            }

            SetMenuConfiguration(MenuConfigurations.GameInProgress);
            GameStateManager.SetGameState<MainMenuGameState>(preserveActiveGameState: false);

            return true;
        }
        #endregion

        #region Scenario customisation
        /// <summary>
        /// Opens customisation for the shown scenario on a left click. The tech demo build allows
        /// only SAFE_AS_HOUSES.
        /// </summary>
        public void OnCustomiseScenarioClick(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
            {
                return;
            }

            if (Game.Build == Game.Builds.TechDemo && currentScenario != ScenarioTemplate.Labels.SAFE_AS_HOUSES)
            {
                return;
            }

            ShowScenarioCustomisation();
        }
        /// <summary>
        /// Leaves customisation with an animated fade; the live options are reset to default
        /// afterwards.
        /// </summary>
        public void OnBackToScenarioSelectClick(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
            {
                return;
            }

            HideScenarioCustomisation(immediateForce: false, restoreDefaultDifficulty: true);
        }
        /// <summary>
        /// Cross-fades from scenario selection to customisation: 0.25 s out, then 0.25 s in. Before
        /// the fade it registers Escape, initialises the helper, binds the first option page,
        /// reloads custom groups and applies the settings saved for this scenario. Options are
        /// bound before the saved states are copied in, so the copy only refreshes existing
        /// selectors. The mode becomes ScenarioCustomisation when the fade completes.
        /// </summary>
        private void ShowScenarioCustomisation()
        {
            if (cameraTween != null)
            {
                return;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, TryHideScenarioCustomisation, false);

            cameraTween = DOTween.Sequence();

            scenarioCustomisationOverlay.alpha = 0f;
            scenarioCustomisationOverlay.gameObject.Activate();

            scenarioCustomisationMenu.Initialise();
            scenarioCustomisationMenu.PopulateDifficultyOptions();
            scenarioCustomisationMenu.PopulateGroups(true);
            scenarioCustomisationMenu.SetDifficultySettings(ChallengeDirector.LoadDifficultySettingsForScenario(currentScenario));

            cameraTween.Append(scenarioSelectionOverlay.DOFade(0f, 0.25f));
            cameraTween.Append(scenarioCustomisationOverlay.DOFade(1f, 0.25f));
            cameraTween.OnComplete(delegate ()
            {
                scenarioSelectionOverlay.gameObject.Deactivate();
                activeMenuMode = MenuModes.ScenarioCustomisation;
                cameraTween = null;
            });
            TransitionManager.AddRunningTransition(() => cameraTween == null);
        }
        /// <summary>
        /// Escape handler for customisation; reports false while a camera or other transition is
        /// running, true once the animated hide has started.
        /// </summary>
        private bool TryHideScenarioCustomisation()
        {
            if (cameraTween != null)
            {
                return false;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return false;
            }
            HideScenarioCustomisation(immediateForce: false, restoreDefaultDifficulty: true);
            return true;
        }
        /// <summary>
        /// Jumps from customisation straight to the custom content editor. The three steps run
        /// immediately, so none of them leaves cameraTween set to block the next. It does nothing
        /// unless customisation is the active mode.
        /// </summary>
        public static void GotoCustomContentEditorFromScenarioCustomisation()
        {
            if (Instance.activeMenuMode != MenuModes.ScenarioCustomisation)
            {
                return;
            }
            FadeOutThemeMusic(true);
            Instance.HideScenarioCustomisation(immediateForce: true, restoreDefaultDifficulty: true);
            Instance.RotateFromScenarioSelection(immediate: true);
            Instance.RotateToCustomContent(immediate: true);
        }
        /// <summary>
        /// Leaves customisation. It first saves the current option states for the scenario, which
        /// happens even when the animated path below then returns because another transition is
        /// running. The immediate path skips all guards and swaps the overlays at once. The
        /// animated path fades customisation out over 0.25 s, optionally resets options between the
        /// fades, and fades selection in over 0.25 s. Resetting after saving keeps the player's
        /// choices for next time while the live menu returns to DEFAULT.
        /// </summary>
        private void HideScenarioCustomisation(bool immediateForce, bool restoreDefaultDifficulty)
        {
            if (scenarioCustomisationMenu.CurrentDifficultySettings != null)
            {
                ChallengeDirector.SaveDifficultySettingsForScenario(currentScenario, scenarioCustomisationMenu.CurrentDifficultySettings);
            }

            if (immediateForce)
            {
                GenericTooltip.Hide(true);
                UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, TryHideScenarioCustomisation);

                scenarioSelectionOverlay.alpha = 1f;
                scenarioSelectionOverlay.gameObject.Activate();
                scenarioCustomisationOverlay.alpha = 0f;
                scenarioCustomisationOverlay.gameObject.Deactivate();
                activeMenuMode = MenuModes.ScenarioSelection;
                if (restoreDefaultDifficulty)
                {
                    scenarioCustomisationMenu.SetAllOptionsForDifficulty(DiffOption.States.DEFAULT);
                    UpdateDifficultButtons();
                }
                return;
            }

            if (cameraTween != null)
            {
                return;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            GenericTooltip.Hide(true);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, TryHideScenarioCustomisation);

            cameraTween = DOTween.Sequence();

            scenarioSelectionOverlay.alpha = 0f;
            scenarioSelectionOverlay.gameObject.Activate();

            cameraTween.Append(scenarioCustomisationOverlay.DOFade(0f, 0.25f));
            if (restoreDefaultDifficulty)
            {
                cameraTween.AppendCallback(delegate ()
                {
                    scenarioCustomisationMenu.SetAllOptionsForDifficulty(DiffOption.States.DEFAULT);
                    UpdateDifficultButtons();
                });
            }
            cameraTween.Append(scenarioSelectionOverlay.DOFade(1f, 0.25f));
            cameraTween.OnComplete(delegate ()
            {
                scenarioCustomisationOverlay.gameObject.Deactivate();
                activeMenuMode = MenuModes.ScenarioSelection;
                cameraTween = null;
            });
            TransitionManager.AddRunningTransition(() => cameraTween == null);
        }
        /// <summary>
        /// Turns the camera to the custom content view and fades the main menu overlay out.
        /// Animated: a 1 s OutSine rotation with a 0.25 s overlay fade alongside, then
        /// CustomContentDirector's 0.25 s fade-in, and the mode is set on completion. Immediate:
        /// the rotation, overlay and mode are set at once, and the director fade-in runs untracked.
        /// Both paths refresh the carousel content immediately.
        /// </summary>
        private void RotateToCustomContent(bool immediate)
        {
            if (cameraTween != null)
            {
                return;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            WorldCamera worldCam = WorldCamera.Instance;
            // Captures the resting rotation once; later rotations always start from this value and
            // return to it.
            if (cameraStartRotation == Vector3.zero)
            {
                cameraStartRotation = worldCam.transform.localEulerAngles;
            }
            Vector3 targetRotation = cameraStartRotation;
            targetRotation.y = 78.52f;

            if (immediate)
            {
                worldCam.transform.localEulerAngles = targetRotation;
                mainMenuOverlay.alpha = 0f;
                activeMenuMode = MenuModes.CustomContent;
                mainMenuOverlay.gameObject.Deactivate();

                CustomContentDirector.FadeIn(0.25f);
                UpdateScenarioSelection(immediate: true);
            }
            else
            {
                cameraTween = DOTween.Sequence();

                cameraTween.Append(worldCam.transform.DOLocalRotate(targetRotation, 1f).SetEase(Ease.OutSine));
                cameraTween.Join(mainMenuOverlay.DOFade(0f, 0.25f));
                cameraTween.Append(CustomContentDirector.FadeIn(0.25f));
                cameraTween.OnComplete(delegate ()
                {
                    mainMenuOverlay.gameObject.Deactivate();
                    activeMenuMode = MenuModes.CustomContent;
                    cameraTween = null;
                });
                TransitionManager.AddRunningTransition(() => cameraTween == null);

                UpdateScenarioSelection(immediate: true);
            }
        }
        /// <summary>
        /// Parameterless form returning bool.
        /// </summary>
        private bool RotateFromCustomContent()
        {
            return RotateFromCustomContent(false);
        }
        /// <summary>
        /// Turns the camera back to its resting rotation and brings the main menu overlay back,
        /// reporting false when a camera, carousel or other transition blocks it. The overlay is
        /// activated at alpha 0 before either path, and hover tweens are cleared. Animated: a 1 s
        /// rotation with the custom content fade-out alongside, then a 0.25 s overlay fade-in; the
        /// mode becomes MainMenu on completion.
        /// </summary>
        private bool RotateFromCustomContent(bool immediate)
        {
            if (cameraTween != null)
            {
                return false;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return false;
            }
            if (scenarioSelectionTween != null)
            {
                return false;
            }

            mainMenuOverlay.alpha = 0f;
            mainMenuOverlay.gameObject.Activate();

            WorldCamera worldCam = WorldCamera.Instance;
            if (cameraStartRotation == Vector3.zero)
            {
                cameraStartRotation = worldCam.transform.localEulerAngles;
            }
            runningImageTweens.ClearTweens();

            Vector3 targetRotation = cameraStartRotation;
            if (immediate)
            {
                worldCam.transform.localEulerAngles = targetRotation;

                CustomContentDirector.FadeOut(0f);
                activeMenuMode = MenuModes.MainMenu;
                mainMenuOverlay.alpha = 1f;
            }
            else
            {
                cameraTween = DOTween.Sequence();

                cameraTween.Append(worldCam.transform.DOLocalRotate(targetRotation, 1f).SetEase(Ease.OutSine));
                cameraTween.Join(CustomContentDirector.FadeOut(0.25f));
                cameraTween.Append(mainMenuOverlay.DOFade(1f, 0.25f));
                cameraTween.OnComplete(delegate ()
                {
                    activeMenuMode = MenuModes.MainMenu;
                    cameraTween = null;
                });
                TransitionManager.AddRunningTransition(() => cameraTween == null);
            }

            return true;
        }
        /// <summary>
        /// Turns the camera to the scenario view: a 1 s rotation with the main overlay fading out
        /// over 0.25 s alongside, then a 0.25 s selection overlay fade-in. The carousel content is
        /// filled immediately before the tween, so banners are correct while they fade in. On
        /// completion Escape is bound to return, the mouse handler on each of the three banners is
        /// disabled and re-enabled, and the mode becomes ScenarioSelection.
        /// </summary>
        private void RotateToScenarioSelection()
        {
            if (cameraTween != null)
            {
                return;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            WorldCamera worldCam = WorldCamera.Instance;
            if (cameraStartRotation == Vector3.zero)
            {
                cameraStartRotation = worldCam.transform.localEulerAngles;
            }
            scenarioSelectionOverlay.alpha = 0f;
            scenarioSelectionOverlay.gameObject.Activate();

            Vector3 targetRotation = cameraStartRotation;
            targetRotation.y = 78.52f;
            cameraTween = DOTween.Sequence();

            cameraTween.Append(worldCam.transform.DOLocalRotate(targetRotation, 1f).SetEase(Ease.OutSine));
            cameraTween.Join(mainMenuOverlay.DOFade(0f, 0.25f));
            cameraTween.Append(scenarioSelectionOverlay.DOFade(1f, 0.25f));
            cameraTween.OnComplete(delegate ()
            {
                mainMenuOverlay.gameObject.Deactivate();
                UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, RotateFromScenarioSelection, false);
                currentScenarioButton.GetComponent<UnityUIMouseInputHandler>().Disable();
                currentScenarioButton.GetComponent<UnityUIMouseInputHandler>().Enable();
                previousScenarioButton.GetComponent<UnityUIMouseInputHandler>().Disable();
                previousScenarioButton.GetComponent<UnityUIMouseInputHandler>().Enable();
                nextScenarioButton.GetComponent<UnityUIMouseInputHandler>().Disable();
                nextScenarioButton.GetComponent<UnityUIMouseInputHandler>().Enable();
                activeMenuMode = MenuModes.ScenarioSelection;
                cameraTween = null;
            });
            TransitionManager.AddRunningTransition(() => cameraTween == null);

            UpdateScenarioSelection(immediate: true);
        }
        /// <summary>
        /// Parameterless form used as the Escape handler bound on entering scenario selection.
        /// </summary>
        private bool RotateFromScenarioSelection()
        {
            return RotateFromScenarioSelection(false);
        }
        /// <summary>
        /// Returns from scenario selection to the main menu, also refusing while the difficulty
        /// popup is open. The Escape binding is removed before either path. The immediate path sets
        /// the rotation, overlays and mode at once; StartNewGame and ContinueGame use it behind a
        /// black fade.
        /// </summary>
        private bool RotateFromScenarioSelection(bool immediate)
        {
            if (cameraTween != null)
            {
                return false;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return false;
            }
            if (scenarioSelectionTween != null)
            {
                return false;
            }
            if (selectDifficultyPopup.gameObject.activeSelf)
            {
                return false;
            }

            mainMenuOverlay.alpha = 0f;
            mainMenuOverlay.gameObject.Activate();
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, RotateFromScenarioSelection);

            WorldCamera worldCam = WorldCamera.Instance;
            if (cameraStartRotation == Vector3.zero)
            {
                cameraStartRotation = worldCam.transform.localEulerAngles;
            }
            runningImageTweens.ClearTweens();

            Vector3 targetRotation = cameraStartRotation;
            if (immediate)
            {
                worldCam.transform.localEulerAngles = targetRotation;
                activeMenuMode = MenuModes.MainMenu;
                scenarioSelectionOverlay.alpha = 0f;
                scenarioSelectionOverlay.gameObject.Deactivate();
                mainMenuOverlay.alpha = 1f;
            }
            else
            {
                cameraTween = DOTween.Sequence();

                cameraTween.Append(worldCam.transform.DOLocalRotate(targetRotation, 1f).SetEase(Ease.OutSine));
                cameraTween.Join(scenarioSelectionOverlay.DOFade(0f, 0.25f));
                cameraTween.Append(mainMenuOverlay.DOFade(1f, 0.25f));
                cameraTween.OnComplete(delegate ()
                {
                    scenarioSelectionOverlay.gameObject.Deactivate();
                    activeMenuMode = MenuModes.MainMenu;
                    cameraTween = null;
                });
                TransitionManager.AddRunningTransition(() => cameraTween == null);
            }

            return true;
        }
        #endregion

        #region Panel transitions
        /// <summary>
        /// Opens a panel on top of the stack with an animated cross-fade. It is refused while a
        /// panel fade runs, during other transitions, or if the panel is already in the stack, so
        /// no panel appears twice. The push happens after the fade starts but before the fade's
        /// completion callback, so that callback sees the deeper stack and binds Escape to go back.
        /// </summary>
        private void TransitionPanelsForward(CanvasGroup nextPanel)
        {
            if (panelTween != null)
            {
                return;
            }
            if (panelStack.Contains(nextPanel))
            {
                return;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            CanvasGroup previousPanel = panelStack.Peek();
            Transition(from: previousPanel, to: nextPanel, immediate: false);
            panelStack.Push(nextPanel);
        }
        /// <summary>
        /// Returns to the previous panel with a cross-fade. It refuses when only the root remains,
        /// so the root panel is never popped, and reports whether it moved.
        /// </summary>
        private bool TransitionPanelsBack()
        {
            if (panelTween != null)
            {
                return false;
            }
            if (panelStack.Count <= 1)
            {
                return false;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return false;
            }

            CanvasGroup fromPanel = panelStack.Pop();
            CanvasGroup toPanel = panelStack.Peek();
            Transition(from: fromPanel, to: toPanel, immediate: false);
            return true;
        }
        /// <summary>
        /// Same as TransitionPanelsBack but swaps panels instantly; used when a confirmation leads
        /// straight into a camera move.
        /// </summary>
        private bool TransitionPanelsBackImmediate()
        {
            if (panelTween != null)
            {
                return false;
            }
            if (panelStack.Count <= 1)
            {
                return false;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return false;
            }

            CanvasGroup fromPanel = panelStack.Pop();
            CanvasGroup toPanel = panelStack.Peek();
            Transition(from: fromPanel, to: toPanel, immediate: true);
            return true;
        }
        /// <summary>
        /// Swaps two panels. Immediate: alphas and active states are set at once, and Escape is
        /// rebound to go back only if panels remain above the root. Animated: 0.125 s fade-out,
        /// then 0.125 s fade-in. The Escape binding is removed while the fade runs and rebound on
        /// completion under the same depth rule. The outgoing panel is deactivated only after the
        /// fade.
        /// </summary>
        private void Transition(CanvasGroup from, CanvasGroup to, bool immediate = false)
        {
            if (immediate)
            {
                from.alpha = 0f;
                to.alpha = 1f;
                from.gameObject.Deactivate();
                to.gameObject.Activate();
                UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, TransitionPanelsBack);
                if (panelStack.Count > 1)
                {
                    UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, TransitionPanelsBack, false);
                }
            }
            else
            {
                panelTween = DOTween.Sequence();
                from.alpha = 1f;
                to.alpha = 0f;
                to.gameObject.Activate();
                panelTween.Append(from.DOFade(0f, 0.125f));
                panelTween.Append(to.DOFade(1f, 0.125f));
                UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, TransitionPanelsBack);
                panelTween.OnComplete(delegate ()
                {
                    if (panelStack.Count > 1)
                    {
                        UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, TransitionPanelsBack, false);
                    }
                    from.gameObject.Deactivate();
                    panelTween = null;
                });
                TransitionManager.AddRunningTransition("Main menu panel transition", () => panelTween == null);
            }
        }
        #endregion

        #region Difficulty setup
        /// <summary>
        /// Bulk option presets; each one also records the chosen state as the current scenario
        /// difficulty on ChallengeDirector.
        /// </summary>
        public void SetAllOptionsOff()
        {
            scenarioCustomisationMenu.SetAllOptionsForDifficulty(DiffOption.States.OFF);
        }
        public void SetAllOptionsEasier()
        {
            scenarioCustomisationMenu.SetAllOptionsForDifficulty(DiffOption.States.EASIER);
        }
        public void SetAllOptionsDefault()
        {
            scenarioCustomisationMenu.SetAllOptionsForDifficulty(DiffOption.States.DEFAULT);
        }
        public void SetAllOptionsHarder()
        {
            scenarioCustomisationMenu.SetAllOptionsForDifficulty(DiffOption.States.HARDER);
        }
        #endregion

        /// <summary>
        /// Each call has a 0.5 chance to spawn a zombie, with left and right equally likely, so
        /// each side gets 0.25 overall. It always reschedules itself after a random delay drawn
        /// from Rng.Range(10, 20) seconds until deactivation cancels it.
        /// </summary>
        private void SpawnZombie()
        {
            if (Rng.Value < 0.5f)
            {
                if (Rng.Value < 0.5f)
                {
                    CinematicZombie.SpawnLeftZombie();
                }
                else
                {
                    CinematicZombie.SpawnRightZombie();
                }
            }
            Events.ScheduleActionAfterSeconds(SpawnZombie, Rng.Range(10f, 20f));
        }
        /// <summary>
        /// Skips the intro: completing the tween snaps the camera and root overlay to their end
        /// values, and the camera fade-from-black is forced to finish at once. It is safe to call
        /// with no intro running, and it always clears the skip flag.
        /// </summary>
        private void CancelFadeIn()
        {
            if (mainMenuTween != null)
            {
                mainMenuTween.Complete();
                mainMenuTween = null;
            }
            WorldCamera.FadeFromColour(null, 0f);
            allowStartFadeCancel = false;
        }
        /// <summary>
        /// Runs once the screen has faded to black. It hides the popup, marks a new, non-loaded
        /// game for the current scenario and deletes any existing save. After 0.01 s it passes the
        /// difficulty settings, and the custom group only when customisation is the active screen,
        /// then resets the menu screens immediately and switches to world generation. The
        /// customisation hide passes restoreDefaultDifficulty false, so the settings object already
        /// handed over is not reset to DEFAULT.
        /// </summary>
        private void StartNewGame()
        {
            selectDifficultyPopup.gameObject.Deactivate();

            WorldGenerationGameState.LoadingGame = false;
            WorldGenerationGameState.SelectedScenario = currentScenario;
            WorldCamera.Disable();
            GameOverManager.DeleteSave();

            Events.ScheduleActionAfterSeconds(delegate ()
            {
                if (activeMenuMode == MenuModes.ScenarioCustomisation)
                {
                    WorldGenerationGameState.DifficultySettings = scenarioCustomisationMenu.CurrentDifficultySettings;
                    WorldGenerationGameState.CustomGroup = scenarioCustomisationMenu.CurrentCustomGroup;
                    HideScenarioCustomisation(immediateForce: true, restoreDefaultDifficulty: false);
                }
                else
                {
                    WorldGenerationGameState.DifficultySettings = scenarioCustomisationMenu.CurrentDifficultySettings;
                }
                RotateFromScenarioSelection(immediate: true);
                GameStateManager.SetGameState<WorldGenerationGameState>();
            }, 0.01f);
        }
        /// <summary>
        /// Like StartNewGame but marks the world generation as loading the saved game and passes no
        /// difficulty or group.
        /// </summary>
        private void ContinueGame()
        {
            WorldGenerationGameState.LoadingGame = true;
            WorldGenerationGameState.SelectedScenario = currentScenario;
            WorldCamera.Disable();
            Events.ScheduleActionAfterSeconds(delegate ()
            {
                RotateFromScenarioSelection(immediate: true);
                GameStateManager.SetGameState<WorldGenerationGameState>();
            }, 0.01f);
        }
        /// <summary>
        /// The classification build skips scenario selection: it forces SAFE_AS_HOUSES and fades
        /// straight into StartNewGame. Other builds rotate to the scenario carousel.
        /// </summary>
        public void OnNewGameClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            if (Game.Build == Game.Builds.Classification)
            {
                CancelFadeIn();
                currentScenario = ScenarioTemplate.Labels.SAFE_AS_HOUSES;
                FadeOutThemeMusic();
                WorldCamera.FadeToColour(Color.black, StartNewGame, duration: 1f);
                return;
            }

            RotateToScenarioSelection();
        }
        /// <summary>
        /// Skips the intro, fades out music and fades the camera to black over 1 s, then calls
        /// ContinueGame.
        /// </summary>
        public void OnContinueGameClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            CancelFadeIn();
            FadeOutThemeMusic();
            WorldCamera.FadeToColour(Color.black, ContinueGame, duration: 1f);
        }
        /// <summary>
        /// Fades the theme loop over 0.5 s when fast and 2 s otherwise.
        /// </summary>
        public static void FadeOutThemeMusic(bool fast = false)
        {
            Instance.sfxEmitter.FadeOutSound("ZombieHoodoo", fast ? 0.5f : 2f);
        }
        /// <summary>
        /// Starts the theme loop only if it is not already playing, so returning from the manual or
        /// reactivating does not start a second copy.
        /// </summary>
        public static void FadeInThemeMusic()
        {
            if (!Instance.sfxEmitter.IsSpecificSoundPlaying("ZombieHoodoo"))
            {
                Instance.sfxEmitter.PlayAttachedSound("ZombieHoodoo", 0f, 0.75f, WorldCamera.Instance.transform, true, 0f, 0f);
            }
        }

        /// <summary>
        /// Actions run by the confirmation Yes and No handlers; each is cleared after it runs, so a
        /// second press does nothing.
        /// </summary>
        private System.Action onConfirmationYesCallback, onConfirmationNoCallback;
        /// <summary>
        /// Opening the custom content editor deletes any saved game, so with a save present it
        /// first asks through the special abandon panel. Yes deletes the save, greys out Continue,
        /// removes the panel instantly and rotates to the editor; No pops the panel with a fade.
        /// Without a save it goes straight to the editor.
        /// </summary>
        public void OnCustomContentClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            if (DomainGameEntity.IsSavedDomainAvailable)
            {
                onConfirmationYesCallback = delegate()
                {
                    GameOverManager.DeleteSave();
                    continueGameMenuItem.ItemEnabled = false;
                    TransitionPanelsBackImmediate();
                    FadeOutThemeMusic(fast: true);
                    RotateToCustomContent(immediate: false);
                };
                onConfirmationNoCallback = delegate()
                {
                    TransitionPanelsBack();
                };
                TransitionPanelsForward(specialAbandonPanel);
            }
            else
            {
                FadeOutThemeMusic(fast: true);
                RotateToCustomContent(immediate: false);
            }
        }
        public void OnCreditsClick()
        {
            TransitionPanelsForward(creditsPanel);
        }
        /// <summary>
        /// Fades the root overlay out over 0.125 s, then shows the manual. The lambda captures the
        /// local fadeRoot, so setting it to null in OnComplete is what lets the TransitionManager
        /// predicate report the transition as finished.
        /// </summary>
        public void OnManualClick()
        {
            FadeOutThemeMusic();
            Tweener fadeRoot = rootOverlay.DOFade(0f, 0.125f);
            fadeRoot.OnComplete(delegate() {
                fadeRoot = null;
                rootOverlay.gameObject.Deactivate();
                ManualManager.Show();
            });
            TransitionManager.AddRunningTransition(() => fadeRoot == null);
        }
        /// <summary>
        /// Brings the menu back after the manual with a 0.125 s fade-in, tracked the same way as
        /// OnManualClick. Theme music resumes only on the title screen, not in the pause menu.
        /// </summary>
        public static void ReturnFromManual()
        {
            if (ActiveMenuConfiguration == MenuConfigurations.Default)
            {
                FadeInThemeMusic();
            }

            Instance.rootOverlay.alpha = 0f;
            Instance.rootOverlay.gameObject.Activate();
            Tweener fadeRoot = Instance.rootOverlay.DOFade(1f, 0.125f);
            fadeRoot.OnComplete(delegate()
            {
                fadeRoot = null;
            });
            TransitionManager.AddRunningTransition(() => fadeRoot == null);
        }

        /// <summary>
        /// Difficulty popup button: sets every option to EASIER, fades out music and fades to black
        /// into StartNewGame. It is refused while the popup itself is still fading.
        /// </summary>
        public void OnEasyDifficultyButtonClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (scenarioSelectionTween != null)
            {
                return;
            }

            SetAllOptionsEasier();
            FadeOutThemeMusic();
            WorldCamera.FadeToColour(Color.black, StartNewGame, duration: 1f);
        }

        /// <summary>
        /// As the easy button, with every option at DEFAULT.
        /// </summary>
        public void OnNormalDifficultyButtonClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (scenarioSelectionTween != null)
            {
                return;
            }

            SetAllOptionsDefault();
            FadeOutThemeMusic();
            WorldCamera.FadeToColour(Color.black, StartNewGame, duration: 1f);
        }

        /// <summary>
        /// As the easy button, with every option at HARDER.
        /// </summary>
        public void OnHardDifficultyButtonClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (scenarioSelectionTween != null)
            {
                return;
            }

            SetAllOptionsHarder();
            FadeOutThemeMusic();
            WorldCamera.FadeToColour(Color.black, StartNewGame, duration: 1f);
        }

        public void OnCloseDifficultySelectorClick()
        {
            HideDifficultySelector();
        }

        /// <summary>
        /// Sets the star-rating tooltip: a completion message when the scenario's score is above
        /// zero; otherwise the completion rule, which for NO_SURVIVORS and NIGHT_LIFE is the
        /// seven-day survival goal.
        /// </summary>
        private void UpdateDifficultButtons()
        {
            if (ChallengeDirector.GetScoreForScenario(currentScenario) > 0)
            {
                difficultyAndStarRater.SetTooltip("Scenario: complete", "Congratulations, you have completed this scenario!", keepOpen: true);
            }
            else
            {
                switch (currentScenario)
                {
                    case ScenarioTemplate.Labels.NO_SURVIVORS:
                    case ScenarioTemplate.Labels.NIGHT_LIFE:
                        difficultyAndStarRater.SetTooltip("Scenario: incomplete", "Stay alive for 7 days without losing any survivors to receive a completion star. Custom games do not count.", keepOpen: true);
                        break;
                    default:
                        difficultyAndStarRater.SetTooltip("Scenario: incomplete", "Beat this scenario to receive a completion star. Custom games do not count.", keepOpen: true);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the update page in the browser and quits the game.
        /// </summary>
        public void OnUpdateGameClick()
        {
            Application.OpenURL("https://www.game-updates.example/support");
            Events.Quit();
        }

        /// <summary>
        /// Shared by abandon and restart; non-null while either coroutine runs, so only one of them
        /// can run at a time.
        /// </summary>
        private System.Collections.IEnumerator abandonGameCoroutine;
        public void OnOptionsClick()
        {
            TransitionPanelsForward(optionsPanel);
        }
        /// <summary>
        /// Holds back resolution changes while the video panel is open. Only OnBackClick clears the
        /// flag and applies the settings; the Escape binding pops panels through
        /// TransitionPanelsBack directly.
        /// </summary>
        public void OnVideoSettingsClick()
        {
            GameOptionsManager.SuppressResolutionUpdates = true;
            TransitionPanelsForward(videoSettingsPanel);
        }
        public void OnAudioSettingsClick()
        {
            TransitionPanelsForward(audioSettingsPanel);
        }
        public void OnAccessibilitySettingsClick()
        {
            TransitionPanelsForward(accessibilitySettingsPanel);
        }
        public void OnGameplaySettingsClick()
        {
            TransitionPanelsForward(gameplaySettingsPanel);
        }
        /// <summary>
        /// When the video panel is on top, it re-enables resolution updates and applies the
        /// settings before popping the panel.
        /// </summary>
        public void OnBackClick()
        {
            if (panelStack.Count > 0 && panelStack.Peek() == videoSettingsPanel)
            {
                GameOptionsManager.SuppressResolutionUpdates = false;
                GameOptionsManager.ApplySettings();
            }

            TransitionPanelsBack();
        }
        /// <summary>
        /// Asks for confirmation; Yes starts the abandon coroutine, and No pops the confirmation
        /// panel.
        /// </summary>
        public void OnAbandonGameClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            Action okCallback = delegate ()
            {
                AbandonGame();
            };
            Action cancelCallback = delegate ()
            {
                TransitionPanelsBack();
            };
            ShowConfirmationPanel(okCallback, cancelCallback);
        }
        /// <summary>
        /// Asks for confirmation; Yes starts the restart coroutine, and No pops the confirmation
        /// panel.
        /// </summary>
        public void OnRestartGameClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            Action okCallback = delegate ()
            {
                RestartGame();
            };
            Action cancelCallback = delegate ()
            {
                TransitionPanelsBack();
            };
            ShowConfirmationPanel(okCallback, cancelCallback);
        }
        /// <summary>
        /// Asks for confirmation only in the pause menu, where a game would be lost; the title
        /// screen quits at once.
        /// </summary>
        public void OnExitGameClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            if (ActiveMenuConfiguration == MenuConfigurations.GameInProgress)
            {
                Action okCallback = delegate ()
                {
                    Events.Quit();
                };
                Action cancelCallback = delegate ()
                {
                    TransitionPanelsBack();
                };
                ShowConfirmationPanel(okCallback, cancelCallback);
            }
            else
            {
                Events.Quit();
            }
        }
        #region Start game
        /// <summary>
        /// Starts the shown scenario. Warnings come first, each shown only while its flag is unset:
        /// any scenario other than SAFE_AS_HOUSES before the tutorial has been played, then
        /// NIGHT_LIFE and NO_SURVIVORS info. A warning cancels the start, so the player presses
        /// again. From scenario selection it opens the difficulty popup, whose buttons start the
        /// game. From customisation it plays the start sting, fades out the music and fades to
        /// black into StartNewGame.
        /// </summary>
        public void OnScenarioStartGameClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (Game.Build == Game.Builds.TechDemo && currentScenario != ScenarioTemplate.Labels.SAFE_AS_HOUSES)
            {
                return;
            }
            if (TutorialDirector.IsTutorialMessageVisible)
            {
                return;
            }

            #region Scenario warnings
            if (currentScenario != ScenarioTemplate.Labels.SAFE_AS_HOUSES && !TutorialDirector.HasPlayedTutorial)
            {
                TutorialDirector.ResetTutorial<TutorialDirector.TutorialScenarioWarning>();
                TutorialDirector.TriggerTutorial<TutorialDirector.TutorialScenarioWarning>(forceLock: true);
                return;
            }
            else
            {
                if (currentScenario == ScenarioTemplate.Labels.NIGHT_LIFE && !TutorialDirector.ShowedNightLifeInfo)
                {
                    TutorialDirector.ResetTutorial<TutorialDirector.NightLifeScenarioWarning>();
                    TutorialDirector.TriggerTutorial<TutorialDirector.NightLifeScenarioWarning>(forceLock: true);
                    return;
                }
                if (currentScenario == ScenarioTemplate.Labels.NO_SURVIVORS && !TutorialDirector.ShowedNoSurvivorsInfo)
                {
                    TutorialDirector.ResetTutorial<TutorialDirector.NoSurvivorsScenarioWarning>();
                    TutorialDirector.TriggerTutorial<TutorialDirector.NoSurvivorsScenarioWarning>(forceLock: true);
                    return;
                }
            }
            #endregion

            if (activeMenuMode != MenuModes.ScenarioCustomisation)
            {
                ShowDifficultySelector();
                return;
            }

            if (!sfxEmitter.IsSpecificSoundPlaying("StartGameSting"))
            {
                sfxEmitter.PlayAttachedSound("StartGameSting", 0f, 0.6f, WorldCamera.Instance.transform, false, 0f, 0f);
            }
            FadeOutThemeMusic(true);
            CancelFadeIn();
            WorldCamera.FadeToColour(Color.black, StartNewGame, duration: 1f);
        }
        /// <summary>
        /// Fades the difficulty popup in over 0.2 s using the shared carousel tween field, so
        /// carousel input and popup buttons wait until the fade ends. Tooltips are refreshed for
        /// the current scenario.
        /// </summary>
        private void ShowDifficultySelector()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (selectDifficultyPopup.gameObject.activeSelf)
            {
                return;
            }
            if (scenarioSelectionTween != null)
            {
                return;
            }

            selectDifficultyPopup.alpha = 0f;
            selectDifficultyPopup.gameObject.Activate();
            scenarioSelectionTween = DOTween.Sequence();

            scenarioSelectionTween.Append(selectDifficultyPopup.DOFade(1f, 0.2f));
            scenarioSelectionTween.OnComplete(delegate ()
            {
                scenarioSelectionTween = null;
            });
            UpdateDifficultButtons();
        }
        /// <summary>
        /// Fades the popup out over 0.2 s and deactivates it at the end; refused while hidden or
        /// mid-fade. The star rating text is refreshed for the current scenario.
        /// </summary>
        private void HideDifficultySelector()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (!selectDifficultyPopup.gameObject.activeSelf)
            {
                return;
            }
            if (scenarioSelectionTween != null)
            {
                return;
            }

            scenarioSelectionTween = DOTween.Sequence();

            scenarioSelectionTween.Append(selectDifficultyPopup.DOFade(0f, 0.2f));
            scenarioSelectionTween.OnComplete(delegate ()
            {
                selectDifficultyPopup.gameObject.Deactivate();
                scenarioSelectionTween = null;
            });

            starRating.text = ChallengeDirector.GetScoreForScenarioAsString(currentScenario);
        }
        #endregion

        /// <summary>
        /// Animated return from the carousel to the main menu.
        /// </summary>
        public void OnScenarioBackToMainMenuClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            RotateFromScenarioSelection(immediate: false);
        }
		/// <summary>
		/// Animated return from the custom content editor to the main menu.
		/// </summary>
		public void OnCustomContentBackToMainMenuClick()
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            RotateFromCustomContent(immediate: false);
        }
        public void OnReturnToGameClick()
        {
            ReturnToGame();
        }
        /// <summary>
        /// Swaps the pause menu items for a progress bar starting at 0 and starts an asynchronous
        /// save. Progress updates drive the bar, and completion returns to the map.
        /// </summary>
        public void OnSaveAndContinueClick()
        {
            gameInProgressMenuItemsContainer.Deactivate();
            saveProgressBarContainer.Activate();
            saveProgressBar.fillAmount = 0f;
            DomainGameEntity.SaveDomain(OnSaveProgressChanged, OnSaveCompleted);
        }
        /// <summary>
        /// Refuses to leave while a save is in progress, so the Escape binding cannot interrupt
        /// saving; reports whether it switched to the map.
        /// </summary>
        private bool ReturnToGame()
        {
            if (DomainGameEntity.IsSaveInProgress)
            {
                return false;
            }
            GameStateManager.SetGameState<MapWorldGameState>();
            return true;
        }
        /// <summary>
        /// Completes any bar animation still running so fills do not overlap, then animates to the
        /// new progress over 0.1 s. Example: 0.4 then 0.7 snaps the bar to 0.4 and animates on to
        /// 0.7.
        /// </summary>
        private void OnSaveProgressChanged(float progress)
        {
            if (progressBarAnimationTween != null)
            {
                progressBarAnimationTween.Complete();
            }
            progressBarAnimationTween = saveProgressBar.DOFillAmount(progress, 0.1f).OnComplete(delegate ()
            {
                progressBarAnimationTween = null;
            });
        }
        /// <summary>
        /// Restores the menu items, passes the bar tween field to TweenUtilities.NullTween and
        /// returns to the map.
        /// </summary>
        private void OnSaveCompleted()
        {
            gameInProgressMenuItemsContainer.Activate();
            saveProgressBarContainer.Deactivate();
            TweenUtilities.NullTween(ref progressBarAnimationTween);
            GameStateManager.SetGameState<MapWorldGameState>();
        }
        /// <summary>
        /// Hover effect for the carousel banners, skipped during carousel swaps and transitions.
        /// Any earlier hover sequence for the same image, found by its id, is passed to
        /// TweenUtilities.NullTween first. The centre banner tints to dark red over 0.1 s and then
        /// fades in its bullet-point details over 0.1 s. A side banner fades to 0.75 alpha over
        /// 0.25 s.
        /// </summary>
        public void OnScenarioSelectionMouseEnter(PointerEventData eventData)
        {
            if (scenarioSelectionTween != null)
            {
                return;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            Image image = eventData.GetTargetComponent<Image>();
            if (image== null)
            {
                return;
            }

            Sequence runningSequence = runningImageTweens.FirstOrDefault(x => image.Equals(x.id));
            TweenUtilities.NullTween(ref runningSequence);

            if (image == currentScenarioButton)
            {
                Sequence tween = DOTween.Sequence();
                scenarioDetailsText.gameObject.Activate();
                scenarioDetailsText.GetComponent<CanvasGroup>().alpha = 0f;

                tween.Append(image.DOColor(new Color(0.5f, 0f, 0f,1f), 0.1f).SetEase(Ease.InOutSine));
                tween.Append(scenarioDetailsText.GetComponent<CanvasGroup>().DOFade(1f, 0.1f).SetEase(Ease.InOutSine));
                tween.OnComplete(delegate ()
                {
                    runningImageTweens.Remove(tween);
                });
                tween.SetId(image);
                runningImageTweens.Add(tween);
            }
            else
            {
                Sequence tween = DOTween.Sequence();

                tween.Append(image.GetComponent<CanvasGroup>().DOFade(0.75f, 0.25f));
                tween.OnComplete(delegate ()
                {
                    runningImageTweens.Remove(tween);
                });
                tween.SetId(image);
                runningImageTweens.Add(tween);
            }
        }
        /// <summary>
        /// Reverses the hover effect: on the centre banner the details fade out, the colour returns
        /// to white and the details object is deactivated at the end; a side banner fades back to
        /// its resting 0.175 alpha.
        /// </summary>
        public void OnScenarioSelectionMouseLeave(PointerEventData eventData)
        {
            if (scenarioSelectionTween != null)
            {
                return;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }

            Image image = eventData.GetTargetComponent<Image>();
            if (image == null)
            {
                return;
            }

            Sequence runningSequence = runningImageTweens.FirstOrDefault(x => image.Equals(x.id));
            TweenUtilities.NullTween(ref runningSequence);

            if (image == currentScenarioButton)
            {
                Sequence tween = DOTween.Sequence();

                tween.Append(scenarioDetailsText.GetComponent<CanvasGroup>().DOFade(0f, 0.1f).SetEase(Ease.InOutSine));
                tween.Append(image.DOColor(Color.white, 0.1f).SetEase(Ease.InOutSine));
                tween.OnComplete(delegate ()
                {
                    runningImageTweens.Remove(tween);
                    scenarioDetailsText.gameObject.Deactivate();
                });
                tween.SetId(image);
                runningImageTweens.Add(tween);
            }
            else
            {
                Sequence tween = DOTween.Sequence();

                tween.Append(image.GetComponent<CanvasGroup>().DOFade(0.175f, 0.25f));
                tween.SetId(image);
                runningImageTweens.Add(tween);
            }
        }
        /// <summary>
        /// Selects the clicked side banner's scenario and plays the animated swap. Clicks on the
        /// centre banner are ignored. The label is found by matching the clicked sprite in
        /// scenarioImages, so a sprite with no entry there makes FirstOrDefault return null and
        /// reading Scenario throws. The click sound plays unless a keyboard step requested silence.
        /// </summary>
        public void OnScenarionSelectionMouseDown(PointerEventData eventData)
        {
            if (scenarioSelectionTween != null)
            {
                return;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (!eventData.WasLeftClicked())
            {
                return;
            }

            Image image = eventData.GetTargetComponent<Image>();
            if (image == null)
            {
                return;
            }

            if (image == currentScenarioButton)
            {
                return;
            }

            if (!suppressClickNoise)
            {
                UserInterfaceManager.PlayInterfaceClick();
            }
            suppressClickNoise = false;

            ScenarioTemplate.Labels newScenario = scenarioImages.FirstOrDefault(x => x.Banner == image.sprite).Scenario;
            currentScenario = newScenario;

            UpdateScenarioSelection(false);
        }

        /// <summary>
        /// Toggles the tutorial: Disabled becomes enabled, while Unset and Enabled both become
        /// disabled. The skull mark shows for Enabled or Unset, so an unset tutorial counts as on.
        /// </summary>
        public void OnDisableTutorialCheckboxMouseDown(PointerEventData eventData)
        {
            if (scenarioSelectionTween != null)
            {
                return;
            }
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (!eventData.WasLeftClicked())
            {
                return;
            }

            switch (TutorialDirector.IsTutorialEnabled)
            {
                case TutorialDirector.TutorialEnableStates.Disabled:
                    TutorialDirector.SetTutorialState(true);
                    break;
                case TutorialDirector.TutorialEnableStates.Unset:
                case TutorialDirector.TutorialEnableStates.Enabled:
                    TutorialDirector.SetTutorialState(false);
                    break;
                default:
                    break;
            }

            bool check = (TutorialDirector.IsTutorialEnabled == TutorialDirector.TutorialEnableStates.Enabled) ||
                (TutorialDirector.IsTutorialEnabled == TutorialDirector.TutorialEnableStates.Unset);
            tutorialCheckboxSkull.gameObject.SetActiveChecked(check);
        }
        /// <summary>
        /// Redraws the carousel for currentScenario. Neighbour indices come from currentIndex
        /// through the Wrap extension, bounded by availableScenarios.Count - 1; IndexOf gives -1 if
        /// the scenario is not in the list. Immediate sets every banner, label and indicator at
        /// once. Animated fades everything out over 0.15 s, swaps content in a callback, then fades
        /// back in over 0.15 s, about 0.3 s in total, during which carousel input is refused.
        /// </summary>
        private void UpdateScenarioSelection(bool immediate)
        {
            if (scenarioSelectionTween != null)
            {
                return;
            }

            runningImageTweens.ClearTweens();

            HashSet<ScenarioTemplate> scenarios = Singleton<DataManager>.Instance.AvailableScenarios;
            int currentIndex = availableScenarios.IndexOf(currentScenario);
            ScenarioTemplate.Labels previousScenario = availableScenarios[(currentIndex - 1).Wrap(availableScenarios.Count - 1)];
            ScenarioTemplate.Labels nextScenario = availableScenarios[(currentIndex + 1).Wrap(availableScenarios.Count - 1)];

            if (immediate)
            {
                previousScenarioButton.sprite = scenarioImages.FirstOrDefault(x => x.Scenario == previousScenario).Banner;
                previousScenarioButton.GetComponent<CanvasGroup>().alpha = 0.175f;

                currentScenarioButton.color = Color.white;
                scenarioDetailsText.text = scenarios.FirstOrDefault(x => x.Label == currentScenario).BulletPoints.StringListToString();
                scenarioDetailsText.GetComponent<CanvasGroup>().alpha = 0f;
                scenarioDetailsText.gameObject.Deactivate();
                currentScenarioButton.sprite = scenarioImages.FirstOrDefault(x => x.Scenario == currentScenario).Banner;
                currentScenarioButton.GetComponent<CanvasGroup>().alpha = 1f;

                nextScenarioButton.sprite = scenarioImages.FirstOrDefault(x => x.Scenario == nextScenario).Banner;
                nextScenarioButton.GetComponent<CanvasGroup>().alpha = 0.175f;

                scenarioNameText.text = scenarios.FirstOrDefault(x => x.Label == currentScenario).Name;
                scenarioNameText.GetComponent<CanvasGroup>().alpha = 1f;
                scenarioDescriptionText.text = scenarios.FirstOrDefault(x => x.Label == currentScenario).Desc;
                scenarioDescriptionText.GetComponent<CanvasGroup>().alpha = 1f;
                nextScenarioNameText.text = "Next scenario";
                previousScenarioNameText.text = "Previous scenario";

                // Scenario difficulty values map to display labels: TUTORIAL shows Tutorial, EASY
                // shows Normal, NORMAL shows Veteran and HARD shows Expert. Any other value leaves
                // the previous text in place.
                switch(scenarios.FirstOrDefault(x => x.Label == currentScenario).Difficulty)
                {
                    case ScenarioTemplate.ScenarioDifficulties.TUTORIAL:
                        difficultyText.text = "Tutorial";
                        break;
                    case ScenarioTemplate.ScenarioDifficulties.EASY:
                        difficultyText.text = "Normal";
                        break;
                    case ScenarioTemplate.ScenarioDifficulties.NORMAL:
                        difficultyText.text = "Veteran";
                        break;
                    case ScenarioTemplate.ScenarioDifficulties.HARD:
                        difficultyText.text = "Expert";
                        break;
                }
                difficultyText.GetComponent<CanvasGroup>().alpha = 1f;

                // The tutorial checkbox exists only for SAFE_AS_HOUSES.
                tutorialCheckbox.alpha = (currentScenario == ScenarioTemplate.Labels.SAFE_AS_HOUSES) ? 1f : 0f;
                tutorialCheckbox.gameObject.SetActiveChecked(currentScenario == ScenarioTemplate.Labels.SAFE_AS_HOUSES);
                tutorialCheckboxSkull.gameObject.SetActiveChecked((TutorialDirector.IsTutorialEnabled == TutorialDirector.TutorialEnableStates.Enabled) ||
                (TutorialDirector.IsTutorialEnabled == TutorialDirector.TutorialEnableStates.Unset));

                starRating.text = ChallengeDirector.GetScoreForScenarioAsString(currentScenario);
                starRating.GetComponent<CanvasGroup>().alpha = 1f;

                // The disabled stamp marks scenarios that cannot be played in the tech demo, which
                // are all except SAFE_AS_HOUSES.
                disabledStamp.gameObject.SetActiveChecked((Game.Build == Game.Builds.TechDemo) && (currentScenario != ScenarioTemplate.Labels.SAFE_AS_HOUSES));
                UpdateDifficultButtons();

                return;
            }

            float animSpeed = 0.15f;
            scenarioSelectionTween = DOTween.Sequence();

            #region Previous
            scenarioSelectionTween.Append(previousScenarioButton.GetComponent<CanvasGroup>().DOFade(0f, animSpeed));
            #endregion

            #region Current
            scenarioSelectionTween.Join(currentScenarioButton.GetComponent<CanvasGroup>().DOFade(0f, animSpeed));
            #endregion

            #region Next
            scenarioSelectionTween.Join(nextScenarioButton.GetComponent<CanvasGroup>().DOFade(0f, animSpeed));
            #endregion

            #region Labels
            scenarioSelectionTween.Join(scenarioNameText.GetComponent<CanvasGroup>().DOFade(0f, animSpeed));
            scenarioSelectionTween.Join(scenarioDescriptionText.GetComponent<CanvasGroup>().DOFade(0f, animSpeed));
            scenarioSelectionTween.Join(difficultyText.GetComponent<CanvasGroup>().DOFade(0f, animSpeed));
            scenarioSelectionTween.Join(starRating.GetComponent<CanvasGroup>().DOFade(0f, animSpeed));
            #endregion

            #region Extras
            scenarioSelectionTween.Join(tutorialCheckbox.DOFade(0f, animSpeed));
            if (Game.Build == Game.Builds.TechDemo)
            {
                scenarioSelectionTween.Join(disabledStamp.GetComponent<CanvasGroup>().DOFade(0f, animSpeed));
            }
            #endregion

            // Content swap at the midpoint, while everything is invisible, so the player never
            // sees the old banners with the new text.
            scenarioSelectionTween.AppendCallback(delegate ()
            {
                previousScenarioButton.sprite = scenarioImages.FirstOrDefault(x => x.Scenario == previousScenario).Banner;
                currentScenarioButton.color = Color.white;
                scenarioDetailsText.text = scenarios.FirstOrDefault(x => x.Label == currentScenario).BulletPoints.StringListToString();
                scenarioDetailsText.GetComponent<CanvasGroup>().alpha = 0f;
                scenarioDetailsText.gameObject.Deactivate();
                currentScenarioButton.sprite = scenarioImages.FirstOrDefault(x => x.Scenario == currentScenario).Banner;
                nextScenarioButton.sprite = scenarioImages.FirstOrDefault(x => x.Scenario == nextScenario).Banner;
                scenarioNameText.text = scenarios.FirstOrDefault(x => x.Label == currentScenario).Name;
                scenarioDescriptionText.text = scenarios.FirstOrDefault(x => x.Label == currentScenario).Desc;
                nextScenarioNameText.text = "Next scenario";
                previousScenarioNameText.text = "Previous scenario";

                switch (scenarios.FirstOrDefault(x => x.Label == currentScenario).Difficulty)
                {
                    case ScenarioTemplate.ScenarioDifficulties.TUTORIAL:
                        difficultyText.text = "Tutorial";
                        break;
                    case ScenarioTemplate.ScenarioDifficulties.EASY:
                        difficultyText.text = "Normal";
                        break;
                    case ScenarioTemplate.ScenarioDifficulties.NORMAL:
                        difficultyText.text = "Veteran";
                        break;
                    case ScenarioTemplate.ScenarioDifficulties.HARD:
                        difficultyText.text = "Expert";
                        break;
                }
                tutorialCheckbox.gameObject.SetActiveChecked(currentScenario == ScenarioTemplate.Labels.SAFE_AS_HOUSES);
                tutorialCheckboxSkull.gameObject.SetActiveChecked(
                    (TutorialDirector.IsTutorialEnabled == TutorialDirector.TutorialEnableStates.Enabled) ||
                (TutorialDirector.IsTutorialEnabled == TutorialDirector.TutorialEnableStates.Unset));

                disabledStamp.gameObject.SetActiveChecked((Game.Build == Game.Builds.TechDemo) && (currentScenario != ScenarioTemplate.Labels.SAFE_AS_HOUSES));
                starRating.text = ChallengeDirector.GetScoreForScenarioAsString(currentScenario);
            });

            #region Previous
            scenarioSelectionTween.Append(previousScenarioButton.GetComponent<CanvasGroup>().DOFade(0.175f, animSpeed));
            #endregion

            #region Current
            scenarioSelectionTween.Join(currentScenarioButton.GetComponent<CanvasGroup>().DOFade(1f, animSpeed));
            #endregion

            #region Next
            scenarioSelectionTween.Join(nextScenarioButton.GetComponent<CanvasGroup>().DOFade(0.175f, animSpeed));
            #endregion

            #region Labels
            scenarioSelectionTween.Join(scenarioNameText.GetComponent<CanvasGroup>().DOFade(1f, animSpeed));
            scenarioSelectionTween.Join(scenarioDescriptionText.GetComponent<CanvasGroup>().DOFade(1f, animSpeed));
            scenarioSelectionTween.Join(difficultyText.GetComponent<CanvasGroup>().DOFade(1f, animSpeed));
            scenarioSelectionTween.Join(starRating.GetComponent<CanvasGroup>().DOFade(1f, animSpeed));
            #endregion

            #region Extras
            // The checkbox fades back only for SAFE_AS_HOUSES; for other scenarios it stays at
            // alpha 0, and the callback above has already deactivated it.
            if (currentScenario == ScenarioTemplate.Labels.SAFE_AS_HOUSES)
            {
                scenarioSelectionTween.Join(tutorialCheckbox.DOFade(1f, animSpeed));
            }
            if (Game.Build == Game.Builds.TechDemo)
            {
                scenarioSelectionTween.Join(disabledStamp.GetComponent<CanvasGroup>().DOFade(1f, animSpeed));
            }
            #endregion

            // Clears the field first so that input and later redraws are accepted again, then
            // drops hover tweens started during the swap. It also disables and re-enables the
            // mouse handler on each of the three banners and refreshes the tooltips.
            scenarioSelectionTween.OnComplete(delegate ()
            {
                scenarioSelectionTween = null;
                runningImageTweens.ClearTweens();
                currentScenarioButton.GetComponent<UnityUIMouseInputHandler>().Disable();
                currentScenarioButton.GetComponent<UnityUIMouseInputHandler>().Enable();
                previousScenarioButton.GetComponent<UnityUIMouseInputHandler>().Disable();
                previousScenarioButton.GetComponent<UnityUIMouseInputHandler>().Enable();
                nextScenarioButton.GetComponent<UnityUIMouseInputHandler>().Disable();
                nextScenarioButton.GetComponent<UnityUIMouseInputHandler>().Enable();
                UpdateDifficultButtons();
            });
        }

        #region Confirmation
        /// <summary>
        /// Stores the callbacks before pushing the panel. If the confirmation panel is already in
        /// the stack the push is refused, but the callbacks are still replaced.
        /// </summary>
        private void ShowConfirmationPanel(Action yesCallback, Action noCallback)
        {
            onConfirmationYesCallback = yesCallback;
            onConfirmationNoCallback = noCallback;
            TransitionPanelsForward(confirmationPanel);
        }
        /// <summary>
        /// Runs and clears the Yes action; it is ignored during transitions, so presses during the
        /// panel fade do nothing.
        /// </summary>
        public void OnConfirmationYesMouseDown(PointerEventData eventData)
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (onConfirmationYesCallback != null)
            {
                onConfirmationYesCallback();
                onConfirmationYesCallback = null;
            }
        }
        /// <summary>
        /// Runs and clears the No action under the same transition guard.
        /// </summary>
        public void OnConfirmationNoMouseDown(PointerEventData eventData)
        {
            if (TransitionManager.AreTransitionsRunning)
            {
                return;
            }
            if (onConfirmationNoCallback != null)
            {
                onConfirmationNoCallback();
                onConfirmationNoCallback = null;
            }
        }
        #endregion

        #region Gameflow
        /// <summary>
        /// Abandons the running game and returns to the title screen. It clears queued keys and
        /// holds key override processing until the title screen is active in Default. It fades to
        /// black over 1 s with environment sounds out over 0.5 s and waits for the fade plus one
        /// frame. It then pops every game state, clears keys again, unloads the domain and deletes
        /// the save. After a frame it restores Default, snaps the camera to its main menu position
        /// and waits for transitions to end before clearing the guard field.
        /// </summary>
        private IEnumerator DoAbandonGame()
        {
            UserInterfaceManager.ClearKeyQueue();
            UserInterfaceManager.DelayKeyOverrideProcessingUntil(() => ActiveMenuConfiguration == MenuConfigurations.Default && GameStateManager.IsGameStateActive<MainMenuGameState>());

            WorldCamera.FadeToColour(Color.black, duration: 1f);

            // Fade out all environment sounds.
            EnvironmentDirector.FadeOutAllEnvironmentSounds(0.5f);

            while (WorldCamera.IsFading)
            {
                yield return null;
            }

            yield return null;

            // Clear the entire game state stack.
            while (GameStateManager.GameStateStackCount > 0)
            {
                GameStateManager.BackUpGameState(preserveActiveGameState: false);
            }
            UserInterfaceManager.ClearKeyQueue();

            DomainGameEntity.UnloadDomain();

            GameOverManager.DeleteSave();

            yield return null;

            SetMenuConfiguration(MenuConfigurations.Default);
            WorldCamera.MoveCameraToPosition(WorldCamera.WorldCameraPositions.MainMenu, immediate: true);

            while (TransitionManager.AreTransitionsRunning)
            {
                yield return null;
            }

            yield return null;

            abandonGameCoroutine = null;
        }
        /// <summary>
        /// Restarts the same game setup. The teardown matches abandoning, except key processing is
        /// held until the diary state is active. Scenario, difficulty states and custom group id
        /// are read from the current model before UnloadDomain, because they come from the domain
        /// being unloaded. The difficulty copy is loaded into the customisation menu and handed to
        /// world generation as a new game. A negative group id gives no custom group.
        /// </summary>
        private IEnumerator DoRestartGame()
        {
            UserInterfaceManager.ClearKeyQueue();
            UserInterfaceManager.DelayKeyOverrideProcessingUntil(() => GameStateManager.IsGameStateActive<DiaryWorldGameState>());

            WorldCamera.FadeToColour(Color.black, duration: 1f);

            // Fade out all environment sounds.
            EnvironmentDirector.FadeOutAllEnvironmentSounds(0.5f);

            while (WorldCamera.IsFading)
            {
                yield return null;
            }

            yield return null;

            // Clear the entire game state stack.
            while (GameStateManager.GameStateStackCount > 0)
            {
                GameStateManager.BackUpGameState(preserveActiveGameState: false);
            }
            UserInterfaceManager.ClearKeyQueue();

            ScenarioTemplate.Labels scenario = DomainGameEntity.CurrentModel.ActiveSector.Scenario.GetTemplate().Label;
            DifficultySettings difficultySettings = new DifficultySettings();
            difficultySettings.Options.Clear();
            // Copies the player's saved difficulty options into a fresh settings object after
            // clearing its defaults, so the restarted game uses exactly the saved set of options.
            difficultySettings.Options.AddRange(DomainGameEntity.CurrentModel.Player.Difficulty.Settings);
            scenarioCustomisationMenu.SetDifficultySettings(difficultySettings);
            int customGroupId = DomainGameEntity.CurrentModel.ActiveSector.CustomGroupId;

            DomainGameEntity.UnloadDomain();

            GameOverManager.DeleteSave();

            yield return null;

            WorldGenerationGameState.LoadingGame = false;
            WorldGenerationGameState.SelectedScenario = scenario;
            WorldCamera.Disable();
            WorldGenerationGameState.DifficultySettings = difficultySettings;
            WorldGenerationGameState.CustomGroup = scenarioCustomisationMenu.GetCustomGroupWithId(customGroupId);
            GameStateManager.SetGameState<WorldGenerationGameState>();

            yield return null;

            abandonGameCoroutine = null;
        }
        /// <summary>
        /// Starts the abandon coroutine unless an abandon or restart is already running.
        /// </summary>
        private void AbandonGame()
        {
            if (abandonGameCoroutine != null)
            {
                return;
            }

            abandonGameCoroutine = DoAbandonGame();
            Events.StartGlobalCoroutine(abandonGameCoroutine);
        }
        /// <summary>
        /// Starts the restart coroutine under the same single-run guard as abandoning.
        /// </summary>
        private void RestartGame()
        {
            if (abandonGameCoroutine != null)
            {
                return;
            }
            abandonGameCoroutine = DoRestartGame();
            Events.StartGlobalCoroutine(abandonGameCoroutine);
        }
        #endregion
    }
}
