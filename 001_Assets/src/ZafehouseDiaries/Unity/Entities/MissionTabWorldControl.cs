/*
 * Drives a pool of five mission tabs on the map, each showing one pending outgoing mission of the
 * player's survivors with its destination icon, mission type, and an alert when the group is
 * overweight or lacks ammunition. The first tab to start builds the pool by cloning itself and
 * subscribes the static handlers to agent-order changes, game-state activation and the end of a
 * watch. Each of those handlers calls UpdateTabs, which links tabs to missions in pool order and
 * hides the rest. ConfigureFromMission caches the weight and ammo state that tooltips and
 * AreMissionsValid read later. Hovering a tab shows its tooltip and makes the mission's agent
 * tokens glow, and clicks change, cancel or plan the linked mission.
 */
namespace ZafehouseDiaries.Unity.Entities
{
	using System;
	using System.Collections.Generic;
	using Assets.Scripts.Extensions;
	using Assets.Scripts.WorldData.Agents;
	using Assets.Scripts.WorldData.Artifacts;
	using Assets.Scripts.WorldData.Orders;
	using Assets.Scripts.WorldData.Orders.Missions;
	using Assets.Scripts.WorldData.Templates.Artifacts;
	using DG.Tweening;
	using Dalrolin.Linq;
	using Dalrolin.Text;
	using Dalrolin.Unity;
	using Dalrolin.Unity.Entities;
	using Dalrolin.Unity.GameStates;
	using Dalrolin.Unity.UserInterface;
	using UnityEngine;
	using UnityEngine.UI;
	using ZafehouseDiaries.GameStates;
	using ZafehouseDiaries.Unity.UserInterface;
	
	public class MissionTabWorldControl : WorldControl
	{
		public enum InvalidMissionReasons
		{
			None,
			Overweight
		}

		public Mission LinkedMission { get; private set; }

		/// <summary>
		/// Set by the first tab to start, so later tabs neither clone themselves nor subscribe the
		/// handlers again.
		/// </summary>
		private static bool managerInitialised;
		/// <summary>
		/// Holds the template plus its four clones; UpdateTabs fills them in this list order, so at
		/// most five missions can be shown at once.
		/// </summary>
		private static List<MissionTabWorldControl> allMissionTabs = new List<MissionTabWorldControl>();
		
		[SerializeField]
		DalrolinImage locationToImage;
		[SerializeField]
		Image missionTypeImage;
		[SerializeField]
		Sprite breachSprite;
		[SerializeField]
		Sprite investigateSprite;
		[SerializeField]
		Sprite snipeSprite;
		[SerializeField]
		Sprite encumberedSprite;
		[SerializeField]
		Sprite noAmmoSprite;

		Sequence alertTween;

		/// <summary>
		/// Cached by ConfigureFromMission for the tooltip. hasNoAmmo is only set when the group is
		/// not overweight, because the encumbered alert takes priority.
		/// </summary>
		Mission.EncumbranceLevels weightLevel;
		bool hasNoAmmo;
		/// <summary>
		/// Records that this tab turned the glow on, so the glow is switched on once when the
		/// pointer enters and cleared once when it leaves, rather than every frame.
		/// </summary>
		bool glowSetByTab;

		private static void InitialiseManager(MissionTabWorldControl template)
		{
			if (managerInitialised)
			{
				return;
			}
			
			// Set a mission tab pool of items like equippables.
			// This is neater than doing a grid layout for changing sizes.
			allMissionTabs.Add(template);
			
			// The depth of the template's mesh along z sets the spacing between stacked tabs.
			Bounds bounds = template.GetComponent<MeshRenderer>().bounds;
			
			// Starts at 1 because the template itself is slot 0, which gives four clones.
			for (int i = 1; i < 5; ++i)
			{
				MissionTabWorldControl newTab = MonoBehaviourBase.Instantiate(template, false);
				newTab.transform.parent = template.transform.parent;
				newTab.transform.localRotation = template.transform.localRotation;
				newTab.transform.localPosition = template.transform.localPosition;
				// Each clone is pushed down along the tab's up axis by one tab depth plus a 0.0025
				// gap per index. For example, a 0.1 deep mesh at i = 2 gives an offset of 0.205.
				Vector3 offsetVector = newTab.transform.up * (bounds.size.z + 0.0025f) * i;
				newTab.transform.localPosition -= offsetVector;
				allMissionTabs.Add(newTab);
			}
			
			// The handlers are static, so one subscription serves every tab in the pool.
			SurvivorManagerGameEntity.OnAgentAddedToOrder.AddListener(OnAgentAddedToOrder);
			SurvivorManagerGameEntity.OnAgentRemovedFromOrder.AddListener(OnAgentRemovedFromOrder);
			SurvivorManagerGameEntity.OnAgentMissionChanged.AddListener(OnMissionChanged);
			
			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
			GameStateManager.OnGameStateReactivation += GameStateManager_OnGameStateReactivation;
			
			WatchGameEntity.OnWatchEndTimeAcceleration.AddListener(OnWatchEnd);
			
			managerInitialised = true;
		}

