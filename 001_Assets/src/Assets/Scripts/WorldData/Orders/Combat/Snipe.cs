/*
 * Simulates sniping from one partition of a location: shooters fire round by round at a fractional
 * pool of targets until the pool is spent, no living shooter remains, or the round budget runs
 * out. Generate drives the rounds. DoCombatRound picks the snipers and each one's weapon through
 * ChooseBestRangedWeapon. TryKill rolls each shot against Challenge, and LogKill and LogMiss tally
 * the outcomes per agent and weapon in Kills and Misses. Targets, Challenge and Rounds are
 * instance state that changes as rounds run, so calling Generate again multiplies Challenge again
 * and keeps adding to Rounds. TrapResult simply stores an entrance trap's killed and missed
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Artifacts;

using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    public class SnipeDefense : Moment
    {
        /// <summary>
        /// Tolerance for deciding that Targets has landed on a whole number after a hit; see
        /// DoCombatRound.
        /// </summary>
        private static readonly float _error = 0.001f;
        /// <summary>
        /// Looked up once in the constructor; TryKill reads the shooter's performance figures from
        /// it.
        /// </summary>
        private readonly OrderTemplate _snipeOrderTemplate;
        
        public Partition ShooterRoom { get; private set; }
        public Antagonist Antag { get; private set; }
        /// <summary>
        /// A float because each hit removes only 1/HitsRequired of a target.
        /// </summary>
        public float Targets { get; private set; }
        /// <summary>
        /// Incremented before the stop check in Generate, so the round in which the loop breaks is
        /// counted too.
        /// </summary>
        public int Rounds { get; private set; }
        /// <summary>
        /// Starts at the antagonist's BaseChallenge and is multiplied by the difficulty in
        /// Generate; TryKill throws unless it stays above zero.
        /// </summary>
        public float Challenge { get; private set; }
        /// <summary>
        /// When true, only agents assigned to the location's SNIPE order who stand in ShooterRoom
        /// may shoot; otherwise every living agent in the room may.
        /// </summary>
        public bool SnipeOrderOnly { get; private set; }
        /// <summary>
        /// Rebuilt on every access from the visible ammunition at the location, so each read
        /// reflects what is there at that moment.
        /// </summary>
        public HashSet<ArtifactWorldData> AllAmmoHere
        {
            get
            {
                return Location.Artifacts.ArtifactsHere.Where(a => a.Template.PrimaryCategory == ArtifactCategory.Flags.AMMUNITION && a.Concealment.Flag == ConcealmentState.Flags.VISIBLE).ToHashSet();
            }
        }

        /// <summary>
        /// True once any agent has an entry in Kills; LogKill creates the entry before it adds a
        /// count.
        /// </summary>
        public bool CarnageHere
        {
            get { return Kills.Any(); }
        }

        /// <summary>
        /// Per-agent, per-weapon counts of completed targets. Misses also holds hits that did not
        /// finish a target.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>> Kills = new Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>>();
        public Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>> Misses = new Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>>();
        
        /// <summary>
        /// The base Moment gets the shooter room's hierarchy parent; the "as" cast gives null if
        /// that parent is not a Location.
        /// </summary>
        public SnipeDefense(Partition shooterRoom, Antagonist antagonist, bool snipeOrderOnly) : base(shooterRoom.Hierarchy.Parent as Location)
        {
            ShooterRoom = shooterRoom;
            _snipeOrderTemplate = DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data.OrderTemplateManager.GetOrderTemplate(OrderTemplate.Flags.SNIPE);
            Antag = antagonist;
            Challenge = Antag.BaseChallenge;
            SnipeOrderOnly = snipeOrderOnly;
        } // Constructor

        /// <summary>
        /// A rounds value of -1 means no limit, while maxRounds caps the loop at 100 passes. For
        /// example, rounds 3 gives at most three combat rounds, fewer if Targets runs out or no
        /// living agent remains.
        /// </summary>
        public virtual void Generate(float targets, float difficulty, int rounds)
        {
            Debugging.Log("Doing snipe round: " + targets + " - " + difficulty + " - " + ShooterRoom.NameWithCoord + " - " + ShooterRoom.Agents.AgentsHere.FirstNames());

            Targets = targets;
            int maxRounds = 100;
            bool unlimitedRounds = rounds == -1;
            // Scales the existing value, so difficulty 1.5 on a BaseChallenge of 2 makes every
            // shot in this fight face 3.
            Challenge *= difficulty;

            while (maxRounds > 0  && (unlimitedRounds || rounds > 0))
            {
                maxRounds--; // Sanity check - deincrement each loop, just to make sure we never explode
                Rounds += 1;

                Debugging.Log("doing a round");

                // Checked before each round, so a fight that starts with no targets or only dead
                // agents still counts one round.
                if (Targets <= 0 || !ShooterRoom.Agents.AgentsHere.Any(x => x.Status.IsAlive))
                {
                    Debugging.Log("...breaking " + ShooterRoom.Agents.AgentsHere.FirstNames());
                    break;
                }

                DoCombatRound(ShooterRoom);

                if (!unlimitedRounds)
                {
                    rounds--;
                }
            }

            // maxRounds is 0 only once a hundredth pass of the loop has started.
            if (maxRounds == 0)
            {
                Debugging.Log(Targets);
                throw new Exception("Blew sanity check on a room fight");
            }
        }

        /// <summary>
        /// Each eligible sniper takes at most one shot per round, in list order, and the round
        /// stops as soon as Targets reaches zero.
        /// </summary>
        public virtual void DoCombatRound(Partition shooterRoom)
        {
            List<AgentWorldData> snipers = null;

            // First everyone hurts or kills someone
            if (SnipeOrderOnly)
            {
                // First throws if the location has no SNIPE order; the assigned agents are
                // filtered by room but not by life, hence the IsDead check below.
                snipers = Location.Orders.AllOrders.First(o => o.Template.Flag == OrderTemplate.Flags.SNIPE).Assigned.Where(sniper => sniper.Place.CurrentPartition == ShooterRoom).ToList();
            }
            else
            {
                snipers = shooterRoom.Agents.AgentsHere.Living().ToList();
            }
            
            if (!snipers.Any())
            {
                Debugging.Log("No snipers in " + ShooterRoom.NameWithCoord + "; in here: " + ShooterRoom.Agents.AgentsHere.FirstNames());
                return;
            }

            Debugging.Log("Snipers: " + snipers.FirstNames());
            foreach (AgentWorldData sniper in snipers.ToList())
            {
                if (Targets <= 0)
                {
                    break;
                }

                if (sniper.Status.IsDead)
                {
                    continue;
                }

                // The primary weapon wins if it can snipe with the ammunition visible here;
                // otherwise the secondary is tried.
                ArtifactWorldData weapon = ChooseBestRangedWeapon(sniper.Inventory.Primary, sniper.Inventory.Secondary, AllAmmoHere);

                if (weapon == null)
                {
                    Debugging.Log("No weapon to shoot - " + sniper.Identity.FirstName);
                    Debugging.Log("Primary weapon: " + (sniper.Inventory.Primary == null ? "NONE" : sniper.Inventory.Primary.Name));
                    continue;
                }

                if (TryKill(sniper, weapon))
                {
                    Debugging.Log("Hit " + sniper.Identity.FirstName + ": " + weapon.Name);
                    Targets -= (1.0f / Antag.HitsRequired);
                    
                    // Each hit removes 1/HitsRequired of a target, so a kill is counted when
                    // Targets lands on a whole number. With HitsRequired 3 and Targets 2, hits
                    // leave 1.667, 1.333, then 1.0, and only the third is a kill. The tolerance
                    // catches values a hair above or below a whole number, and Targets is then
                    // set to that whole number.
                    if (Targets % 1 < _error || Targets % 1 > 1 - _error) // Floating point precision: just assume 0.999999 this is dead
                    {
                        Targets = (float)Math.Round(Targets);
                        Debugging.Log("Dead");
                        LogKill(sniper, weapon, 1);
                    }
                    else
                    {
                        // A hit that leaves a fraction of a target standing is recorded as a miss,
                        // so Misses counts partial hits as well as true misses.
                        LogMiss(sniper, weapon, 1);
                        Debugging.Log("Not dead");
                    }
                    continue;
                }
                else
                {
                    Debugging.Log("Miss");
                    LogMiss(sniper, weapon, 1);
                    continue;
                }
            }
        }

        /// <summary>
        /// Only the first entry is read, and only to find the location, so the list must not be
        /// empty. The result is built from that location's SNIPE order or its living agents, minus
        /// those without a usable sniping weapon.
        /// </summary>
        public static List<AgentWorldData> SnipersAvailable(List<AgentWorldData> potentialSnipers, bool mustBeOnSniperOrder = false)
        {
            List<AgentWorldData> snipers = null;
            Location location = potentialSnipers.First().Place.CurrentLocation;

            if (mustBeOnSniperOrder)
            {
                // Unlike DoCombatRound, this does not restrict the order's assignees to one
                // partition.
                snipers = location.Orders.AllOrders.First(o => o.Template.Flag == OrderTemplate.Flags.SNIPE).Assigned.Select(sniper => sniper).ToList();
            }
            else
            {
                snipers = location.Agents.AgentsHere.Living().ToList();
            }

            if (!snipers.Any())
            {
                return snipers;
            }
            var ammo = location.Artifacts.ArtifactsHere.Where(a => a.Template.PrimaryCategory == ArtifactCategory.Flags.AMMUNITION && a.Concealment.Flag == ConcealmentState.Flags.VISIBLE).ToHashSet();

            // Iterates over a copy because agents are removed from snipers inside the loop.
            foreach (AgentWorldData sniper in snipers.ToList())
            {
                if (sniper.Status.IsDead)
                {
                    continue;
                }

                if (ChooseBestRangedWeapon(sniper.Inventory.Primary, sniper.Inventory.Secondary, ammo) == null)
                {
                    snipers.Remove(sniper);
                }
            }

            return snipers;
        }

        /// <summary>
        /// Tries preferred first, then optional. For example, a primary with the sniping bonus but
        /// no matching visible ammunition loses to a secondary that has both; if neither qualifies
        /// the result is null.
        /// </summary>
        public static ArtifactWorldData ChooseBestRangedWeapon(ArtifactWorldData preferred, ArtifactWorldData optional, IEnumerable<ArtifactWorldData> ammo, bool ignoreNoise = false)
        {
            if (preferred == null && optional == null)
            {
                return null;
            }

            if (IsSnipeWeaponUseful(preferred, ammo))
            {
                return preferred;
            }

            if (IsSnipeWeaponUseful(optional, ammo))
            {
                return optional;
            }

            return null;
        }
        
        /// <summary>
        /// A weapon is useful only when it carries the SNIPING final bonus and ConsumablesAvailable
        /// finds at least one match in ammo.
        /// </summary>
        private static bool IsSnipeWeaponUseful(ArtifactWorldData artifact, IEnumerable<ArtifactWorldData> ammo, bool ignoreNoise = false)
        {
            if (artifact == null)
            {
                return false;
            }
            return artifact.HasFinalBonus(ArtifactWorldData.FinalBonuses.SNIPING) && artifact.ConsumablesAvailable(ammo).Any();
        }

        /// <summary>
        /// The defense value starts at Challenge and drops by half of Challenge times the shooter's
        /// clamped performance, so it lies between 0.995 and 0.5 of Challenge. With Challenge 2 and
        /// performance 0.6 it becomes 1.4. The shooter's roll, uniform up to GetBaseWithEquipment,
        /// hits when it is at least a uniform roll up to that value. With an equipped base of 1.4
        /// too, that is about an even chance.
        /// </summary>
        public virtual bool TryKill(AgentWorldData agent, ArtifactWorldData weapon)
        {
            if (Challenge <= 0.0f)
            {
                throw new Exception("Difficulty must be greater than zero");
            }
            float target = Challenge;

            float expModifer = target * 0.5f;
            float perf = _snipeOrderTemplate.GetNakedPerformance(agent);
            if (perf < 0.01f)
            {
                perf = 0.01f; // ensure
            }
            if (perf > 1)
            {
                perf = 1; // ensure
            }
            target -= expModifer * perf;

            float snipePerformance;

            if (weapon == null)
            {
                throw new Exception("Can't snipe without a ranged weapon");
            }

            // Consume is called before the roll, so it happens on hits and misses alike.
            if (weapon.RequiresConsumable())
            {
                var available = weapon.ConsumablesAvailable(AllAmmoHere).ToList();
                weapon.Consume(available);
            }

            snipePerformance = Rng.Range(0f, _snipeOrderTemplate.GetBaseWithEquipment(agent, weapon));

            float scale = snipePerformance / Rng.Range(0, target);
            Debugging.Log("SCORE: " + agent.Identity.FullName + " BASE " + perf + " WITH WEP: " + _snipeOrderTemplate.GetBaseWithEquipment(agent, weapon) + " DIFF " + target + " HIT: " + (scale >= 1.0f));

            if (scale >= 1.0f)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Creates the agent's inner dictionary and the weapon's zero entry on demand, then adds
        /// count.
        /// </summary>
        public virtual void LogKill(AgentWorldData agent, ArtifactWorldData artifact, int count)
        {
            Debugging.Log("Logging kill " + artifact.Name);

            if (!Kills.ContainsKey(agent))
            {
                Kills.Add(agent, new Dictionary<ArtifactWorldData, int> { });
            }

            if (artifact == null)
            {
                throw new Exception("Can't log a snipe kill without a weapon");
            }

            if (!Kills[agent].ContainsKey(artifact))
            {
                Kills[agent].Add(artifact, 0);
            }

            Kills[agent][artifact] += count;
        }

        /// <summary>
        /// Same bookkeeping as LogKill, but on Misses.
        /// </summary>
        public virtual void LogMiss(AgentWorldData agent, ArtifactWorldData artifact, int count)
        {
            Debugging.Log("Logging miss " + artifact.Name);

            if (!Misses.ContainsKey(agent))
            {
                Misses.Add(agent, new Dictionary<ArtifactWorldData, int> { });
            }

            if (artifact == null)
            {
                throw new Exception("Can't log a snipe miss without a weapon");
            }

            if (!Misses[agent].ContainsKey(artifact))
            {
                Misses[agent].Add(artifact, 0);
            }

            Misses[agent][artifact] += count;
        }

        /// <summary>
        /// Lists the room, then each agent's kills as weapon name and count, then the Misses
        /// entries, all joined with semicolons.
        /// </summary>
        public override string ToString()
        {
            return $"[FIGHT] {ShooterRoom.NameWithCoord}, | Kills {Kills.Select(x => x.Key.Identity.FullName + "=" + x.Value.Select(y => y.Key.Name + "(" + y.Value + ")").JoinAsString(";")).JoinAsString(";")} | Misses {Misses.Select(x => x.Key.Identity.FullName + "=" + x.Value).JoinAsString(";")}";
        }

    } // SnipeDefense

    /// <summary>
    /// Records one entrance trap's outcome at the Location that is the hierarchy parent of the
    /// entrance's RoomA.
    /// </summary>
    public class TrapResult : Moment
    {
        public InternalEntrance Entrance { get; private set; }
        public EntranceTrap Trap { get; private set; }

        /// <summary>
        /// The setters are public, so these counts can be changed after construction.
        /// </summary>
        public int KilledByTrap { get; set; } = 0;
        public int MissedByTrap { get; set; } = 0;

        public bool TrapFinished { get; set; } = false;


        public TrapResult(InternalEntrance entrance, EntranceTrap trap, int killed, int missed, bool trapFinished) : base(entrance.RoomA.Hierarchy.Parent as Location)
        {
            Entrance = entrance;
            Trap = trap;
            KilledByTrap = killed;
            MissedByTrap = missed;
            TrapFinished = trapFinished;
        }
    } // TrapResult
}
