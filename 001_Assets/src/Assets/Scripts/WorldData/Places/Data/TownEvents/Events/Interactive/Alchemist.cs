/*
 * An interactive dilemma in which the focal agent with the best TREAT skill wants to treat the
 * location's ammunition with found chemicals. Initialise picks that agent, splits the focal agents
 * into camps with that agent leading camp 1, snapshots the ammunition, writes intro and diary text
 * and builds the options. Option 1 runs DoIt, whose skill roll boosts, destroys or leaves the
 * ammunition or cripples camp 2's leader, then AngryAtAccept. Option 2 discards the chemicals,
 * then AngryAtRefuse. Each anger outcome may set NoMotivation and return anger text aimed at the
 * chosen camp.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Agents;
using static Assets.Scripts.WorldData.Templates.Agents.Vawg;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Misc;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
	public class Alchemist : ChoiceEvent
	{
		public override AgentWorldData PivotSurvivor => null;

		public MultiCamp Camps { get; set; }
		public AgentWorldData BestAlchemist { get; private set; }
		public MiscTemplateManager Templates => Location.Town.Scenario.Data.MiscTemplates; 
		/// <summary>
		/// Set only by a successful roll in DoIt; AngryAtAccept reads it to skip the anger check.
		/// </summary>
		private bool _success;
		/// <summary>
		/// Phrase pairs per attribute for GetFeeling: the first is used for a positive change, the
		/// second for a negative one.
		/// </summary>
		private readonly Dictionary<Flags, Tuple<string, string>> _feelings = new Dictionary<Flags, Tuple<string, string>>()
		{
			{Flags.VIGOR, new Tuple<string,string>("stronger", "weaker")},
			{Flags.ACUITY, new Tuple<string,string>("more perceptive", "less perceptive")},
			{Flags.WITS, new Tuple<string,string>("smarter", "more confused")},
			{Flags.GRIT, new Tuple<string,string>("braver", "more timid")}
		};
		public List<ArtifactWorldData> Ammunition { get; private set; }
		
		public Alchemist(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
		{
		}

		public override void Initialise()
		{
			// Highest TREAT score wins; First() throws if FocalAgents is empty.
			BestAlchemist = FocalAgents.OrderByDescending(x => x.Personal.GetActualSkillScore(OrderTemplate.Flags.TREAT)).First();
			// Ordering by x == BestAlchemist descending puts that agent first, since true sorts
			// above false. The sort is stable, so the rest keep their order.
			Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x == BestAlchemist), true, false, 1, 2);
			// Captured once here, so ammunition that reaches the location later is not touched by
			// the outcomes.
			Ammunition = Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.AMMUNITION).Select(a => a).ToList();
			
			UpdateIntroText($"[Alchemist - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps.ToString()}");
			ConfigureOptions();
			
			// Leader of camp 2: the skeptic named in the story and the one hurt by CrippleSomeone.
			var otherCamp = Camps.Leaders[2];
			
			var storyText = new StringBuilder();
			storyText.Append(BestAlchemist.Identity.FirstName + " found some vials from an old exhibit on alchemy. ");
			storyText.Append(BestAlchemist.HeSheIt(true)+ " thinks it might make the ammunition at the " + Location.Name.ToLower() + " more potent. ");
			storyText.Append(otherCamp.Identity.FirstName + " says it's snake oil at best, but at worst, it could destroy their supplies. ");
			// Replaces the placeholder set above, because only the last UpdateIntroText value is
			// kept.
			UpdateIntroText(storyText.ToString());
			
			var diaryText = new StringBuilder();
			diaryText.Append(BestAlchemist.Identity.FirstName + " found some vials from an old exhibit on alchemy. ");
			diaryText.Append(BestAlchemist.HeSheIt(true)+ " thought it might make their ammunition " + Location.Name.ToLower() + " more potent. ");
			diaryText.Append(otherCamp.Identity.FirstName + " said it was snake oil at best, but at worst, it could destroy their supplies. ");
			// DiaryEntry is null until InitialiseEntry runs, so that call must come before
			// Initialise.
			DiaryEntry.AppendText(diaryText.ToString());
		}

		public override void ConfigureOptions()
		{
			// Options the template already created are reused with their own supporters; only
			// missing keys get a camp as supporters.
			if (!Options.ContainsKey(1))
				Options.Add(1, new EventOption {Supporters = Camps.Camps[1]});
			if (!Options.ContainsKey(2))
				Options.Add(2, new EventOption {Supporters = Camps.Camps[2]});

			// DoIt and CrippleSomeone add effects to Cinematic, so it must exist before they run.
			PrepareCinematic();
			Options[1].Title = "DO IT";
			Options[1].Description = "Attempt to use the chemicals";
			// Each call appends again, so calling ConfigureOptions twice would register every
			// outcome twice. DoIt is added before AngryAtAccept, which reads the _success that
			// DoIt sets.
			Options[1].ComplexOutcomes.Add(DoIt);
			Options[1].ComplexOutcomes.Add(AngryAtAccept);
			
			Options[2].Title = "LEAVE IT";
			Options[2].Description = "Throw them away";
			Options[2].ComplexOutcomes.Add(Refuse);
			Options[2].ComplexOutcomes.Add(AngryAtRefuse);
		}
		
		private static readonly HashSet<Modifier.Flags> CrippleAlchMods = new HashSet<Modifier.Flags>()
		{
			Modifier.Flags.CRIPPLED_ACUITY,
			Modifier.Flags.CRIPPLED_VIGOR,
			Modifier.Flags.CRIPPLED_WITS,
			Modifier.Flags.CRIPPLED_GRIT,
		};
		
		public string DoIt()
		{
			DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_ALCHEMIST));
			DiaryEntry.AppendText(BestAlchemist.Identity.FirstName + " said " + Camps.Leaders[2].HeSheIt() + " was overracting and opened the vials. ");
			Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.LIQUID);
			
			var skill = BestAlchemist.Personal.GetActualSkillScore(OrderTemplate.Flags.TREAT);
			// Success when the random draw falls below the skill score.
			var success = Rng.Value < skill;
			if (success)
				_success = true;
			
			// Skill picks the band. Below 0.25 a failure cripples; from 0.25 to 0.5 a failure
			// destroys the ammunition or cripples on a coin toss; from 0.5 a failure does nothing.
			// Success boosts in every band. For example, skill 0.3 with a draw of 0.6 fails in the
			// middle band.
			if (skill < 0.25f)
			{
				if (!success)
					return CrippleSomeone();
				return BoostAmmo();
			}
			
			if (skill < 0.50f)
			{
				if (success)
					return BoostAmmo();
				if (Coin.Toss())
					return DestroyAmmo();
				return CrippleSomeone();
			}

			if (!success)
				return NothingHappened();
			return BoostAmmo();
		}

		private string BoostAmmo()
		{
			// Applies a 100 DAMAGE bonus modification to each artifact in the snapshot.
			foreach (var a in Ammunition.ToList())
				a.Modify(ArtifactWorldData.FinalBonuses.DAMAGE, 100f);
			return "It turns out the old alchemists were on to something. All ammunition here is now far more potent than it was before. ";
		}
		
		private string DestroyAmmo()
		{
			foreach (var a in Ammunition.ToList())
				a.Destroy();
			return "The old alchemists were wrong - and " + Camps.Leaders[2].Identity.FirstName + " was right. The ammunition has been destroyed. ";
		}

		private string NothingHappened()
		{
			return "Nothing happened, but it was worth a shot. On the upside, nobody was hurt and the ammunition is still intact. ";
		}

		private string GetFeeling(Modifier mod, bool positive)
		{
			// Returns the phrase for the first flag the modifier raises; a modifier that raises
			// none throws.
			foreach (var key in _feelings.Keys)
				if (mod.GetVawgAdjustment(key) > 0)
					return positive ? _feelings[key].First : _feelings[key].Second;

			throw new System.Exception("Can't get feeling for " + mod.Flag);
		}

		private string CrippleSomeone()
		{
			Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.BODY_MORPHING);
			var flag = CrippleAlchMods.Random();
			var mod = Templates.GetModifier(flag);
			// The injury lands on camp 2's leader, not on the alchemist.
			var other = Camps.Leaders[2];
			other.Status.Modifiers.AssignModifier(mod);
			
			var sb = new StringBuilder();
			sb.Append(BestAlchemist.HeSheIt(true) + " was not the alchemist " + BestAlchemist.HeSheIt() + " thought " + BestAlchemist.HeSheIt() + " was. ");
			sb.Append(BestAlchemist.HeSheIt(true) + " spilled the chemicals and destroyed the ammunition. ");
			sb.Append("But that's not the worst of it. Some of it splashed on " + other.Identity.FirstName + ", causing serious injuries. ");
			sb.Append(other.HeSheIt(true) + " doesn't feel the same. ");
			return sb.ToString();
		}
		
		public string Refuse()
		{
			Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.GLASS_BREAKING);	
			return "The documents and chemicals were thrown away. ";
		}

		private string AngryAtAccept()
		{
			// No anger after a successful DoIt; otherwise a coin toss decides whether to set
			// NoMotivation and return the anger text.
			if (_success || Coin.Toss())
				return string.Empty;
			NoMotivation = true;
			return Camps.AllAngryAtCamp(Camps.Camps[1]);
		}
		
		private string AngryAtRefuse()
		{
			// The same coin toss as AngryAtAccept, but without the success exemption.
			if (Coin.Toss())
				return string.Empty;
			NoMotivation = true;
			return Camps.AllAngryAtCamp(Camps.Camps[2]);
		}
	}
}
