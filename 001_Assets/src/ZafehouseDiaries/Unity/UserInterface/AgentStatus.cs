/*
 * Shows a small status strip over an agent's photo: an icon for the agent's primary weapon, an
 * order or resting icon, and buff, debuff, neutral or combo icons worked out from the agent's
 * modifiers and injuries. The same pass builds a hover tooltip that lists recent effects. The
 * first instance to start acts as a template and clones itself onto each of the other photo
 * controls. Every instance joins a static set, so UpdateAllAgentStatusControls can refresh them
 * all at once. Refreshes come from game state activation, the end of watch acceleration, order,
 * mission and equipment events, and domain unload. UpdateStatus stores lastAgent and tooltipText,
 * which the hover handlers read later.
 */
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.GameStates;
using Assets.Scripts.WorldData.Modifiers;

namespace ZafehouseDiaries.Unity.UserInterface {
	public class AgentStatus : MonoBehaviourBase {
		#region Script Controlled Variables

		/// <summary>
		/// The photo this strip belongs to and reads its agent from; each clone is given a
		/// different photo in Start.
		/// </summary>
		[SerializeField] private PhotoWorldControl photoControl;

		#endregion

		#region Editor Controlled Variables
		
		[SerializeField] private DalrolinImage orderIcon;
		[SerializeField] private DalrolinImage restingIcon;
		[SerializeField] private DalrolinImage restingBuffIcon;
		[SerializeField] private DalrolinImage restingDebuffIcon;
		[SerializeField] private DalrolinImage rangedWeaponIcon;
		[SerializeField] private DalrolinImage meleeWeaponIcon;
		[SerializeField] private DalrolinImage debuffIcon;
		[SerializeField] private DalrolinImage buffIcon;
		[SerializeField] private DalrolinImage neutralIcon;
		[SerializeField] private DalrolinImage comboBuffIcon;
		/// <summary>
		/// Photos that get a clone of the template strip; an entry equal to photoControl is
		/// skipped, so that photo doesn't get a second strip.
		/// </summary>
		[SerializeField] private List<PhotoWorldControl> otherPhotoControls;

		#endregion

		/// <summary>
		/// Codes stored in StatusData.BuffType; they pick the tooltip colour for an effect: plain,
		/// green or red.
		/// </summary>
		private const int Buff_NEUTRAL = 0;
		private const int Buff_GOOD = 1;
		private const int Buff_BAD = 2;

		/// <summary>
		/// Shared by all instances: the first Start to run sees true and clears it, so clones made
		/// from that template don't clone again when their own Start runs.
		/// </summary>
		private static bool isTemplate = true;
		/// <summary>
		/// Registry of live strips, used by UpdateAllAgentStatusControls; each instance adds itself
		/// at the end of Start.
		/// </summary>
		private static HashSet<AgentStatus> allAgentStatusControls = new HashSet<AgentStatus>();

		/// <summary>
		/// Agent from the latest UpdateStatus call, or null after domain unload; the hover handlers
		/// return early when it is null.
		/// </summary>
		private AgentWorldData lastAgent;
		private string tooltipText;
		/// <summary>
		/// Set when a next-frame refresh is scheduled, so a burst of change events in one frame
		/// schedules only one refresh; UpdateStatus clears it.
		/// </summary>
		private bool updateQueued;

		/// <summary>
		/// Skips strips with no photo, no agent, or a dead agent, so a dead agent's strip keeps
		/// whatever icons it showed last.
		/// </summary>
		public static void UpdateAllAgentStatusControls() {
			if (!DomainGameEntity.IsDomainLoaded) {
				return;
			}

			foreach (AgentStatus status in allAgentStatusControls) {
				if (status.photoControl == null) {
					continue;
				}

				if (status.photoControl.Entity.WorldData == null) {
					continue;
				}

				AgentWorldData data = status.photoControl.Entity.WorldData;
				if (data.Status.IsDead) {
					continue;
				}

				status.UpdateStatus(data);
			}
		}


		#region Creation & Destruction

