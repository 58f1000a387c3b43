/*
 * Drives a two-step overlay for spreading a rumour about the agent shown in the dossier: a list of
 * rumour types, then an editor whose text holds clickable choices. ShowRumourSelector wires the
 * handlers once, fills the list through UpdateUI and fades the panels in. Clicking a type stores
 * it in selectedRumour, and ChangeRumourUIState cross-fades to the editor. ParseDynamicRumour
 * turns the rumour's dynamic string into rich text with numbered links and fills linksToOptions,
 * which the hover and click handlers use to highlight a choice and offer its options in a context
 * menu. Accepting executes the rumour and fades everything out, and the single tween field acts as
 * a lock while any fade plays.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Templates.Agents.Rumours;
using Dalrolin.Collections.Generic;
using UnityEngine;
using Dalrolin.Unity;
using DG.Tweening;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using Dalrolin.Text;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Entities;
using Color = UnityEngine.Color;

namespace ZafehouseDiaries.Unity.UserInterface
{
    /// <summary>
    /// Reached through Instance, which the static UpdateAddRumourButton relies on to find its
    /// button.
    /// </summary>
    public class RumourSelector : Singleton<RumourSelector>
    {
        /// <summary>
        /// Dimming backdrop, faded to 0.85 alpha on show and to 0 on hide.
        /// </summary>
        [SerializeField]
        private CanvasGroup rumourBackground;
        [SerializeField]
        private CanvasGroup rumourTypeSelectionObjects;
        [SerializeField]
        private CanvasGroup rumourEditObjects;
        /// <summary>
        /// One mesh per listed rumour type, each needing a UIButton on the same object because
        /// Initialise looks one up for the click listener; meshes beyond the number of available
        /// types are hidden.
        /// </summary>
        [SerializeField]
        private List<TextMeshProUGUI> rumourTypeTextMeshes;
        /// <summary>
        /// Editor text that shows the parsed rumour; its links are hit-tested on hover and click.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI rumourTextMesh;
        [SerializeField]
        private UIButton cancelEditRumourButton;
        [SerializeField]
        private UIButton cancelRumourButton;
        [SerializeField]
        private UIButton acceptRumourButton;
        [SerializeField]
        private UIButton changeRumourButton;
        /// <summary>
        /// Enabled state and tooltip are kept in step with the rumour cooldown and survivor count
        /// by UpdateAddRumourButton.
        /// </summary>
        [SerializeField]
        private UIButton addRumourButton;

        public static bool CanAddRumour
        {
            get
            {
                // Checked first so the model is never read before a domain is loaded.
                if (!DomainGameEntity.IsDomainLoaded)
                    return false;
                return DomainGameEntity.CurrentModel.Player.Social.CanApplyRumour();
            }
        }

        private enum UIStates
        {
            SelectRumour,
            EditRumour
        }

        /// <summary>
        /// Starts as SelectRumour, the enum's first value, and is reset to it on every hide.
        /// </summary>
        private UIStates uiState;

        /// <summary>
        /// Filled only in the select state and cleared on every UpdateUI, so clicks on type meshes
        /// find nothing while editing.
        /// </summary>
        private Dictionary<TextMeshProUGUI, Rumour> textMeshToRumour = new Dictionary<TextMeshProUGUI, Rumour>();
        private Rumour selectedRumour;

        /// <summary>
        /// Non-null while a show, hide or state fade plays; each completion callback sets it back
        /// to null, and every entry point returns early while it is set.
        /// </summary>
        private Sequence rumourTween;

        private bool initialised;
        private bool isVisible;

        /// <summary>
        /// -1 means no link is highlighted; lastOverLink keeps what is needed to repaint that link
        /// white.
        /// </summary>
        private int lastOverLinkIndex = -1;
        private TMP_LinkInfo lastOverLink;

        /// <summary>
        /// Reused for each context menu, one action per option of the clicked link, compared
        /// ordinally; options must be distinct because Add throws on a duplicate key.
        /// </summary>
        private Dictionary<string, Action> actionDict = new Dictionary<string, Action>(StringComparer.Ordinal);
        /// <summary>
        /// Link index to choices, rebuilt by every ConfigureRumourTextMesh; indices run 0, 1, 2 in
        /// the order the links occur, so they line up with the mesh's own link info order.
        /// </summary>
        private Dictionary<int, LinkData> linksToOptions = new Dictionary<int, LinkData>();
        /// <summary>
        /// Key names the embedded choice passed back to the rumour; Options are the strings offered
        /// for it.
        /// </summary>
        public class LinkData
        {
            public string Key;
            public string[] Options;
        }

        #region DataProperties

        private Assets.Scripts.WorldData.Agents.AgentWorldData SelectedAgent
        {
            get
            {
                return GameEntityManager.Controller<AgentDossierGameEntity>.Instance.WorldData;
            }
        }

        #endregion DataProperties

        /// <summary>
        /// Called from every show but does its work once, so listeners are never added twice.
        /// </summary>
        private void Initialise()
        {
            if (initialised)
                return;

            foreach (TextMeshProUGUI t in rumourTypeTextMeshes)
            {
                t.GetComponent<UIButton>().OnMouseButtonDown.AddListener(OnTextMeshClick);
            }

            acceptRumourButton.OnMouseButtonDown.AddListener(OnAcceptRumourMouseDown);
            cancelEditRumourButton.OnMouseButtonDown.AddListener(OnCancelMouseDown);
            cancelRumourButton.OnMouseButtonDown.AddListener(OnCancelMouseDown);
            changeRumourButton.OnMouseButtonDown.AddListener(OnChangeRumourMouseDown);

            UIInteraction.OnClick(rumourTextMesh, OnRumourTextMouseDown);
            UIInteraction.OnHover(rumourTextMesh, OnRumourTextMouseHover);
            UIInteraction.OnLeave(rumourTextMesh, OnRumourTextMouseLeave);

            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;

            initialised = true;
        }

        /// <summary>
        /// Closes the overlay when the dossier game state is left while it is shown.
        /// </summary>
        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is DossierWorldGameState && isVisible)
                HideRumourSelector();
        }

        #region EventHandlers

        private void OnChangeRumourMouseDown(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            ChangeRumourUIState(UIStates.SelectRumour);
        }

        private void OnAcceptRumourMouseDown(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            // Nothing to accept before a type was chosen, and a running fade blocks acceptance.
            if (selectedRumour == null)
                return;
            if (rumourTween != null)
                return;

            WorldCamera.Instance.GetComponent<SoundEmitter>().PlayAttachedSound("Whispers", 0, 0.75f, WorldCamera.Instance.transform);

            // Parsed without a link map, so the text passed to Execute holds only the chosen words
            // with no markup.
            string formattedString = ParseDynamicRumour(selectedRumour.GetDynamicString());

            selectedRumour.Execute(formattedString, false);
            // Relationship lines are redrawn because executing the rumour can change
            // relationships.
            SurvivorManagerUserInterfaceObject.RefreshRelationshipLines();

            // On that build, reports an increase toward an achievement.
            if (Game.Build == Game.Builds.Steam)
            {
                Steam.DoAchievementAction("ZD2_10RUMOURS", Steam.AchievementActions.Increase, "10");
            }

            HideRumourSelector();
        }

        private void OnCancelMouseDown(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            HideRumourSelector();
        }

        /// <summary>
        /// Resolves the clicked mesh to the rumour built for it in UpdateUI and moves to the
        /// editor.
        /// </summary>
        private void OnTextMeshClick(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            TextMeshProUGUI textMesh = eventData.GetTargetComponent<TextMeshProUGUI>();
            if (textMesh == null)
                return;
            if (!textMeshToRumour.TryGetValue(textMesh, out Rumour rumour))
                return;

            selectedRumour = rumour;
            ChangeRumourUIState(UIStates.EditRumour);
        }

        #region MouseHover
        private void OnRumourTextMouseHover(PointerEventData eventData)
        {
            Vector2 screenPoint = eventData.position;
            // Index into the mesh's link info, or negative when the pointer is over no link.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(rumourTextMesh, screenPoint, WorldCamera.Instance.GetComponent<Camera>());
            if (linkIndex < 0)
            {
                // Leaving all links repaints the old one white and clears the highlight.
                if (lastOverLinkIndex >= 0)
                {
                    rumourTextMesh.SetCharacterColours(lastOverLink, Color.white, true);
                    lastOverLinkIndex = -1;
                }
                return;
            }
            // Still over the same link, so nothing needs repainting.
            if (lastOverLinkIndex == linkIndex)
                return;

            // Only links made by ParseDynamicRumour are highlighted; others leave the previous
            // highlight as it was.
            if (!linksToOptions.TryGetValue(linkIndex, out LinkData linkData))
                return;
            if (lastOverLinkIndex >= 0)
            {
                rumourTextMesh.SetCharacterColours(lastOverLink, Color.white, true);
                lastOverLinkIndex = -1;
            }

            TMP_LinkInfo linkInfo = rumourTextMesh.textInfo.linkInfo[linkIndex];
            // The hovered link is painted dark red and remembered so the next move or leave can
            // restore it.
            rumourTextMesh.SetCharacterColours(linkInfo, new Color(0.75f, 0, 0), false);
            lastOverLinkIndex = linkIndex;
            lastOverLink = linkInfo;
        }

        private void OnRumourTextMouseLeave(PointerEventData eventData)
        {
            if (lastOverLinkIndex >= 0)
            {
                rumourTextMesh.SetCharacterColours(lastOverLink, Color.white, true);
            }
            lastOverLinkIndex = -1;
        }

        /// <summary>
        /// Opens a context menu with the clicked link's options.
        /// </summary>
        private void OnRumourTextMouseDown(PointerEventData eventData)
        {
            Vector2 screenPoint = eventData.position;
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(rumourTextMesh, screenPoint, WorldCamera.Instance.GetComponent<Camera>());
            if (linkIndex < 0)
                return;
            if (!linksToOptions.TryGetValue(linkIndex, out LinkData linkData))
                return;

            // Each lambda captures its own key from this loop, so picking an entry stores that
            // option under the link's Key and re-parses the text, which rebuilds linksToOptions.
            actionDict.Clear();
            foreach (string key in linkData.Options)
            {
                actionDict.Add(key, () =>
                {
                    selectedRumour.SetOptionByEmbeddedSymbols(linkData.Key, key);
                    ConfigureRumourTextMesh();
                });
            }

            // Escape, Tab and Space close the menu, the same keys that close the editor and
            // selector.
            GenericContextMenu.Instance.SetCloseKeys(new[] { KeyCode.Escape, KeyCode.Tab, KeyCode.Space });
            GenericContextMenu.Show(actionDict);
        }

        #endregion MouseHover

        #endregion EventHandlers

        /// <summary>
        /// Example: "A {[k][Bob][x|y]} ok" gives key "k", text "Bob", options x and y; with links
        /// it returns "A " plus a bold coloured link numbered 0 around "Bob" plus " ok" and stores
        /// 0 to {k, [x, y]}, without links it returns "A Bob ok".
        /// </summary>
        public static string ParseDynamicRumour(string dynamicString, Dictionary<int, LinkData> links = null)
        {
            links?.Clear();
            using (SharedStringBuilder word = SharedStringBuilder.GetSharedStringBuilder())
            using (SharedStringBuilder final = SharedStringBuilder.GetSharedStringBuilder())
            using (PooledList<string> options = PooledList<string>.GetFreeCollection(8))
            {
                string key = string.Empty;
                string text = string.Empty;
                int linkIndex = 0;
                // State 0 copies plain text, 1 is inside braces between bracket groups, 2 is
                // inside a bracket group.
                int state = 0;
                for (int i = 0; i < dynamicString.Length; i++)
                {
                    char c = dynamicString[i];
                    switch (state)
                    {
                        case 0:
                            if (c == '{')
                                state = 1;
                            else
                                final.Append(c);
                            continue;
                        // Characters here other than '[' and '}' are dropped.
                        case 1:
                            if (c == '[')
                                state = 2;
                            else if (c == '}')
                            {
                                if(links != null)
                                {
                                    LinkData linkData = new LinkData
                                    {
                                        Key = key,
                                        Options = options.ToArray()
                                    };
                                    links.Add(linkIndex, linkData);
                                    // Each link tag carries linkIndex, the same number used as the
                                    // dictionary key.
                                    final.Append(string.Format("<b><color=#660000><link=\"{0}\">{1}</link></color></b>", linkIndex, text));
                                }
                                else
                                    final.Append(text);
                                // Reset so the next brace group starts with no key, text or
                                // options.
                                key = string.Empty;
                                text = string.Empty;
                                word.Clear();
                                options.Clear();

                                linkIndex++;
                                state = 0;
                            }
                            continue;
                        case 2:
                            if (c == ']')
                            {
                                // First bracket group is the key, second the shown text, and every
                                // later one an option.
                                if (string.IsNullOrEmpty(key))
                                    key = word.ToString();
                                else if (string.IsNullOrEmpty(text))
                                    text = word.ToString();
                                else
                                    options.Add(word.ToString());
                                word.Clear();

                                state = 1;
                                continue;
                            }
                            else if (c == '|')
                            {
                                // A bar ends one option inside a group, as in "[x|y]".
                                options.Add(word.ToString());
                                word.Clear();
                                continue;
                            }
                            word.Append(c);
                            continue;
                    }
                }

                // An unclosed brace or bracket at the end of the string drops that partial token.
                return final.ToString();
            }
        }

        private void ConfigureRumourTextMesh()
        {
            string dynamicString = selectedRumour.GetDynamicString();

            rumourTextMesh.text = ParseDynamicRumour(dynamicString, linksToOptions);
            // Old link indices no longer describe the new text, so any highlight is forgotten.
            lastOverLinkIndex = -1;
        }

        /// <summary>
        /// Refused when already in the state, while this overlay fades, or while any transition
        /// runs.
        /// </summary>
        private void ChangeRumourUIState(UIStates newState)
        {
            if (uiState == newState)
                return;

            if (rumourTween != null)
                return;
            if (TransitionManager.AreTransitionsRunning)
                return;

            rumourTween = DOTween.Sequence();
            CanvasGroup groupToDeactivate = null;

            switch (newState)
            {
                case UIStates.SelectRumour:
                    // Editor close keys are only registered while editing, so they are dropped on
                    // return to the list.
                    UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, TryCloseRumourEditor);
                    UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Space, TryCloseRumourEditor);
                    UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, TryCloseRumourEditor);

                    rumourTypeSelectionObjects.alpha = 0;
                    rumourTypeSelectionObjects.gameObject.Activate();

                    // Appended steps run one after the other: the old panel fades out over 0.2
                    // seconds, then the new one fades in.
                    rumourTween.Append(rumourEditObjects.DOFade(0, 0.2f));
                    rumourTween.Append(rumourTypeSelectionObjects.DOFade(1, 0.2f));

                    groupToDeactivate = rumourEditObjects;
                    break;

                case UIStates.EditRumour:
                    UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, TryCloseRumourEditor);
                    UserInterfaceManager.AddToKeyQueue(KeyCode.Space, TryCloseRumourEditor);
                    UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, TryCloseRumourEditor);

                    rumourEditObjects.alpha = 0;
                    rumourEditObjects.gameObject.Activate();

                    rumourTween.Append(rumourTypeSelectionObjects.DOFade(0, 0.2f));
                    rumourTween.Append(rumourEditObjects.DOFade(1, 0.2f));

                    groupToDeactivate = rumourTypeSelectionObjects;
                    break;
            }

            // State and contents are set before the fade plays, so the incoming panel fades in
            // already filled.
            uiState = newState;
            UpdateUI();

            // The outgoing panel is deactivated only after it has faded out.
            rumourTween.OnComplete(() =>
            {
                if (groupToDeactivate != null)
                    groupToDeactivate.gameObject.Deactivate();
                rumourTween = null;
            });

            // Registers a check that turns true once the tween has cleared itself.
            TransitionManager.AddRunningTransition(() => { return rumourTween == null; });
        }

        public void ShowRumourSelector()
        {
            if (isVisible)
                return;

            if (rumourTween != null)
                return;
            if (TransitionManager.AreTransitionsRunning)
                return;

            // Set first so a second call returns at once.
            isVisible = true;
            Initialise();
            UpdateUI();

            // The selector's close keys stay registered until hide, whichever panel is shown.
            UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, TryCloseRumourSelector);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Space, TryCloseRumourSelector);
            UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, TryCloseRumourSelector);

            rumourTween = DOTween.Sequence();

            rumourBackground.alpha = 0;
            rumourBackground.gameObject.Activate();
            rumourTypeSelectionObjects.alpha = 0;
            rumourTypeSelectionObjects.gameObject.Activate();

            rumourTween.Append(rumourBackground.DOFade(0.85f, 0.2f));
            // Join runs the list fade alongside the backdrop fade rather than after it.
            rumourTween.Join(rumourTypeSelectionObjects.DOFade(1, 0.2f));

            rumourTween.OnComplete(() =>
            {
                rumourTween = null;
            });

            // Keeps the add button in step each time the overlay opens.
            UpdateAddRumourButton();

            TransitionManager.AddRunningTransition(() => { return rumourTween == null; });
        }

        public void HideRumourSelector()
        {
            if (!isVisible)
                return;

            if (rumourTween != null)
                return;

            // Runs before the model changes from an accepted rumour are shown elsewhere, as Hide
            // is also called after Execute.
            UpdateAddRumourButton();
            UserInterfaceManager.Controller<AgentDossierWorldControl>.Instance.Show();

            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, TryCloseRumourSelector);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Space, TryCloseRumourSelector);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, TryCloseRumourSelector);
            // Editor keys are removed too because hiding can start from either state.
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, TryCloseRumourEditor);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Space, TryCloseRumourEditor);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, TryCloseRumourEditor);

            // Cleared now so the next show starts in the type list with no chosen rumour.
            selectedRumour = null;
            uiState = UIStates.SelectRumour;

            rumourTween = DOTween.Sequence();
            rumourTween.Append(rumourBackground.DOFade(0, 0.2f));
            rumourTween.Join(rumourTypeSelectionObjects.DOFade(0, 0.2f));
            // All three groups fade together, whichever panel was active.
            rumourTween.Join(rumourEditObjects.DOFade(0, 0.2f));
            rumourTween.OnComplete(() =>
            {
                rumourBackground.gameObject.Deactivate();
                rumourTypeSelectionObjects.gameObject.Deactivate();
                rumourEditObjects.gameObject.Deactivate();

                // Visibility clears only when the fade ends, so a show during the hide is refused
                // by its isVisible check.
                isVisible = false;

                rumourTween = null;
            });

            TransitionManager.AddRunningTransition(() => { return rumourTween == null; });
        }

        /// <summary>
        /// Returns false without closing while a fade or other transition runs, true once the hide
        /// has started.
        /// </summary>
        private bool TryCloseRumourSelector()
        {
            if (rumourTween != null)
                return false;
            if (TransitionManager.AreTransitionsRunning)
                return false;

            HideRumourSelector();

            return true;
        }

        /// <summary>
        /// Same guards as TryCloseRumourSelector, but steps back from the editor to the type list.
        /// </summary>
        private bool TryCloseRumourEditor()
        {
            if (rumourTween != null)
                return false;
            if (TransitionManager.AreTransitionsRunning)
                return false;

            ChangeRumourUIState(UIStates.SelectRumour);

            return true;
        }

        /// <summary>
        /// Static so callers can refresh the button without a reference to the selector.
        /// </summary>
        public static void UpdateAddRumourButton()
        {
            UIButton button = Instance.addRumourButton;

            if (CanAddRumour)
            {
                button.EnableButton();
                button.SetTooltip("Spread a rumour", "Try and improve survivor relationships by creating a rumour about one of them.");
            }
            else
            {
                button.DisableButton();

                // Fewer than 3 survivors takes priority over the cooldown message.
                if (DomainGameEntity.CurrentModel.Player.Survivors.Count < 3)
                {
                    button.SetTooltip("Rumours unavailable", "You need at least 3 survivors to spread a rumour.");
                    return;
                }

                int untilNextRumour = DomainGameEntity.CurrentModel.Player.Social.HoursUntilNextRumour;
                // Example: 1 gives "wait 1 hour", 4 gives "wait 4 hours".
                button.SetTooltip("Rumours unavailable", string.Format("You must wait {0} {1} before spreading another rumour.", untilNextRumour, untilNextRumour == 1 ? "hour" : "hours"));
            }
        }

        /// <summary>
        /// Rebuilds the contents for the current uiState; with no agent or no available rumour
        /// types it stops after clearing the map and leaves the meshes as they were.
        /// </summary>
        private void UpdateUI()
        {
            Assets.Scripts.WorldData.Agents.AgentWorldData agent = SelectedAgent;

            textMeshToRumour.Clear();

            if (agent == null)
                return;

            List<Type> availableRumours = DomainGameEntity.CurrentModel.Player.Social.GetAvailableRumours();
            if (availableRumours.Count == 0)
                return;

            switch (uiState)
            {
                case UIStates.SelectRumour:
                    // Example: with 5 meshes and 3 types, meshes 0 to 2 get a new rumour each and
                    // 3 and 4 are hidden; types beyond the mesh count are not listed.
                    for (int i = 0; i < rumourTypeTextMeshes.Count; i++)
                    {
                        TextMeshProUGUI textMesh = rumourTypeTextMeshes[i];

                        if (i < availableRumours.Count)
                        {
                            // A fresh rumour is built on every refresh, so edits to a previous
                            // selection are not kept here.
                            Rumour r = DomainGameEntity.CurrentModel.Player.Social.GetNewRumour(availableRumours[i], agent);
                            
                            textMesh.gameObject.Activate();
                            textMesh.text = r.Name;

                            textMeshToRumour.Add(textMesh, r);
                        }
                        else
                            textMesh.gameObject.Deactivate();
                    }
                    break;
                case UIStates.EditRumour:
                    // The editor shows the rumour chosen by OnTextMeshClick.
                    ConfigureRumourTextMesh();
                    break;
            }
        }

        /// <summary>
        /// Entry point for the open button, which responds to the left button only.
        /// </summary>
        public void OnOpenRumourButtonMouseDown(PointerEventData eventData)
        {
            if (!eventData.WasLeftClicked())
                return;

            ShowRumourSelector();
        }
    }
}
