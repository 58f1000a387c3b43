/*
 * Drives one agent's weapon and protection slots in the equip interface. On start it wires click
 * and hover handlers onto the item names and onto any "Input Handler" children of the icons'
 * parents. ConfigureFromAgent then redraws the icons, names and tints from the agent's dossier.
 * Left-click opens an equip tooltip whose callback assigns or unassigns the chosen item, while
 * right-click unequips straight away. Changes are allowed only while the agent is at a building
 * and is not on an active mission there. Show and Hide toggle the widgets and swap the collider
 * between its captured enabled bounds and the serialized disabled bounds.
 */
using System;
using Dalrolin.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using DG.Tweening;
using Dalrolin.Collections.Generic;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Entities;
using InventoryDataSlots=Assets.Scripts.WorldData.Agents.InventoryData.Slots;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace ZafehouseDiaries.Unity.UserInterface
{
  public class AgentEquipUserInterfaceObject : UserInterfaceObject
  {
    /// <summary>
    /// Raised from the equip tooltip callback whether the choice was accepted or cancelled,
    /// carrying the picked item and the slot.
    /// </summary>
    public AgentEquipEvent OnStartEquippingAgent = new AgentEquipEvent();
    /// <summary>
    /// Raised on right-click with a null agent and a null item, even when nothing was equipped.
    /// </summary>
    public AgentEquipEvent OnEndEquippingAgent = new AgentEquipEvent();

    [CacheComponent]
    private BoxCollider boxCollider;
    [SerializeField]
    private TextMeshProUGUI agentName;
    [SerializeField]
    private TextMeshProUGUI weaponItemName;
    [SerializeField]
    private TextMeshProUGUI protectionItemName;
    [SerializeField]
    private DalrolinImage weaponIcon;
    [SerializeField]
    private DalrolinImage protectionIcon;
    [SerializeField]
    private Image background;
    [SerializeField]
    private CanvasGroup elementCanvasGroup;
    /// <summary>
    /// Applied by Hide in place of the collider's real centre.
    /// </summary>
    [SerializeField]
    // Preferably empty.
    private Vector3 disabledColliderCentre;
    [SerializeField]
    // Preferably empty.
    private Vector3 disabledColliderSize;
    [SerializeField]
    private Sprite weaponEquipSprite;
    [SerializeField]
    private Sprite protectionEquipSprite;
    [SerializeField]
    private Sprite meleeSprite;
    [SerializeField]
    private Sprite toolSprite;

    /// <summary>
    /// Captured from the collider on the first Show or Hide. A zero size counts as not yet
    /// captured, so a collider whose real size is zero is re-read on every call.
    /// </summary>
    private Vector3 enabledColliderSize;
    private Vector3 enabledColliderCentre;
    /// <summary>
    /// Taken from the icons' scene sprites on the first ConfigureFromAgent. The weapon default is
    /// reused for ranged weapons, and the protection default is used for any equipped protection.
    /// </summary>
    private Sprite defaultWeaponSprite;
    private Sprite defaultProtectionSprite;
    /// <summary>
    /// When this holds a slot, ConfigureFromAgent draws that slot in its ready-to-equip state.
    /// Hide, OnDisable and CancelEquipping reset it to null.
    /// </summary>
    private InventoryDataSlots? equipping;
    private AgentWorldData lastAssignedAgent;
    // When clicking a drop-down tooltip item, that tooltip closes, so it'll cancel again.
    // This is to check only on a fresh set of clicks.
    private bool ignoreCancel;
    private Sequence equipTween;

    /// <summary>
    /// Only a standalone element touches the name text, canvas alpha and background colour, so
    /// embedded instances can leave those fields unassigned.
    /// </summary>
    private bool IsStandaloneElement { get { return agentName != null; } }

    protected override void OnUserInterfaceObjectStart ()
    {
      base.OnUserInterfaceObjectStart();

      // Only direct children of the icon's parent named exactly "Input Handler" are wired, and
      // each one must carry a Graphic, because the GetComponent result is used unchecked.
      foreach (Transform child in weaponIcon.transform.parent) {
        if (child.name == "Input Handler") {
          Graphic inputGraphic = child.GetComponent<Graphic>();
          inputGraphic.OnClick(OnWeaponClick);
          inputGraphic.OnEnter(OnWeaponEnter);
          inputGraphic.OnLeave(OnWeaponLeave);
        }
      }
      weaponItemName.OnClick(OnWeaponClick);
      weaponItemName.OnEnter(OnWeaponEnter);
      weaponItemName.OnLeave(OnWeaponLeave);
      foreach (Transform child in protectionIcon.transform.parent) {
        if (child.name == "Input Handler") {
          Graphic inputGraphic = child.GetComponent<Graphic>();
          inputGraphic.OnClick(OnProtectionClick);
          inputGraphic.OnEnter(OnProtectionEnter);
          inputGraphic.OnLeave(OnProtectionLeave);
        }
      }
      protectionItemName.OnClick(OnProtectionClick);
      protectionItemName.OnEnter(OnProtectionEnter);
      protectionItemName.OnLeave(OnProtectionLeave);

      // Lets a global equip-mode cancel reset this widget through CancelEquipping.
      MissionPlanningWorldControl.OnEquipModeCancellation.AddListener(CancelEquipping);
    }

    private AgentWorldData CurrentAgent {
      get {
        // The component is looked up on every read, so an order entity's agent wins over
        // lastAssignedAgent even after ConfigureFromAgent was given another agent.
        var orderAgent = GetComponent<OrderAgentElementGameEntity>();
        if (orderAgent != null) {
          // Refresh bugging assigned agents without doing it manually.
          return orderAgent.WorldData;
        } else {
          return lastAssignedAgent;
        }
      }
    }

    //
    // SHOW/HIDE
    //
    public void Show ()
    {
      weaponIcon.Enable();
      protectionIcon.Enable();
      weaponItemName.Enable();
      protectionItemName.Enable();

      if (boxCollider != null) {
        // Restore.
        if (enabledColliderSize == Vector3.zero) {
          boxCollider = GetComponent<BoxCollider>();
          enabledColliderCentre = boxCollider.center;
          enabledColliderSize = boxCollider.size;
        }
        boxCollider.center = enabledColliderCentre;
        boxCollider.size = enabledColliderSize;
      }

      if (IsStandaloneElement) {
        elementCanvasGroup.alpha = 1;
        background.color = Color.black;
      }
    }

    public void Hide ()
    {
      // After this, CurrentAgent is null unless an order entity on the same object supplies one,
      // which makes CanChangeEquipment false.
      lastAssignedAgent = null;
      equipping = null;

      weaponIcon.Disable();
      protectionIcon.Disable();
      weaponItemName.Disable();
      protectionItemName.Disable();

      if (boxCollider != null) {
        // Remove for context.
        if (enabledColliderSize == Vector3.zero) {
          boxCollider = GetComponent<BoxCollider>();
          enabledColliderCentre = boxCollider.center;
          enabledColliderSize = boxCollider.size;
        }
        boxCollider.center = disabledColliderCentre;
        boxCollider.size = disabledColliderSize;
      }

      if (IsStandaloneElement) {
        elementCanvasGroup.alpha = 0;
        background.color = Color.black.WithAlpha(0.5f);
      }
    }

    /// <summary>
    /// True only for a non-null agent standing in a BUILDING location with no mission there that
    /// lists the agent and has a status other than None. For example, an agent in a settlement, or
    /// one assigned to a running mission, gets false.
    /// </summary>
    private bool CanChangeEquipment {
      get {
        AgentWorldData agent = CurrentAgent;
        if (agent == null) {
          return false;
        }
        // WorldDataNull workaround. Contains may return null, so need to guard it.
        if (agent.Place.CurrentLocation == null) {
          return false;
        }
        // Exclude settlements, only primary locations can be equipped at.
        if (agent.Place.CurrentLocation.Category != Location.Categories.BUILDING) {
          return false;
        }
        Mission parentMission =
          agent.Place.CurrentLocation.MissionController.MissionsHere.FirstOrDefault(
            x => x.Assigned.Contains(agent) && x.Status != Mission.Statuses.None, true);
        if (parentMission != null) {
          return false;
        }
        return true;
      }
    }

    //
    // WEAPONS
    //
    private void OnWeaponClick (PointerEventData eventData)
    {      
      // Cancel previous equip.
      CancelEquipping();

      if (!CanChangeEquipment) {
        return;
      }
      // Left-click.
      if (eventData.button == PointerEventData.InputButton.Left) {
        if (CurrentAgent != null) {
          // The set is filled with items the agent could put in the PRIMARY slot, and the tooltip
          // opens only when at least one exists.
          using (PooledHashSet<ArtifactWorldData> freePooledHashset = PooledHashSet<ArtifactWorldData>.GetFreeCollection()) {
            SurvivorManagerGameEntity.Equipment.GetEquippableItemsAvailableToAgent(CurrentAgent, InventoryDataSlots.PRIMARY, freePooledHashset);

            if(freePooledHashset.Count > 0) {
              // Equip item tooltip.
              Action<ArtifactWorldData, bool> onEquipWeapon = (item, cancelled) => {
                // Only do behaviour if accepted.
                if(!cancelled) {
                  if (item == null) {
                    SurvivorManagerGameEntity.Equipment.UnassignItemFromAgent(CurrentAgent, InventoryDataSlots.PRIMARY);
                  } else {
                    SurvivorManagerGameEntity.Equipment.AssignItemToAgent(CurrentAgent, InventoryDataSlots.PRIMARY, item);
                  }
                }
                OnEndEquippingAgent.Invoke(this, CurrentAgent, item, InventoryDataSlots.PRIMARY);
              };
              UserInterfaceManager.PlayInterfaceClick();
              // The tooltip title is the agent's full name plus the slot label, and the currently
              // equipped item is passed in alongside the candidates.
              EquipTooltip.Show(CurrentAgent.Identity.FullName + ": Weapon", CurrentAgent.Personal.Dossier.GetPrimaryItem(), freePooledHashset,
                onEquipWeapon, InventoryDataSlots.PRIMARY);
            }
          }
        }
      }
      // Right-click remove.
      else if (eventData.button == PointerEventData.InputButton.Right) {
        if (CurrentAgent != null) {
          // Unequip item if any.
          if (CurrentAgent.Personal.Dossier.GetPrimaryItem() != null) {
            UserInterfaceManager.PlayInterfaceClick();
            ItemDetailsTooltip.Hide(true);
            SurvivorManagerGameEntity.Equipment.UnassignItemFromAgent(CurrentAgent, InventoryDataSlots.PRIMARY);
          }
          OnStartEquippingAgent.Invoke(this, null, null, InventoryDataSlots.PRIMARY);
        }
      }
    }

    //
    // PROTECTION
    //
    private void OnProtectionClick (PointerEventData eventData)
    {      
      // Cancel previous equip.
      CancelEquipping();

      if (!CanChangeEquipment) {
        return;
      }
      // Left-click.
      if (eventData.button == PointerEventData.InputButton.Left) {
        // No separate null check is needed here, since CanChangeEquipment has already returned
        // false for a null agent.
        using (PooledHashSet<ArtifactWorldData> freePooledHashset = PooledHashSet<ArtifactWorldData>.GetFreeCollection()) {
          SurvivorManagerGameEntity.Equipment.GetEquippableItemsAvailableToAgent(CurrentAgent, InventoryDataSlots.SECONDARY, freePooledHashset);

          if(freePooledHashset.Count > 0) {
            // Equip item tooltip.
            Action<ArtifactWorldData, bool> onEquipProtection = (item, cancelled) => {
              // Only do behaviour if accepted.
              if(!cancelled) {
                if (item == null) {
                  SurvivorManagerGameEntity.Equipment.UnassignItemFromAgent(CurrentAgent, InventoryDataSlots.SECONDARY);
                } else {
                  SurvivorManagerGameEntity.Equipment.AssignItemToAgent(CurrentAgent, InventoryDataSlots.SECONDARY, item);
                }
              }
              OnEndEquippingAgent.Invoke(this, CurrentAgent, item, InventoryDataSlots.SECONDARY);
            };
            UserInterfaceManager.PlayInterfaceClick();
            EquipTooltip.Show(CurrentAgent.Identity.FullName + ": Protection", CurrentAgent.Personal.Dossier.GetSecondaryItem(), freePooledHashset,
              onEquipProtection, InventoryDataSlots.SECONDARY);
          }
        }
      }
      // Right-click remove.
      else if(eventData.button == PointerEventData.InputButton.Right) {
        if (CurrentAgent != null) {
          // Unequip item if any.
          if (CurrentAgent.Personal.Dossier.GetSecondaryItem() != null) {
            UserInterfaceManager.PlayInterfaceClick();
            ItemDetailsTooltip.Hide(true);
            SurvivorManagerGameEntity.Equipment.UnassignItemFromAgent(CurrentAgent, InventoryDataSlots.SECONDARY);
          }
          OnStartEquippingAgent.Invoke(this, null, null, InventoryDataSlots.SECONDARY);
        }
      }
    }

    /// <summary>
    /// An equipped item shows its details unless order pages are animating, in which case no
    /// tooltip appears. An empty slot explains itself: no location or an active mission reads as
    /// between locations, zero equippable items reads as none available, and anything else gets the
    /// general hint.
    /// </summary>
    private void OnWeaponEnter (PointerEventData eventData)
    {
      if (CurrentAgent == null) {
        return;
      }
      ArtifactWorldData weaponItem = CurrentAgent.Personal.Dossier.GetPrimaryItem();
      if (weaponItem != null && !OrderPagesUserInterfaceObject.IsPageAnimating) {
        ItemDetailsTooltip.Show(weaponItem);
      } else if (weaponItem == null) {
        if (CurrentAgent.Place.CurrentLocation == null || CurrentAgent.Place.CurrentLocation.MissionController.MissionsHere.FirstOrDefault(
          x => x.Assigned.Contains(CurrentAgent) && x.Status != Mission.Statuses.None, true) != null) {
          GenericTooltip.Show("Equip weapon (unavailable)", "Can't equip weapon, survivor is currently between locations.");
        }
        else if (SurvivorManagerGameEntity.Equipment.GetEquippableItemCountForAgent(CurrentAgent, InventoryDataSlots.PRIMARY) == 0) {
          GenericTooltip.Show("Equip weapon (unavailable)", "Can't equip weapon, there are none available at this location.");
        } else {
          GenericTooltip.Show("Equip weapon", "Set which weapon this survivor carries with them and uses in combat.");
        }
      }

      // Dims the slot to half alpha only when it can actually be changed, and OnWeaponLeave
      // restores full alpha.
      if (CanChangeEquipment) {
        weaponIcon.color = weaponIcon.color.WithAlpha(0.5f);
        weaponItemName.color = weaponItemName.color.WithAlpha(0.5f);
      }
    }

    private void OnWeaponLeave(PointerEventData eventData)
    {
      // Hide either way, just in case.
      ItemDetailsTooltip.Hide(false);
      GenericTooltip.Hide(false);

      weaponIcon.color = weaponIcon.color.WithAlpha(1f);
      weaponItemName.color = weaponItemName.color.WithAlpha(1f);
    }

    /// <summary>
    /// Mirrors OnWeaponEnter for the SECONDARY slot, with protection wording.
    /// </summary>
    private void OnProtectionEnter (PointerEventData eventData)
    {
      if (CurrentAgent == null) {
        return;
      }
      ArtifactWorldData protectionItem = CurrentAgent.Personal.Dossier.GetSecondaryItem();
      if (protectionItem != null && !OrderPagesUserInterfaceObject.IsPageAnimating) {
        ItemDetailsTooltip.Show(protectionItem);
      } else if (protectionItem == null) {
        if (CurrentAgent.Place.CurrentLocation == null || CurrentAgent.Place.CurrentLocation.MissionController.MissionsHere.FirstOrDefault(
          x => x.Assigned.Contains(CurrentAgent) && x.Status != Mission.Statuses.None, true) != null) {
          GenericTooltip.Show("Equip protection gear (unavailable)", "Can't equip protection gear, survivor is currently between locations.");
        }
        else if (SurvivorManagerGameEntity.Equipment.GetEquippableItemCountForAgent(CurrentAgent, InventoryDataSlots.SECONDARY) == 0) {
          GenericTooltip.Show("Equip protection gear (unavailable)", "Can't equip protection gear, there are none available at this location.");
        } else {
          GenericTooltip.Show("Equip protection gear", "Set which protection gear this survivor carries with them. Protection gear reduces the chance of injury during combat.");
        }
      }

      if (CanChangeEquipment) {
        protectionIcon.color = protectionIcon.color.WithAlpha(0.5f);
        protectionItemName.color = protectionItemName.color.WithAlpha(0.5f);
      }
    }

    /// <summary>
    /// Mirrors OnWeaponLeave for the protection widgets.
    /// </summary>
    private void OnProtectionLeave (PointerEventData eventData)
    {
      // Hide either way, just in case.
      ItemDetailsTooltip.Hide(false);
      GenericTooltip.Hide(false);

      protectionIcon.color = protectionIcon.color.WithAlpha(1f);
      protectionItemName.color = protectionItemName.color.WithAlpha(1f);
    }

    public void CancelEquipping()
    {
      if(ignoreCancel) {
        ignoreCancel = false;
        return;
      }

      equipping = null;
      // Redraws from CurrentAgent, so a cleared pending slot goes back to showing the equipped
      // item or the empty state.
      ConfigureFromAgent(CurrentAgent);
    }

    //
    // ASSIGNABLE SURVIVOR
    //
    public void ConfigureFromAgent(AgentWorldData agent)
    {
      // A null agent leaves the previous drawing and lastAssignedAgent untouched.
      if (agent == null) {
        return;
      }

      // Store for later if needed (so we can refresh the data without telling it to update).
      lastAssignedAgent = agent;

      // This must run before any sprite is overwritten below, or an equip sprite would be stored
      // as the default.
      if(defaultWeaponSprite == null) {
        defaultWeaponSprite = weaponIcon.sprite;
      }
      if(defaultProtectionSprite == null) {
        defaultProtectionSprite = protectionIcon.sprite;
      }

      TweenUtilities.NullTween(ref equipTween);

      if (IsStandaloneElement) {
        agentName.text = agent.Identity.FullName;
      }
      
      // PRIMARY.
      var weaponItem = agent.Personal.Dossier.GetPrimaryItem();

      // A pending equip on this slot takes precedence over the equipped item and is drawn the same
      // way as an empty slot.
      if (equipping != null && equipping == InventoryDataSlots.PRIMARY) {
        // Get ready.
        weaponIcon.ShowAsDisabled = false;
        weaponIcon.sprite = weaponEquipSprite;
        weaponItemName.enabled = false;
        weaponItemName.text = "";
      }
      // Normal state.
      else if(weaponItem == null) {
        // Show empty.
        weaponIcon.ShowAsDisabled = false;
        weaponIcon.sprite = weaponEquipSprite;
        weaponItemName.enabled = false;
        weaponItemName.text = "";
      } else {
        weaponIcon.ShowAsDisabled = false;

        // Based on artifact type, show something different.
        if (weaponItem.Template.PrimaryCategory == ArtifactCategory.Flags.TOOL) {
          weaponIcon.sprite = toolSprite;
        } else if (SurvivorManagerGameEntity.Equipment.GetWeaponTypeForItem(weaponItem) == SurvivorManagerGameEntity.Equipment.WeaponTypes.Ranged) {
          weaponIcon.sprite = defaultWeaponSprite;
        } else {
          weaponIcon.sprite = meleeSprite;
        }

        weaponItemName.enabled = true;
        weaponItemName.text = weaponItem.Name;
      }

      // SECONDARY.
      var protectionItem = agent.Personal.Dossier.GetSecondaryItem();

      if (equipping != null && equipping == InventoryDataSlots.SECONDARY) {
        // Get ready.
        protectionIcon.ShowAsDisabled = false;
        protectionIcon.sprite = protectionEquipSprite;
        protectionItemName.enabled = false;
        protectionItemName.text = "";
      }
      // No equipment.
      else if (protectionItem == null) {
        // Show empty.
        protectionIcon.ShowAsDisabled = false;
        protectionIcon.sprite = protectionEquipSprite;
        protectionItemName.enabled = false;
        protectionItemName.text = "";
      } else {
        protectionIcon.ShowAsDisabled = false;
        protectionIcon.sprite = defaultProtectionSprite;

        protectionItemName.enabled = true;
        protectionItemName.text = protectionItem.Name;
      }

      // Full white when the slot can be changed and 50% grey when it cannot. The existing alpha is
      // kept so hover dimming survives a redraw.
      if (CanChangeEquipment) {
        protectionIcon.color = new Color(1f, 1f, 1f, protectionIcon.color.a);
        weaponIcon.color = new Color(1f, 1f, 1f, weaponIcon.color.a);
      }
      else {
        protectionIcon.color = new Color(0.5f, 0.5f, 0.5f, protectionIcon.color.a);
        weaponIcon.color = new Color(0.5f, 0.5f, 0.5f, weaponIcon.color.a);
      }
    }

    protected override void OnDisable ()
    {
      base.OnDisable ();

      // Reset.
      lastAssignedAgent = null;
      equipping = null;

      weaponIcon.color = weaponIcon.color.WithAlpha(1f);
      weaponItemName.color = weaponItemName.color.WithAlpha(1f);

      protectionIcon.color = protectionIcon.color.WithAlpha(1f);
      protectionItemName.color = protectionItemName.color.WithAlpha(1f);
    }

    //
    // CLASSES.
    //
    [Serializable]
    public class AgentEquipEvent : UnityEvent<AgentEquipUserInterfaceObject, AgentWorldData, ArtifactWorldData, InventoryDataSlots> {}
  }
}