		public static bool TryGetMissionTabForAgentOnMission(AgentWorldData agent, out MissionTabWorldControl missionTab)
		{
			missionTab = null;
			if (agent == null)
			{
				throw new ArgumentNullException("Agent cannot be null.");
			}
			
			foreach (MissionTabWorldControl sceneMissionTab in allMissionTabs)
			{
				// Only visible, linked tabs are searched, and the first match in pool order wins.
				if (sceneMissionTab.LinkedMission != null && sceneMissionTab.gameObject.activeSelf)
				{
					if (sceneMissionTab.LinkedMission.Assigned.Contains(agent))
					{
						missionTab = sceneMissionTab;
						return true;
					}
				}
			}
			
			return false;
		}

		public static void ShowTooltipForMission(MissionTabWorldControl missionTab)
		{
			ShowTooltipForMission(missionTab.LinkedMission, missionTab.weightLevel, missionTab.hasNoAmmo);
		}

		public static void ShowTooltipForMission(Mission mission, Mission.EncumbranceLevels weightLevel, bool hasNoAmmo = false)
		{
			if (mission == null)
			{
				return;
			}
			
			string missionType = "";
			if (mission is Breach)
			{
				missionType = "Breach";
			}
			else if (mission is Investigate)
			{
				missionType = "Investigate";
			}
			using (SharedStringBuilder stringBuilder = SharedStringBuilder.GetSharedStringBuilder())
			{
				stringBuilder.Append(mission.Assigned.FirstNames(true));
				// Uses "is" for a single agent and "are" otherwise.
				stringBuilder.Append((mission.Assigned.Count == 1) ? " is " : " are ");
				if (mission is Breach)
				{
					stringBuilder.Append("breaching ");
				}
				else if (mission is Investigate)
				{
					stringBuilder.Append("investigating ");
				}
				stringBuilder.Append(OrdersGridUserInterfaceObject.GetLocationNameAndAddressSafe(mission.Destination));
				stringBuilder.Append(".");
				
				// IMMOVABLE blocks the mission; any other level that is not NORMAL only slows the
				// group.
				if (weightLevel == Mission.EncumbranceLevels.IMMOVABLE)
				{
					stringBuilder.AppendLines(2);
					stringBuilder.Append("<#FF0000>This group is carrying too much. To continue, you must remove some cargo.</color>");
				}
				else if (weightLevel != Mission.EncumbranceLevels.NORMAL)
				{
					stringBuilder.AppendLines(2);
					stringBuilder.Append("<#FF0000>This group is overburdened and will suffer a penalty to its movement speed.</color>");
				}
				
				if (hasNoAmmo)
				{
					// The blank-line gap is only added here when no weight warning was written
					// before this text.
					if (weightLevel == Mission.EncumbranceLevels.NORMAL)
					{
						stringBuilder.AppendLines(2);
					}
					stringBuilder.Append("<#FF0000>This group has no ammunition for some of their weapons.</color>");
				}
				
				string tooltip = stringBuilder.ToString();
				GenericTooltip.Show(missionType, tooltip);
			}
		}

		/// <summary>
		/// Reads the weight level cached by the last ConfigureFromMission of each tab still linked
		/// to a mission (hidden ones included), so it is only as current as the last UpdateTabs.
		/// </summary>
		public static InvalidMissionReasons AreMissionsValid()
		{
			if (allMissionTabs.Any(x => x.LinkedMission != null && x.weightLevel == Mission.EncumbranceLevels.IMMOVABLE))
			{
				return InvalidMissionReasons.Overweight;
			}
			
			return InvalidMissionReasons.None;
		}

