/*
 * Shows a one-line summary of the cargo that an assigned mission is bringing to the selected map
 * location, and opens item management for that cargo when the expand graphic is clicked.
 * UpdateCargo runs when cargo changes and whenever the control is enabled. Both it and the click
 * handler search the missions of every location entity for the first one that has assigned agents
 * and a destination equal to the selected location's world data.
 */
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Orders.Missions;
using Dalrolin.Linq;
using Dalrolin.Text;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.UserInterface;
using InventoryData = Assets.Scripts.WorldData.Agents.InventoryData;

namespace ZafehouseDiaries.Unity.Entities
{
    public class CargoSummaryWorldControl : WorldControl
    {
        [SerializeField]
        private TextMeshProUGUI     cargoText;
        [SerializeField]
        private Graphic             expandButton;
        
        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();

            ItemManagementGameEntity.OnCargoChanged.AddListener(UpdateCargo);
            expandButton.OnClick(OnExpandButtonMouseDown);
        }

        void OnExpandButtonMouseDown(PointerEventData eventData)
        {
            var itemManager = UserInterfaceManager.Controller<ItemManagementWorldControl>.Instance;

            // Takes the first match in enumeration order; UpdateCargo uses the same query, so the
            // text and the opened cargo refer to the same mission.
            var mission = GameEntityManager.GetEntitiesOfType<LocationGameEntity>()
                .SelectMany(x => x.WorldData.MissionController.MissionsHere)
                .FirstOrDefault(m => m.Assigned.Count > 0 && m.Destination == MapWorldControl.SelectedLocation.Entity.WorldData);
            
            // With no mission heading here, the click does nothing.
            if (mission == null)
                return;

            // Opens the manager from the mission's origin to its destination, on the cargo slot,
            // with null as the third argument.
            itemManager.Show(mission.Origin, mission.Destination, null, InventoryData.Slots.CARGO);
        }
        
        void OnLocationMapConfigurationChanged(MapWorldControl.MapConfigurations newConfig)
        {
            gameObject.SetActive(newConfig == MapWorldControl.MapConfigurations.LocationMission);
        }

        void UpdateCargo()
        {
            // With no location selected, the existing text is left unchanged.
            if (!MapWorldControl.IsLocationSelected)
                return;
            
            var mission = GameEntityManager.GetEntitiesOfType<LocationGameEntity>()
                .SelectMany(x => x.WorldData.MissionController.MissionsHere)
                .FirstOrDefault(m => m.Assigned.Count > 0 && m.Destination == MapWorldControl.SelectedLocation.Entity.WorldData);
            
            // Without a matching mission, the previous text also stays as it was.
            if (mission != null)
            {
                using (var ssb = SharedStringBuilder.GetSharedStringBuilder())
                {
                    StringBuilder sb = ssb.StringBuilder;
                    // The count reads "nothing" for 0, "1 item" for 1 and, for example, "3 items"
                    // for 3.
                    sb.AppendFormat("{0} {1} taking {2} to this location.", 
                        mission.Assigned.FirstNames(true),
                        mission.Assigned.IsAre(false),
                        mission.Cargo.Count == 0 ? "nothing" : (mission.Cargo.Count + " item" + (mission.Cargo.Count > 1 ? "s" : "")));
                    
                    cargoText.text = sb.ToString();
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // Refreshes the text each time the control becomes enabled.
            UpdateCargo();
        }
    }
}
