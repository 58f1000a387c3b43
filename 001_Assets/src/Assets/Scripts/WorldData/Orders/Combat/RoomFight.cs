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
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    /// <summary>
    /// A fight in one room between the living survivors standing in it and a number of attackers.
    /// Each round every survivor strikes once and every attacker left goes for a survivor; wounds
    /// get worse with each one taken in the fight, and a survivor whose wounds are too much dies.
    /// </summary>
    public class RoomFight : Moment
    {
        public Partition Room { get; private set; }
        public Antagonist Antag { get; private set; }

        /// <summary>
        /// Attackers still standing (fractions are attackers part way down).
        /// </summary>
        public float Antags { get; private set; }
        public int Rounds { get; private set; }

        /// <summary>
        /// Survivors who fought, whatever became of them.
        /// </summary>
        public HashSet<AgentWorldData> Fighters { get; private set; }

        /// <summary>
        /// Attackers brought down by each survivor, per weapon.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>> Kills { get; private set; }

        /// <summary>
        /// Strikes by each survivor, per weapon, hit or miss.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>> WeaponUses { get; private set; }
        public Dictionary<AgentWorldData, List<Injury>> Injuries { get; private set; }

        /// <summary>
        /// The survivors killed, each with the wounds it took to bring them down (the cinematics
        /// play that many combat sounds, up to three).
        /// </summary>
        public Dictionary<AgentWorldData, int> Deaths { get; private set; }

        /// <summary>
        /// Every weapon's strikes in the fight, for the sounds of its cinematic.
        /// </summary>
        public Dictionary<ArtifactWorldData, int> AllWeaponsUsed
        {
            get
            {
                return WeaponUses.Values.SelectMany(w => w).GroupBy(w => w.Key).ToDictionary(g => g.Key, g => g.Sum(w => w.Value));
            }
        }

        private float _challenge;
        private int _hits;
        private bool _useRanged;
        private RoomFightFactors _factors;

        public RoomFight(Partition room, Antagonist antag) : base(room.Hierarchy.Parent as Location)
        {
            Room = room;
            Antag = antag;
            _challenge = antag.BaseChallenge;
            Fighters = new HashSet<AgentWorldData>();
            Kills = new Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>>();
            WeaponUses = new Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>>();
            Injuries = new Dictionary<AgentWorldData, List<Injury>>();
            Deaths = new Dictionary<AgentWorldData, int>();
        }

        /// <summary>
        /// Fights the given number of attackers. The difficulty scales their strength; rounds of -1
        /// fight until one side is gone (never longer than the balance allows). With ranged set,
        /// survivors may fire guns, spending ammunition from the room or their own kit; otherwise
        /// they fight hand to hand.
        /// </summary>
        public virtual void Generate(float antags, float difficulty = 1f, int rounds = -1, bool useRanged = false)
        {
            _factors = Location.Town.Players.ActivePlayer.Balance.GetOption<RoomFightFactors>();
            _useRanged = useRanged;
            _challenge *= difficulty;
            Antags = antags;
            int maxRounds = rounds == -1 ? _factors.MaxRounds : rounds;
            Fighters.UnionWith(Room.Agents.AgentsHere.Living());

            while (Rounds < maxRounds && Antags > 0 && Room.Agents.AgentsHere.Any(a => a.Status.IsAlive))
            {
                Rounds++;
                DoCombatRound();
            }
            Debugging.Log(ToString());
        }

        private void DoCombatRound()
        {
            foreach (var agent in Room.Agents.AgentsHere.Living().ToList())
            {
                if (Antags <= 0)
                {
                    return;
                }
                Strike(agent);
            }
            // Every attacker still on its feet attacks, a part-downed one too.
            int attackers = (int)Math.Ceiling(Antags);
            for (int i = 0; i < attackers; i++)
            {
                var targets = Room.Agents.AgentsHere.Living().ToList();
                if (!targets.Any())
                {
                    return;
                }
                Attack(targets.Random());
            }
        }

        private void Strike(AgentWorldData agent)
        {
            var weapon = ChooseWeapon(agent);
            float combat = weapon == null ? _factors.UnarmedCombat : weapon.GetFinalBonus(ArtifactWorldData.FinalBonuses.COMBAT);
            float force = combat + _factors.SkillShare * agent.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND);
            if (weapon != null)
            {
                if (weapon.RequiresConsumable())
                {
                    weapon.Consume(weapon.ConsumablesAvailable(Ammo(agent)));
                }
                Log(WeaponUses, agent, weapon);
            }
            if (Rng.Range(0f, force) <= Rng.Range(0f, _challenge))
            {
                return;
            }
            // Bare hands only hold an attacker off; with a weapon it goes down after HitsRequired
            // hits, and the hit that finishes it counts as the kill.
            if (weapon == null)
            {
                return;
            }
            _hits++;
            Antags -= 1f / Antag.HitsRequired;
            if (_hits % Antag.HitsRequired == 0)
            {
                Log(Kills, agent, weapon);
            }
            if (Antags < 0.001f)
            {
                Antags = 0;
            }
        }

        private void Attack(AgentWorldData target)
        {
            float guard = target.Personal.FGrit + _factors.SkillShare * target.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND);
            if (Rng.Range(0f, _challenge) <= Rng.Range(0f, guard) || Rng.Value >= _factors.WoundChance)
            {
                return;
            }
            if (!Injuries.ContainsKey(target))
            {
                Injuries.Add(target, new List<Injury>());
            }
            var injury = target.Status.CauseInjury(_factors.GetWoundSeverity(Injuries[target].Count), Antag);
            if (injury == null)
            {
                return;
            }
            Injuries[target].Add(injury);
            if (target.Status.ShouldBeDead())
            {
                var obituary = new CombatObituary(Antag.Flag, Obituary.Flags.COMBAT, target);
                target.Status.Kill(obituary);
                Deaths.Add(target, Injuries[target].Count);
            }
        }

        /// <summary>
        /// The primary weapon, or else the secondary, that can be used in this fight: a gun only
        /// when firing is allowed and there is ammunition for it; null for bare hands.
        /// </summary>
        private ArtifactWorldData ChooseWeapon(AgentWorldData agent)
        {
            foreach (var weapon in new[] { agent.Inventory.Primary, agent.Inventory.Secondary })
            {
                if (weapon == null || weapon.IsDestroyed || !weapon.HasFinalBonus(ArtifactWorldData.FinalBonuses.COMBAT))
                {
                    continue;
                }
                if (!weapon.RequiresConsumable() || (_useRanged && weapon.ConsumablesAvailable(Ammo(agent)).Any()))
                {
                    return weapon;
                }
            }
            return null;
        }

        private HashSet<ArtifactWorldData> Ammo(AgentWorldData agent)
        {
            var ammo = Location.Artifacts.ArtifactsHere
                .Where(a => a.Template.PrimaryCategory == ArtifactCategory.Flags.AMMUNITION && a.Concealment.Flag == ConcealmentState.Flags.VISIBLE && !a.IsDestroyed)
                .ToHashSet();
            ammo.UnionWith(agent.Inventory.All.Where(a => a.Template.PrimaryCategory == ArtifactCategory.Flags.AMMUNITION && !a.IsDestroyed));
            return ammo;
        }

        private static void Log(Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>> log, AgentWorldData agent, ArtifactWorldData weapon)
        {
            if (!log.ContainsKey(agent))
            {
                log.Add(agent, new Dictionary<ArtifactWorldData, int>());
            }
            if (!log[agent].ContainsKey(weapon))
            {
                log[agent].Add(weapon, 0);
            }
            log[agent][weapon]++;
        }

        /// <summary>
        /// What happened, as diary text: who killed how many with what, who was hurt, who died.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            string antagName = Antag.Name.ToLower();
            foreach (var killer in Kills)
            {
                int count = killer.Value.Values.Sum();
                sb.Append(killer.Key.Identity.FirstName + " killed " + count + " " + antagName + " with " + killer.Key.HisHerIts() + " "
                          + killer.Value.Keys.Select(w => w.Name.ToLower()).JoinAsString(",", "and") + ". ");
            }
            var hurt = Injuries.Where(i => i.Value.Any() && !Deaths.ContainsKey(i.Key)).Select(i => i.Key).ToList();
            if (hurt.Any())
            {
                sb.Append(hurt.FirstNames() + " " + hurt.WasWere() + " injured. ");
            }
            if (Deaths.Any())
            {
                sb.Append(Deaths.Keys.FirstNames() + " " + Deaths.Keys.WasWere() + " killed in the " + Room.Template.Name.ToLower() + ". ");
            }
            if (sb.Length == 0 && Fighters.Any())
            {
                sb.Append(Fighters.FirstNames() + " held off the " + antagName + " in the " + Room.Template.Name.ToLower() + ". ");
            }
            return sb.ToString();
        }
    }
}
