/*
 * Runs two choice events in which survivors split into two camps, each with a leader, and the
 * chosen option's outcome callbacks return result text. In the creature event, fighting uses the
 * hunter fight and removes the single creature roamer on a win. Fleeing works on a coin toss or
 * when average relationships are above neutral, and otherwise falls into the same fight. In the
 * cargo event, opening the crate either places supplies in the location's largest room or causes a
 * bad result, while leaving it plays a sealing effect. Each Initialise builds the camps before
 * calling ConfigureOptions, and each first option's anger outcome reads a _success flag set on
 * that option's success path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
  /// <summary>
  /// Event in which survivors argue about fighting a returning creature or fleeing from it; camp 1
  /// backs the fight and camp 2 backs fleeing.
  /// </summary>
  public class MobyDick : ChoiceEvent
  {
    /// <summary>
    /// Set by DoIt from the fight result so that AngryAtAttempt can skip the anger roll after a
    /// win.
    /// </summary>
    private bool _success;
    public override AgentWorldData PivotSurvivor => null;
    public MobyDick(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents) { }
    public MultiCamp Camps { get; set; }

    public override void Initialise()
    {
      // Agents are ordered by descending DEFEND skill score before camps are built; Leaders[1] and
      // Leaders[2] below must exist or the intro lines cannot name them.
      Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND)), true, false, new int[] { 1, 2 });

      UpdateIntroText($"[MobyDick - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps}");

      ConfigureOptions();

      var intro = new StringBuilder();
      var fighter = Camps.Leaders[1];
      var fleer = Camps.Leaders[2];
      intro.Append("The creature is back again. ");
      intro.Append("If we don't kill it now, it will keep hunting us. ");

      intro.AppendLine($"{fighter.Identity.FirstName} wants to take it on. ");
      intro.AppendLine($"{fleer.Identity.FirstName} says it's too risky and they should try to flee. ");
      UpdateIntroText(intro.ToString());

      var sb = new StringBuilder();
      sb.Append("The creature came back. ");
      sb.AppendLine($"{fighter.Identity.FirstName} wanted to fight it. ");
      sb.AppendLine($"{fleer.Identity.FirstName} said it was too risky and wanted to flee. ");
      DiaryEntry.AppendText(sb.ToString());
    }
    
    /// <summary>
    /// PrepareCinematic runs first, so Cinematic is ready when DoIt passes it to the fight.
    /// </summary>
    public override void ConfigureOptions()
    {
      PrepareCinematic();

      // Options are created only when missing, so a second call keeps the supporters that were
      // first assigned.
      if (!Options.ContainsKey(1))
        Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });

      if (!Options.ContainsKey(2))
        Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

      Options[1].Title = "FIGHT";
      Options[1].Description = "Fight the creature";
      // AngryAtAttempt reads _success, so it is listed after DoIt, which sets it.
      Options[1].ComplexOutcomes.Add(DoIt);
      Options[1].ComplexOutcomes.Add(AngryAtAttempt);

      Options[2].Title = "FLEE";
      Options[2].Description = "Try to flee";
      Options[2].ComplexOutcomes.Add(RunAway);
      Options[2].ComplexOutcomes.Add(AngryAtRefuse);
    }

    /// <summary>
    /// Runs the fight and, on a win, removes the creature roamer and records the milestone; the
    /// quirk text from the fight is returned whether or not the fight was won.
    /// </summary>
    private string DoIt()
    {
      string endQuirkText;
      var success = TheHunter.DoHunterFight(Location, out endQuirkText, Cinematic, false);
      _success = success;
      if (success)
      {
        // A win needs exactly one active CreatureRoamer; zero or several throw, so the town's
        // roamer state must match this event.
        var roamers = Location.Town.Roamers.ActiveRoamers.Where(r => r is CreatureRoamer).ToList();
        if (roamers.Count == 0)
          throw new Exception($"Couldn't kill creature roamer - doesn't exist?");
        if (roamers.Count > 1)
          throw new Exception($"Couldn't kill creature roamer - more than one on the map?");
        Location.Town.Roamers.RemoveRoamer(roamers.First());

        DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_BEAT_SUPER_ZOMBIE));
      }

      return endQuirkText;
    }

    /// <summary>
    /// Fleeing works if the coin toss comes up true, or failing that if the focal agents' average
    /// relationship state is above NEUTRAL; otherwise the group is forced into DoIt, which also
    /// sets _success.
    /// </summary>
    private string RunAway()
    {
      DiaryEntry.AppendText($"It was too risky to stay. {Location.Agents.AgentsHere.Living().ToList().HeSheItThey()} tried to flee. ");
      if (Coin.Toss() || FocalAgents.GetAverageRelationshipsAsState() > SocialData.RelationshipStates.NEUTRAL)
        return Location.MissionController.SimpleFlee().GetFleeDescription();

      DiaryEntry.AppendText($"But they didn't coordinate fast enough. ");
      return DoIt();
    }

    /// <summary>
    /// No anger after a won fight; after a loss a coin toss decides, and on anger NoMotivation is
    /// set and everyone turns on camp 1.
    /// </summary>
    private string AngryAtAttempt()
    {
      if (_success || Coin.Toss())
        return string.Empty;

      NoMotivation = true;
      return Camps.AllAngryAtCamp(Camps.Camps[1]);
    }

    /// <summary>
    /// Ignores the outcome of the flee, so camp 2 draws anger on a failed coin toss even if the
    /// flee worked.
    /// </summary>
    private string AngryAtRefuse()
    {
      if (Coin.Toss())
        return string.Empty;

      NoMotivation = true;
      return Camps.AllAngryAtCamp(Camps.Camps[2]);
    }
  }

  /// <summary>
  /// Event about an unopened crate; camp 1's leader wants to open it and camp 2's leader wants it
  /// left sealed.
  /// </summary>
  public class MysteryCargo : ChoiceEvent
  {
    /// <summary>
    /// Set to true only in DoGoodOpen; AngryAtOpen uses it to spare camp 1 after a good result.
    /// </summary>
    private bool _success;

    public override AgentWorldData PivotSurvivor => null;
    public MultiCamp Camps { get; set; }

    /// <summary>
    /// Good outcomes of opening; DoGoodOpen picks one of these at random.
    /// </summary>
    private enum PositiveResults
    {
      INGREDIENTS,
      AMMO,
      MEDICAL_SUPPLIES
    }
    /// <summary>
    /// Bad outcomes; DoBadOpen drops FOOD and TOOLS when the location has none, and CORPSES always
    /// stays, so the random pick never sees an empty list.
    /// </summary>
    private enum NegativeResults
    {
      FOOD,
      TOOLS,
      CORPSES
    }

    public MysteryCargo(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents) { }

    public ArtifactTemplateManager Artifacts => Location.Town.Scenario.Data.ArtifactTemplates;

    public override void Initialise()
    {
      // Unlike MobyDick, the focal agents are not sorted, so camp order follows the incoming
      // sequence.
      Camps = new MultiCamp(FocalAgents, true, false, new int[] { 1, 2 });

      UpdateIntroText($"[MysteryCargo - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps}");

      ConfigureOptions();

      // The finder leads camp 1 (open) and the objector leads camp 2 (leave).
      var finder = Camps.Leaders[1];
      var objector = Camps.Leaders[2];
      var intro = new StringBuilder();
      intro.AppendLine(finder.Identity.FirstName + " found an unopened crate in the " + Location.Name.ToLower() + ". There's a strange symbol on the side. ");
      intro.AppendLine(finder.Identity.FirstName + " says " + finder.HeSheIt() + " recognises it from an early aid mission at the start of the outbreak. ");
      intro.AppendLine(objector.Identity.FirstName + " wants to leave it alone. ");
      UpdateIntroText(intro.ToString());

      var sb = new StringBuilder();
      sb.AppendLine(finder.Identity.FirstName + " found an unopened crate in the " + Location.Name.ToLower() + ". There was a strange symbol on the side. ");
      sb.AppendLine(finder.Identity.FirstName + " said " + finder.HeSheIt() + " recognised it from an early aid mission at the start of the outbreak. ");
      sb.AppendLine(objector.Identity.FirstName + " wanted to leave it alone. " + objector.HeSheIt(true) + " thought there must be a good reason why nobody has opened it yet. ");
      DiaryEntry.AppendText(sb.ToString());
    }

    public override void ConfigureOptions()
    {
      // Options are added before PrepareCinematic here; DoOpen and LockItUp only use Cinematic
      // once an outcome runs.
      if (!Options.ContainsKey(1))
        Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });

      if (!Options.ContainsKey(2))
        Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

      PrepareCinematic();
      Options[1].Title = "OPEN IT";
      Options[1].Description = "See what's inside";
      Options[1].ComplexOutcomes.Add(DoOpen);
      Options[1].ComplexOutcomes.Add(AngryAtOpen);

      Options[2].Title = "LEAVE IT";
      Options[2].Description = "Leave it sealed forever";
      Options[2].ComplexOutcomes.Add(LockItUp);
      Options[2].ComplexOutcomes.Add(AngryAtBlock);
    }

    private string DoOpen()
    {
      DiaryEntry.AppendText($"{Camps.Leaders[1].Identity.FirstName} opened it anyway. ");
      Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_OPENING);

      // When the toss is false the crate holds supplies, otherwise it holds a bad result.
      if (!Coin.Toss())
        return DoGoodOpen();
      return DoBadOpen();
    }

    private string DoGoodOpen()
    {
      _success = true;
      return AddSupplies(NumericUtilities.Random((PositiveResults[])Enum.GetValues(typeof(PositiveResults))));
    }
    
    /// <summary>
    /// Builds new visible artifacts for the chosen supply type, adds them to the largest room and
    /// merges visible items there; the text lists the created artifacts by group and count.
    /// </summary>
    private string AddSupplies(PositiveResults supply)
    {
      var artifacts = new List<ArtifactWorldData>();
      // Picks the child room with the largest Spatial.Area; First throws if the location has no
      // room partition.
      var roomToPlaceArtifacts = Location.Hierarchy.Children.Cast<Partition>().Where(p => p.IsRoom).OrderByDescending(x => x.Spatial.Area).First();
      // Uses standard plus custom templates without duplicates, minus VIRTUAL and HISTORICAL ones.
      var allArtifactTemplates = Artifacts.GetAllTemplates().Cast<ArtifactTemplate>().Concat(Artifacts.GetCustomArtifacts()).Distinct().Where(template =>
        !template.HasProperty(ComponentTemplate.Flags.VIRTUAL) && !template.HasProperty(ComponentTemplate.Flags.HISTORICAL));

      switch (supply)
      {
        case PositiveResults.AMMO:
          // Each ammo template gets one artifact whose ACCUMULATION holds the stack size.
          var ammo = allArtifactTemplates.Where(a => a.PrimaryCategory == ArtifactCategory.Flags.AMMUNITION).Shuffle();
          var bulletsToMake = Rng.Range(50, 100);
          foreach (var artifactTemplate in ammo)
          {
            // Each template takes half of what is left, rounded up: 50 gives stacks of 25, 13, 6,
            // 3, 2, 1 and then stops at 0; with fewer templates the rest is not made.
            var bulletAmount = (int)Math.Ceiling(bulletsToMake / 2f);
            if (bulletAmount < 1)
              break;

            var artifact = new ArtifactWorldData(artifactTemplate, true);
            artifact.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
            artifact.SetPropertyValue(ComponentTemplate.Flags.ACCUMULATION, bulletAmount);
            bulletsToMake -= bulletAmount;
            artifacts.Add(artifact);
          }
          break;
        case PositiveResults.INGREDIENTS:
          // Unlike ammo and medical, each ingredient template gets its own count with no shared
          // budget.
          var ingredients = allArtifactTemplates.Where(a => a.PrimaryCategory == ArtifactCategory.Flags.INGREDIENT).Shuffle();
          foreach (var ingredient in ingredients)
          {
            // Creates separate artifacts, one per unit, rather than one stack.
            var numToMake = Rng.Range(5, 20);
            for (int i = 0; i < numToMake; i++)
            {

              var ingredientItem = new ArtifactWorldData(ingredient, true);
              ingredientItem.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
              artifacts.Add(ingredientItem);
            }
          }
          break;
        case PositiveResults.MEDICAL_SUPPLIES:
          var medical = allArtifactTemplates.Where(a => a.PrimaryCategory == ArtifactCategory.Flags.MEDICAL).Shuffle();
          // Split the same way as ammo but as separate items: 6 gives 3, 2, 1 across three
          // templates.
          var medSupplies = Rng.Range(6, 12);
          foreach (var artifactTemplate in medical)
          {
            var medAmount = (int)Math.Ceiling(medSupplies / 2f);
            if (medAmount < 1)
              break;

            for (int i = 0; i < medAmount; i++)
            {
              var medItem = new ArtifactWorldData(artifactTemplate, true);
              medItem.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
              artifacts.Add(medItem);
            }

            medSupplies -= medAmount;
          }
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(supply), supply, null);
      }

      foreach (var artifact in artifacts)
      {
        ArtifactData.AddNewArtifact(artifact, roomToPlaceArtifacts);
      }
      // Merging runs after all items are added, so matching new artifacts can combine with each
      // other and with what is already in the room.
      ArtifactData.TryMergeAll(roomToPlaceArtifacts, ConcealmentState.Flags.VISIBLE);

      return $"There was nothing to worry about. The container was full of supplies: {artifacts.GroupsAndCountsAsString(true, false, true, false)}. ";
    }
    
    /// <summary>
    /// Names the objector as proven right, then applies one bad result chosen from those the
    /// location can suffer.
    /// </summary>
    private string DoBadOpen()
    {
      DiaryEntry.AppendText($"{Camps.Leaders[2].Identity.FirstName} was right. ");

      var food = Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.FOOD);
      var tools = Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.TOOL);

      var results = new List<NegativeResults>
      {
        NegativeResults.FOOD,
        NegativeResults.TOOLS,
        NegativeResults.CORPSES
      };

      // Food and tools are read before the pick, and the same sequences are handed to
      // DestroyItems.
      if (!food.Any())
      {
        results.Remove(NegativeResults.FOOD);
      }
      if (!tools.Any())
      {
        results.Remove(NegativeResults.TOOLS);
      }

      switch (NumericUtilities.Random(results))
      {
        case NegativeResults.FOOD:
          return DestroyItems(NegativeResults.FOOD, food);

        case NegativeResults.TOOLS:
          return DestroyItems(NegativeResults.TOOLS, tools);

        case NegativeResults.CORPSES:
          return AddCorpses();

        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Places 10 to 20 visible body parts from the first DEAD_BODY_PART template in the largest
    /// room; First throws if no such template or room exists.
    /// </summary>
    private string AddCorpses()
    {
      var numberOfParts = Rng.Range(10, 20);
      var roomToPlaceArtifacts = Location.Hierarchy.Children.Cast<Partition>().Where(p => p.IsRoom).OrderByDescending(x => x.Spatial.Area).First();
      var allArtifactTemplates = Artifacts.GetTemplatesWithProperty(ComponentTemplate.Flags.DEAD_BODY_PART).First();
      for (int i = 0; i < numberOfParts; i++)
      {
        var bodyPart = new ArtifactWorldData(allArtifactTemplates, true);
        bodyPart.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
        ArtifactData.AddNewArtifact(bodyPart, roomToPlaceArtifacts);
      }
      return $"The container was full of corpses. They'll need to be cleaned up. ";
    }

    /// <summary>
    /// Destroys some of the given artifacts and describes the loss; only called for FOOD or TOOLS,
    /// and only with at least one item.
    /// </summary>
    private string DestroyItems(NegativeResults negativeResult, IEnumerable<ArtifactWorldData> toDestroy)
    {
      var count = toDestroy.Count();
      // A single item is always destroyed; otherwise half, rounded down, chosen at random: 5 items
      // lose 2, 2 items lose 1.
      var affected = count == 1 ? toDestroy.ToList() : toDestroy.Shuffle().Take((int)Math.Floor(count / 2f)).ToList();

      foreach (var artifactWorldData in affected)
      {
        artifactWorldData.Destroy();
      }

      var description = new StringBuilder();
      switch (negativeResult)
      {
        case NegativeResults.FOOD:
          var name = NumericUtilities.Random(new[] { "Rats", "Insects", "Bugs" });
          // More than three destroyed foods are listed by name and count; fewer are described only
          // as "some food".
          if (affected.Count > 3)
          {
            description.AppendLine($"{name} immediately poured out of the container and headed straight toward some food, quickly devouring {affected.GroupsAndCountsAsString(true, false, true, false)}. ");
          }
          else
          {
            description.AppendLine($"{name} immediately poured out of the container and headed straight toward some food, quickly devouring some food. ");
          }
          break;
        // Reached for TOOLS, since CORPSES never comes to DestroyItems.
        default:
          var gasName = NumericUtilities.Random(new[] { "toxic cloud", "noxious gas" });
          // The verb agrees with the number of destroyed items: one gives "was", more give "were".
          var his = "was";
          if (affected.Count > 1)
            his = "were";
          
          description.AppendLine($"As the container door opened, some kind of {gasName} filled the room. It was mostly harmless, but {affected.GroupsAndCountsAsString(true, false, true, false)} {his} destroyed. ");
          break;
      }

      return description.ToString();
    }

    /// <summary>
    /// Adds the slam-shut effect and returns text naming the objector; no artifacts change.
    /// </summary>
    private string LockItUp()
    {
      Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_SLAM_SHUT);
      return $"{Camps.Leaders[2].Identity.FirstName} won the argument. The container was permanently sealed. ";
    }

    /// <summary>
    /// Same rule as AngryAtAttempt: a good opening spares camp 1, and otherwise a coin toss
    /// decides.
    /// </summary>
    private string AngryAtOpen()
    {
      if (_success || Coin.Toss())
        return string.Empty;

      NoMotivation = true;
      return Camps.AllAngryAtCamp(Camps.Camps[1]);
    }

    /// <summary>
    /// NoMotivation is set on both branches; only when the toss is false do all survivors turn
    /// angry at camp 2.
    /// </summary>
    private string AngryAtBlock()
    {
      if (Coin.Toss())
      {
        NoMotivation = true;
        return string.Empty;
      }

      NoMotivation = true;
      return Camps.AllAngryAtCamp(Camps.Camps[2]);
    }


  }
}
