using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Orders.Missions
{
    /// <summary>
    /// A mission to take a building: the group travels there, goes in by the rooms of its plan
    /// (those without room wait and follow after the first round) and fights the sleeping zombies
    /// room by room until the building is clear, everyone is dead, or the group's risk aversion
    /// makes it give up and flee.
    /// </summary>
    public class Breach : Mission
    {
        /// <summary>
        /// Rounds of fighting and moving inside before the group stops for this breach.
        /// </summary>
        private const int MaxBreachRounds = 10;

        public BreachPlan Plan { get; private set; }

        /// <summary>
        /// The group is running from somewhere else; it fights its way in but never flees again.
        /// </summary>
        public bool IsFleeing { get; set; }

        public MissionBreachResult Result { get; private set; }

        public Breach(MissionData controller, Location origin, Location destination)
            : base(((Sector)destination.Hierarchy.Parent).Scenario.Data.OrderTemplateManager.GetOrderTemplate(OrderTemplate.Flags.BREACH), controller, origin, destination)
        {
            Plan = new BreachPlan(Template, destination, Antagonist.Flags.ZOMBIE);
        }

        public override void AssignAgent(AgentWorldData agent)
        {
            base.AssignAgent(agent);
            Plan.AssignAgent(agent);
        }

        public override void RemoveAgent(AgentWorldData agent)
        {
            base.RemoveAgent(agent);
            Plan.RemoveAgent(agent);
            Plan.ClearAgentStartRoom(agent);
        }

        /// <summary>
        /// Moves the group toward the building, then breaches, reports and ends the mission in the
        /// same call once it has arrived.
        /// </summary>
        public override void Execute()
        {
            base.Execute();
            if (Status == Statuses.None)
            {
                return;
            }
            // As for any mission: one step on the first tick, then the group's pace; the counter
            // caps the passes should a step never land.
            int counter = 5;
            int maxMoves = Status == Statuses.ASSIGNED ? 1 : MaxSpeedCounter;
            while (counter > 0 && SpeedCounter < maxMoves && Status != Statuses.AT_DESTINATION)
            {
                counter--;
                SpeedCounter++;
                Transition(GetNextLocation());
            }
            SpeedCounter = 0;

            if (Status == Statuses.AT_DESTINATION)
            {
                DoBreach();
                Report();
                Cancel();
            }
        }

        private void DoBreach()
        {
            Destination.MissionController.LastBreachHere = TimeManager.GameWorldTime;
            Result = new MissionBreachResult(Destination, Plan);
            var zombies = Destination.Town.Zombies;
            var group = Assigned.Living().ToList();
            var delayed = group.Where(a => Plan.DelayedAgentStartRooms.ContainsKey(a)).ToList();

            foreach (var agent in group.Except(delayed))
            {
                agent.Place.MoveTo(Plan.GetAgentStartRoom(agent));
            }
            Result.RegisterAgents(group);
            foreach (var room in Result.InsideAntags.Keys.ToList())
            {
                Result.InsideAntags[room] = zombies.GetSleepers(room, false);
            }
            var firstRoom = group.Except(delayed).Select(a => a.Place.CurrentPartition).FirstOrDefault(r => r != null);
            if (firstRoom != null)
            {
                DeliverCargo(firstRoom);
            }
            Result.TakeSnapshot();

            for (int round = 0; round < MaxBreachRounds; round++)
            {
                FightRound(zombies);
                if (round == 0)
                {
                    foreach (var agent in delayed.Where(a => a.Status.IsAlive))
                    {
                        agent.Place.MoveTo(Plan.DelayedAgentStartRooms[agent]);
                    }
                }
                var living = group.Where(a => a.Status.IsAlive).ToList();
                if (!living.Any() || Result.InsideAntags.Values.Sum() <= 0)
                {
                    break;
                }
                if (!IsFleeing && ShouldFlee(group))
                {
                    Result.FleePlan = Destination.MissionController.SimpleFlee(living);
                    break;
                }
                MoveTowardZombies(living);
                Result.TakeSnapshot();
            }

            if (Result.InsideAntags.Values.Sum() <= 0 && group.Any(a => a.Status.IsAlive))
            {
                Destination.VisitState = Location.VisitStates.BREACHED;
            }
        }

        /// <summary>
        /// One round of fighting in every room where survivors and zombies meet; the dead are taken
        /// off the building's sleepers.
        /// </summary>
        private void FightRound(Places.Data.ZombieData zombies)
        {
            foreach (var room in Result.InsideAntags.Where(x => x.Value > 0).Select(x => x.Key).ToList())
            {
                if (!room.Agents.AgentsHere.Any(a => a.Status.IsAlive))
                {
                    continue;
                }
                var fight = new ZombieRoomFight(room);
                fight.Generate(Result.InsideAntags[room], 1f, 1, true);
                int kills = fight.Kills.Values.SelectMany(k => k.Values).Sum();
                Result.InsideAntags[room] = Math.Max(0f, Result.InsideAntags[room] - kills);
                zombies.AddSleepersToRoom(room, -kills);
                Result.RegisterMoment(fight);
            }
        }

        /// <summary>
        /// Survivors in rooms already clear go one room nearer the closest room still holding
        /// zombies.
        /// </summary>
        private void MoveTowardZombies(List<AgentWorldData> living)
        {
            var zombieRooms = Result.InsideAntags.Where(x => x.Value > 0).Select(x => x.Key).ToList();
            foreach (var agent in living)
            {
                var here = agent.Place.CurrentPartition;
                if (here == null || zombieRooms.Contains(here) || !here.IsIndoor)
                {
                    continue;
                }
                var route = zombieRooms.Select(r => Plan.GetRoute(here, r)).Where(r => r != null && r.Count > 1).OrderBy(r => r.Count).FirstOrDefault();
                if (route != null)
                {
                    agent.Place.MoveTo(route[1]);
                }
            }
        }

        /// <summary>
        /// High risk aversion gives up at the first wound, medium at the first death or when half
        /// the group is hurt, low only when half the group is dead; with none the group fights on.
        /// </summary>
        private bool ShouldFlee(List<AgentWorldData> group)
        {
            int dead = group.Count(a => a.Status.IsDead);
            int hurt = Result.TotalInjuries.Count(i => i.Value.Any());
            switch (RiskAversion)
            {
                case RiskAversions.HIGH:
                    return hurt > 0 || dead > 0;
                case RiskAversions.MEDIUM:
                    return dead > 0 || hurt * 2 >= group.Count;
                case RiskAversions.LOW:
                    return dead * 2 >= group.Count;
                default:
                    return false;
            }
        }

        public override string GetRiskText()
        {
            switch (RiskAversion)
            {
                case RiskAversions.NONE:
                    return "Survivors will fight until every zombie inside is dead, whatever the cost. ";
                case RiskAversions.LOW:
                    return "Survivors will retreat only if half of the group is killed. ";
                case RiskAversions.MEDIUM:
                    return "Survivors will retreat if anyone is killed or half of the group is injured. ";
                case RiskAversions.HIGH:
                    return "Survivors will retreat as soon as anyone is injured. ";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Names the survivors who found no room to start in and will follow the others.
        /// </summary>
        public string GetOverassignmentDescription()
        {
            var waiting = Assigned.Where(a => Plan.DelayedAgentStartRooms.ContainsKey(a)).ToList();
            if (!waiting.Any())
            {
                return string.Empty;
            }
            return waiting.FirstNames() + " will wait outside and follow the others in. ";
        }

        public override void Report()
        {
            var group = Result.AgentsInvolved.ToList();
            var sb = new StringBuilder();
            sb.AppendLine(group.FirstNames() + (IsFleeing ? " fled into the " : " broke into the ") + Destination.NameLowerAndAddress + ". ");
            foreach (var fight in Result.Fights.Where(f => f.Kills.Any() || f.Injuries.Any() || f.Deaths.Any()))
            {
                sb.Append(fight.ToString());
            }
            if (!group.Any(a => a.Status.IsAlive))
            {
                sb.AppendLine("Nobody made it out. ");
            }
            else if (Result.FleePlan != null)
            {
                sb.AppendLine("The group gave up and ran. " + Result.FleePlan.GetFleeDescription());
            }
            else if (Destination.VisitState == Location.VisitStates.BREACHED)
            {
                sb.AppendLine("The " + Destination.Name.ToLower() + " is now clear of zombies. ");
            }
            else
            {
                sb.AppendLine("Zombies are still inside the " + Destination.Name.ToLower() + ". ");
            }

            var entry = new MissionBreachEntry(Result, Destination, RiskAversion, sb.ToString(), null, Result.AgentsInvolved);
            entry.PrependText(Disruptor.Text);
            entry.AttachCinematicData(Result.GetCinematic());
            SendEntryToDiary(entry);
        }

        /// <summary>
        /// For a cinematic: per survivor, how many of their injuries show each effect.
        /// </summary>
        public static Dictionary<AgentWorldData, Dictionary<InjuryTemplate.CinematicEffects, int>> GetInjuryCinematics(List<Injury> injuries)
        {
            return GetInjuryCinematics(injuries.GroupBy(i => i.Agent).ToDictionary(g => g.Key, g => g.ToList()));
        }

        public static Dictionary<AgentWorldData, Dictionary<InjuryTemplate.CinematicEffects, int>> GetInjuryCinematics(Dictionary<AgentWorldData, List<Injury>> injuries)
        {
            return injuries.Where(i => i.Value.Any()).ToDictionary(
                i => i.Key,
                i => i.Value.GroupBy(inj => inj.Template.CinematicEffect).ToDictionary(g => g.Key, g => g.Count()));
        }
    }
}
