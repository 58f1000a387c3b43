/*
 * Records an agent's death as a cause flag, the agent and a time that defaults to the current game
 * time. CombatObituary adds the kind of antagonist and puts it into its text form.
 */
using System;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;

namespace Assets.Scripts.WorldData.Agents.Injuries
{
	public class Obituary
	{
		public AgentWorldData Agent { get; private set; }
		public Flags Flag { get; private set; }
		public DateTime TimeOfDeath { get; private set; }

		public enum Flags
		{
			INJURIES,
			COMBAT,
			FIRE,
			STARVATION,
			DISAPPEARED,
			INVESTIGATION,
			DEBUG,
			MURDERED,
			TURNED,
			BOMBARDMENT,
			LOSE_GAME,
			REJECTED,
		}

		public Obituary(Flags flag, AgentWorldData agent, DateTime? time = null)
		{
			Agent = agent;
			TimeOfDeath = time ?? TimeManager.GameWorldTime;
			Flag = flag;
		}

		public override string ToString()
		{
			// ToShortTimeString shows only the time of day, so deaths on different days print the
			// same time.
			return Flag + ": " + Agent.Identity.FullName + " (" + TimeOfDeath.ToShortTimeString() + ")";
		}
	}

	public class CombatObituary : Obituary
	{
		/// <summary>
		/// Set once by the constructor and shown between the cause flag and the agent's name.
		/// </summary>
		public Antagonist.Flags Antag;

		public CombatObituary(Antagonist.Flags antag, Flags flag, AgentWorldData agent, DateTime? time = null)
			: base(flag, agent, time)
		{
			Antag = antag;
		}

		public override string ToString()
		{
			return Flag + " - " + Antag + ": " + Agent.Identity.FullName + " (" + TimeOfDeath.ToShortTimeString() + ")";
		}
	}
}