		public static void HideMissionTooltip(bool immediate = false)
		{
			GenericTooltip.Hide(immediate);
		}

		private static void OnAgentAddedToOrder(AgentWorldData agent, Order order)
		{
			// Changes made outside the map state are ignored here, because activating the map
			// state refreshes the tabs anyway.
			if (GameStateManager.IsGameStateActive<MapWorldGameState>())
			{
				UpdateTabs();
			}
		}

		private static void OnAgentRemovedFromOrder(AgentWorldData agent, Order order)
		{
			if (GameStateManager.IsGameStateActive<MapWorldGameState>())
			{
				UpdateTabs();
			}
		}

		private static void OnMissionChanged(AgentWorldData agent, Order order)
		{
			if (GameStateManager.IsGameStateActive<MapWorldGameState>())
			{
				UpdateTabs();
			}
		}
		
		private static void GameStateManager_OnGameStateReactivation(GameState gameState)
		{
			if (gameState is MapWorldGameState)
			{
				UpdateTabs();
			}
			else
			{
				HideMissionTooltip(true);
				// Leaving the map hides every tab together with its tooltip.
				allMissionTabs.ForEach(x => x.gameObject.Deactivate());
			}
		}

		private static void GameStateManager_OnGameStateActivation(GameState gameState)
		{
			if (gameState is MapWorldGameState)
			{
				UpdateTabs();
			}
			else
			{
				HideMissionTooltip(true);
				allMissionTabs.ForEach(x => x.gameObject.Deactivate());
			}
		}

		private static void OnWatchEnd(WatchGameEntity.WatchAccelerationData watchData)
		{
			// Refreshes only when the watch reports that its acceleration has finished.
			if (watchData.IsAccelerationFinished)
			{
				UpdateTabs();
			}
		}
		
		public override void OnUserInterfaceObjectUpdate()
		{
			base.OnUserInterfaceObjectUpdate();
			
			// An unlinked tab, or one whose mission has no agents, gets no tooltip or glow.
			if (LinkedMission == null || LinkedMission.Assigned.Count == 0)
			{
				return;
			}
			
			// Hover feedback is suppressed while the mission select tooltip is open; every click
			// handler below applies the same check.
			if (Singleton<MissionSelectTooltip>.Instance.IsVisible)
			{
				return;
			}
			
			// Shows the tooltip again on any frame the pointer is over the tab and no generic
			// tooltip is visible, for example after another control has hidden it.
			if (IsMouseOver && !Singleton<GenericTooltip>.Instance.IsVisible)
			{
				ShowTooltipForMission(this);
			}
			
			if (IsMouseOver && !glowSetByTab)
			{
				// Picks out the agent-token entities whose agent is assigned to this mission, then
				// lights both those tokens and their route lines along with the tab.
				var agentsOnMission = GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>().Where(x => x.UserInterface is AgentTokenWorldControl && LinkedMission.Assigned.Contains(x.WorldData)).Consume();
				foreach (AgentTokenGameEntity agentTokenGameEntity in agentsOnMission)
				{
					AgentTokenWorldControl agentWorldControl = agentTokenGameEntity.UserInterface as AgentTokenWorldControl;
					agentWorldControl.Glow = true;
					agentWorldControl.GlowRouteLine = true;
				}
				Glow = true;
				glowSetByTab = true;
			}
			else if (!IsMouseOver && glowSetByTab)
			{
				// Turns the same glows off by querying the mission's assigned agents again.
				var agentsOnMission = GameEntityManager.GetEntitiesOfType<AgentTokenGameEntity>().Where(x => x.UserInterface is AgentTokenWorldControl && LinkedMission.Assigned.Contains(x.WorldData)).Consume();
				foreach (AgentTokenGameEntity agentTokenGameEntity in agentsOnMission)
				{
					AgentTokenWorldControl agentWorldControl = agentTokenGameEntity.UserInterface as AgentTokenWorldControl;
					agentWorldControl.Glow = false;
					agentWorldControl.GlowRouteLine = false;
				}
				Glow = false;
				glowSetByTab = false;
			}
		}

