/*
 * An interactive dilemma about zombies that can walk into a bathroom through a vulnerable
 * entrance. Initialise finds that room, caps the walk-in count at five and groups the focal agents
 * into camps by popularity. Option 1 sends every focal agent into the room to fight. Option 2
 * sends only the camps' focal agent, who may then turn on the living group members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
	public class Bathroom : ChoiceEvent
	{
		public override AgentWorldData PivotSurvivor => Camps.FocalAgent;

		public SupporterCamps Camps { get; set; }
		public int Invaders { get; set; }
		public Partition Room { get; set; }

		public Bathroom(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
		{
		}

		public override void Initialise()
		{
			// Takes the first vulnerable outer entrance whose inner room template is named
			// "Bathroom"; if none is found, this throws.
			var bathroom = Location.EntranceInfo.VulnerableOuterEntrances.FirstOrDefault(x => x.GetInnerRoom().Template.Name == "Bathroom");
			if (bathroom == null)
				throw new Exception("Tried to create bathroom dilemma, but couldn't find a bathroom with an open entrance. This should be checked on the event template conditions");
			var walkIns = bathroom.GetPotentialWalkIns();
			
			// For example, 8 potential walk-ins give 5 invaders, while 0 throws below.
			Invaders = Maths.Clamp(walkIns, 0, 5);
			if (Invaders == 0)
				throw new Exception("Can't find enough walkins for bathroom dilemma - check template conditions");
			
			Room = bathroom.GetInnerRoom();
			Camps = new SupporterCamps(SocialData.GetAgentsOrderedByPopularity(FocalAgents));
			UpdateIntroText($"[BATHROOM - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps.ToString()}");
			ConfigureOptions();
		}

		public override void ConfigureOptions()
		{
			// Friends back helping and enemies back locking; options created from the template
			// keep their existing supporters.
			if (!Options.ContainsKey(1))
				Options.Add(1, new EventOption {Supporters = Camps.Friends});
			if (!Options.ContainsKey(2))
				Options.Add(2, new EventOption {Supporters = Camps.Enemies});

			Options[1].Title = "HELP";
			Options[1].Description = "Help " + Camps.FocalAgent.Identity.FirstName + " and fight back the zombies";
			Options[1].ComplexOutcomes.Add(BathroomHelp);
			Options[1].ComplexOutcomes.Add(Camps.DefaultEnemyRelationChange);

			Options[2].Title = "LOCK DOOR";
			Options[2].Description = "Lock the door and let them take " + Camps.FocalAgent.Identity.FirstName;
			Options[2].ComplexOutcomes.Add(BathroomLock);
			Options[2].ComplexOutcomes.Add(TrappedIsAngry);
		}

		private string BathroomHelp()
		{
			return DoBathroomFight(FocalAgents);
		}
		
		private string BathroomLock()
		{
			return DoBathroomFight(new List<AgentWorldData>{Camps.FocalAgent});
		}

		private string DoBathroomFight(IEnumerable<AgentWorldData> fighters)
		{
			// Fighters are moved into the room before the fight is built on it.
			foreach (var st in fighters)
				st.Place.MoveTo(Room);
			var fight = new ZombieRoomFight(Room);
			fight.Generate(Invaders);
			return fight.ToString();
		}

		private string TrappedIsAngry()
		{
			// No text if the focal agent died in the fight or if no member of the combined groups
			// is alive.
			if (Camps.FocalAgent.Status.IsDead)
				return string.Empty;
			var combined = Camps.CombinedGroups.Living().ToList();
			if (!combined.Any())
				return string.Empty;

			// Applies a -10 relationship change between the focal agent and the living group
			// members.
			Camps.FocalAgent.Controller.Social.AdjustRelationshipsAroundAgent(combined, Camps.FocalAgent, -10);
			string others = combined.FirstNames();
			// One or two living members are named; three or more become "everyone here".
			if (combined.Count() > 2)
				others = "everyone here";

			return Camps.FocalAgent.Identity.FirstName + " is extremely upset at " + others + ". ";
		}
	}
}
