/*
 * An interactive dilemma over a computer that holds location plans, with camps built from the
 * focal agents by popularity. Option 1 attempts the download. A coin toss either raises knowledge
 * of every building in the focal agent's sector, or sounds an alarm with a massive noise and an
 * enemy relation change. Option 2 shuts the system down and applies the friend relation change.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
	public class Blueprints : ChoiceEvent
	{	
		public override AgentWorldData PivotSurvivor => Camps.FocalAgent;

		public SupporterCamps Camps { get; set; }

		public Blueprints(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
		{
		}

		public override void Initialise()
		{
			Camps = new SupporterCamps(SocialData.GetAgentsOrderedByPopularity(FocalAgents));
			UpdateIntroText($"[BLUEPRINTS - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps.ToString()}");
			ConfigureOptions();
		}

		public override void ConfigureOptions()
		{
			// Options created from the template keep their existing supporters; only missing keys
			// take the camps.
			if (!Options.ContainsKey(1))
				Options.Add(1, new EventOption {Supporters = Camps.Friends});
			if (!Options.ContainsKey(2))
				Options.Add(2, new EventOption {Supporters = Camps.Enemies});

			Options[1].Title = "DO IT";
			Options[1].Description = Camps.FocalAgent.Identity.FirstName + " will try to access location plans";
			Options[1].ComplexOutcomes.Add(AttemptDownload);

			Options[2].Title = "LEAVE ALONE";
			Options[2].Description = Camps.FocalAgent.Identity.FirstName + " will ignore the computer";
			Options[2].ComplexOutcomes.Add(Ignore);
			Options[2].ComplexOutcomes.Add(Camps.DefaultFriendRelationChange);
		}

		private string AttemptDownload()
		{
			var sb = new StringBuilder();
			if (Coin.Toss())
			{
				sb.AppendLine(Camps.FocalAgent.Identity.FirstName + " downloaded plans for all locations in the town. ");
				// Each building gains 5 knowledge, stamped with the current game time.
				foreach (var loc in Camps.FocalAgent.Controller.CurrentSector.TownMap.Buildings)
					loc.Knowledge.AdjustKnowledge(5f, TimeManager.GameWorldTime, true);
			}
			else
			{
				sb.AppendLine(Camps.FocalAgent.Identity.FirstName + " failed to access the plans. A loud alarm sounded briefly. ");
				sb.AppendLine(SimpleEventOutcomeCreator.MakeMassiveNoise(this.Location, FocalAgents));
				// AppendLine ends each part with a line break, so the noise text and relation text
				// each follow on their own line.
				sb.AppendLine(Camps.DefaultEnemyRelationChange());
			}
			return sb.ToString();
		}

		private string Ignore()
		{
			return Camps.FocalAgent.Identity.FirstName + " shut the sytem down. ";
		}
	}
}