		private static void UpdateTabs()
		{
			// There is nothing to show before a domain has loaded.
			if (!DomainGameEntity.IsDomainLoaded)
			{
				return;
			}
			
			// Gathers missions from every survivor's current location that are pending, not
			// returning and have at least one assigned agent. The results are collapsed into a
			// set, so a mission reached through several survivors at one location appears only
			// once.
			IEnumerator<Mission> missionsHereWithAgent = DomainGameEntity.CurrentModel.Player.Survivors.ToQuery().SelectMany(x => x.Place.CurrentLocation.MissionController.MissionsHere).Where(x => !x.IsReturning && x.Status == Mission.Statuses.PENDING && x.Assigned.Count > 0).ToHashSet(null, true).GetEnumerator();
			
			foreach (MissionTabWorldControl tab in allMissionTabs)
			{
				// Once the missions run out, each remaining tab is unlinked and hidden; any
				// mission beyond the fifth gets no tab.
				if (!missionsHereWithAgent.MoveNext())
				{
					tab.LinkedMission = null;
					tab.gameObject.Deactivate();
					continue;
				}
				
				tab.gameObject.Activate();
				tab.ConfigureFromMission(missionsHereWithAgent.Current);
			}
		}
		
		protected override void OnWorldControlStart()
		{
			base.OnWorldControlStart();
			// Every tab calls this method, but only the first one does the pool setup. Each tab
			// stays hidden until UpdateTabs links a mission to it.
			InitialiseManager(this);
			this.gameObject.Deactivate();
		}
		
		public void ConfigureFromMission(Mission mission)
		{
			if (mission == null)
			{
				throw new ArgumentNullException("Mission cannot be null.");
			}
			
			// Clears the alert tween left from the previously linked mission before the tab is
			// restyled.
			TweenUtilities.NullTween(ref alertTween);
			LinkedMission = mission;
			
			LocationGameEntity originEntity = MapGameEntity.WorldDataToEntity(mission.Origin);
			LocationGameEntity destinationEntity = MapGameEntity.WorldDataToEntity(mission.Destination);

			// House destinations use the location's icon on white, while other places use its
			// symbol tinted black.
			bool showNormal = mission.Destination.Flag == Assets.Scripts.WorldData.Templates.Places.LocationTemplate.Flags.HOUSE;

			locationToImage.sprite = showNormal ? destinationEntity.UserInterface.LocationIcon.sprite : destinationEntity.UserInterface.LocationSymbol.sprite;
			
			int noAmmoCount = 0;
			// Counts the assigned agents whose primary item is a ranged weapon with no usable
			// ammunition among the mission's cargo and inventory.
			foreach (var agent in mission.Assigned)
			{
				var artifact = agent.Personal.Dossier.GetPrimaryItem();
				if (artifact != null && SurvivorManagerGameEntity.Equipment.GetWeaponTypeForItem(agent.Personal.Dossier.GetPrimaryItem()) == SurvivorManagerGameEntity.Equipment.WeaponTypes.Ranged)
				{
					using (var availableAmmo = mission.CargoPlusInventory.Where(x => x.Template.PrimaryCategory == ArtifactCategory.Flags.AMMUNITION))
					{
						// A summed accumulation of zero means none of the available ammunition
						// fits this weapon.
						if (artifact.ConsumablesAnyAvailable(availableAmmo).ToQuery().Sum(x => x.Accumulation, true) == 0)
						{
							++noAmmoCount;
						}
					}
				}
			}
			
			bool isAlerted = false;
			
			weightLevel = mission.EncumbranceLevel;
			hasNoAmmo = false;
			// Encumbrance outranks missing ammo, so only one alert icon is shown.
			if (weightLevel != Mission.EncumbranceLevels.NORMAL)
			{
				locationToImage.sprite = encumberedSprite;
				locationToImage.color = new Color(0.4f, 0.0f, 0.0f);
				isAlerted = true;
			}
			else if (noAmmoCount > 0)
			{
				locationToImage.sprite = noAmmoSprite;
				locationToImage.color = new Color(0.4f, 0.0f, 0.0f);
				isAlerted = true;
				hasNoAmmo = true;
			}
			else
			{
				locationToImage.color = showNormal ? Color.white : Color.black;
			}
			
			if (isAlerted)
			{
				alertTween = DOTween.Sequence();
				Color startColour = locationToImage.color;
				// Pulses from the dark red halfway to white in 0.5 s and back again in 1 s. It
				// loops without end (-1) until the next ConfigureFromMission clears it.
				alertTween.Append(locationToImage.DOColor(Color.Lerp(startColour, Color.white, 0.5f), 0.5f).SetEase(Ease.InOutSine));
				alertTween.Append(locationToImage.DOColor(startColour, 1.0f).SetEase(Ease.InOutSine));
				alertTween.SetLoops(-1);
			}
			
			UIButton button = missionTypeImage.GetComponent<UIButton>();
			if (button != null)
			{
				button.SetTooltip(string.Empty, "Toggle between investigate / snipe / breach.", true);
			}
			
			if (mission is Investigate)
			{
				// Investigate missions in assault mode use the snipe icon.
				missionTypeImage.sprite = (mission as Investigate).IsAssault ? snipeSprite : investigateSprite;
			}
			else if (mission is Breach)
			{
				missionTypeImage.sprite = breachSprite;
			}
		}
		
