// A zombie attack on the survivors' building, as a player lives it: turns end on the watch until the
// walkers at the building break in during the attack phase (at most MaxTurns turns); each attack's
// defence result is printed from its diary entry (breaches, zombies through, room fights with their
// injuries and deaths) beside the result kept on the location, and the defence cinematic that plays
// the entry while the watch passes its time.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity.Entities;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using ZafehouseDiaries.GameStates;
using ZafehouseDiaries.Unity.Cinematics;
using ZafehouseDiaries.Unity.Directors;
using ZafehouseDiaries.Unity.Entities;

public class AttackJob : TurnPlayer
{
    private const int MaxTurns = 48;

    private readonly HashSet<ZombieDefenseEntry> played = new HashSet<ZombieDefenseEntry>();

    private void OnEnable()
    {
        var home = DomainGameEntity.CurrentModel.Player.Survivors.First().Place.CurrentLocation;
        Console.WriteLine(DomainGameEntity.CurrentModel.Player.Survivors.Count() + " survivors at " + home.Address);
    }

    private void Update()
    {
        if (AnsweringWhatWaits())
            return;
        // The defence cinematic plays an attack while the watch passes its time.
        var defence = CinematicDirector.Instance.GetComponentsInChildren<CinematicBase>(true).First(c => c.CinematicType == CinematicBase.CinematicTypes.Defend);
        if (defence.gameObject.activeSelf && GameStateManager.IsGameStateActive<CinematicGameState>()
            && (defence.CinematicSource as CinematicDirector.EntryCinematic)?.Entry is ZombieDefenseEntry playing && played.Add(playing))
            Console.WriteLine("Defence cinematic playing the attack of " + playing.Timestamp.ToString("HH:mm") + " on " + playing.Location.Address);

        if (!TurnOver)
            return;
        var attacks = NewEntries().OfType<ZombieDefenseEntry>().ToList();
        foreach (var attack in attacks)
            Report(attack);

        NextTurn(attacks.Any(a => a.Result.Fights.Any(f => f.Injuries.Any() || f.Deaths.Any())), "Attack job done.", "No attack broke in", MaxTurns);
    }

    private void Report(ZombieDefenseEntry attack)
    {
        var result = attack.Result;
        var injuries = result.TotalInjuries.Where(i => i.Value.Any()).ToList();
        Console.WriteLine("Attack at " + attack.Timestamp.ToString("HH:mm") + " on " + attack.Location.Address + ": breached " + result.Breaches.Sum(b => b.BreachedEntrances.Count)
            + ", held " + result.Breaches.Sum(b => b.StandStrongEntrances.Count + b.DefendedEntrances.Count) + ", zombies in " + result.TotalZsThroughBreach.Values.Sum()
            + ", fights " + result.Fights.Count + ", injured " + injuries.Count + ", dead " + result.TotalDeaths.Count
            + "; the location's latest " + (result == attack.Location.Combat.LastOrActiveZombieDefenseResult)
            + "; wounds carried " + injuries.All(i => i.Key.Status.IsDead || i.Value.All(w => i.Key.Status.GetInjuries().Contains(w) || w.SelfHealed))
            + "; dead killed " + result.TotalDeaths.Keys.All(a => a.Status.IsDead)
            + "; cinematic played " + played.Contains(attack));
        Console.WriteLine("Diary: " + attack.Text.Replace("\n", " "));
    }
}
