using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    /// <summary>
    /// The record of a fight at a location: the moments in the order they happened (breaches, room
    /// fights, snipes, snapshots), with running totals of what they did to the survivors and by
    /// whom.
    /// </summary>
    public abstract class DefenseResult
    {
        public Location Location { get; private set; }
        public Antagonist Antag { get; private set; }
        public DateTime Time { get; private set; }

        /// <summary>
        /// Attackers waiting outside, per border.
        /// </summary>
        public Dictionary<Directions, float> AntagsAtBorder { get; protected set; }

        /// <summary>
        /// Attackers inside, per indoor room.
        /// </summary>
        public Dictionary<Partition, float> InsideAntags { get; set; }

        public List<Moment> Sequence { get; private set; }
        public List<BreachResult> Breaches { get; private set; }
        public List<RoomFight> Fights { get; private set; }

        /// <summary>
        /// Survivors at the location when the fight began, and later fighters, with the weapon
        /// each held at first (null for none).
        /// </summary>
        public Dictionary<AgentWorldData, ArtifactWorldData> StartingWeapons { get; private set; }
        public HashSet<AgentWorldData> AgentsInvolved { get; private set; }

        /// <summary>
        /// Who died, with the room they died in.
        /// </summary>
        public Dictionary<AgentWorldData, Partition> TotalDeaths { get; private set; }
        public Dictionary<AgentWorldData, List<Injury>> TotalInjuries { get; private set; }

        /// <summary>
        /// Each survivor's uses of each weapon (hits and misses alike).
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>> WeaponsUsedByAgents { get; private set; }

        /// <summary>
        /// Rooms fought in, with their fights; CarnageRooms only those where someone was hurt or
        /// killed on either side, DeathRooms only those where a survivor died.
        /// </summary>
        public Dictionary<Partition, List<RoomFight>> ActionRooms { get; private set; }
        public Dictionary<Partition, List<RoomFight>> CarnageRooms { get; private set; }
        public Dictionary<Partition, List<RoomFight>> DeathRooms { get; private set; }

        /// <summary>
        /// Set when the survivors gave up and fled.
        /// </summary>
        public Flee FleePlan { get; set; }

        protected DefenseResult(Location loc, Antagonist.Flags antag)
        {
            Location = loc;
            Antag = loc.Town.Scenario.Data.MiscTemplates.GetAntagonist(antag);
            Time = TimeManager.GameWorldTime;
            AntagsAtBorder = Enum.GetValues(typeof(Directions)).Cast<Directions>().ToDictionary(x => x, x => 0f);
            InsideAntags = loc.Hierarchy.Children.Cast<Partition>().Where(r => r.IsIndoor).ToDictionary(x => x, x => 0f);
            Sequence = new List<Moment>();
            Breaches = new List<BreachResult>();
            Fights = new List<RoomFight>();
            StartingWeapons = new Dictionary<AgentWorldData, ArtifactWorldData>();
            AgentsInvolved = new HashSet<AgentWorldData>();
            TotalDeaths = new Dictionary<AgentWorldData, Partition>();
            TotalInjuries = new Dictionary<AgentWorldData, List<Injury>>();
            WeaponsUsedByAgents = new Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>>();
            ActionRooms = new Dictionary<Partition, List<RoomFight>>();
            CarnageRooms = new Dictionary<Partition, List<RoomFight>>();
            DeathRooms = new Dictionary<Partition, List<RoomFight>>();
            RegisterAgents(loc.Agents.AgentsHere.Living());
        }

        /// <summary>
        /// Adds survivors to the fight, noting the weapon each starts with.
        /// </summary>
        public void RegisterAgents(IEnumerable<AgentWorldData> agents)
        {
            foreach (var agent in agents)
            {
                AgentsInvolved.Add(agent);
                if (!StartingWeapons.ContainsKey(agent))
                {
                    StartingWeapons.Add(agent, agent.Inventory.Primary);
                }
            }
        }

        /// <summary>
        /// Adds the moment to the sequence and its outcome to the totals.
        /// </summary>
        public void RegisterMoment(Moment moment)
        {
            Sequence.Add(moment);
            var breach = moment as BreachResult;
            if (breach != null)
            {
                Breaches.Add(breach);
            }
            var snipe = moment as SnipeDefense;
            if (snipe != null)
            {
                AddWeaponUse(snipe.Kills);
                AddWeaponUse(snipe.Misses);
            }
            var fight = moment as RoomFight;
            if (fight != null)
            {
                RegisterFight(fight);
            }
        }

        private void RegisterFight(RoomFight fight)
        {
            Fights.Add(fight);
            RegisterAgents(fight.Fighters);
            AddWeaponUse(fight.WeaponUses);
            AddToRoom(ActionRooms, fight);
            foreach (var injuries in fight.Injuries)
            {
                if (!TotalInjuries.ContainsKey(injuries.Key))
                {
                    TotalInjuries.Add(injuries.Key, new List<Injury>());
                }
                TotalInjuries[injuries.Key].AddRange(injuries.Value);
            }
            foreach (var dead in fight.Deaths.Keys)
            {
                TotalDeaths[dead] = fight.Room;
            }
            if (fight.Deaths.Any())
            {
                AddToRoom(DeathRooms, fight);
            }
            if (fight.Deaths.Any() || fight.Injuries.Any() || fight.Kills.Any())
            {
                AddToRoom(CarnageRooms, fight);
            }
        }

        private static void AddToRoom(Dictionary<Partition, List<RoomFight>> rooms, RoomFight fight)
        {
            if (!rooms.ContainsKey(fight.Room))
            {
                rooms.Add(fight.Room, new List<RoomFight>());
            }
            rooms[fight.Room].Add(fight);
        }

        private void AddWeaponUse(Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>> uses)
        {
            foreach (var agentUses in uses)
            {
                if (!WeaponsUsedByAgents.ContainsKey(agentUses.Key))
                {
                    WeaponsUsedByAgents.Add(agentUses.Key, new Dictionary<ArtifactWorldData, int>());
                }
                var weapons = WeaponsUsedByAgents[agentUses.Key];
                foreach (var use in agentUses.Value)
                {
                    if (!weapons.ContainsKey(use.Key))
                    {
                        weapons.Add(use.Key, 0);
                    }
                    weapons[use.Key] += use.Value;
                }
            }
        }

        /// <summary>
        /// Records where the attackers and survivors are now.
        /// </summary>
        public virtual void TakeSnapshot()
        {
            RegisterMoment(new Snapshot(Location, InsideAntags, null, AntagsAtBorder));
        }

        /// <summary>
        /// How each entrance fared: broken through, defended by a survivor, or holding; the
        /// attackers are named as given ("The mob").
        /// </summary>
        public string GenerateBreachReport(string attackers)
        {
            var sb = new StringBuilder();
            var breached = Breaches.SelectMany(b => b.BreachedEntrances.Keys).Distinct().ToList();
            var defended = Breaches.SelectMany(b => b.DefendedEntrances).ToList();
            int held = Breaches.SelectMany(b => b.StandStrongEntrances).Distinct().Count();
            if (breached.Any())
            {
                sb.Append(attackers + " broke in through " + breached.Count + " entrance" + (breached.Count > 1 ? "s" : "") + ", into the "
                          + breached.Select(e => e.GetInnerRoom().Template.Name.ToLower()).Distinct().JoinAsString(",", "and") + ". ");
            }
            if (defended.Any())
            {
                sb.Append(defended.Select(d => d.Value).Distinct().FirstNames() + " fought them back at the door. ");
            }
            if (held > 0)
            {
                sb.Append(held + " entrance" + (held > 1 ? "s" : "") + " held against them. ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The fights inside, one after the other; empty when there were none.
        /// </summary>
        public string GenerateRoomFightReport()
        {
            return string.Concat(Fights.Select(f => f.ToString()));
        }

        /// <summary>
        /// What a cinematic of the fight shows: the survivors' wounds and deaths, and the sounds of
        /// the weapons they used.
        /// </summary>
        public CinematicData GetCinematic()
        {
            var cinematic = new CinematicData
            {
                Injuries = Breach.GetInjuryCinematics(TotalInjuries),
                Deaths = TotalDeaths.Keys.Select(a => a.Status.Obituary).ToHashSet()
            };
            cinematic.ParseWeaponItemUseToSounds(WeaponsUsedByAgents.Values.SelectMany(w => w).GroupBy(w => w.Key).ToDictionary(g => g.Key, g => g.Sum(w => w.Value)));
            return cinematic;
        }

        public override string ToString()
        {
            return "[" + GetType().Name + "] " + Location.NameAndCoord + " vs " + Antag + ": " + Sequence.Count + " moments, "
                   + Fights.Sum(f => f.Kills.Values.SelectMany(k => k.Values).Sum()) + " kills, " + TotalDeaths.Count + " dead";
        }
    }
}
