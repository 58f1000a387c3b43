// A survivor's dossier from the map: a survivor hurt in a fight has theirs opened from their
// photo; it shows their status, injuries and the lines of their relationships. A weapon another
// survivor carries and a jacket found at home are equipped through the equip links and shown on
// the dossier; ammunition offered for the weapon slot is refused. The close button goes back to
// the map.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using TMPro;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;
using Link = ZafehouseDiaries.Unity.Entities.MissionPlanningWorldControl.ItemLinkData;

public class DossierJob : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(Play());
    }

    private IEnumerator Play()
    {
        var elements = SurvivorManagerUserInterfaceObject.CurrentSurvivorUIElements;
        // The survivor to read: one without a weapon where there is one; cut in a fight.
        var element = elements.FirstOrDefault(e => e.Photo.Entity.WorldData.Inventory.Primary == null) ?? elements.Last();
        var agent = element.Photo.Entity.WorldData;
        var data = DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data;
        agent.Status.CauseInjury(data.AgentTemplateManager.GetInjury(InjuryTemplate.Flags.LACERATIONS), true);
        // A jacket the group found at home.
        var home = agent.Place.CurrentLocation;
        var jacket = new ArtifactWorldData(data.ArtifactTemplates.GetTemplatesOfCategory(ArtifactCategory.Flags.PROTECTION).First(t => t.Name == "Jacket"), true);
        jacket.Concealment = data.ArtifactTemplates.GetConcealmentState(ConcealmentState.Flags.VISIBLE);
        ArtifactData.AddNewArtifact(jacket, home);

        // The photo's left click opens the dossier.
        PlayerSteps.Invoke(UserInterfaceManager.Controller<SurvivorManagerUserInterfaceObject>.Instance, "OnPhotoMouseDown", element.Photo, new UserInterfaceObject.MouseInputState { LeftMouseButton = true });
        yield return PlayerSteps.Until<DossierWorldGameState>();
        var dossier = UserInterfaceManager.Controller<AgentDossierWorldControl>.Instance;
        var effects = (List<AgentEffectUserInterfaceObject>)PlayerSteps.Field(dossier, "agentEffects");
        Console.WriteLine("Dossier open: " + GameStateManager.GetActiveGameState() + " on " + dossier.Entity.WorldData.Identity.FullName + "; "
            + ((TextMeshProUGUI)PlayerSteps.Field(dossier, "nameText")).text);
        Console.WriteLine("Dossier effects: " + string.Join(", ", effects.Where(e => e.gameObject.activeSelf).Select(e => ((TextMeshProUGUI)PlayerSteps.Field(e, "effectText")).text)));
        Console.WriteLine("Dossier skills: " + string.Join(", ", ((List<StarRatingUserInterfaceObject>)PlayerSteps.Field(dossier, "skillBars")).Where(b => b.gameObject.activeSelf).Select(b => b.Name)));
        var lines = (IList)PlayerSteps.Field(UserInterfaceManager.Controller<SurvivorManagerUserInterfaceObject>.Instance, "activeRelationshipLines");
        Console.WriteLine("Relationship lines: " + lines.Count + " between " + elements.Count + " survivors");

        // The weapon slot's equip link, then the weapon another survivor carries; the jacket the
        // same way; ammunition offered for the weapon slot is no weapon.
        var carrier = DomainGameEntity.CurrentModel.Survivors.First(s => s != agent && s.Inventory.Primary != null);
        var weapon = carrier.Inventory.Primary;
        Equip(agent, InventoryData.Slots.PRIMARY, new Link(carrier, weapon, InventoryData.Slots.PRIMARY));
        Equip(agent, InventoryData.Slots.SECONDARY, new Link(false, jacket, null, false));
        var ammunition = home.Artifacts.ArtifactsHere.First(a => a.Template.Category.Flag == ArtifactCategory.Flags.AMMUNITION);
        Console.WriteLine("Ammunition for the weapon slot: " + (Equip(agent, InventoryData.Slots.PRIMARY, new Link(false, ammunition, null, false)) ? "equipped" : "refused")
            + "; weapon " + agent.Inventory.Primary?.Name);
        MissionPlanningWorldControl.CancelEquipMode();
        var equipControl = (AgentEquipUserInterfaceObject)PlayerSteps.Field(dossier, "equipControl");
        Console.WriteLine("Dossier equipment: " + ((TextMeshProUGUI)PlayerSteps.Field(equipControl, "weaponItemName")).text + " (from " + carrier.Identity.FirstName + ", who has "
            + (carrier.Inventory.Primary?.Name ?? "none") + "), " + ((TextMeshProUGUI)PlayerSteps.Field(equipControl, "protectionItemName")).text + "; weapon ratings "
            + string.Join(", ", ((List<StarRatingUserInterfaceObject>)PlayerSteps.Field(dossier, "weaponSkillBars")).Where(b => b.gameObject.activeSelf).Select(b => b.Name)));

        dossier.OnCloseDossierButtonClicked(null);
        yield return PlayerSteps.Until<MapWorldGameState>();
        Console.WriteLine("Dossier closed: " + GameStateManager.GetActiveGameState() + ", relationship lines " + lines.Count);
        Application.Quit();
    }

    /// <summary>The slot's equip link puts the survivor in equip mode; the item's link is then offered.</summary>
    private static bool Equip(AgentWorldData agent, InventoryData.Slots slot, Link item)
    {
        MissionPlanningWorldControl.HandleAgentEquipping(new Link(agent, null, slot));
        return MissionPlanningWorldControl.HandleAgentEquipping(item);
    }
}
