/*
 * Provides a pop-up menu of actions for one or more missions that have not yet embarked, kept in a
 * static selection list. `Show` adds a mission unless one with the same origin, destination and
 * status is already selected, and the first call while hidden opens the menu at the mouse with
 * Escape and Tab bound to close it. The buttons re-type every selected mission as investigate or
 * breach, open the planner for the mission with the most agents, cancel them all, or cycle the
 * auto-ammo mode. Dismissing without a button re-applies each mission's current flag through
 * `ChangeMissionType` before hiding. This covers a click outside, a game-state activation, or a
 * bound key. `Hide` clears the selection and schedules a tutorial check 0.2 seconds later.
 */
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.UserInterface
{
    public class MissionSelectTooltip : Tooltip<MissionSelectTooltip>
    {
        #region Fields

        [SerializeField]
        private RectTransform background;

        [SerializeField]
        private UIButton investigateButton;

        [SerializeField]
        private UIButton breachButton;

        [SerializeField]
        private UIButton configureButton;

        [SerializeField]
        private UIButton cancelButton;

        [SerializeField]
        private UIButton autoLoadoutButton;

        [SerializeField]
        private TextMeshProUGUI autoLoadoutText;

        [SerializeField]
        private TextMeshProUGUI tooltipText;

        /// <summary>
        /// Static, so the selection is shared by every caller: `Show` fills it and only `Hide`
        /// empties it.
        /// </summary>
        private static List<Mission> selectedMissions = new List<Mission>();
        /// <summary>
        /// Wraps the same list object, so readers of `SelectedMissions` see every change made here
        /// but cannot add or remove through this property.
        /// </summary>
        private static ReadOnlyList<Mission> readonlySelectedMissions = new ReadOnlyList<Mission>(selectedMissions);

        public static ReadOnlyList<Mission> SelectedMissions
        {
            get
            {
                return readonlySelectedMissions;
            }
        }

        #endregion

        #region Internal Logic

        /// <summary>
        /// Matches by value, not by reference: a different object with equal origin, destination
        /// and status counts as already selected. Null or already embarked missions throw, so
        /// `Show` cannot add them.
        /// </summary>
        private static bool ContainsMission(Mission mission)
        {
            if (mission == null)
            {
                throw new ArgumentNullException("Mission cannot be null.");
            }
            if (mission.Status != Mission.Statuses.BEFORE_EMBARK)
            {
                throw new ArgumentNullException("Can't add mission that has already embarked!");
            }
            if (selectedMissions.Count == 0)
            {
                return false;
            }
            foreach (Mission item in selectedMissions)
            {
                if (item.Origin == mission.Origin && item.Destination == mission.Destination && item.Status == mission.Status)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// All five buttons share the same three handlers, which tell the buttons apart by
        /// comparing the event's target component with each field.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            investigateButton.OnMouseButtonUp.AddListener(OnButtonDown);
            breachButton.OnMouseButtonUp.AddListener(OnButtonDown);
            cancelButton.OnMouseButtonUp.AddListener(OnButtonDown);
            configureButton.OnMouseButtonUp.AddListener(OnButtonDown);
            autoLoadoutButton.OnMouseButtonUp.AddListener(OnButtonDown);

            investigateButton.OnMouseEnter.AddListener(OnButtonEnter);
            breachButton.OnMouseEnter.AddListener(OnButtonEnter);
            cancelButton.OnMouseEnter.AddListener(OnButtonEnter);
            configureButton.OnMouseEnter.AddListener(OnButtonEnter);
            autoLoadoutButton.OnMouseEnter.AddListener(OnButtonEnter);

            investigateButton.OnMouseLeave.AddListener(OnButtonLeave);
            breachButton.OnMouseLeave.AddListener(OnButtonLeave);
            cancelButton.OnMouseLeave.AddListener(OnButtonLeave);
            configureButton.OnMouseLeave.AddListener(OnButtonLeave);
            autoLoadoutButton.OnMouseLeave.AddListener(OnButtonLeave);
        }

        /// <summary>
        /// Any game-state activation while the menu is open recommits the selection with unchanged
        /// flags and closes it, so the menu does not stay up across a state change.
        /// </summary>
        protected override void OnGameStateActivation(GameState gameState)
        {
            if (!IsVisible)
            {
                return;
            }
            if (SelectedMissions == null)
            {
                return;
            }
            for (int i = 0; i < selectedMissions.Count; i++)
            {
                // Passing the mission's own template flag re-issues it as the same type. The
                // returned value is written back in place, so the list holds whatever
                // `ChangeMissionType` returns.
                selectedMissions[i] = SurvivorManagerGameEntity.Orders.ChangeMissionType(selectedMissions[i], selectedMissions[i].Template.Flag, true);
            }
            Hide(true);
        }

        protected virtual void Update()
        {
            if (!IsVisible)
            {
                return;
            }
            // While a tutorial message is on screen, clicks never dismiss the menu.
            if (TutorialDirector.IsTutorialMessageVisible)
            {
                return;
            }
            // A left or right press outside the background rectangle dismisses the menu; presses
            // inside are left for the buttons to handle on mouse-up.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                // The parent canvas camera is passed to the hit test so the screen point is mapped
                // correctly when the canvas is rendered through a camera.
                Camera worldCamera = ParentCanvas.worldCamera;
                if (!RectTransformUtility.RectangleContainsScreenPoint(background, Input.mousePosition, worldCamera))
                {
                    if (selectedMissions != null && selectedMissions.Count > 0)
                    {
                        for (int i = 0; i < selectedMissions.Count; i++)
                        {
                            selectedMissions[i] = SurvivorManagerGameEntity.Orders.ChangeMissionType(selectedMissions[i], selectedMissions[i].Template.Flag, true);
                        }
                    }
                    Hide(true);
                }
            }
        }

        private void OnButtonDown(PointerEventData eventData)
        {
            UIButton targetComponent = eventData.GetTargetComponent<UIButton>();
            if (targetComponent == null)
            {
                return;
            }
            // Investigate and breach force one flag onto every selected mission, whatever type
            // each had before.
            if (targetComponent == investigateButton)
            {
                for (int i = 0; i < selectedMissions.Count; i++)
                {
                    selectedMissions[i] = SurvivorManagerGameEntity.Orders.ChangeMissionType(selectedMissions[i], OrderTemplate.Flags.INVESTIGATE, true);
                }
            }
            else if (targetComponent == breachButton)
            {
                for (int j = 0; j < selectedMissions.Count; j++)
                {
                    selectedMissions[j] = SurvivorManagerGameEntity.Orders.ChangeMissionType(selectedMissions[j], OrderTemplate.Flags.BREACH, true);
                }
            }
            else if (targetComponent == configureButton)
            {
                // The mission with the most assigned agents is chosen before the loop below
                // replaces the list entries, so the planner receives the entry as it was before
                // recommitting.
                Mission mission = selectedMissions.OrderByDescending((Mission x) => x.Assigned.Count).FirstOrDefault(true);
                for (int k = 0; k < selectedMissions.Count; k++)
                {
                    selectedMissions[k] = SurvivorManagerGameEntity.Orders.ChangeMissionType(selectedMissions[k], selectedMissions[k].Template.Flag, true);
                }
                if (mission != null)
                {
                    MissionPlanningWorldControl.DisplayMissionPlanner(mission);
                }
            }
            else if (targetComponent == cancelButton)
            {
                for (int l = 0; l < selectedMissions.Count; l++)
                {
                    // Cancelled missions are not written back into the list, which `Hide` clears
                    // right after.
                    SurvivorManagerGameEntity.Orders.CancelMission(selectedMissions[l]);
                }
            }
            else if (targetComponent == autoLoadoutButton)
            {
                // Returning here skips `Hide`, so the menu stays open and the selection is kept
                // while the mode is cycled.
                CycleLoadoutMode();
                return;
            }
            // Every other button ends by closing at once and suppressing token grabbing.
            Hide(true);
            AgentTokenBase.SuppressTokenGrabbing();
        }

        private void OnButtonEnter(PointerEventData eventData)
        {
            UIButton targetComponent = eventData.GetTargetComponent<UIButton>();
            if (targetComponent == null)
            {
                return;
            }
            // Hovering writes a label into `tooltipText`; `OnButtonLeave` is empty, so the last
            // label stays until another button is entered.
            if (targetComponent == investigateButton)
            {
                tooltipText.text = "Investigate";
                return;
            }
            if (targetComponent == breachButton)
            {
                tooltipText.text = "Breach";
                return;
            }
            if (targetComponent == configureButton)
            {
                tooltipText.text = "Configure...";
                return;
            }
            if (targetComponent == cancelButton)
            {
                tooltipText.text = "Cancel";
                return;
            }
            if (targetComponent == autoLoadoutButton)
            {
                tooltipText.text = "Loadout mode";
            }
        }

        private void OnButtonLeave(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Cycles Off to Half to Full and back to Off; a mode outside these three is left as is,
        /// but the label is still refreshed.
        /// </summary>
        private void CycleLoadoutMode()
        {
            var currentMode = MissionConfigTabWorldControl.CurrentMissionConfigMode;
            switch (currentMode)
            {
                case MissionConfigTabWorldControl.MissionConfigModes.AutoAmmoOff:
                    MissionConfigTabWorldControl.CurrentMissionConfigMode = MissionConfigTabWorldControl.MissionConfigModes.AutoAmmoHalf;
                    break;
                case MissionConfigTabWorldControl.MissionConfigModes.AutoAmmoHalf:
                    MissionConfigTabWorldControl.CurrentMissionConfigMode = MissionConfigTabWorldControl.MissionConfigModes.AutoAmmoFull;
                    break;
                case MissionConfigTabWorldControl.MissionConfigModes.AutoAmmoFull:
                    MissionConfigTabWorldControl.CurrentMissionConfigMode = MissionConfigTabWorldControl.MissionConfigModes.AutoAmmoOff;
                    break;
            }
            UpdateLoadoutText();
        }

        /// <summary>
        /// A mode outside the three cases leaves the label text unchanged.
        /// </summary>
        private void UpdateLoadoutText()
        {
            var currentMode = MissionConfigTabWorldControl.CurrentMissionConfigMode;
            switch (currentMode)
            {
                case MissionConfigTabWorldControl.MissionConfigModes.AutoAmmoOff:
                    autoLoadoutText.text = "Auto-ammo: Off";
                    return;
                case MissionConfigTabWorldControl.MissionConfigModes.AutoAmmoHalf:
                    autoLoadoutText.text = "Auto-ammo: Half";
                    return;
                case MissionConfigTabWorldControl.MissionConfigModes.AutoAmmoFull:
                    autoLoadoutText.text = "Auto-ammo: Full";
                    return;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Missions are added even when the menu is already open, so repeated calls build a
        /// multi-selection. Only the call that finds the menu hidden registers keys, refreshes the
        /// loadout label and positions the menu over the mouse.
        /// </summary>
        public static void Show(Mission mission)
        {
            if (!ContainsMission(mission))
            {
                selectedMissions.Add(mission);
            }
            if (!Instance.IsVisible)
            {
                // Both keys route to `CloseTooltip`, and `Hide` removes both registrations again.
                UserInterfaceManager.AddToKeyQueue(KeyCode.Escape, CloseTooltip, false);
                UserInterfaceManager.AddToKeyQueue(KeyCode.Tab, CloseTooltip, false);
                Instance.UpdateLoadoutText();
                Instance.PositionOverMouse();
                Instance.ShowTooltip(0f, 0.1f);
            }
        }

        public static void Hide(bool immediate)
        {
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Escape, CloseTooltip);
            UserInterfaceManager.RemoveFromKeyQueue(KeyCode.Tab, CloseTooltip);
            // A copy is taken before the clear below so the delayed check still knows which
            // missions were selected.
            List<Mission> missions = SelectedMissions.ToList();
            // After 0.2 seconds the tutorial fires only if the map state is active, the planning
            // state is not, and at least one copied mission has an assigned agent.
            Dalrolin.Unity.Events.ScheduleActionAfterSeconds(delegate
            {
                if (!GameStateManager.IsGameStateActive<MapWorldGameState>())
                {
                    return;
                }
                if (GameStateManager.IsGameStateActive<MissionPlanningWorldGameState>())
                {
                    return;
                }
                if (missions == null || missions.Count == 0)
                {
                    return;
                }
                if (missions.All((Mission x) => x.Assigned.Count == 0, true))
                {
                    return;
                }
                TutorialDirector.TriggerTutorial<TutorialDirector.MissionTabsTutorial0>(false);
            }, 0.2f);
            // Clearing here ends the selection, so the next `Show` starts a fresh list.
            selectedMissions.Clear();
            if (immediate)
            {
                Instance.HideTooltip(0f, 0f);
                return;
            }
            Instance.HideTooltip(0.1f, 0.1f);
        }

        /// <summary>
        /// Behaves like an outside click: recommits each mission with its own flag, then hides at
        /// once.
        /// </summary>
        private static bool CloseTooltip()
        {
            if (selectedMissions != null && selectedMissions.Count > 0)
            {
                for (int i = 0; i < selectedMissions.Count; i++)
                {
                    selectedMissions[i] = SurvivorManagerGameEntity.Orders.ChangeMissionType(selectedMissions[i], selectedMissions[i].Template.Flag, true);
                }
            }
            Hide(true);
            return true;
        }
        #endregion
    }
}