		/// <summary>
		/// Weapon icons show the item tooltip on hover; every other icon shows the effects tooltip.
		/// </summary>
		private void Start() {
			UIInteraction.OnEnter(this.rangedWeaponIcon, this.OnWeaponMouseEnter);
			UIInteraction.OnLeave(this.rangedWeaponIcon, this.OnWeaponMouseLeave);
			UIInteraction.OnEnter(this.meleeWeaponIcon, this.OnWeaponMouseEnter);
			UIInteraction.OnLeave(this.meleeWeaponIcon, this.OnWeaponMouseLeave);
			UIInteraction.OnEnter(this.debuffIcon, this.OnBuffIconEnter);
			UIInteraction.OnLeave(this.debuffIcon, this.OnBuffIconLeave);
			UIInteraction.OnEnter(this.buffIcon, this.OnBuffIconEnter);
			UIInteraction.OnLeave(this.buffIcon, this.OnBuffIconLeave);
			UIInteraction.OnEnter(this.comboBuffIcon, this.OnBuffIconEnter);
			UIInteraction.OnLeave(this.comboBuffIcon, this.OnBuffIconLeave);
			UIInteraction.OnEnter(this.neutralIcon, this.OnBuffIconEnter);
			UIInteraction.OnLeave(this.neutralIcon, this.OnBuffIconLeave);
			UIInteraction.OnEnter(this.restingIcon, this.OnBuffIconEnter);
			UIInteraction.OnLeave(this.restingIcon, this.OnBuffIconLeave);
			UIInteraction.OnEnter(this.orderIcon, this.OnBuffIconEnter);
			UIInteraction.OnLeave(this.orderIcon, this.OnBuffIconLeave);

			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
			GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateActivation;
			WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);
			SurvivorManagerGameEntity.OnAgentAddedToOrder.AddListener(OnAgentOrdersChanged);
			SurvivorManagerGameEntity.OnAgentMissionChanged.AddListener(OnAgentOrdersChanged);
			SurvivorManagerGameEntity.OnAgentRemovedFromOrder.AddListener(OnAgentOrdersChanged);
			// The equipment event passes only the agent, so it is adapted with a null order; the
			// order argument isn't used anyway.
			SurvivorManagerGameEntity.OnAgentEquipmentChanged.AddListener(x => OnAgentOrdersChanged(x, null));
			DomainGameEntity.OnPreDomainUnload.AddListener(OnDomainUnload);

			// Local transform values are captured before the loop so that each clone sits at the
			// same offset from its photo as the template does from its own.
			if (isTemplate) {
				isTemplate = false;
				Vector3 localPos = this.transform.localPosition;
				Quaternion localRot = this.transform.localRotation;
				Vector3 localScale = this.transform.localScale;
				foreach (PhotoWorldControl ctrl in otherPhotoControls) {
					if (ctrl == photoControl) {
						continue;
					}

					AgentStatus status = Instantiate(this, false);
					status.photoControl = ctrl;
					// Reparenting keeps world position, so the captured local values are written
					// back afterwards.
					status.transform.SetParent(ctrl.transform, true);
					status.transform.localPosition = localPos;
					status.transform.localRotation = localRot;
					status.transform.localScale = localScale;
				}
			}

			allAgentStatusControls.Add(this);
		}

		/// <summary>
		/// Ignores events for other agents, then defers the refresh to the next update frame; for
		/// example, an order change and a mission change in the same frame lead to a single
		/// UpdateStatus.
		/// </summary>
		private void OnAgentOrdersChanged(AgentWorldData agent, Order order) {
			if (updateQueued) {
				return;
			}

			if (photoControl == null) {
				return;
			}

			if (photoControl.Entity.WorldData == null) {
				return;
			}

			if (photoControl.Entity.WorldData != agent) {
				return;
			}

			updateQueued = true;
			Events.ScheduleActionForNextUpdateFrame(() => UpdateStatus(agent));
		}

		/// <summary>
		/// The dossier state hides the strip; otherwise raycasting is enabled only in the map,
		/// order detail and item detail states, so the icons respond to hover only there.
		/// </summary>
		private void GameStateManager_OnGameStateActivation(GameState gameState) {
			if (!DomainGameEntity.IsDomainLoaded) {
				return;
			}

			if (gameState is DossierWorldGameState) {
				GameObjects.Deactivate(gameObject);
				return;
			}

			GetComponent<DalrolinGraphicRaycaster>().enabled = (gameState is MapWorldGameState || gameState is OrderDetailWorldGameState || gameState is ItemDetailWorldGameState);
			GameObjects.Activate(gameObject);
			UpdateStatus(photoControl.Entity.WorldData);
		}

