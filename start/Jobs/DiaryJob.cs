// The diary in play after a new game: once the tutorial's messages are clicked away, the map's key
// opens the diary, the entries on the spread it lies open at are read and the diary state's key
// closes it; turns with the survivors barricading their building follow until the diary has a
// second spread, which its keys turn to and back from.
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.WorldData.Orders;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using Dalrolin.Unity.UserInterface;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Entities;

public class DiaryJob : MonoBehaviour
{
    private static DiaryWorldControl Diary => UserInterfaceManager.Controller<DiaryWorldControl>.Instance;

    private void Start()
    {
        StartCoroutine(Play());
    }

    /// <summary>The entries laid out on the spread the diary lies open at, as they are read.</summary>
    private static string Spread()
    {
        var pages = new[] { "leftCurrentPage", "rightCurrentPage" };
        var entries = GameEntityManager.GetEntitiesOfType<DiaryEntryGameEntity>()
            .Where(e => e.gameObject.activeSelf && e.transform.parent != null && pages.Contains(e.transform.parent.name))
            .OrderBy(e => Array.IndexOf(pages, e.transform.parent.name))
            .ThenByDescending(e => e.UserInterface.Transform.anchoredPosition.y)
            .Select(e => e.EntryData.FormattedText.Replace("\n", " ").Trim())
            .Where(text => text.Length > 0);
        return "the spread shows: " + string.Join(" | ", entries);
    }

    /// <summary>The key pressed, then the diary done turning.</summary>
    private static IEnumerator Turn(KeyCode key)
    {
        yield return PlayerSteps.Press(key);
        while (Diary.IsBusy)
            yield return null;
    }

    private IEnumerator Play()
    {
        // The survivors keep barricading their building, so every turn writes.
        var survivors = DomainGameEntity.CurrentModel.Player.Survivors.ToList();
        var home = survivors[0].Place.CurrentLocation;
        foreach (var survivor in survivors)
            SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.BARRICADE, home, survivor);
        for (var turn = 0; ; turn++)
        {
            yield return PlayerSteps.TutorialMessagesDismissed();

            // The map's key for the diary.
            yield return PlayerSteps.Press(KeyCode.W);
            yield return PlayerSteps.Until<DiaryWorldGameState>();
            while (Diary.IsDiaryInHole || Diary.IsBusy)
                yield return null;
            var pages = Diary.CurrentLayoutData.Pages.Count;
            var last = pages > 2 || turn == 30;
            Console.WriteLine("Diary open after " + turn + " turn(s) (" + GameStateManager.GetActiveGameState() + ") with " + pages + " page(s); " + Spread());

            // Once a spread follows the first: the diary's keys for the previous and the next
            // spread (the basic inputs Right and Left).
            if (last)
            {
                yield return Turn(KeyCode.D);
                Console.WriteLine("Page forward: " + Spread());
                yield return Turn(KeyCode.A);
                Console.WriteLine("Page back: " + Spread());
            }

            // The diary state's key for closing.
            yield return PlayerSteps.Press(KeyCode.S);
            yield return PlayerSteps.Until<MapWorldGameState>();
            while (!Diary.IsDiaryInHole)
                yield return null;
            Console.WriteLine("Diary closed (" + GameStateManager.GetActiveGameState() + ").");
            if (last)
                break;
            yield return PlayerSteps.EndTurn();
            if (!survivors.Any(s => s.Status.IsAlive))
            {
                Console.WriteLine("The group was lost.");
                break;
            }
        }
        Application.Quit();
    }
}