		public void OnChangeMissionTypeClicked()
		{
			if (!this.gameObject.activeSelf)
			{
				return;
			}
			
			if (Singleton<MissionSelectTooltip>.Instance.IsVisible)
			{
				return;
			}
			
			if (LinkedMission != null)
			{
				Mission newMission;
				OrderTemplate.Flags missionType = OrderTemplate.Flags.INVESTIGATE;
				
				// Cycles breach, then investigate, then snipe. Investigate becomes snipe by
				// setting IsAssault while keeping the investigate type; snipe becomes breach and
				// clears IsAssault.
				switch (LinkedMission.Template.Flag)
				{
				case OrderTemplate.Flags.BREACH:
					missionType = OrderTemplate.Flags.INVESTIGATE;
					break;
				
				case OrderTemplate.Flags.INVESTIGATE:
					Investigate investigation = LinkedMission as Investigate;
					if (investigation != null)
					{
						if (!investigation.IsAssault)
						{
							missionType = OrderTemplate.Flags.INVESTIGATE;
							investigation.IsAssault = true;
						}
						else
						{
							missionType = OrderTemplate.Flags.BREACH;
							investigation.IsAssault = false;
						}
					}
					break;
				}
				
				// The tab is reconfigured from the mission object that ChangeMissionType returns,
				// not from the old one.
				newMission = SurvivorManagerGameEntity.Orders.ChangeMissionType(LinkedMission, missionType, false);
				ConfigureFromMission(newMission);
			}
		}
		
		public void OnCancelMissionClicked()
		{
			if (LinkedMission == null)
			{
				return;
			}
			
			if (Singleton<MissionSelectTooltip>.Instance.IsVisible)
			{
				return;
			}
			
			SurvivorManagerGameEntity.Orders.CancelMission(LinkedMission);
			// Hides both kinds of tooltip at once, so no text about the cancelled mission stays on
			// screen.
			GenericTooltip.Hide(true);
			GenericTextTooltip.Hide(true);
		}
		
		public void OnConfigureMissionClicked()
		{
			if (LinkedMission == null)
			{
				return;
			}
			
			if (Singleton<MissionSelectTooltip>.Instance.IsVisible)
			{
				return;
			}
			
			MissionPlanningWorldControl.DisplayMissionPlanner(LinkedMission);
			GenericTooltip.Hide(true);
			GenericTextTooltip.Hide(true);
		}
		
		protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
		{
			base.OnUserInterfaceObjectMouseButtonDown(inputState);
			
			if (!inputState.LeftMouseButton)
			{
				return;
			}
			
			if (LinkedMission == null)
			{
				return;
			}
			
			if (Singleton<MissionSelectTooltip>.Instance.IsVisible)
			{
				return;
			}
			
			// A left click opens the same planner as the configure button, and plays a click sound
			// first.
			UserInterfaceManager.PlayInterfaceClick();
			MissionPlanningWorldControl.DisplayMissionPlanner(LinkedMission);
		}
		
		protected override void OnUserInterfaceObjectMouseEnter()
		{
			base.OnUserInterfaceObjectMouseEnter();
			
			if (Singleton<MissionSelectTooltip>.Instance.IsVisible)
			{
				return;
			}
			
			ShowTooltipForMission(this);
		}
		
		protected override void OnUserInterfaceObjectMouseExit()
		{
			base.OnUserInterfaceObjectMouseExit();
			
			// Uses the non-immediate hide, unlike the hides done on state changes.
			HideMissionTooltip(false);
		}
	}
}