		private void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData) {
			UpdateStatus(photoControl.Entity.WorldData);
		}

		/// <summary>
		/// Passing null hides every icon and clears lastAgent, so the hover handlers do nothing
		/// until the next refresh.
		/// </summary>
		private void OnDomainUnload() {
			UpdateStatus(null);
		}

		/// <summary>
		/// Rebuilds all icons and the tooltip from scratch; a null or dead agent hides everything
		/// and leaves the tooltip empty.
		/// </summary>
		private void UpdateStatus(AgentWorldData agent) {
			lastAgent = agent;
			tooltipText = "";
			updateQueued = false;
			if (agent == null || agent.Status.IsDead) {
				GameObjects.Deactivate(rangedWeaponIcon.gameObject);
				GameObjects.Deactivate(meleeWeaponIcon.gameObject);
				GameObjects.Deactivate(debuffIcon.gameObject);
				GameObjects.Deactivate(buffIcon.gameObject);
				// The combo icon is toggled through its parent object, unlike the other icons.
				GameObjects.Deactivate(comboBuffIcon.transform.parent.gameObject);
				GameObjects.Deactivate(neutralIcon.gameObject);
				GameObjects.Deactivate(restingIcon.gameObject);
				GameObjects.Deactivate(restingBuffIcon.gameObject);
				GameObjects.Deactivate(restingDebuffIcon.gameObject);
				GameObjects.Deactivate(orderIcon.gameObject);
			} else {
				ArtifactWorldData primaryItem = agent.Personal.Dossier.GetPrimaryItem();
				if (primaryItem == null) {
					GameObjects.Deactivate(rangedWeaponIcon.gameObject);
					GameObjects.Deactivate(meleeWeaponIcon.gameObject);
				} else {
					SurvivorManagerGameEntity.Equipment.WeaponTypes weaponType = SurvivorManagerGameEntity.Equipment.GetWeaponTypeForItem(primaryItem);
					switch (weaponType) {
						case SurvivorManagerGameEntity.Equipment.WeaponTypes.Ranged:
							GameObjects.Activate(rangedWeaponIcon.gameObject);
							GameObjects.Deactivate(meleeWeaponIcon.gameObject);
							break;

						case SurvivorManagerGameEntity.Equipment.WeaponTypes.Melee:
							GameObjects.Deactivate(rangedWeaponIcon.gameObject);
							GameObjects.Activate(meleeWeaponIcon.gameObject);
							break;

						default:
							GameObjects.Deactivate(rangedWeaponIcon.gameObject);
							GameObjects.Deactivate(meleeWeaponIcon.gameObject);
							break;
					}
				}

				// Pooled list with an initial capacity of 8; disposing it through using returns it
				// to the pool.
				using (PooledList<StatusData> effects = PooledList<StatusData>.GetFreeCollection(8)) {
					int positiveCount, negativeCount, neutralCount;
					GetAllStatusEffectsForAgent(lastAgent, effects, out positiveCount, out negativeCount, out neutralCount);
					if (effects.Count > 0) {
						using (SharedStringBuilder builder = SharedStringBuilder.GetSharedStringBuilder()) {
							// Effects with the same name are collapsed to one, then ordered by
							// start time with the newest first.
							using (Query<StatusData> sortedEffects = effects.ToQuery().DistinctBy(x => x.Name).OrderByDescending(x => x.Age)) {
								// At most 5 names are listed. With 7 effects, i = 0 to 2 append ",
								// ", i = 3 appends ", " because 2 are hidden, giving "A, b, c, d,
								// e and 2 more.". With 3 effects, the result is "A, b and c.".
								int displayedCount = Mathf.Min(5, sortedEffects.Count);
								int hiddenCount = Mathf.Max(0, sortedEffects.Count - 5);
								for (int i = 0; i < displayedCount; i++) {
									StatusData data = sortedEffects[i];
									// Only the first name keeps its casing and later names are
									// lowercased, so the list reads as one sentence; good and bad
									// effects are wrapped in green or red colour tags.
									if (data.BuffType == Buff_NEUTRAL) {
										builder.Append(i == 0 ? sortedEffects[i].Name : sortedEffects[i].Name.ToLower());
									} else if (data.BuffType == Buff_GOOD) {
										builder.Append($"<#00FF00>{(i == 0 ? sortedEffects[i].Name : sortedEffects[i].Name.ToLower())}</color>");
									} else if (data.BuffType == Buff_BAD) {
										builder.Append($"<#FF0000>{(i == 0 ? sortedEffects[i].Name : sortedEffects[i].Name.ToLower())}</color>");
									}
									if (i < displayedCount - 2) {
										builder.Append(", ");
									} else if (i == displayedCount - 2) {
										builder.Append(hiddenCount == 0 ? " and " : ", ");
									}
								}
								if (hiddenCount > 0) {
									builder.AppendFormat(" and {0} more.", hiddenCount);
								} else {
									builder.Append(".");
								}
								tooltipText = builder.ToString();
							}
						}
					}

					// While resting, only the resting icon shows, with small markers for any good
					// or bad effects; the sentence about resting goes after the effect list, with
					// a space when that list isn't empty.
					if (lastAgent.Status.IsResting) {
						GameObjects.Activate(restingIcon.gameObject);
						GameObjects.SetActiveChecked(restingBuffIcon.gameObject, (positiveCount > 0));
						GameObjects.SetActiveChecked(restingDebuffIcon.gameObject, (negativeCount > 0));
						GameObjects.Deactivate(comboBuffIcon.transform.parent.gameObject);
						GameObjects.Deactivate(neutralIcon.gameObject);
						GameObjects.Deactivate(buffIcon.gameObject);
						GameObjects.Deactivate(debuffIcon.gameObject);
						GameObjects.Deactivate(orderIcon.gameObject);

						if (string.IsNullOrEmpty(tooltipText)) {
							tooltipText += $"{lastAgent.Identity.FirstName} is resting.";
						} else {
							tooltipText += $" {lastAgent.Identity.FirstName} is resting.";
						}
					} else {
						GameObjects.Deactivate(restingIcon.gameObject);
						GameObjects.Deactivate(restingBuffIcon.gameObject);
						GameObjects.Deactivate(restingDebuffIcon.gameObject);

						GameObjects.Deactivate(comboBuffIcon.transform.parent.gameObject);
						GameObjects.Deactivate(neutralIcon.gameObject);
						GameObjects.Deactivate(buffIcon.gameObject);
						GameObjects.Deactivate(debuffIcon.gameObject);
						GameObjects.Deactivate(orderIcon.gameObject);

						// Looks for an order at the agent's location that has the agent assigned,
						// then for a mission. If neither exists, or there is no location, the flag
						// stays REST and the gerund stays "busy".
						var location = lastAgent.Place.CurrentLocation;
						var flag = OrderTemplate.Flags.REST;
						string gerund = "busy";
						if (location != null) {
							var order = location.Orders.AllOrders.FirstOrDefault(x => x.Assigned.Contains(lastAgent));
							var mission = location.MissionController.MissionsHere.FirstOrDefault(x => x.Assigned.Contains(lastAgent));
							flag = (order != null ? order.Template.Flag : (mission != null ? mission.Template.Flag : OrderTemplate.Flags.REST));
							gerund = (order != null ? order.Template.Gerund : (mission != null ? mission.Template.Gerund : "busy"));
						}

						// For any non-REST task, the order icon shows with that task's sprite and
						// the same good and bad markers used while resting.
						if (flag != OrderTemplate.Flags.REST) {
							GameObjects.Activate(orderIcon.gameObject);
							orderIcon.sprite = OrdersGridUserInterfaceObject.GetSpriteForOrder(flag);
							GameObjects.SetActiveChecked(restingBuffIcon.gameObject, (positiveCount > 0));
							GameObjects.SetActiveChecked(restingDebuffIcon.gameObject, (negativeCount > 0));

							if (string.IsNullOrEmpty(tooltipText)) {
								tooltipText += $"{lastAgent.Identity.FirstName} is {gerund}.";
							} else {
								tooltipText += $" {lastAgent.Identity.FirstName} is {gerund}.";
							}
						} else {
							// With no task, one icon is chosen from the counts: good and bad
							// together gives combo (2 and 1 shows combo), only good gives buff,
							// only bad gives debuff, only neutral gives neutral, and none shows
							// nothing.
							GameObjects.Deactivate(orderIcon.gameObject);

							GameObjects.SetActiveChecked(comboBuffIcon.transform.parent.gameObject, (positiveCount > 0 && negativeCount > 0));
							GameObjects.SetActiveChecked(neutralIcon.gameObject, (positiveCount == 0 && negativeCount == 0 && neutralCount > 0));
							GameObjects.SetActiveChecked(buffIcon.gameObject, (positiveCount > 0 && negativeCount == 0));
							GameObjects.SetActiveChecked(debuffIcon.gameObject, (positiveCount == 0 && negativeCount > 0));
						}
					}
				}
			}
		}

		private void OnWeaponMouseEnter(PointerEventData eventData) {
			if (lastAgent == null) {
				return;
			}

			ArtifactWorldData primaryItem = lastAgent.Personal.Dossier.GetPrimaryItem();
			if (primaryItem == null) {
				return;
			}

			ItemDetailsTooltip.Show(primaryItem, false, "");
		}

		private void OnWeaponMouseLeave(PointerEventData eventData) {
			ItemDetailsTooltip.Hide(false);
		}

		/// <summary>
		/// Counts are tallied before duplicate names are removed, so two modifiers with the same
		/// name add 2 to a count but show once in the tooltip. Each Add stores a copy of the
		/// struct, so reusing data across iterations doesn't overwrite earlier entries.
		/// </summary>
		private static void GetAllStatusEffectsForAgent(AgentWorldData agent, List<StatusData> effects, out int positiveCount, out int negativeCount, out int neutralCount) {
			positiveCount = 0;
			negativeCount = 0;
			neutralCount = 0;

			if (agent == null) {
				return;
			}

			StatusData data = new StatusData();
			foreach (Modifier modifier in agent.Status.Modifiers.GetMods()) {
				data.Name = modifier.Name;
				data.Age = agent.Status.Modifiers.GetModStartTime(modifier.Flag);
				switch (modifier.Category) {
					case Assets.Scripts.WorldData.Modifiers.Modifier.Categories.VERY_GOOD:
					case Assets.Scripts.WorldData.Modifiers.Modifier.Categories.GOOD:
						data.BuffType = Buff_GOOD;
						positiveCount++;
						break;

					case Assets.Scripts.WorldData.Modifiers.Modifier.Categories.VERY_BAD:
					case Assets.Scripts.WorldData.Modifiers.Modifier.Categories.BAD:
						data.BuffType = Buff_BAD;
						negativeCount++;
						break;

					// Any category not listed above is counted as neutral.
					default:
					case Assets.Scripts.WorldData.Modifiers.Modifier.Categories.NEUTRAL:
						data.BuffType = Buff_NEUTRAL;
						neutralCount++;
						break;
				}
				effects.Add(data);
			}

			// Injuries are always counted as bad effects, and their start time sorts them with the
			// modifiers.
			foreach (Injury injury in agent.Status.GetInjuries()) {
				data.Name = injury.Name;
				data.Age = injury.StartTime;
				data.BuffType = Buff_BAD;
				effects.Add(data);
				negativeCount++;
			}
		}

		/// <summary>
		/// Shows nothing when there is no agent or when the last refresh built no text.
		/// </summary>
		private void OnBuffIconEnter(PointerEventData eventData) {
			if (lastAgent == null) {
				return;
			}

			if (string.IsNullOrEmpty(tooltipText)) {
				return;
			}

			GenericTooltip.Show("Recent effects & injuries", tooltipText);
		}

		private void OnBuffIconLeave(PointerEventData eventData) {
			GenericTooltip.Hide(false);
		}

		/// <summary>
		/// Age holds the time an effect started, not a duration; a larger value means a more recent
		/// effect.
		/// </summary>
		private struct StatusData {
			public string Name;
			public DateTime Age;
			public int BuffType;
		}

		#endregion
	}
}
