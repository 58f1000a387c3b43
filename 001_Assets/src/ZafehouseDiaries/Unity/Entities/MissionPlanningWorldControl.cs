/*
 * Runs the mission-planning screen for one pending mission, which is found again on each access
 * from a static origin and destination pair. DisplayMissionPlanner stores that pair and switches
 * to the planning game state; the activation handler then calls Show, and deactivation calls Hide,
 * which clears the pair. UpdateUI is the central refresh: it rebuilds the "Leave behind" and
 * "Bring with" rich-text lists, the capacity bar, the equip controls and the risk display. Each
 * list writes numbered TextMeshPro link tags whose numbers key an ItemLinkData dictionary, and
 * clicks and hovers are resolved through that dictionary to cargo moves, equipping or tooltips.
 * Equip mode is static state shared by the static helpers and is cleared on most interactions.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using static Assets.Scripts.WorldData.Agents.InventoryData;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places;
using Dalrolin.Collections.Generic;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Cameras;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.UserInterface;
using Debug = Dalrolin.Unity.Debugging;
using MapCamera = ZafehouseDiaries.Unity.Cameras.MapCamera;

namespace ZafehouseDiaries.Unity.Entities {
	/// <summary>
	/// Planning-screen controller; the static members are shared so other controls can reuse the
	/// item-list and equip helpers with their own lists and link dictionaries.
	/// </summary>
	public class MissionPlanningWorldControl : WorldControl<MissionPlanningGameEntity> {
		[SerializeField] private GameObject missionPlanningObjects;
		[SerializeField] private TextMeshProUGUI headingText;
		[SerializeField] private TextMeshProUGUI descriptionText;
		[SerializeField] private TextMeshProUGUI originTitle;
		[SerializeField] private TextMeshProUGUI originItemList;
		[SerializeField] private TextMeshProUGUI cargoTitle;
		[SerializeField] private TextMeshProUGUI cargoItemList;
		[SerializeField] private TextMeshProUGUI equipItemList;
		[SerializeField] private SpriteGraphBar capacityBar;
		[SerializeField] private SpriteGraphBar capacityToAddBar;
		[SerializeField] private UIButton cancelMissionButton;
		[SerializeField] private UIButton doneButton;
		[SerializeField] private TextMeshProUGUI doneButtonText;
		[SerializeField] private MissionAgentsBarWorldControl missionAgentsBar;
		[SerializeField] private TextMeshProUGUI riskTitle;
		[SerializeField] private TextMeshProUGUI riskText;
		[SerializeField] private List<Image> riskButtons;
		[SerializeField] private List<Image> riskSkulls;
		[SerializeField] private List<Image> riskLines;
		/// <summary>
		/// Captured from the first risk line at start so a lit line can get its colour back after
		/// being dimmed to translucent black.
		/// </summary>
		private Color riskLineColour;
		[SerializeField] private List<AgentEquipUserInterfaceObject> agentEquipControls;
		[SerializeField] private Image locationItemListUpArrow;
		[SerializeField] private Image locationItemListDownArrow;
		[SerializeField] private Image cargoItemListUpArrow;
		[SerializeField] private Image cargoItemListDownArrow;
		[SerializeField] private MissionPlanningMapWorldControl missionMap;
		[SerializeField] private UIButton overweightWarning;
		[SerializeField] private List<Image> overweightIcons;

		/// <summary>
		/// Link dictionaries map the number written into each &lt;link="n"&gt; tag to what a click
		/// on it means; GenerateItemList rebuilds them on each refresh, and their entries hold
		/// pooled sets that CleanLinkDatabase disposes.
		/// </summary>
		private Dictionary<int, ItemLinkData> originItemLinkDatabase = new Dictionary<int, ItemLinkData>();
		private Dictionary<int, ItemLinkData> cargoItemLinkDatabase = new Dictionary<int, ItemLinkData>();
		private Dictionary<int, ItemLinkData> equipItemLinkDatabase = new Dictionary<int, ItemLinkData>();

		/// <summary>
		/// Invoked by CancelEquipMode; this control listens to it and refreshes while the planning
		/// state is active.
		/// </summary>
		public static UnityEvent OnEquipModeCancellation = new UnityEvent();
		/// <summary>
		/// Invoked at the end of every SetRiskToLevel(int) call, which includes every UpdateUI.
		/// </summary>
		public static UnityEvent OnRiskLevelChanged = new UnityEvent();

		/// <summary>
		/// Order of category headings in generated lists; an artifact is listed only under its
		/// PrimaryCategory, so one whose primary category is missing here is not shown.
		/// </summary>
		private static readonly ArtifactCategory.Flags[] categoryOrder = {
			ArtifactCategory.Flags.WEAPON,
			ArtifactCategory.Flags.AMMUNITION,
			ArtifactCategory.Flags.PROTECTION,
			ArtifactCategory.Flags.TOOL,
			ArtifactCategory.Flags.MEDICAL,
			ArtifactCategory.Flags.INGREDIENT,
			ArtifactCategory.Flags.FOOD,
			ArtifactCategory.Flags.SPECIAL,
			ArtifactCategory.Flags.CLEANING,
			ArtifactCategory.Flags.WASTE,
			ArtifactCategory.Flags.FURNITURE,
			ArtifactCategory.Flags.GENERATOR,
			ArtifactCategory.Flags.DEFENSE,
			ArtifactCategory.Flags.NONE
		};

		/// <summary>
		/// Together these identify the mission being planned; SelectedMission searches for it, and
		/// Hide sets both back to null.
		/// </summary>
		public static Location SelectedMissionOrigin;
		public static Location SelectedMissionDestination;

		/// <summary>
		/// Depth cutoff passed to the post-process depth-black effect when the planner opens.
		/// </summary>
		private const float depthCutoff = 0.05f;

		/// <summary>
		/// Non-null while the user has picked an agent's slot; the next valid item click then
		/// equips that item. Static so the static click helpers can read it.
		/// </summary>
		private static EquipModeData activeEquipModeData;
		private static AgentEquipUserInterfaceObject currentEquipControl;

		/// <summary>
		/// Recomputed on every access: returns the origin's first BEFORE_EMBARK mission with both
		/// matching endpoints, or null if either endpoint is unset or no such mission exists, so a
		/// mission that has embarked is no longer found.
		/// </summary>
		public static Mission SelectedMission {
			get {
				if (SelectedMissionOrigin == null || SelectedMissionDestination == null) {
					return null;
				}
				return SelectedMissionOrigin.MissionController.MissionsHere
					.FirstOrDefault(x => x.Status == Mission.Statuses.BEFORE_EMBARK && x.Origin == SelectedMissionOrigin && x.Destination == SelectedMissionDestination, true);
			}
		}

		public static MissionPlanningWorldControl Instance => UserInterfaceManager.Controller<MissionPlanningWorldControl>.Instance;

		public static bool IsEquipModeActive => activeEquipModeData != null;

		/// <summary>
		/// Sets equip mode directly; unlike the empty-slot path in HandleAgentEquipping, it does
		/// not register an Escape handler.
		/// </summary>
		public static void SetEquipModeData(AgentWorldData agent, InventoryData.Slots slot) {
			activeEquipModeData = new EquipModeData(agent, slot);
		}

		public static void ClearEquipModeData() {
			activeEquipModeData = null;
		}

		/// <summary>
		/// Immutable pair of the agent being equipped and the slot being filled.
		/// </summary>
		private class EquipModeData {
			public readonly AgentWorldData Agent;
			public readonly InventoryData.Slots Slot;

			public EquipModeData(AgentWorldData agent, InventoryData.Slots slot) {
				Agent = agent;
				Slot = slot;
			}
		}

		/// <summary>
		/// One of three link kinds, chosen by constructor: an item group (artifacts of one name),
		/// an equip link (agent and slot, with a null artifact meaning an empty slot), or a
		/// mass-move category header. As a struct, copies share the same pooled set reference.
		/// </summary>
		public struct ItemLinkData {
			public readonly bool IsDisabled;
			public readonly bool IsOverweight;
			public PooledHashSet<ArtifactWorldData> Artifacts => artifactsInternal;
			public readonly AgentWorldData KeyAgent;
			public readonly ArtifactWorldData KeyArtifact;
			public readonly InventoryData.Slots EquipSlot;
			/// <summary>
			/// Item and mass-move links leave the agent null and the slot CARGO, so only the
			/// agent-and-slot constructor can produce true here.
			/// </summary>
			public bool IsEquipLink => KeyAgent != null && EquipSlot != InventoryData.Slots.CARGO;
			public readonly ArtifactCategory.Flags MassMoveCategory;
			public readonly bool IsMassMoveShortcut;

			private PooledHashSet<ArtifactWorldData> artifactsInternal;

			/// <summary>
			/// The link takes the set of all same-named artifacts and releases it in Dispose.
			/// </summary>
			public ItemLinkData(bool disabled, ArtifactWorldData key, PooledHashSet<ArtifactWorldData> artifacts, bool overweight) {
				IsDisabled = disabled;
				IsOverweight = overweight;
				artifactsInternal = artifacts;
				KeyArtifact = key;
				KeyAgent = null;
				EquipSlot = InventoryData.Slots.CARGO;
				IsMassMoveShortcut = false;
				MassMoveCategory = ArtifactCategory.Flags.NONE;
			}

			/// <summary>
			/// A null key marks an empty slot, which HandleAgentEquipping turns into entering equip
			/// mode for that agent and slot.
			/// </summary>
			public ItemLinkData(AgentWorldData agent, ArtifactWorldData key, InventoryData.Slots slot) {
				IsDisabled = false;
				IsOverweight = false;
				artifactsInternal = null;
				KeyArtifact = key;
				KeyAgent = agent;
				EquipSlot = slot;
				IsMassMoveShortcut = false;
				MassMoveCategory = ArtifactCategory.Flags.NONE;
			}

			/// <summary>
			/// NONE is rejected because the other constructors use NONE to mean "not a mass-move
			/// shortcut".
			/// </summary>
			public ItemLinkData(ArtifactCategory.Flags massMoveFlag) {
				if (massMoveFlag == ArtifactCategory.Flags.NONE) {
					throw new ArgumentException("Mass move flag cannot be NONE");
				}

				IsDisabled = false;
				IsOverweight = false;
				artifactsInternal = null;
				KeyArtifact = null;
				KeyAgent = null;
				EquipSlot = InventoryData.Slots.CARGO;
				IsMassMoveShortcut = true;
				MassMoveCategory = massMoveFlag;
			}

			/// <summary>
			/// Releases the pooled set and nulls this value's field, so a second call on the same
			/// value does nothing.
			/// </summary>
			public void Dispose() {
				if (artifactsInternal == null) {
					return;
				}
				artifactsInternal.Dispose();
				artifactsInternal = null;
			}
		}

		/// <summary>
		/// Artifact currently hovered in the origin list; UpdateCapacityBar uses it to preview the
		/// capacity it would add.
		/// </summary>
		private ArtifactWorldData overArtifact;

		/// <summary>
		/// Wires every listener once. Reading riskLines[0] requires at least one risk line to be
		/// assigned. Equip controls start hidden and are only shown later by UpdateEquipControls.
		/// </summary>
		protected override void OnWorldControlStart() {
			base.OnWorldControlStart();

			GameStateManager.OnGameStateActivation += GameStateManager_OnGameStateActivation;
			GameStateManager.OnGameStateDeactivation += GameStateManager_OnGameStateDeactivation;

			MissionTypeItemWorldControl.Initialise();

			//Register to receive events for assignment change.
			SurvivorManagerGameEntity.OnAgentAddedToOrder.AddListener(OnOrderAdd);
			SurvivorManagerGameEntity.OnAgentRemovedFromOrder.AddListener(OnOrderRemove);

			//Add item click callbacks.
			var catMouse = originItemList.GetComponent<UnityUIMouseInputHandler>();
			catMouse.OnMouseButtonDown.AddListener(OnLocationItemListMouseDown);
			catMouse.OnMouseOver.AddListener(OnLocationItemListMouseOver);
			catMouse.OnMouseLeave.AddListener(OnLocationItemListMouseLeave);

			//Add cargo click callbacks.
			var cinvMouse = cargoItemList.GetComponent<UnityUIMouseInputHandler>();
			cinvMouse.OnMouseButtonDown.AddListener(OnCargoItemListMouseDown);
			cinvMouse.OnMouseOver.AddListener(OnCargoItemListMouseOver);
			cinvMouse.OnMouseLeave.AddListener(OnCargoItemListMouseLeave);

			//Equip list callbacks
			var einvMouse = equipItemList.GetComponent<UnityUIMouseInputHandler>();
			einvMouse.OnMouseButtonDown.AddListener(OnEquipItemListMouseDown);
			einvMouse.OnMouseOver.AddListener(OnEquipItemListMouseOver);
			einvMouse.OnMouseLeave.AddListener(OnEquipItemListMouseLeave);

			//Buttons callbacks
			doneButton.OnMouseButtonDown.AddListener(OnDoneClick);
			cancelMissionButton.OnMouseButtonDown.AddListener(OnCancelMissionClick);

			//Event callbacks
			OnEquipModeCancellation.AddListener(OnEquipModeCancel);

			//Risk button callbacks
			foreach (var riskButton in riskButtons) {
				riskButton.OnClick(OnRiskButtonClicked);
				riskButton.OnEnter(OnRiskButtonEnter);
				riskButton.OnLeave(OnRiskButtonLeave);
			}
			riskLineColour = riskLines[0].color;

			//Equip controls
			foreach (var equipControl in agentEquipControls) {
				equipControl.OnStartEquippingAgent.AddListener(OnStartEquip);
				equipControl.OnEndEquippingAgent.AddListener(OnEndEquip);
				equipControl.Hide();
			}

			//Arrow callbacks.
			locationItemListUpArrow.OnClick(OnLocationItemListScrollUp);
			locationItemListDownArrow.OnClick(OnLocationItemListScrollDown);
			cargoItemListUpArrow.OnClick(OnCargoItemListScrollUp);
			cargoItemListDownArrow.OnClick(OnCargoItemListScrollDown);

			//Mission map
			MissionPlanningMapWorldControl.OnPreMissionMapPositionChange.AddListener(OnPreMissionMapModeChanged);
			MissionPlanningMapWorldControl.OnPostMissionMapPositionChange.AddListener(OnPostMissionMapModeChanged);
			MissionPlanningMapWorldControl.OnMissionOptionsChanged.AddListener(OnMissionOptionsChanged);

			//Capacity bar.
			var image = capacityBar.GetComponent<Image>();
			image.OnEnter(OnCapacityBarEnter);
			image.OnLeave(OnCapacityBarLeave);

			//Pair tokens with controls.
			FindComponentsInRootOfType<MissionAgentTokenWorldControl>().ForEach(x => x.Configure());
			missionAgentsBar.Configure();
			missionMap.Initialise();
		}

		/// <summary>
		/// Called when the map changes mission options; brings the risk display, the agent bar and
		/// the lists back in line with the mission.
		/// </summary>
		private void OnMissionOptionsChanged() {
			var mission = SelectedMission;
			if (mission == null) {
				return;
			}
			SetRiskToLevel(mission.RiskAversion);
			missionAgentsBar.ConfigureForMission(mission);
			UpdateUI();
		}

		/// <summary>
		/// In Initial position the done button closes the planner; in Planning it returns the map
		/// (see OnDoneClick), and cancelling is not offered.
		/// </summary>
		private void OnPostMissionMapModeChanged(MissionPlanningMapWorldControl.MissionMapPositions position) {
			switch (position) {
				case MissionPlanningMapWorldControl.MissionMapPositions.Initial:
					cancelMissionButton.gameObject.Activate();
					doneButtonText.text = "Done";
					break;
				case MissionPlanningMapWorldControl.MissionMapPositions.Planning:
					cancelMissionButton.gameObject.Deactivate();
					doneButtonText.text = "Hide map";
					break;
			}
		}

		private void OnPreMissionMapModeChanged(MissionPlanningMapWorldControl.MissionMapPositions position) {
		}

		/// <summary>
		/// Scroll arrows react only to left clicks, move the list window by one line, and then
		/// re-evaluate which arrows to show.
		/// </summary>
		private void OnLocationItemListScrollUp(PointerEventData eventData) {
			if (!eventData.WasLeftClicked()) {
				return;
			}

			originItemList.StartingLine -= 1;
			UpdateItemListButtons();
		}

		private void OnLocationItemListScrollDown(PointerEventData eventData) {
			if (!eventData.WasLeftClicked()) {
				return;
			}

			originItemList.StartingLine += 1;
			UpdateItemListButtons();
		}

		private void OnCargoItemListScrollUp(PointerEventData eventData) {
			if (!eventData.WasLeftClicked()) {
				return;
			}

			cargoItemList.StartingLine -= 1;
			UpdateItemListButtons();
		}

		private void OnCargoItemListScrollDown(PointerEventData eventData) {
			if (!eventData.WasLeftClicked()) {
				return;
			}

			cargoItemList.StartingLine += 1;
			UpdateItemListButtons();
		}

		/// <summary>
		/// Any change to agent assignments while equip mode is on cancels it; the cancellation
		/// event then refreshes the UI in the planning state.
		/// </summary>
		private void OnOrderAdd(AgentWorldData agent, Order order) {
			if (!IsEquipModeActive) {
				return;
			}

			CancelEquipMode();
		}

		private void OnOrderRemove(AgentWorldData agent, Order order) {
			if (!IsEquipModeActive) {
				return;
			}

			CancelEquipMode();
		}

		/// <summary>
		/// Start and end of equipping both force the item tooltip closed and rebuild the whole UI.
		/// </summary>
		private void OnStartEquip(AgentEquipUserInterfaceObject control, AgentWorldData agent, ArtifactWorldData artifact, InventoryData.Slots slot) {
			ItemDetailsTooltip.Hide(true);
			UpdateUI();
		}

		private void OnEndEquip(AgentEquipUserInterfaceObject control, AgentWorldData agent, ArtifactWorldData artifact, InventoryData.Slots slot) {
			ItemDetailsTooltip.Hide(true);
			UpdateUI();
		}

		/// <summary>
		/// NONE and LOW both map to index 0, so a NONE mission is written back as LOW. Values
		/// outside the four cases change nothing.
		/// </summary>
		private void SetRiskToLevel(Mission.RiskAversions risk) {
			switch (risk) {
				case Mission.RiskAversions.NONE:
				case Mission.RiskAversions.LOW: {
					SetRiskToLevel(0);
					break;
				}
				case Mission.RiskAversions.MEDIUM: {
					SetRiskToLevel(1);
					break;
				}
				case Mission.RiskAversions.HIGH: {
					SetRiskToLevel(2);
					break;
				}
			}
		}

		private void SetRiskToLevel(int index) {
			for (var i = 0; i < riskSkulls.Count; i++) {
				riskButtons[i].color = i <= index ? Color.white : Color.black.WithAlpha(0.5f);
				riskSkulls[i].color = i <= index ? Color.white : Color.black.WithAlpha(0.5f);
			}
			var mission = SelectedMission;
			switch (index) {
				case 0:
				{
					riskTitle.text = "Risk level: Low";
					riskLines[0].color = Color.black.WithAlpha(0.5f);
					riskLines[1].color = Color.black.WithAlpha(0.5f);
					// Writes the chosen level back to the mission, so the UI is the source of
					// RiskAversion changes.
					if(mission != null) { mission.RiskAversion = Mission.RiskAversions.LOW; }
					break;
				}
				case 1:
				{
					riskTitle.text = "Risk level: Medium";
					riskLines[0].color = riskLineColour;
					riskLines[1].color = Color.black.WithAlpha(0.5f);
					if(mission != null) { mission.RiskAversion = Mission.RiskAversions.MEDIUM; }
					break;
				}
				case 2:
				{
					riskTitle.text = "Risk level: High";
					riskLines[0].color = riskLineColour;
					riskLines[1].color = riskLineColour;
					if(mission != null) { mission.RiskAversion = Mission.RiskAversions.HIGH; }
					break;
				}
			}

			// The risk text and the map UI are refreshed, and listeners are notified, after every
			// call, including the call made by each UpdateUI.
			riskText.text = mission.GetRiskText();
			missionMap.ConfigureUI();
			OnRiskLevelChanged.Invoke();
		}

		/// <summary>
		/// Returns -1 without a mission, which never equals a button index, so hover previews still
		/// apply.
		/// </summary>
		private int GetCurrentRiskLevel() {
			var mission = SelectedMission;
			if (mission == null) {
				return -1;
			}
			var index = 0;
			switch (mission.RiskAversion) {
				case Mission.RiskAversions.NONE:
				case Mission.RiskAversions.LOW:
					index = 0;
					break;
				case Mission.RiskAversions.MEDIUM:
					index = 1;
					break;
				case Mission.RiskAversions.HIGH:
					index = 2;
					break;
			}
			return index;
		}

		private void OnRiskButtonEnter(PointerEventData eventData) {
			var image = eventData.GetTargetComponent<Image>();
			if (image == null) {
				return;
			}
			var index = riskButtons.IndexOf(image);
			var currentLevel = GetCurrentRiskLevel();
			if (currentLevel == index) {
				return;
			}
			var skull = riskSkulls[index];
			image.color = Color.white.WithAlpha(0.5f);
			skull.color = Color.white.WithAlpha(0.5f);
			if (index == 1) {
				riskLines[0].color = riskLineColour.WithAlpha(0.5f);
			} else if (index == 2) {
				riskLines[0].color = currentLevel == 1 ? riskLineColour : riskLineColour.WithAlpha(0.5f);
				riskLines[1].color = riskLineColour.WithAlpha(0.5f);
			}
		}

		/// <summary>
		/// Undoes any hover preview by redrawing from the mission's stored level.
		/// </summary>
		private void OnRiskButtonLeave(PointerEventData eventData) {
			var mission = SelectedMission;
			if (mission != null) {
				SetRiskToLevel(mission.RiskAversion);
			}
		}

		/// <summary>
		/// IndexOf gives -1 for an image not in riskButtons, which SetRiskToLevel shows as every
		/// button dimmed.
		/// </summary>
		private void OnRiskButtonClicked(PointerEventData eventData) {
			if (!eventData.WasLeftClicked()) {
				return;
			}

			var image = eventData.GetTargetComponent<Image>();
			if (image == null) {
				return;
			}
			var index = riskButtons.IndexOf(image);
			UserInterfaceManager.PlayInterfaceClick();
			SetRiskToLevel(index);
		}

		/// <summary>
		/// CancelEquipMode also runs on every game state change, so the refresh is limited to when
		/// the planner is the active state.
		/// </summary>
		private void OnEquipModeCancel() {
			if (GameStateManager.IsGameStateActive<GameStates.MissionPlanningWorldGameState>()) {
				UpdateUI();
			}
		}

		/// <summary>
		/// Equip mode is cleared before the mission is cancelled, then the planner fades out; the
		/// deactivation handler later runs Hide.
		/// </summary>
		private void OnCancelMissionClick(PointerEventData eventData) {
			if (!eventData.WasLeftClicked()) {
				return;
			}

			CancelEquipMode();

			SurvivorManagerGameEntity.Orders.CancelMission(SelectedMission);
			HideMissionPlanner();
		}

		/// <summary>
		/// The same button closes the planner in Initial map position and only returns the map in
		/// Planning position.
		/// </summary>
		private void OnDoneClick(PointerEventData eventData) {
			if (!eventData.WasLeftClicked()) {
				return;
			}
			
			CancelEquipMode();
			switch (MissionPlanningMapWorldControl.CurrentMissionMapPosition) {
				case MissionPlanningMapWorldControl.MissionMapPositions.Initial:
					HideMissionPlanner();
					break;
				case MissionPlanningMapWorldControl.MissionMapPositions.Planning:
					missionMap.MoveToDefaultPosition(false);
					break;
			}
		}

		/// <summary>
		/// Equip mode is reset on every state change. Show throws on a null mission, so the origin
		/// and destination must already be set when the planning state activates, as
		/// DisplayMissionPlanner does.
		/// </summary>
		private void GameStateManager_OnGameStateActivation(GameState gameState) {
			CancelEquipMode();
			if (gameState is GameStates.MissionPlanningWorldGameState) {
				Show(SelectedMission);
			}
		}

		/// <summary>
		/// Hide clears the selected endpoints, so SelectedMission is null after the planner is
		/// left.
		/// </summary>
		private void GameStateManager_OnGameStateDeactivation(GameState gameState) {
			CancelEquipMode();
			if (gameState is GameStates.MissionPlanningWorldGameState) {
				Hide();
			}
		}

		/// <summary>
		/// Refuses the switch while the map is in Planning position and the destination's summary
		/// does not show a floorplan; otherwise changes the type, reconfigures the agent bar and
		/// refreshes.
		/// </summary>
		public bool ChangeToBreachMission() {
			if (MissionPlanningMapWorldControl.CurrentMissionMapPosition == MissionPlanningMapWorldControl.MissionMapPositions.Planning &&
			    !SelectedMission.Destination.Summary.ShowFloorplan) {
				return false;
			}
			// The returned mission configures the agent bar; UpdateUI finds the mission again
			// through the origin and destination.
			var mission = SurvivorManagerGameEntity.Orders.ChangeMissionType(SelectedMission, OrderTemplate.Flags.BREACH, false);
			missionAgentsBar.ConfigureForMission(mission);
			UpdateUI();
			return true;
		}

		public void ChangeToInvestigateMission() {
			var mission = SurvivorManagerGameEntity.Orders.ChangeMissionType(SelectedMission, OrderTemplate.Flags.INVESTIGATE, false);
			missionAgentsBar.ConfigureForMission(mission);
			UpdateUI();
		}
		
		private void ConfigureFromMission(Mission mission) {
			missionAgentsBar.ConfigureForMission(mission);
			UpdateUI();
		}

		/// <summary>
		/// Does nothing without a mission. Order is text, origin list, cargo list, capacity, equip
		/// controls, then risk; for a breach of a destination named "Warehouse" the heading reads
		/// "Breaching the warehouse".
		/// </summary>
		public void UpdateUI() {
			var mission = SelectedMission;
			if (mission == null) {
				return;
			}
			var actionTypeText = mission.Template.Flag == OrderTemplate.Flags.BREACH ? "Breaching" : "Investigating";
			var actionVerbText = mission.Template.Flag == OrderTemplate.Flags.BREACH ? "breach" : "investigate";

			headingText.text = $"{actionTypeText} the {mission.Destination.Name.ToLower()}";
			descriptionText.text = $"{mission.Assigned.FirstNames(true)} {mission.Assigned.IsAre()} going to {actionVerbText} the {mission.Destination.Name.ToLower()}.";

			originTitle.text = "Leave behind";
			cargoTitle.text = "Bring with";
			//Origin:
			UpdateOriginItemList();
			//Cargo:
			UpdateCargoItemList();
			//Capacity:
			UpdateCapacityBar();
			//Equipping:
			UpdateEquipControls(agentEquipControls, mission.Assigned, mission);
			
			SetRiskToLevel(mission.RiskAversion);
		}

		/// <summary>
		/// Shows the raw used and maximum capacity numbers, as the mission reports them, in a
		/// generic tooltip.
		/// </summary>
		private void OnCapacityBarEnter(PointerEventData eventData) {
			var mission = SelectedMission;
			if (mission == null) {
				return;
			}
			var current = mission.UsedCapacity;
			var maximum = mission.MaxCapacity;
			var headingText = $"Cargo capacity: {current} / {maximum}";
			var descriptionText = "The available and maximum weight survivors can carry before becoming encumbered.";
			GenericTooltip.Show(headingText, descriptionText);
		}

		private void OnCapacityBarLeave(PointerEventData eventData) {
			GenericTooltip.Hide();
		}

		/// <summary>
		/// The main bar is used over max capacity. While an origin item is hovered, the preview bar
		/// adds its ENCUMBRANCE bonus times 100; for example, used 300, max 1000 and bonus 0.5 give
		/// 0.35 against a main bar of 0.3.
		/// </summary>
		private void UpdateCapacityBar() {
			var mission = SelectedMission;
			if (mission == null) {
				return;
			}
			float current = mission.UsedCapacity;
			float max = mission.MaxCapacity;
			if (overArtifact != null) {
				float capacity = 0;
				overArtifact.TryGetFinalBonus(ArtifactWorldData.FinalBonuses.ENCUMBRANCE, out capacity);
				capacityToAddBar.Value = (current + capacity * 100) / (float) max;
			} else {
				capacityToAddBar.Value = 0;
			}
			capacityBar.Value = current / max;
			// All warning icons are reset first, then MINOR, MAJOR and IMMOVABLE light one, two
			// and three icons, so at least three must be assigned; other levels leave none lit and
			// no tooltip.
			overweightIcons.ForEach(x => x.gameObject.Deactivate());
			overweightWarning.ClearTooltip();
			switch (mission.EncumbranceLevel) {
				case Mission.EncumbranceLevels.MINOR:
					overweightWarning.SetTooltip("Encumbered: Minor", "This group will suffer a minor penalty to its movement speed.");
					overweightIcons[0].gameObject.Activate();
					break;
				case Mission.EncumbranceLevels.MAJOR:
					overweightWarning.SetTooltip("Encumbered: Major", "This group will suffer a major penalty to its movement speed.");
					overweightIcons[0].gameObject.Activate();
					overweightIcons[1].gameObject.Activate();
					break;
				case Mission.EncumbranceLevels.IMMOVABLE:
					overweightWarning.SetTooltip("Encumbered: Immovable", "This group is carrying too much and cannot move until some items are removed.");
					overweightIcons[0].gameObject.Activate();
					overweightIcons[1].gameObject.Activate();
					overweightIcons[2].gameObject.Activate();
					break;
			}
		}

		/// <summary>
		/// Leaving the origin list also drops the capacity preview.
		/// </summary>
		private void OnLocationItemListMouseLeave(PointerEventData eventData) {
			overArtifact = null;
			UpdateCapacityBar();
			GenericTooltip.Hide();
			ItemDetailsTooltip.Hide();
		}

		private void OnCargoItemListMouseLeave(PointerEventData eventData) {
			GenericTooltip.Hide();
			ItemDetailsTooltip.Hide();
		}

		/// <summary>
		/// Returns true when the click was used for equipping. With equip mode on, a valid artifact
		/// not on the equipping agent is first taken from its current agent (using the active slot)
		/// and then given to the equipping agent. For example, in WEAPON mode for agent A, clicking
		/// agent B's weapon link moves it from B to A.
		/// </summary>
		public static bool HandleAgentEquipping(ItemLinkData itemData) {
			if (IsEquipModeActive && itemData.KeyArtifact != null && itemData.KeyAgent != activeEquipModeData.Agent &&
			    InventoryData.IsItemValidForSlot(itemData.KeyArtifact, activeEquipModeData.Slot)) {
				//Special case: equip mode is active, and this item link is an item being clicked while in equip mode.
				//Handle doing the equipping, rather than treating the clicked item as just an item.
				var tempSlot = activeEquipModeData.Slot;
				if (itemData.KeyAgent != null) {
					SurvivorManagerGameEntity.Equipment.UnassignItemFromAgent(itemData.KeyAgent, tempSlot);
				}
				SurvivorManagerGameEntity.Equipment.AssignItemToAgent(activeEquipModeData.Agent, tempSlot, itemData.KeyArtifact);
				CancelEquipMode();
				return true;
			} else if (itemData.IsEquipLink) {
				CancelEquipMode();
				if (itemData.KeyArtifact != null) {
					var tempSlot = itemData.EquipSlot;
					SurvivorManagerGameEntity.Equipment.UnassignItemFromAgent(itemData.KeyAgent, tempSlot);
				} else {
					activeEquipModeData = new EquipModeData(itemData.KeyAgent, itemData.EquipSlot);
					UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CancelEquipMode);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears both equip fields, removes the Escape handler and fires the cancellation event.
		/// It always returns true and is itself the registered Escape handler.
		/// </summary>
		public static bool CancelEquipMode() {
			activeEquipModeData = null;
			currentEquipControl = null;
			UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CancelEquipMode);
			OnEquipModeCancellation.Invoke();
			return true;
		}

		/// <summary>
		/// The click sound and the refresh happen only when the helper returns true; the slider
		/// path returns false and refreshes through its callback.
		/// </summary>
		private void OnLocationItemListMouseDown(PointerEventData eventData) {
			if (OnItemListMouseDown(eventData, originItemList, originItemLinkDatabase, RenderCamera, ItemListInteractionModes.AddCargo, SelectedMission, () => UpdateUI())) {
				UserInterfaceManager.PlayInterfaceClick();
				UpdateUI();
			}
		}

		/// <summary>
		/// Accumulation below zero means each artifact object is one unit; otherwise each object is
		/// a stack of Accumulation units. A count of 0 does nothing.
		/// </summary>
		private static void ProcessItemListInteraction(ItemListInteractionModes mode, ItemLinkData itemData, int itemCount, Mission mission) {
			if (itemCount == 0) {
				return;
			}
			switch (mode) {
				case ItemListInteractionModes.AddCargo: {
					if (itemData.KeyArtifact.Accumulation < 0) {
						// Non-stacking items move whole objects, capped at the number in the
						// group.
						itemCount = Mathf.Min(itemCount, itemData.Artifacts.Count);
						using (var tempArray = itemData.Artifacts.Take(itemCount)) {
							mission.TryAddCargo(tempArray, false);
						}
					} else {
						// Stacks are drained in set order until the count is used; for example,
						// stacks of 5 and 3 with a count of 6 move 5 from the first and 1 from the
						// second. Empty stacks are skipped.
						foreach (var artifact in itemData.Artifacts) {
							if (artifact.Accumulation <= 0) {
								continue;
							}
							var subCount = Mathf.Min(itemCount, artifact.Accumulation);
							mission.TryAddCargo(artifact, subCount, false);
							itemCount = Mathf.Max(0, itemCount - subCount);
							if (itemCount == 0) {
								break;
							}
						}
					}
					break;
				}
				case ItemListInteractionModes.RemoveCargo: {
					if (itemData.KeyArtifact.Accumulation < 0) {
						itemCount = Mathf.Min(itemCount, itemData.Artifacts.Count);
						// Removes the first count cargo items that share the key artifact's name,
						// capped at the group size.
						using (var tempArray = mission.Cargo.Where(x => x.Name == itemData.KeyArtifact.Name)) {
							for (var i = 0; i < itemCount; i++) {
								mission.RemoveCargo(tempArray[i]);
							}
						}
					} else {
						foreach (var artifact in itemData.Artifacts) {
							if (artifact.Accumulation <= 0) {
								continue;
							}
							var subCount = Mathf.Min(itemCount, artifact.Accumulation);
							mission.RemoveCargo(artifact, subCount);
							itemCount = Mathf.Max(0, itemCount - subCount);
							if (itemCount == 0) {
								break;
							}
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// None marks lists whose clicks only do equipping, such as the equip list.
		/// </summary>
		public enum ItemListInteractionModes {
			None,
			AddCargo,
			RemoveCargo
		}

		/// <summary>
		/// Resolves the link under the pointer through TextMeshPro. No link or a disabled link
		/// returns false. A link with no artifact, no agent and no mass-move flag throws. Equipping
		/// is checked first and takes priority over cargo moves, and None mode or no mission stops
		/// there.
		/// </summary>
		public static bool OnItemListMouseDown(PointerEventData eventData, TextMeshProUGUI itemList, Dictionary<int, ItemLinkData> linkDatabase, Camera renderCam, ItemListInteractionModes interactionMode = ItemListInteractionModes.None, Mission mission = null, Action sliderExtraCallback = null) {
			var mousePosition = eventData.position;
			var index = TMP_TextUtilities.FindIntersectingLink(itemList, mousePosition, renderCam);
			if (index < 0) {
				return false;
			}
			var itemData = linkDatabase[index];
			if (itemData.IsDisabled) {
				return false;
			}
			if (itemData.KeyArtifact == null && itemData.KeyAgent == null && !itemData.IsMassMoveShortcut) {
				throw new InvalidOperationException("No key artifact or agent assigned to this link! Is also not mass-move shortcut.");
			}
			if (HandleAgentEquipping(itemData)) {
				return true;
			}
			if (interactionMode == ItemListInteractionModes.None || mission == null) {
				return false;
			}

			if (mission != null) {
				// Category headers act only on middle-click or Shift, moving every item of that
				// category: adding draws from items that are not cargo or location inventory, and
				// removing draws from cargo that is not mission inventory.
				if (itemData.IsMassMoveShortcut) {
					switch (interactionMode) {
						case ItemListInteractionModes.AddCargo:
							if (eventData.button == PointerEventData.InputButton.Middle || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
								var massMoveArtifactsToAdd = mission.GetAllItemsExceptCargoAndLocationInventory()
									.Where(x => x.Template.Category.Flag == itemData.MassMoveCategory)
									.ToHashSet(null, true);
								GenericTooltip.Hide(true);
								mission.TryAddCargo(massMoveArtifactsToAdd, false);
								return true;
							}
							return false;
						case ItemListInteractionModes.RemoveCargo:
							if (eventData.button == PointerEventData.InputButton.Middle || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
								var massMoveArtifactsToRemove = mission.Cargo.Except(mission.Inventory)
									.Where(x => x.Template.Category.Flag == itemData.MassMoveCategory)
									.ToHashSet(null, true);
								GenericTooltip.Hide(true);
								mission.RemoveCargo(massMoveArtifactsToRemove);
								return true;
							}
							return false;
						default:
							Debug.Log("Mass move requested, but from where?", Debug.MessageTypes.Error);
							return false;
					}
				}

				// Total units for this name; decides between instant and slider moves and sets the
				// slider range.
				var artifactCount = CountArtifacts(itemData.KeyArtifact, itemData.Artifacts);
				// Left click, a single unit or no slider callback moves instantly: Shift moves
				// every unit, otherwise exactly one.
				if (eventData.button == PointerEventData.InputButton.Left || artifactCount == 1 || sliderExtraCallback == null) {
					//Instant cargo to-do.
					if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
						//Mass item assignment.
						ItemDetailsTooltip.Hide(true);
						ProcessItemListInteraction(interactionMode, itemData, artifactCount, mission);
					} else {
						//Single item assignment.
						ProcessItemListInteraction(interactionMode, itemData, 1, mission);
					}
				} else if (eventData.button == PointerEventData.InputButton.Right) {
					//Slider cargo to-do.
					ItemDetailsTooltip.Hide(true);
					if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
						//Mass item assignment.
						ProcessItemListInteraction(interactionMode, itemData, artifactCount, mission);
					} else {
						//Some items slider assignment. This continues through a callback.
						Action<int> callback = x => {
							ProcessItemListInteraction(interactionMode, itemData, x, mission);
							sliderExtraCallback();
						};
						SliderTooltip.SetCloseKeys(KeyCode.Escape, KeyCode.Tab);
						SliderTooltip.ShowSlider(itemData.KeyArtifact.Name, callback, artifactCount, Mathf.CeilToInt(artifactCount / 2f), 0f, 0.1f);
						return false;
					}
				} else if (eventData.button == PointerEventData.InputButton.Middle) {
					//Mass item assignment
					ItemDetailsTooltip.Hide(true);
					ProcessItemListInteraction(interactionMode, itemData, artifactCount, mission);
				}
			}
			// Reached for every handled button, and also for buttons not matched above, so the
			// caller still plays the click sound and refreshes.
			return true;
		}

		private void OnCargoItemListMouseDown(PointerEventData eventData) {
			if (OnItemListMouseDown(eventData, cargoItemList, cargoItemLinkDatabase, RenderCamera, ItemListInteractionModes.RemoveCargo, SelectedMission, () => UpdateUI())) {
				UserInterfaceManager.PlayInterfaceClick();
				UpdateUI();
			}
		}

		/// <summary>
		/// Equip list clicks only do equipping, with no mission and no click sound.
		/// </summary>
		private void OnEquipItemListMouseDown(PointerEventData eventData) {
			if (OnItemListMouseDown(eventData, equipItemList, equipItemLinkDatabase, RenderCamera, ItemListInteractionModes.None, null, () => UpdateUI())) {
				UpdateUI();
			}
		}

		private void OnEquipItemListMouseOver(PointerEventData eventData) {
			ProcessItemListMouseOver(eventData, equipItemList, equipItemLinkDatabase, RenderCamera);
		}

		private void OnEquipItemListMouseLeave(PointerEventData eventData) {
			ItemDetailsTooltip.Hide();
		}

		/// <summary>
		/// Does nothing while a slider is open. A wheel movement scrolls the list by one line
		/// instead of hovering, refreshing the planner's arrows whichever list it is. Otherwise it
		/// shows the item tooltip, with control hints in the planning state, or a mass-move hint.
		/// Only an artifact hover returns a value.
		/// </summary>
		public static ArtifactWorldData ProcessItemListMouseOver(PointerEventData eventData, TextMeshProUGUI itemList, Dictionary<int, ItemLinkData> linkDatabase, Camera renderCam) {
			if (SliderTooltip.Instance.IsVisible) {
				return null;
			}
			if (UserInterfaceManager.MouseWheel > 0f) {
				itemList.StartingLine -= 1;
				UserInterfaceManager.Controller<MissionPlanningWorldControl>.Instance.UpdateItemListButtons();
			} else if (UserInterfaceManager.MouseWheel < 0f) {
				itemList.StartingLine += 1;
				UserInterfaceManager.Controller<MissionPlanningWorldControl>.Instance.UpdateItemListButtons();
			} else {
				var mousePosition = eventData.position;
				var index = TMP_TextUtilities.FindIntersectingLink(itemList, mousePosition, renderCam);
				if (index >= 0 && linkDatabase.TryGetValue(index, out ItemLinkData itemData)) {
					if (itemData.KeyArtifact != null) {
						var message = "";
						if (GameStateManager.IsGameStateActive<GameStates.MissionPlanningWorldGameState>()) {
							message = "<#eee8aa>Left-click: Move single item.</color>\n" +
							          "<#eee8aa>Right-click: Move some items.</color>\n" +
							          "<#eee8aa>Shift-click or middle-click: Move all items.</color>";
						}
						GenericTooltip.Hide(true);
						ItemDetailsTooltip.Show(itemData.KeyArtifact, itemData.IsOverweight, message);
						return itemData.KeyArtifact;
					}
					if (itemData.IsMassMoveShortcut) {
						ItemDetailsTooltip.Hide(true);
						GenericTooltip.Show(
							$"{itemData.MassMoveCategory.GetFriendlyName()}: Move all",
							"Shift-click or middle-click the category name to move all items of this type."
						);
					}
				} else {
					ItemDetailsTooltip.Hide(false);
				}
			}

			return null;
		}

		/// <summary>
		/// Recomputes the capacity preview only when the hovered artifact changes.
		/// </summary>
		private void OnLocationItemListMouseOver(PointerEventData eventData) {
			var newOver = ProcessItemListMouseOver(eventData, originItemList, originItemLinkDatabase, RenderCamera);
			if (newOver != overArtifact) {
				overArtifact = newOver;
				UpdateCapacityBar();
			}
		}

		private void OnCargoItemListMouseOver(PointerEventData eventData) {
			ProcessItemListMouseOver(eventData, cargoItemList, cargoItemLinkDatabase, RenderCamera);
		}
		
		/// <summary>
		/// Releases each entry's pooled set before clearing, so a rebuilt list does not keep the
		/// previous sets.
		/// </summary>
		public static void CleanLinkDatabase(Dictionary<int, ItemLinkData> linkDatabase) {
			foreach (var link in linkDatabase.Values) {
				link.Dispose();
			}
			linkDatabase.Clear();
		}

		/// <summary>
		/// Shows and configures each control whose agent element belongs to one of the given
		/// agents; other controls are left as they are, which is hidden after start.
		/// </summary>
		public static void UpdateEquipControls(List<AgentEquipUserInterfaceObject> controls, HashSet<AgentWorldData> agents, Mission mission) {
			foreach (var control in controls) {
				var missionAgentControl = control.GetComponent<OrderAgentElementWorldControl>();
				if (missionAgentControl != null && agents.Contains(missionAgentControl.Entity.WorldData)) {
					control.Show();
					control.ConfigureFromAgent(missionAgentControl.Entity.WorldData);
				}
			}
		}

		public static string GenerateAgentEquipList(string originalListText, HashSet<AgentWorldData> agents, Dictionary<int, ItemLinkData> linkDatabase, Mission mission) {
			return string.Empty;
		}

		/// <summary>
		/// Total units of every artifact sharing the given artifact's name: counts objects for
		/// non-stacking items and sums Accumulation for stacks, so stacks of 4 and 6 give 10.
		/// Throws on null input and returns 0 for an empty set.
		/// </summary>
		private static int CountArtifacts(ArtifactWorldData artifact, HashSet<ArtifactWorldData> collection) {
			if (artifact == null || collection == null) {
				throw new ArgumentNullException("Artifact and collection cannot be null when counting.");
			}
			if (collection.Count == 0) {
				return 0;
			}

			var total = 0;
			if (artifact.Accumulation < 0) {
				foreach (var subArtifact in collection) {
					if (artifact.Name == subArtifact.Name) {
						++total;
					}
				}
				return total;
			}
			foreach (var subArtifact in collection) {
				if (artifact.Name == subArtifact.Name) {
					total += subArtifact.Accumulation;
				}
			}
			return total;
		}

		/// <summary>
		/// Builds the TextMeshPro rich text for a list and refills linkDatabase. Artifacts are
		/// sorted by name and grouped by categoryOrder, each name appears once with its total ("2x
		/// ..."), and link numbers count up from 0 across the whole text so they match the indices
		/// FindIntersectingLink reports.
		/// </summary>
		public static string GenerateItemList(HashSet<ArtifactWorldData> artifacts, Dictionary<int, ItemLinkData> linkDatabase, HashSet<ArtifactWorldData> disabledArtifacts = null, bool enabledMassMoveShortcuts = false) {
			var stringBuilder = SharedStringBuilder.GetSharedStringBuilder();
			var existingArtifacts = PooledHashSet<string>.GetFreeCollection(StringComparer.Ordinal);
			CleanLinkDatabase(linkDatabase);

			var linkNumber = 0;
			Func<ArtifactWorldData, bool> checkDisabled = artifact => false;
			if (disabledArtifacts != null) {
				// Membership in the disabled set is later stored as the link's IsOverweight flag,
				// which the item tooltip receives.
				checkDisabled = artifact => disabledArtifacts.Contains(artifact);
			}

			var orderedArtifacts = artifacts.OrderBy(x => x.Name);

			foreach (var category in categoryOrder) {
				var categoryArtifacts = orderedArtifacts.ToQuery().Where(x => x.Template.PrimaryCategory == category);
				var needsCarriageReturn = false;
				if (categoryArtifacts.Count == 0) {
					categoryArtifacts.Recycle();
					continue;
				}

				var isFirstInCategory = true;
				var hasSaidCategory = false;
				var categoryLabelBuilder = SharedStringBuilder.GetSharedStringBuilder();
				for (int i = 0, count = categoryArtifacts.Count; i < count; i++) {
					var artifact = categoryArtifacts[i];
					var artifactCount = CountArtifacts(artifact, artifacts);
					if (artifactCount == 0) {
						continue;
					}
					// Names are de-duplicated across the whole list by ordinal comparison, so each
					// name gets one link whose set holds all objects of that name.
					if (!existingArtifacts.Add(artifact.Name)) {
						continue;
					}
					//Skip categories not needed to view for this equip operation.
					if (IsEquipModeActive && !InventoryData.IsItemValidForSlot(artifact, activeEquipModeData.Slot)) {
						continue;
					}
					// The header is written only once an item of the category survives the
					// filters, so a fully filtered category has no heading; with shortcuts enabled
					// the header is itself a mass-move link.
					if (!hasSaidCategory) {
						if (enabledMassMoveShortcuts) {
							stringBuilder.AppendFormat("<u><b><link=\"{0}\">{1}</link></b></u>\n", linkNumber, category);
							linkDatabase.Add(linkNumber, new ItemLinkData(category));
							++linkNumber;
						} else {
							stringBuilder.AppendFormat("<u><b>{0}</b></u>\n", category);
						}
						hasSaidCategory = true;
					}
					var isOverweight = checkDisabled(artifact);
					var isDisabled = false;
					// Plural name for counts above one; entries after the first in a category are
					// lowercased so the line reads as one sentence.
					var artifactString = artifactCount == 1 ? artifact.Name : artifact.PluralName;
					if (!isFirstInCategory) {
						artifactString = artifactString.ToLower();
					}
					isFirstInCategory = false;
					
					if (isDisabled) {
						categoryLabelBuilder.AppendFormat(
							"<link=\"{0}\">{1}x <#444444>{2}</color></link>{3}", 
							linkNumber, artifactCount, artifactString, ", "
						);
					} else {
						categoryLabelBuilder.AppendFormat(
							"<link=\"{0}\">{1}x <#440000>{2}</color></link>{3}", 
							linkNumber, artifactCount, artifactString, ", "
						);
					}

					linkDatabase.Add(linkNumber, new ItemLinkData(isDisabled, artifact, artifacts.Where(x => x.Name == artifact.Name).ToPooledHashSet(), isOverweight));
					needsCarriageReturn = true;
					++linkNumber;
				}
				// Each entry ends with ", "; trimming and then dropping the last character
				// replaces the final separator with a full stop.
				categoryLabelBuilder.TrimEnd();
				if (categoryLabelBuilder.Length > 0) {
					categoryLabelBuilder.Length -= 1;
					categoryLabelBuilder.Append(".");
					stringBuilder.Append(categoryLabelBuilder.ToString());
				}
				categoryLabelBuilder.Dispose();
				categoryArtifacts.Recycle();
				if (needsCarriageReturn) {
					stringBuilder.AppendLine();
				}
			}

			var finalString = stringBuilder.TrimEnd().ToString();
			stringBuilder.Dispose();
			existingArtifacts.Dispose();

			return finalString;
		}

		/// <summary>
		/// The first call fixes an 18-line window from the top; later refreshes keep the user's
		/// scroll. The list holds items that are neither cargo nor location inventory, with
		/// unavailable items passed as the disabled set and mass-move headers enabled.
		/// </summary>
		private void UpdateOriginItemList() {
			if (!originItemList.UseFixedStartLineAndCount) {
				originItemList.StartingLine = 0;
				originItemList.LineCount = 18;
				originItemList.UseFixedStartLineAndCount = true;
			}
			var mission = SelectedMission;
			originItemList.text = GenerateItemList(mission.GetAllItemsExceptCargoAndLocationInventory(), originItemLinkDatabase, mission.GetUnavailableItems(), true);
			// In equip mode the cargo list's scroll is put back to the top.
			if (IsEquipModeActive) {
				cargoItemList.StartingLine = 0;
			}

			UpdateItemListButtons();
		}

		/// <summary>
		/// The up arrow shows when scrolled past the first line, and the down arrow shows while
		/// lines remain below the window.
		/// </summary>
		private void UpdateItemListButtons() {
			locationItemListUpArrow.gameObject.SetActiveChecked(originItemList.StartingLine != 0);
			locationItemListDownArrow.gameObject.SetActiveChecked(originItemList.AreMoreLinesAvailable);

			cargoItemListUpArrow.gameObject.SetActiveChecked(cargoItemList.StartingLine != 0);
			cargoItemListDownArrow.gameObject.SetActiveChecked(cargoItemList.AreMoreLinesAvailable);
		}

		/// <summary>
		/// Lists cargo excluding mission inventory. The temporary set is disposed after building,
		/// since each link copies its own pooled set.
		/// </summary>
		private void UpdateCargoItemList() {
			if (!cargoItemList.UseFixedStartLineAndCount) {
				cargoItemList.StartingLine = 0;
				cargoItemList.LineCount = 18;
				cargoItemList.UseFixedStartLineAndCount = true;
			}

			var mission = SelectedMission;
			using (var cargoOnly = mission.Cargo.Except(mission.Inventory).ToPooledHashSet()) {
				cargoItemList.text = GenerateItemList(cargoOnly, cargoItemLinkDatabase, null, true);
			}

			if (IsEquipModeActive) {
				cargoItemList.StartingLine = 0;
			}

			UpdateItemListButtons();
		}

		private void UpdateEquipItemList() {
			if (!equipItemList.UseFixedStartLineAndCount) {
				equipItemList.StartingLine = 0;
				equipItemList.LineCount = 13;
				equipItemList.UseFixedStartLineAndCount = true;
			}
			var mission = SelectedMission;
			equipItemList.text = GenerateAgentEquipList("", mission.Assigned, equipItemLinkDatabase, mission);
		}

		//PUBLIC METHODS

		public static void DisplayMissionPlanner(Mission mission) {
			// Throws if the planner is already the active state or the mission is null, and
			// silently does nothing while any survivor token is being dragged. The rest runs
			// inside the cross-fade callback.
			if (GameStateManager.IsGameStateActive<GameStates.MissionPlanningWorldGameState>()) {
				throw new InvalidOperationException("Mission planner is already visible.");
			}
			if (mission == null) {
				throw new ArgumentNullException("Mission cannot be null.");
			}
			if (SurvivorManagerUserInterfaceObject.CurrentSurvivorUIElements.Select(x => x.MapToken).Any(x => x.IsTokenBeingDragged, true)) {
				return; //Cannot switch to this window while dragging agents.
			}

			Action postCamCallback = () => {
				var mapEntity = MapGameEntity.WorldDataToEntity(mission.Destination);
				LocationWorldControl.InvokeLocationSelectionEvent(mapEntity.UserInterface);
				MapWorldControl.SetMapConfiguration(MapWorldControl.MapConfigurations.LocationMission);
				MapCamera.ZoomBoundsData bounds = new MapCamera.ZoomBoundsData(new Rect(0, 0, 1.08f, 1.08f), new Rect(0.183f, 0.0926314f, 0.75f, 0.75f));
				MapCamera.ZoomOnLocation(mapEntity.UserInterface, null, 0, true, false, bounds);
				// The endpoints must be set before the state switch, because activating the
				// planning state calls Show with SelectedMission.
				SelectedMissionOrigin = mission.Origin;
				SelectedMissionDestination = mission.Destination;
				GameStateManager.SetGameState<GameStates.MissionPlanningWorldGameState>(false);
				mapEntity.UserInterface.ShowInternals();
			};

			WorldCamera.PostProcess.DoCrossFade(postCamCallback);
		}

		/// <summary>
		/// Returns to the previous game state after the fade; the deactivation handler then runs
		/// Hide.
		/// </summary>
		public static void HideMissionPlanner() {
			Action onFade = () => GameStateManager.BackUpGameState();
			WorldCamera.PostProcess.DoCrossFade(onFade);
		}

		/// <summary>
		/// Throws on null. Plays the open sound, shows the planner objects, configures the agent
		/// bar and UI, marks the current mission type, darkens the scene by depth, and triggers the
		/// first planner tutorial after 0.25 seconds.
		/// </summary>
		public void Show(Mission selectedMission) {
			if (selectedMission == null) {
				throw new ArgumentNullException("Mission cannot be null when trying to show mission interface.");
			}
			
			WorldCamera.Instance.GetComponent<SoundEmitter>()
				.PlayAttachedSound("MissionPlannerOpen", 0, 0.2f, WorldCamera.Instance.transform);

			missionPlanningObjects.Activate();

			ConfigureFromMission(selectedMission);

			if (selectedMission.Template.Flag == OrderTemplate.Flags.BREACH) {
				MissionTypeItemWorldControl.SetSelectedItem(MissionTypeItemWorldControl.MissionTypes.Breach);
			} else if (selectedMission.Template.Flag == OrderTemplate.Flags.INVESTIGATE) {
				MissionTypeItemWorldControl.SetSelectedItem(MissionTypeItemWorldControl.MissionTypes.Investigate);
			}

			WorldCamera.PostProcess.SetDepthBlackEffect(true, depthCutoff, Color.black.WithAlpha(0.8f), 0.00f);
			
			Events.ScheduleActionAfterSeconds(() => {
				TutorialDirector.TriggerTutorial<TutorialDirector.MissionPlannerTutorial0>();
			}, 0.25f);
		}

		/// <summary>
		/// The mission is captured before the endpoints are cleared, because SelectedMission
		/// returns null afterwards. The capture is used to hide the destination's internals and,
		/// after 0.5 seconds, to trigger the mission tabs tutorial if any agents were assigned. The
		/// origin and cargo link dictionaries are released here.
		/// </summary>
		public void Hide() {
			missionPlanningObjects.Deactivate();
			
			var oldMission = SelectedMission;
			SelectedMissionOrigin = null;
			SelectedMissionDestination = null;
			overArtifact = null;

			CleanLinkDatabase(originItemLinkDatabase);
			CleanLinkDatabase(cargoItemLinkDatabase);

			ItemDetailsTooltip.Hide(true);

			WorldCamera.Instance.GetComponent<SoundEmitter>()
				.PlayAttachedSound("MissionPlannerClose", 0, 0.5f, WorldCamera.Instance.transform);

			MapWorldControl.SetMapConfiguration(MapWorldControl.MapConfigurations.Town);
			MapCamera.ResetCamera();

			if (oldMission != null && oldMission.Destination != null) {
				var location = MapGameEntity.WorldDataToEntity(oldMission.Destination);
				location.UserInterface.HideInternals();
			}

			WorldCamera.PostProcess.SetDepthBlackEffect(false, 0f);
			
			Events.ScheduleActionAfterSeconds(() => {
				if (oldMission != null && oldMission.Assigned.Count > 0) {
					TutorialDirector.TriggerTutorial<TutorialDirector.MissionTabsTutorial0>();
				}
			}, 0.5f);
		}
	}
}
