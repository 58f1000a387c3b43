/*
 * Runs the item management panel, which lists the artifacts at an origin location and, when a
 * destination is given, the cargo of the mission from origin to destination. Both lists are link
 * text produced by ItemManagementGameEntity. Hovering a link feeds that artifact into the left
 * side of the item comparer. Clicking a link either equips the artifact in the selected agent's
 * slot or moves it between location and cargo, and both lists are then regenerated. Show sets the
 * origin, destination, agent and slot that every handler reads, and Hide clears them.
 */
namespace ZafehouseDiaries.Unity.Entities
{
    using UnityEngine.EventSystems;
    using UnityEngine;

    using System.Collections.Generic;

    using Dalrolin.Unity.UserInterface;
    using Dalrolin.Unity.Entities;
    using Dalrolin.Unity;
    using Dalrolin.Core;
    using Dalrolin.Linq;

    using Assets.Scripts.WorldData.Artifacts;
    using Assets.Scripts.WorldData.Agents;
    using Assets.Scripts.WorldData.Places;

    using static TMPro.TMP_TextUtilities;
    using static Assets.Scripts.WorldData.Agents.InventoryData;

    public class ItemManagementWorldControl : WorldControl<ItemManagementGameEntity>
    {
        [SerializeField] private TMPro.TextMeshProUGUI locationItemsList;
        [SerializeField] private TMPro.TextMeshProUGUI cargoItemsList;
        [SerializeField] private GameObject locationListObjects;
        [SerializeField] private GameObject cargoListObjects;
        [SerializeField] private ItemComparerUIObject itemComparer;
        /// <summary>
        /// Target position used when a destination is set: the panel is detached from its parent
        /// and moved here to make room for the cargo list.
        /// </summary>
        [SerializeField] private Transform expandCargoTransform;

        private Location originLocation;
        private Location destinationLocation;

        /// <summary>
        /// Captured on the first Show so the panel can be put back under its parent when a later
        /// Show has no destination.
        /// </summary>
        private Transform originalParentTransform;
        private Vector3 originalPosition;

        /// <summary>
        /// With an agent set, clicking a location item equips it into selectedSlot instead of
        /// loading it as cargo.
        /// </summary>
        private AgentWorldData selectedAgent;
        private Slots selectedSlot;

        protected override void OnWorldControlStart()
        {
            base.OnWorldControlStart();

            UnityUIMouseInputHandler mouseInputHandler = locationItemsList.GetComponent<UnityUIMouseInputHandler>();
            mouseInputHandler.OnMouseButtonDown.AddListener(OnLocationItemListMouseDown);
            mouseInputHandler.OnMouseOver.AddListener(OnLocationItemListMouseOver);

            UnityUIMouseInputHandler cargoMouseInputHandler = cargoItemsList.GetComponent<UnityUIMouseInputHandler>();
            cargoMouseInputHandler.OnMouseButtonDown.AddListener(OnCargoItemListMouseDown);
            cargoMouseInputHandler.OnMouseOver.AddListener(OnCargoItemListMouseOver);
        }

        private void OnCargoItemListMouseOver(PointerEventData eventData)
        {
            // "Cargo" and "Location" must match the list names given to GenerateItemList in the
            // populate methods, otherwise every index resolves to null.
            OnItemMouseOver(eventData, cargoItemsList, "Cargo");
        }

        private void OnLocationItemListMouseOver(PointerEventData eventData)
        {
            OnItemMouseOver(eventData, locationItemsList, "Location");
        }

        private void OnItemMouseOver(PointerEventData eventData, TMPro.TextMeshProUGUI targetItemList, string itemListID)
        {
            var pointerPosition = eventData.position;

            // Index is the link number under the pointer, or negative when the pointer is over no
            // link.
            int index = FindIntersectingLink(targetItemList, pointerPosition, RenderCamera);

            if (index >= 0)
            {
                var item = Entity.GetArtifactForItemListAtIndex(itemListID, index);

                // The right side holds the agent's current item; hovering that same item clears
                // the left side rather than comparing the item with itself, and leaving all links
                // clears it too.
                if (itemComparer.RightItem == item)
                {
                    itemComparer.UpdateComparison(null);
                }
                else
                {
                    itemComparer.UpdateComparison(item);
                }
            }
            else
            {
                itemComparer.UpdateComparison(null);
            }
        }

        private void OnCargoItemListMouseDown(PointerEventData eventData)
        {
            var pointerPosition = eventData.position;

            int index = FindIntersectingLink(cargoItemsList, pointerPosition, RenderCamera);


            if (index >= 0)
            {
                // we're taking items from cargo!
                var item = Entity.GetArtifactForItemListAtIndex("Cargo", index);

                if (destinationLocation != null)
                {
                    // Both lists are rebuilt after a successful move because the location list
                    // hides artifacts already in cargo.
                    if (Entity.TryRemoveCargo(originLocation, destinationLocation, item))
                    {
                        PopulateLocationItemsList();
                        PopulateCargoItemsList();
                    }
                }
            }
        }

