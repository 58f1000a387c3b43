/*
 * Fills and shows an agent dossier panel with the agent's name and occupation, a biography with
 * rumours appended, star bars for actual against ideal skills, bonus bars for the equipped weapon
 * and protection items, and a pooled list of injury and modifier effects. Initialise is called
 * once to hook the equipment-changed and game-state events. Show(agent) stores the agent on the
 * entity and rebuilds every section, and Hide clears the stored agent and deactivates the panel.
 * When the shown agent's equipment changes while the panel is active, only the item bars are
 * refreshed. Entering the dossier game state shows the close button, and leaving it hides the
 * button and plays a close sound.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Modifiers;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.UserInterface;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// Entity.WorldData records which agent is on display, and the update methods read the agent
    /// from it rather than taking a parameter.
    /// </summary>
    public class AgentDossierWorldControl : WorldControl<AgentDossierGameEntity>
    {
        [SerializeField]
        private TextMeshProUGUI nameText = null;

        [SerializeField]
        private TextMeshProUGUI occupationAgeText = null;

        [SerializeField]
        private ScrollableTextUIControl biographyText = null;

        /// <summary>
        /// This field is not serialized; it carries the CacheComponent attribute, and
        /// UpdateEquippedItems hands it the agent as its last step.
        /// </summary>
        [MonoBehaviourBase.CacheComponent]
        private AgentEquipUserInterfaceObject equipControl = null;

        /// <summary>
        /// Bar i shows the i-th skill in key order, and bars beyond the skill count are hidden.
        /// </summary>
        [SerializeField]
        private List<StarRatingUserInterfaceObject> skillBars = null;

        /// <summary>
        /// Up to three bars are filled, in the fixed order combat, breach, snipe, so this list is
        /// indexed up to position two.
        /// </summary>
        [SerializeField]
        private List<StarRatingUserInterfaceObject> weaponSkillBars = null;

        /// <summary>
        /// If a protection summary has more positive entries than this list holds, the extras are
        /// logged and dropped.
        /// </summary>
        [SerializeField]
        private List<StarRatingUserInterfaceObject> protectionSkillBars = null;

		/// <summary>
		/// The template is hidden in Initialise and cloned 32 times to build the effect pool.
		/// </summary>
		[SerializeField]
		private AgentEffectUserInterfaceObject agentEffectTemplate = null;

        [SerializeField]
        private AgentEffectContainer effectContainer = null;

		[SerializeField]
		private GameObject closeDossierButton = null;

        [SerializeField]
        private TextMeshProUGUI noEffectsText = null;

        /// <summary>
        /// Guards Initialise so the event handlers are subscribed only once.
        /// </summary>
        private bool initialised;

        #region *** Public functions. ***

        public void Initialise()
		{
			// Without this return, each extra call would add another subscription, and every
			// handler would then run once per call.
			if (initialised) return;

            SurvivorManagerGameEntity.OnAgentEquipmentChanged.AddListener(OnAgentEquipmentChanged);
            GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
            GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;
            // The template is hidden so that only its clones appear in the effect list.
            agentEffectTemplate.gameObject.Deactivate();

            initialised = true;
		}

        private void GameStateManager_OnGameStateActivation(GameState gameState)
        {
            if (gameState is DossierWorldGameState)
            {
                closeDossierButton.Activate();
            }
        }

        private void GameStateManager_OnGameStateDeactivation(GameState gameState)
        {
            if (gameState is DossierWorldGameState)
            {
                closeDossierButton.Deactivate();

                // The close sound plays at half volume on the world camera's emitter, only when
                // the dossier state deactivates.
                WorldCamera.Instance
                    .GetComponent<Dalrolin.Unity.Audio.SoundEmitter>()
                    .PlayAttachedSound(
                    "DossierClose",
                     0.0f,
                     0.5f,
                     WorldCamera.Instance.transform);
            }
        }

        private void OnAgentEquipmentChanged(AgentWorldData agent)
        {
            // Equipment events arrive for any agent, so changes to other agents, or changes while
            // the panel is hidden, are ignored.
            if (Entity.WorldData == agent
                && gameObject.activeSelf)
            {
                UpdateEquippedItems();
            }
        }

        public void OnCloseDossierButtonClicked(PointerEventData eventData)
        {
            // The game state is backed up inside the 0.2 second cross-fade callback, so the state
            // change happens during the fade.
            WorldCamera.PostProcess.DoCrossFade(() =>
            {
                GameStateManager.BackUpGameState();
            }, 
            0.2f);
        }

        private void UpdateEquippedItems()
        {
            AgentWorldData agent = Entity.WorldData;
            if (agent != null)
            {
                ArtifactWorldData primaryItem = agent.Personal.Dossier.GetPrimaryItem();

                // Clear weapon skills.
                weaponSkillBars.ForEach(x => { x.gameObject.Deactivate(); });

                if (primaryItem != null)
                {
                    Dictionary<ArtifactWorldData.FinalBonuses, float> weaponSummary = primaryItem.WeaponSummary;

                    // Active weapon bars are packed from index 0. For example, with combat 0,
                    // breaching 2.5 and sniping 1, combat is skipped, Breach takes bar 0, Snipe
                    // takes bar 1, and bar 2 stays hidden.
                    var barIndex = 0;
                    float combat = -1.0f;
                    // The -1 default is overwritten by TryGetValue. A missing key, or a value of
                    // zero or less, skips that bar without using an index.
                    if (weaponSummary.TryGetValue(ArtifactWorldData.FinalBonuses.COMBAT, out combat)
                        && combat > 0.0f)
                    {
                        weaponSkillBars[barIndex].gameObject.Activate();
                        weaponSkillBars[barIndex].Name = "Combat";
                        weaponSkillBars[barIndex].SetValue(combat);

                        ++barIndex;
                    }

                    float breaching = -1.0f;
                    if (weaponSummary.TryGetValue(ArtifactWorldData.FinalBonuses.BREACHING, out breaching)
                        && breaching > 0.0f)
                    {
                        weaponSkillBars[barIndex].gameObject.Activate();
                        weaponSkillBars[barIndex].Name = "Breach";
                        weaponSkillBars[barIndex].SetValue(breaching);

                        ++barIndex;
                    }

                    float sniping = -1.0f;
                    if (weaponSummary.TryGetValue(ArtifactWorldData.FinalBonuses.SNIPING, out sniping)
                        && sniping > 0.0f)
                    {
                        weaponSkillBars[barIndex].gameObject.Activate();
                        weaponSkillBars[barIndex].Name = "Snipe";
                        weaponSkillBars[barIndex].SetValue(sniping);

                        ++barIndex;
                    }
                }
                
                // Clear jacket skills.
                ArtifactWorldData secondaryItem = agent.Personal.Dossier.GetSecondaryItem();

                // Every protection bar is hidden first, so bars left over from the previous item
                // never stay visible.
                protectionSkillBars.ForEach(x => { x.gameObject.Deactivate(); });
                if (secondaryItem == null)
                {
                    // Clear protection skills.
                    protectionSkillBars.ForEach(x => { x.gameObject.Deactivate(); });
                }
                else
                {
                    // An exception thrown while reading the summary is logged with the item name,
                    // and ConfigureFromAgent still runs afterwards.
                    try
                    {
                        var barIndex = 0;
                        // Only positive protection values are shown; they are ordered by key, and
                        // each takes the next free bar.
                        foreach (var skill in secondaryItem.ProtectionSummary
                            .Where(x => x.Value > 0.0f)
                            .OrderBy(x => x.Key)
                            .Consume())
                        {
                            // This stops before indexing past the bar list.
                            if (barIndex >= protectionSkillBars.Count)
                            {
                                Dalrolin.Unity.Debugging.Log(
                                    "[DOSSIER] Protection item had more than three " +
                                    "entries in summary: " + secondaryItem.Name,
                                    Dalrolin.Unity.Debugging.MessageTypes.Error);
                                break;
                            }

                            StarRatingUserInterfaceObject skillBar = protectionSkillBars[barIndex];
                            skillBar.gameObject.Activate();
                            skillBar.Name = skill.Key.GetFriendlyName();
                            skillBar.SetValue(skill.Value);
                            ++barIndex;
                        }
                    }
                    catch (Exception e)
                    {
                        Dalrolin.Unity.Debugging.Log(
                            "[DOSSIER] Protection summary error thrown by object: "
                            + secondaryItem.Name 
                            + ". Error: " 
                            + e.ToString(),
                            Dalrolin.Unity.Debugging.MessageTypes.Error);
                    }
                }

                equipControl.ConfigureFromAgent(agent);
            }
        }

        void UpdateInjuriesAndEffects()
        {
            AgentWorldData agent = Entity.WorldData;

            #region Create effects UI objects if they don't exist.

            // The 32 effect objects are created lazily on the first call and reused afterwards;
            // any injuries and modifiers beyond 32 are not shown.
            if (agentEffects.Count == 0)
            {
                // Create effects.
                for (int i = 0; i < 32; ++i)
                {					
                    AgentEffectUserInterfaceObject itemObject 
						= MonoBehaviourBase.Instantiate(agentEffectTemplate, false);
					RectTransform itemRect = itemObject.GetComponent<RectTransform>();
					// Passing false to SetParent keeps the clone's local layout values rather than
					// its world position.
					itemRect.SetParent(effectContainer.GetComponent<RectTransform>(), false);
					itemRect.anchoredPosition = Vector2.zero;
					itemObject.gameObject.Deactivate();

					agentEffects.Add(itemObject);
                }
            }

            #endregion

            #region Clear effect objects.

            // The whole pool is cleared and hidden before it is refilled. With a null agent the
            // method returns here, so the no-effects text is left unchanged.
            foreach (AgentEffectUserInterfaceObject effectObject in agentEffects)
            {
                effectObject.ClearEffect();
                effectObject.gameObject.Deactivate();
            }

            if (agent == null) return;

            #endregion

            #region Create a list of injuries and mods.

            // Injuries are ordered by their template and severity flags before display.
            var injuries = agent.Status.GetInjuries()
				.OrderByDescending(x => x.CurrentSeverity.Flag)
				.OrderBy(x => x.Template.Flag);

            // Each modifier is ordered by the sum of its four Vawg adjustments. For example,
            // adjustments of -2, 0, 1 and 0 give a key of -1.
            var mods = agent.Status.Modifiers.GetMods()
                .OrderBy(x => 
                    x.GetVawgAdjustment(Assets.Scripts.WorldData.Templates.Agents.Vawg.Flags.VIGOR)
                    + x.GetVawgAdjustment(Assets.Scripts.WorldData.Templates.Agents.Vawg.Flags.ACUITY)
                    + x.GetVawgAdjustment(Assets.Scripts.WorldData.Templates.Agents.Vawg.Flags.WITS)
                    + x.GetVawgAdjustment(Assets.Scripts.WorldData.Templates.Agents.Vawg.Flags.GRIT));

            #endregion

            #region Activate UI objects and use them to represent injuries and mods.

            int effectIndex = 0;
            // Injuries fill the pool first, and modifiers continue from the same effectIndex, so
            // together they never exceed the pool size.
            foreach (Injury injury in injuries.Consume())
            {
                if (effectIndex >= agentEffects.Count) break;

                agentEffects[effectIndex].ConfigureFromInjury(injury);
                ++effectIndex;
            }

            foreach (Modifier mod in mods.Consume())
            {
                if (effectIndex >= agentEffects.Count) break;

                agentEffects[effectIndex].ConfigureFromModifier(mod, agent);
                ++effectIndex;
            }

            #endregion 

            // The container cache is refreshed after the effects are configured, and the
            // no-effects text shows only when nothing was placed.
            effectContainer.UpdateEffectListCache();
            noEffectsText.gameObject.SetActiveChecked(effectIndex == 0);
        }

		#endregion

        #region *** Mandatory WorldControl functions. ***

        /// <summary>
        /// This redisplays the agent already stored on the entity; after Hide that agent is null,
        /// so this call only logs an error.
        /// </summary>
        public void Show()
        {
            Show(Entity.WorldData);
        }

        public void Show(AgentWorldData agent)
        {
            if (agent != null)
            {
                // The agent is stored first, because UpdateEquippedItems and
                // UpdateInjuriesAndEffects read it from Entity.WorldData.
                Entity.WorldData = agent;

                #region Agent name + occupation

                nameText.text = string.Format(
                    "<smallcaps><b>{0}</b></smallcaps>" +
                    "  <color=#000000><size=0.015>{1}</size></color>",

                    agent.Personal.Dossier.GetName(),
                    agent.Personal.Dossier.GetOccupation()
                    );

                #endregion

                #region Bio + rumours

                // The shared builder is disposed at the end of the using block.
                using (SharedStringBuilder bioBuild = SharedStringBuilder.GetSharedStringBuilder())
				{
					// The bio's single line breaks become double breaks. Rumours follow after a
					// blank line, each resolved and followed by a newline, and TrimEnd removes the
					// trailing break.
					bioBuild.Append(Formatting.SingleToDoubleLineBreaks(agent.Personal.Dossier.GetBio()));

					var rumoursByPriority = agent.Personal.RumoursByRecency;
					if (rumoursByPriority.Count > 0)
					{
						bioBuild.AppendLine();
						bioBuild.AppendLine();

						foreach(string rumour in rumoursByPriority)
						{
							string resolvedRumour = RumourSelector.ParseDynamicRumour(rumour, null);
							resolvedRumour = Formatting.SingleToDoubleLineBreaks(resolvedRumour);
							bioBuild.Append(resolvedRumour);

							bioBuild.AppendLine();
						}
					}

					biographyText.Text = bioBuild.TrimEnd().ToString();
				}

                #endregion

                #region Equipment and active+passive skills

                UpdateEquippedItems();
                UpdateInjuriesAndEffects();

                // Reorder skills.
                List<KeyValuePair<string, float>> skills = agent.Personal.Dossier
                    .GetActualSkills()
                    .OrderBy(x => x.Key)
                    .ToList(true);
                List<KeyValuePair<string, float>> idealSkills = agent.Personal.Dossier
                    .GetIdealSkills()
                    .OrderBy(x => x.Key)
                    .ToList(true);

                // On a count mismatch, the skill bars keep whatever the previous Show left in
                // them.
                if (skills.Count != idealSkills.Count)
                {
                    Dalrolin.Unity.Debugging.Log(
                        "Count mismatch between ideal and actual skills.",
                        Dalrolin.Unity.Debugging.MessageTypes.Error);
                }
                else
                {
                    // Update skill bars.
                    for (var i = 0; i < skillBars.Count; ++i)
                    {
                        StarRatingUserInterfaceObject skillBar = skillBars[i];

                        if (i < skills.Count)
                        {
                            string skillName = skills[i].Key;
                            // The first letter is upper-cased and the rest lower-cased, so
                            // "STEALTH" becomes "Stealth".
                            skillBar.Name = skillName.Substring(0, 1).ToUpper() 
                                + skillName.Substring(1).ToLower();

                            // Both lists are sorted by key, so index i pairs each actual skill
                            // with the ideal value of the same skill.
                            skillBar.SetValue(skills[i].Value, idealSkills[i].Value);
                            skillBar.gameObject.Activate();
                        }
                        else
                        {
                            skillBar.gameObject.Deactivate();
                        }
                    }
                }

                #endregion
            }
            else
            {
                Dalrolin.Unity.Debugging.Log(
                    "Agent is null, dossier not populated.", 
                    Dalrolin.Unity.Debugging.MessageTypes.Error);
            }

            // The add-rumour button is updated even when the agent was null.
            RumourSelector.UpdateAddRumourButton();

            // The open sound plays only when the panel was inactive, so calling Show again while
            // it is visible makes no sound.
            if (!gameObject.activeSelf)
            {
                WorldCamera.Instance
                    .GetComponent<Dalrolin.Unity.Audio.SoundEmitter>()
                    .PlayAttachedSound(
                    "DossierOpen",
                     0.0f,
                     0.5f,
                     WorldCamera.Instance.transform);
            }

            gameObject.SetActive(true);

            
            // The tutorial trigger is deferred to the next update frame, after the panel has been
            // activated.
            Events.ScheduleActionForNextUpdateFrame(() =>
            {
                TutorialDirector.TriggerTutorial<TutorialDirector.AgentDossierTutorial0>(false);
            });
        }

        public void Hide()
        {
            // Clearing the agent makes later equipment events fail the equality check in
            // OnAgentEquipmentChanged.
            Entity.WorldData = null;
            gameObject.SetActive(false);
        }

		#endregion

		/// <summary>
		/// This is the effect pool; it starts empty and is filled once by UpdateInjuriesAndEffects.
		/// </summary>
		private List<AgentEffectUserInterfaceObject> agentEffects 
			= new List<AgentEffectUserInterfaceObject>();
    }
}
