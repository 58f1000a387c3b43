// A rumour from a survivor's dossier: the selector opens on the kinds of rumour, a celebrity
// rumour about the survivor is chosen and told with the options it starts with, and the
// listeners' relationships to the survivor change as its options say; the diary records it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents.Rumours;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using TMPro;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;
using ZafehouseDiaries.Unity.UserInterface;

public class RumourJob : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(Play());
    }

    private IEnumerator Play()
    {
        SurvivorManagerUserInterfaceObject.TryShowDossier();
        // The dossier entity is read only once the dossier state is active.
        yield return PlayerSteps.Until<DossierWorldGameState>();
        var subject = GameEntityManager.Controller<AgentDossierGameEntity>.Instance.WorldData;
        var selector = RumourSelector.Instance;
        selector.OnOpenRumourButtonMouseDown(PlayerSteps.LeftClick(null));
        yield return PlayerSteps.Until<DossierWorldGameState>();
        // Only the visible rumour kinds are listed.
        var kinds = ((List<TextMeshProUGUI>)PlayerSteps.Field(selector, "rumourTypeTextMeshes")).Where(t => t.gameObject.activeSelf).ToList();
        Console.WriteLine("Rumours about " + subject.Identity.FirstName + ": " + string.Join(", ", kinds.Select(t => t.text)));

        // First throws InvalidOperationException if no kind reads exactly "Celebrity".
        PlayerSteps.Click(kinds.First(t => t.text == "Celebrity"));
        yield return PlayerSteps.Until<DossierWorldGameState>();
        var rumour = (Rumour)PlayerSteps.Field(selector, "selectedRumour");
        Console.WriteLine("Rumour told: " + ((TextMeshProUGUI)PlayerSteps.Field(selector, "rumourTextMesh")).text);
        var social = DomainGameEntity.CurrentModel.Player.Social;
        // Relationships and the favourable and unfavourable sets are taken before accepting, so
        // the change the rumour makes can be compared after.
        var before = rumour.OtherAgents.ToDictionary(a => a, a => social.GetRelationship(a, subject));
        var favourable = rumour.GetFavourableToRumoured(rumour.OtherAgents);
        var unfavourable = rumour.GetUnfavourableToRumoured(rumour.OtherAgents);
        PlayerSteps.ClickButton(selector, "acceptRumourButton");
        yield return PlayerSteps.Until<DossierWorldGameState>();

        // The impact is rounded up. For 2.3 the step is 3, so favourable listeners are expected at
        // +3, unfavourable ones at −3, and the others unchanged.
        var step = (int)Math.Ceiling(rumour.CurrentImpactScore);
        Console.WriteLine("Relationships to " + subject.Identity.FirstName + ": " + string.Join(", ", rumour.OtherAgents.Select(a => a.Identity.FirstName + " " + before[a] + " -> " + social.GetRelationship(a, subject)
            + " (expected " + (before[a] + (favourable.Contains(a) ? step : unfavourable.Contains(a) ? -step : 0)) + ")")));
        // With no RumourStartEntry the chain gives null, and only "Diary: " is printed.
        Console.WriteLine("Diary: " + DomainGameEntity.CurrentModel.Player.Diary.Entries.OfType<RumourStartEntry>().LastOrDefault()?.Text.Replace("\n", " "));
        Console.WriteLine("Selector closed: " + !(bool)PlayerSteps.Field(selector, "isVisible") + "; another rumour allowed: " + RumourSelector.CanAddRumour + "; " + GameStateManager.GetActiveGameState());
        Application.Quit();
    }
}