        private void OnLocationItemListMouseDown(PointerEventData eventData)
        {
            var pointerPosition = eventData.position;

            int index = FindIntersectingLink(locationItemsList, pointerPosition, RenderCamera);


            if (index >= 0)
            {
                var item = Entity.GetArtifactForItemListAtIndex("Location", index);

                if (selectedAgent != null)
                {
                    // The clicked item goes on the right, where the equipped item is shown, and
                    // the left is cleared before the item is handed to the equipment manager.
                    itemComparer.UpdateComparison(item, null);
                    SurvivorManagerGameEntity.Equipment.AssignItemToAgent(selectedAgent, selectedSlot, item);
                }
                else
                {
                    if (destinationLocation != null)
                    {
                        if (Entity.TryAddCargo(originLocation, destinationLocation, item))
                        {
                            PopulateLocationItemsList();
                            PopulateCargoItemsList();
                        }
                    }
                }
            }   
        }

        public void PopulateLocationItemsList()
        {
            if (originLocation == null)
            {
                return;
            }

            string text = string.Empty;
            HashSet<ArtifactWorldData> exclude = null;

            // Artifacts already loaded on the mission to the destination are left out of the
            // location list; with no destination or no such mission, nothing is excluded.
            if (destinationLocation != null)
            {
                var mission = originLocation.MissionController.MissionsHere.FirstOrDefault(x => { return x.Destination == destinationLocation; }, true);

                if (mission != null)
                {
                    exclude = mission.Cargo;
                }
            }

            Entity.GenerateItemList("Location", originLocation.Artifacts.ArtifactsHere, exclude, out text);

            locationItemsList.text = text;
        }

        public void PopulateCargoItemsList()
        {
            if (destinationLocation == null)
            {
                return;
            }

            var mission = originLocation.MissionController.MissionsHere.FirstOrDefault(x => { return x.Destination == destinationLocation; }, true);

            if (mission == null)
            {
                return;
            }

            string text = string.Empty;
            Entity.GenerateItemList("Cargo", mission.Cargo, null, out text);

            cargoItemsList.text = text;
        }

        public void Show(Location origin, Location destination, AgentWorldData agent, Slots itemSlot)
        {
            // Only the first call records the parent and local position, so later calls that
            // detach the panel don't overwrite them.
            if (originalParentTransform == null)
            {
                originalParentTransform = transform.parent;
                originalPosition = transform.localPosition;
            }

            originLocation = origin;
            destinationLocation = destination;
            selectedAgent = agent;
            selectedSlot = itemSlot;

            if (originLocation != null)
            {
                locationListObjects.SetActive(true);
                PopulateLocationItemsList();
            }
            else
            {
                locationListObjects.SetActive(false);
            }

            if (destinationLocation != null)
            {
                // A destination means two lists, so the panel leaves its parent and jumps to
                // expandCargoTransform; without one it returns to the recorded parent and
                // position.
                transform.parent = null;
                transform.position = expandCargoTransform.position;

                cargoListObjects.SetActive(true);
                PopulateCargoItemsList();
            }
            else
            {
                transform.SetParent(originalParentTransform);
                transform.localPosition = originalPosition;
                cargoListObjects.SetActive(false);
            }

            // The equipped item of the chosen slot goes on the right of the comparer with the left
            // empty, and the comparer is hidden when neither slot holds an item. When only the
            // other slot holds one, no branch runs and the comparer keeps its earlier items.
            if (selectedAgent != null)
            {
                var primaryItem = selectedAgent.Personal.Dossier.GetPrimaryItem();
                var secondaryItem = selectedAgent.Personal.Dossier.GetSecondaryItem();

                if (primaryItem == null && secondaryItem == null)
                {
                    itemComparer.UpdateComparison(null, null);
                    itemComparer.gameObject.SetActive(false);
                }
                else if (selectedSlot == Slots.PRIMARY && primaryItem != null)
                {
                    itemComparer.UpdateComparison(primaryItem, null);
                    itemComparer.gameObject.SetActive(true);
                }
                else if (selectedSlot == Slots.SECONDARY && secondaryItem != null)
                {
                    itemComparer.UpdateComparison(secondaryItem, null);
                    itemComparer.gameObject.SetActive(true);
                }
            }
            else
            {
                itemComparer.UpdateComparison(null, null);
            }

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Entry point taking a slot number, where 0 picks the primary slot and any other value the
        /// secondary. It uses the agent of the AgentDossierGameEntity instance at that agent's
        /// current location with no destination, so only the location list is shown.
        /// </summary>
        public void Show(int slot)
        {
            var agent = GameEntityManager.Controller<AgentDossierGameEntity>.Instance.WorldData;
            var location = agent.Place.CurrentLocation;

            Show(location, null, agent, slot == 0 ? Slots.PRIMARY : Slots.SECONDARY);
        }

        public void Hide()
        {
            originLocation = null;
            destinationLocation = null;
            selectedAgent = null;
            // The slot is reset to CARGO along with the other state; it is read only while an
            // agent is selected.
            selectedSlot = Slots.CARGO;
            gameObject.SetActive(false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }
    }
}
