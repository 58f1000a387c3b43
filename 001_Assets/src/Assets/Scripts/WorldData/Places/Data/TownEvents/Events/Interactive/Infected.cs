/*
 * Runs a choice event in which one focal survivor's long fever turns into an infection, and the
 * group picks between killing them, leaving them infected, or amputating an arm or leg. Initialise
 * picks the survivor using fever hours as the weight, picks the body part, and splits the focal
 * agents into camps. It then calls ConfigureOptions and writes the intro and diary text, so Camps
 * must exist before any of this runs. Each option's outcome is a method (Kill, Leave, Amputate)
 * that changes the survivor's status and returns narrative text, paired with a relation change for
 * one camp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
  public class Infected : ChoiceEvent
  {
    /// <summary>
    /// Camps is only assigned in Initialise, so this and everything built on it needs Initialise to
    /// have run first.
    /// </summary>
    public override AgentWorldData PivotSurvivor => Camps.FocalAgent;

    public SupporterCamps Camps { get; set; }
    public BodyPartTemplate InfectedBodyPart { get; set; }
    
    
    /// <summary>
    /// Cache for AmputationTool. If no tool is found it stays null, so the lookup runs again on
    /// every access.
    /// </summary>
    private ArtifactWorldData _ampTool;

    public ArtifactWorldData AmputationTool => _ampTool ?? (_ampTool = GetAmputationTools(Location).FirstOrDefault());

    /// <summary>
    /// Returns the visible cutting artifacts at the location, best base quality first. The list is
    /// empty if none qualify.
    /// </summary>
    public static List<ArtifactWorldData> GetAmputationTools(Location loc)
    {
      return loc.Artifacts.ArtifactsWithProperty(ComponentTemplate.Flags.CUTTING).Where(a => a.Concealment.Flag == ConcealmentState.Flags.VISIBLE).OrderByDescending(a => a.Template.GetBaseQuality()).ToList();
    }
    
    

    /// <summary>
    /// Amputation is allowed only once per survivor: an existing amputated-limb injury blocks it
    /// even when a tool is present.
    /// </summary>
    public bool CanAmputate => AmputationTool != null && !AlreadyAmputated;
    public bool AlreadyAmputated => PivotSurvivor.Status.GetInjuries(InjuryTemplate.Flags.AMPUTATED_LIMB).Any();


    public Infected(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
    {
    }

    public override void Initialise()
    {
      // Keeps focal agents whose fever has lasted over 24 hours and maps each one to its fever
      // hours, longest first. For example, fevers of 30h and 10h leave only the 30h agent.
      // ToDictionary throws if the same agent appears twice.
      var agents = FocalAgents.Where(a => a.Status.Modifiers.HasMod(Modifier.Flags.FEVER)).Select(a => new { a, duration = a.Status.Modifiers.GetModDuration(Modifier.Flags.FEVER).TotalHours }).Where(a => a.duration > 24).Select(a => new { a = a.a, duration = a.duration }).OrderByDescending(a => a.duration).ToDictionary(a => a.a, a => a.duration);
      
      if (!agents.Any())
      {
        throw new Exception("Trying to fire infected event, but can't find an agent with a fever over 24 hours");
      }
      
      // Fever hours are the weight, so longer fevers favour selection rather than guaranteeing it.
      var agtOverNdaysInfection = agents.RandomElementByWeight(x => x.Value).Key;
      InfectedBodyPart = GetBodyPartToCut(agtOverNdaysInfection);
      
      
      
      // The chosen agent becomes the camps' focal agent, which is what PivotSurvivor resolves to
      // from here on.
      Camps = new SupporterCamps(FocalAgents, agtOverNdaysInfection);
      
      // Temporary intro text, replaced by the full intro built below.
      UpdateIntroText($"[INFECTED - UPDATED TEXT - {TimeManager.GameWorldTime}] " + Camps);
      
      ConfigureOptions();

      var sb = new StringBuilder();
      
      // First() throws unless both camps have at least one member.
      var friend = Camps.Friends.First();
      var enemy = Camps.Enemies.First();
      
      sb.AppendLine(PivotSurvivor.Identity.FirstName + "'s fever is about to progress into an infection. " + PivotSurvivor.HeSheIt(true) + " will soon turn into a zombie. ");
      sb.AppendLine("But even though infected, " + PivotSurvivor.HeSheIt() + " may still be useful. There might even be a cure somewhere in the town. ");

      // There are three text cases: amputation offered; a tool exists but a limb is already gone;
      // no tool, in which case nothing about surgery is said.
      if (CanAmputate)
      {
        sb.AppendLine(friend.Identity.FirstName + " says the infection is localised in " + PivotSurvivor.Identity.FirstName + "'s " + InfectedBodyPart.Name.ToLower() + ". ");

        sb.AppendLine("If they act quickly, they can try and amputate the limb with " + AmputationTool.Name.AorAn().ToLower() + ". But if they fail, " + PivotSurvivor.HeSheIt() + " will die. ");

      }

      else if (AmputationTool != null && AlreadyAmputated)
      {
        sb.AppendLine(PivotSurvivor.HeSheIt(true) + " already has one amputated limb - " + PivotSurvivor.HeSheIt() + " will not survive anymore surgery. ");
      }

     

      sb.AppendLine(enemy.Identity.FirstName + " says it might be best to kill " + PivotSurvivor.HimHerIt() + " now. ");

      UpdateIntroText(sb.ToString());
      
      // Diary text repeats the same cases in past tense.
      var de = new StringBuilder();
      de.AppendLine(PivotSurvivor.Identity.FirstName + "'s fever was about to progress into an infection. ");
      if (CanAmputate)
      {
        de.AppendLine(friend.Identity.FirstName + " said the infection was localised in " + PivotSurvivor.Identity.FirstName + "'s " + InfectedBodyPart.Name.ToLower() + ". ");

        de.AppendLine("If they acted quickly, they could try and amputate the limb with " + AmputationTool.Name.AorAn().ToLower() + ". But if they failed, " + PivotSurvivor.HeSheIt() + " would die. ");

      }

      else if (AmputationTool != null && AlreadyAmputated)
      {
        de.AppendLine(PivotSurvivor.HeSheIt(true) + " already had one amputated limb - " + PivotSurvivor.HeSheIt() + " would not survive anymore surgery. ");
      }

      de.AppendLine(enemy.Identity.FirstName + " said it might be best to kill " + PivotSurvivor.HimHerIt() + ". ");

      DiaryEntry.AppendText(de.ToString());
    }

    public BodyPartTemplate GetBodyPartToCut(AgentWorldData agent)
    {
      // Flattens each arm and leg into (part, injury) pairs, then regroups them, so only limbs
      // with at least one injury remain. For example, a left arm with 2 injuries and a right leg
      // with 1 give two entries, with counts 2 and 1.
      var injuries = agent.Status.AllBodyPartsAndInjuries.Where(bpInjuries => bpInjuries.Key.Category.Flag == BodyPartCategory.Flags.ARM || bpInjuries.Key.Category.Flag == BodyPartCategory.Flags.LEG).SelectMany(bpInjuries => bpInjuries.Value, (bpInjuries, injs) => new {bpInjuries, injs}).Select(a => new {BodyPart = a.bpInjuries.Key, a.injs}).GroupBy(a => a.BodyPart).Select(grp => new {BodyPart = grp.Key, Injuries = grp.ToList()}).Select(x => new {BodyPart = x.BodyPart, x.Injuries}).ToDictionary(x => x.BodyPart, x => x.Injuries);

      if (injuries.Any())
      {
        // The number of injuries on a limb is its weight.
        return injuries.RandomElementByWeight(x => x.Value.Count).Key;
      }

      // With no injured limbs, any arm or leg template from the scenario is picked.
      return Town.Scenario.Data.AgentTemplateManager.GetBodyPartTemplates().Where(part => part.Category.Flag == BodyPartCategory.Flags.ARM || part.Category.Flag == BodyPartCategory.Flags.LEG).Random();
    }

    public override void ConfigureOptions()
    {
      PrepareCinematic();
      
      // Options are only created when missing, so Supporters set on creation stay as they were.
      // Key 1 (kill) is backed by enemies; keys 2 and 3 are backed by friends.
      if(!Options.ContainsKey(1)) Options.Add(1, new EventOption() { Supporters = Camps.Enemies});
      if(!Options.ContainsKey(2)) Options.Add(2, new EventOption() { Supporters = Camps.Friends});
      if(CanAmputate && !Options.ContainsKey(3)) Options.Add(3, new EventOption() { Supporters = Camps.Friends});
      
      Options[1].Title = "KILL";
      Options[1].Description = "Kill " + Camps.FocalAgent.Identity.FirstName;
      Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Kill));
      // Killing pairs with the friends' relation change, while leaving and amputating pair with
      // the enemies'.
      Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Camps.DefaultFriendRelationChange));
      
      Options[2].Title = "LEAVE IT ALONE";
      Options[2].Description = "Let " + Camps.FocalAgent.Identity.FirstName + " live with the infection";
      Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Leave));
      Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Camps.DefaultEnemyRelationChange));
      
      if (CanAmputate)
      {
        Options[3].Title = "AMPUTATE";
        Options[3].Description = "Cut off " + Camps.FocalAgent.Identity.FirstName + "'s " + InfectedBodyPart.Name.ToLower();
        Options[3].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Amputate));
        Options[3].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Camps.DefaultEnemyRelationChange));
      }
      
    }

    private string Kill()
    {
      // The minor cutting injury exists only to feed the cinematic. When it is null, no injury
      // cinematic is set.
      var injury = PivotSurvivor.Status.CauseInjury(Severity.Flags.MINOR, ComponentTemplate.Flags.CUTTING, true);

      if (injury != null)
      {
        var ye = new Dictionary<AgentWorldData, List<Injury>>(){{PivotSurvivor, new List<Injury>() {injury}}};
        Cinematic.Injuries = Breach.GetInjuryCinematics(ye);
      }
      
      // A random room of the location, used only in the narrative. Cast throws if a child is not a
      // Partition.
      var where = NumericUtilities.Random(Location.Hierarchy.Children.Cast<Partition>().Where(p => p.IsRoom));
      
      PivotSurvivor.Status.Kill(Obituary.Flags.MURDERED);
      
      var sb = new StringBuilder();
      sb.AppendLine("They decided to end it now. ");
      sb.AppendLine(Camps.Enemies.FirstNames() + " chased " + PivotSurvivor.Identity.FirstName + " around " + Location.NameWithArticle.ToLower() + " and killed " + PivotSurvivor.HimHerIt() + " in " + where.NameWithArticle.ToLower() + ". ");

      // Obituary is read after Kill so the cinematic gets the death record just created.
      Cinematic.Deaths.Add(PivotSurvivor.Status.Obituary);
      return sb.ToString();
    }
    
    private string Amputate()
    {
      // Tool sounds use a random use count from Rng.Range(1, 4).
      Cinematic.ParseWeaponItemUseToSounds(new Dictionary<ArtifactWorldData, int>() {{AmputationTool, Rng.Range(1, 4)}});
      
      // The friend with the highest TREAT score operates. Initialise already required at least one
      // friend.
      var friend = Camps.Friends.Select(f => new { f, treatScore = f.Personal.GetActualSkillScore(OrderTemplate.Flags.TREAT) }).OrderByDescending(a => a.treatScore).Select(a => a.f).FirstOrDefault();
      var treatScore = friend.Personal.GetActualSkillScore(OrderTemplate.Flags.TREAT);
      var bonus = AmputationTool.GetFinalBonus(ArtifactWorldData.FinalBonuses.TREATMENT);
      // Success when a draw in [0, treat+bonus] beats a draw in [0, 1]. With uniform draws,
      // treat+bonus = 0.5 gives about 25%, and 2 gives about 75%.
      var cuts = Rng.Range(0f, treatScore + bonus) > Rng.Range(0f, 1f);
      
      var sb = new StringBuilder();

      sb.AppendLine("They decided to operate. ");
      if (cuts)
      {
        // Snapshots are taken with ToList so RemoveInjury does not alter the collections being
        // looped over. All injuries on the infected part are cleared.
        foreach (var x in PivotSurvivor.Status.AllBodyPartsAndInjuries.ToList())
        {
          if (x.Key == InfectedBodyPart)
          {
            foreach (var inj in x.Value.ToList())
            {
              PivotSurvivor.Status.RemoveInjury(inj, x.Key);
            }
          }
        }

        // The amputated-limb injury is applied to the part's category, not the specific part.
        var bodyPartInjury = (Location.Hierarchy.Parent as Sector).Scenario.Data.AgentTemplateManager.GetInjury(InjuryTemplate.Flags.AMPUTATED_LIMB);
        var injury = PivotSurvivor.Status.CauseInjury(bodyPartInjury, InfectedBodyPart.Category, true);
        if (injury != null)
        {
          var ye = new Dictionary<AgentWorldData, List<Injury>>(){{PivotSurvivor, new List<Injury>() {injury}}};
          Cinematic.Injuries = Breach.GetInjuryCinematics (ye);
        }

        // The fever is removed before the death check, so a surviving patient is fully cured.
        PivotSurvivor.Status.Modifiers.UnassignModifier(Modifier.Flags.FEVER);
        
        // Only a survivor who is not due to die returns early. A cut that still leaves them dead
        // falls through to the death path below.
        if (!PivotSurvivor.Status.ShouldBeDead())
        {
          sb.AppendLine(PivotSurvivor.Identity.FirstName + " has been cured of the infection, but has lost " + InfectedBodyPart.Name.AorAn().ToLower() + ". ");
          
          if (Game.Build == Game.Builds.Steam)
          {
            Steam.DoAchievementAction("ZD2_INFECTEDAMPUTATE",
              Steam.AchievementActions.Complete);
          }
          
          return sb.ToString();
        }
      }

      // Reached either when the roll fails or when the amputation proved fatal.
      PivotSurvivor.Status.Kill(Obituary.Flags.MURDERED);

      sb.AppendLine(friend.Identity.FirstName + " hacked into " + PivotSurvivor.Identity.FirstName + "'s " + InfectedBodyPart.Name.ToLower() + ", but the operation failed. " + PivotSurvivor.Identity.FirstName + " didn't make it. ");
      
      Cinematic.Deaths.Add(PivotSurvivor.Status.Obituary);
      return sb.ToString();
    }

    private string Leave()
    {
      // The fever is replaced by the INFECTED modifier, which starts at the current game time.
      PivotSurvivor.Status.Modifiers.UnassignModifier(Modifier.Flags.FEVER);
      PivotSurvivor.Status.Modifiers.AssignModifier(Modifier.Flags.INFECTED, TimeManager.GameWorldTime);
      return "They decided to let the infection progress. " + PivotSurvivor.Identity.FirstName + " will continue living with the infection until " + PivotSurvivor.HeSheIt() + " turns into a zombie. ";
    }
  }
}
