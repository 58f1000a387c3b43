// The hourly course of a survivor's injuries, as a player sees it: one survivor searches the
// building and the others barricade; turns end on the watch (a dilemma is answered with its first
// choice) until an attack has wounded a survivor who lives, then on until the injury phase changes a
// wound (at most MaxTurns turns in all). Each hour every change of the injured survivors' wounds is
// printed with whether the injury phase's entry of that hour tells it and whether the wound's
// template allows it then; once the building holds supplies that treat a wound, a survivor takes
// the TREAT order, and the wounds treated are followed (a treated wound's course stops).
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity.Entities;
using UnityEngine;
using ZafehouseDiaries.Unity.Entities;

public class InjuryJob : TurnPlayer
{
    private const int MaxTurns = 48;

    private Location home;
    // Each survivor's wounds at the end of the last turn, and the wounds treated so far.
    private readonly Dictionary<AgentWorldData, List<Injury>> wounds = new Dictionary<AgentWorldData, List<Injury>>();
    private readonly HashSet<Injury> treated = new HashSet<Injury>();

    private void OnEnable()
    {
        var survivors = DomainGameEntity.CurrentModel.Player.Survivors.ToList();
        home = survivors[0].Place.CurrentLocation;
        Console.WriteLine(survivors.Count + " survivors at " + home.Address + "; SEARCH " + SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.SEARCH, home, survivors[0])
            + ", BARRICADE " + string.Join(" ", survivors.Skip(1).Select(s => SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.BARRICADE, home, s))));
    }

    private void Update()
    {
        if (AnsweringWhatWaits())
            return;
        if (!TurnOver)
            return;
        var player = DomainGameEntity.CurrentModel.Player;
        var entries = NewEntries();
        var updates = entries.OfType<InjuryUpdateEntry>().SelectMany(e => e.Updates).ToList();
        foreach (var entry in entries.OfType<InjuryUpdateEntry>())
            Console.WriteLine("Injury update at " + entry.Timestamp.ToString("HH:mm") + " for " + entry.Location.Address + ": " + entry.Text.Trim());
        foreach (var entry in entries.OfType<TreatEntry>())
        {
            treated.UnionWith(player.Survivors.SelectMany(s => s.Status.GetInjuries()).Where(i => i.ActiveTreatment != null));
            Console.WriteLine("Treatment at " + entry.Timestamp.ToString("HH:mm") + ": " + entry.Text.Trim() + " Treated: " + string.Join(", ", treated.Select(Describe)));
        }
        Follow(updates);

        var injured = player.Survivors.Where(s => s.Status.IsAlive && s.Status.GetInjuries().Any()).ToList();
        var treat = home.Orders.Available.FirstOrDefault(o => o.Template.Flag == OrderTemplate.Flags.TREAT);
        if (treat != null && !treat.Assigned.Any())
            Console.WriteLine("TREAT " + SurvivorManagerGameEntity.Orders.AssignAgentToOrder(OrderTemplate.Flags.TREAT, home, injured.First()) + " (" + injured.First().Identity.FirstName + ")");

        NextTurn(updates.Any(), "Injury job done.", "No wound changed", MaxTurns);
    }

    /// <summary>
    /// What became of each wound since the last turn: gone or changed, told by the hour's injury
    /// update or not, and allowed by its template at its age or not; the wounds new this hour.
    /// </summary>
    private void Follow(List<StatusData.InjuryUpdateResult> updates)
    {
        foreach (var survivor in DomainGameEntity.CurrentModel.Player.Survivors)
        {
            var now = survivor.Status.IsAlive ? survivor.Status.GetInjuries().ToList() : new List<Injury>();
            List<Injury> before;
            if (!wounds.TryGetValue(survivor, out before))
                before = new List<Injury>();
            var update = updates.FirstOrDefault(u => u.Agent == survivor);
            foreach (var injury in before.Where(i => survivor.Status.IsAlive && (!now.Contains(i) || update != null && update.Worsened.Contains(i))))
            {
                var told = update != null && (update.Healed.Contains(injury) || update.Worsened.Contains(injury) || update.Progressed.ContainsKey(injury));
                var hours = (TimeManager.GameWorldTime - injury.StartTime).TotalHours;
                var duration = injury.Template.Duration?.TotalHours;
                // Only an untreated wound runs its course: it heals (when self-healing) once past a
                // quarter of its duration, and gets worse or turns into another once past all of it.
                var allowed = !treated.Contains(injury) && duration != null && (update != null && update.Healed.Contains(injury)
                    ? injury.Template.IsSelfHealing && hours >= duration / 4 : hours >= duration && injury.Template.Progressions.Any());
                Console.WriteLine("Wound course: " + Describe(injury) + (now.Contains(injury) ? " changed" : " gone") + " after " + Math.Round(hours) + "h; told " + told + "; as its template says " + allowed);
            }
            foreach (var injury in now.Except(before))
                Console.WriteLine("New wound: " + Describe(injury));
            wounds[survivor] = now;
        }
    }

    private static string Describe(Injury injury)
    {
        return injury.Agent.Identity.FirstName + "'s " + injury.Name.ToLower() + " (" + injury.CurrentSeverity.Name.ToLower() + ", self-healing " + injury.Template.IsSelfHealing
            + ", " + (injury.Template.Duration?.TotalHours.ToString() ?? "no") + " hours)";
    }
}
