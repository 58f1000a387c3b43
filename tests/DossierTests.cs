using System;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using UnityEngine;
using Xunit;
using ZafehouseDiaries.Unity.Entities;

public class DossierTests
{
    [Fact]
    public void ASurvivorsDossierShowsTheirStateTakesTwoItemsAndRefusesAmmunitionAsAWeapon()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 3000 --new-game --job Dossier");

        // Opened from the survivor's photo: their name, the cut they took, the skills it rates and
        // a line from each survivor's photo to every other's.
        Assert.Matches(@"Dossier open: DossierWorldGameState \[Child\] \[Nodeless\] on (\w+) \w+; <smallcaps><b>\1 ", output);
        Assert.Contains("Dossier effects: Lacerations", output);
        var lines = Regex.Match(output, @"Relationship lines: (\d+) between (\d+) survivors");
        var survivors = int.Parse(lines.Groups[2].Value);
        Assert.Equal(survivors * (survivors - 1) / 2, int.Parse(lines.Groups[1].Value));
        // The weapon passes from the survivor who carried it; the dossier shows both items and the
        // weapon's ratings.
        Assert.Contains("Ammunition for the weapon slot: refused; weapon Shotgun", output);
        Assert.Matches(@"Dossier equipment: Shotgun \(from \w+, who has none\), Jacket; weapon ratings Combat, Snipe", output);
        Assert.Contains("Dossier closed: MapWorldGameState [Parent] [Nodeless], relationship lines 0", output);
    }

    [Fact]
    public void AClickOnAnEquippedItemsLinkEmptiesItsSlot()
    {
        // Its key queue only: no pointer here.
        using (var town = new TestTown(() => new GameObject("User interface").AddComponent<Dalrolin.Unity.UserInterface.UserInterfaceManager>().enabled = false))
        {
            var survivor = town.Player.Survivors.First();
            var weapon = town.Church.Artifacts.ArtifactsHere.First(i => i.HasFinalBonus(ArtifactWorldData.FinalBonuses.COMBAT));
            survivor.Inventory.Assign(InventoryData.Slots.PRIMARY, weapon);

            Assert.True(MissionPlanningWorldControl.HandleAgentEquipping(new MissionPlanningWorldControl.ItemLinkData(survivor, weapon, InventoryData.Slots.PRIMARY)));
            Assert.Null(survivor.Inventory.Primary);
            Assert.False(MissionPlanningWorldControl.IsEquipModeActive);
        }
    }
}
