/*
 * Runs a sniping order in which agents with a sniping primary weapon and ammunition at this
 * location shoot zombies around it. Execute gives each assigned agent up to five attempts. Each
 * attempt goes through TrySnipe, which shoots a mutated creature roamer within radius if there is
 * one, or else picks at random between walkers in a border location and sleepers inside a
 * neighbouring building. Outcomes build up in per-agent and per-weapon tallies; Report turns them
 * into a diary entry with weapon sounds and then calls ResetOrEnd, which removes agents who lacked
 * a weapon or ammo and clears every tally for the next cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Orders
{
    /// <summary>
    /// SnipeOption limits which directions the border and sleeper shots may pick, and it is saved
    /// and restored through the option settings methods.
    /// </summary>
    public class Snipe : Order
    {
        /// <summary>
        /// Each value maps to a list of Directions in _ordersToDirection; ANYWHERE is the only one
        /// with more than one direction.
        /// </summary>
        public enum SnipeOptions
        {
            ANYWHERE = 0,
            NORTH = 1,
            SOUTH = 2,
            EAST = 3,
            WEST = 4,
        }
        /// <summary>
        /// Counts failed border and sleeper shots in the current cycle. Roamer misses are tracked
        /// only in RecentRoamerMisses. A non-zero value makes Report append the relationship text
        /// even when nobody scored a border or sleeper kill.
        /// </summary>
        public int RecentMisses;
        /// <summary>
        /// Walkers killed in border locations, per agent and per direction, summed into one total
        /// in Report.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<Directions, int>> RecentBorderKills = new Dictionary<AgentWorldData, Dictionary<Directions, int>>();
        /// <summary>
        /// Sleepers killed, per agent and per target building; the building names are listed in
        /// Report.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<Location, int>> RecentSleeperKills = new Dictionary<AgentWorldData, Dictionary<Location, int>>();
        /// <summary>
        /// Mutated roamers killed per agent, counted one per successful shot.
        /// </summary>
        public Dictionary<AgentWorldData, int> RecentRoamerKills = new Dictionary<AgentWorldData, int>();
        public Dictionary<AgentWorldData, int> RecentRoamerMisses = new Dictionary<AgentWorldData, int>();
        /// <summary>
        /// Kill and miss counts per primary weapon, handed to CinematicData in Report to produce
        /// the weapon sounds.
        /// </summary>
        public Dictionary<ArtifactWorldData, int> WeaponsUsedToKill = new Dictionary<ArtifactWorldData, int>();
        public Dictionary<ArtifactWorldData, int> WeaponsUsedToMiss = new Dictionary<ArtifactWorldData, int>();
        /// <summary>
        /// Agents found without a sniping weapon or without usable ammo during Execute; they are
        /// reported and then removed from the order in ResetOrEnd.
        /// </summary>
        public HashSet<AgentWorldData> NoWeapon = new HashSet<AgentWorldData>();
        public HashSet<AgentWorldData> NoAmmo = new HashSet<AgentWorldData>();
        /// <summary>
        /// ANYWHERE is built from Enum.GetValues, so the Random() picks in the snipe methods can
        /// land on any Directions value; each other option allows a single direction.
        /// </summary>
        private readonly Dictionary<Snipe.SnipeOptions, List<Directions>> _ordersToDirection = new Dictionary<Snipe.SnipeOptions, List<Directions>>{ { Snipe.SnipeOptions.ANYWHERE, ((Directions[])Enum.GetValues(typeof(Directions))).ToList() }, { Snipe.SnipeOptions.NORTH, new List<Directions> { Directions.NORTH } }, { Snipe.SnipeOptions.SOUTH, new List<Directions> { Directions.SOUTH } }, { Snipe.SnipeOptions.EAST, new List<Directions> { Directions.EAST } }, { Snipe.SnipeOptions.WEST, new List<Directions> { Directions.WEST } } };
        /// <summary>
        /// Display label to option; Options() hands out a dictionary built from this rather than
        /// the field itself.
        /// </summary>
        private readonly Dictionary<string, Snipe.SnipeOptions> _options = new Dictionary<string, Snipe.SnipeOptions>{ { "Anywhere ", Snipe.SnipeOptions.ANYWHERE }, { "North", Snipe.SnipeOptions.NORTH }, { "South", Snipe.SnipeOptions.SOUTH }, { "West", Snipe.SnipeOptions.WEST }, { "East", Snipe.SnipeOptions.EAST } };
        public Snipe(OrderTemplate template, Location loc) : base(template, loc)
        {
        }
        public SnipeOptions SnipeOption { get; set; }
        /// <summary>
        /// Worked out again on every access from the ammunition artifacts currently at the
        /// location, so ammo consumed earlier in the same Execute is reflected.
        /// </summary>
        public HashSet<ArtifactWorldData> AmmoHere { get { return GeneralUtilities.ToHashSet(Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.AMMUNITION, true)); } }
        /// <summary>
        /// Any defense artifact here with the SNIPE_ASSIST property lowers the consumption rate
        /// passed to RollChallenge from 1 to 0.25 in border and sleeper shots.
        /// </summary>
        public bool HasSnipeNest { get { return Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.DEFENSE, true).Where(a => a.HasProperty(ComponentTemplate.Flags.SNIPE_ASSIST)).Any(); } }
        /// <summary>
        /// Zombie counts come from the sector that is this location's parent in the hierarchy.
        /// </summary>
        private ZombieData ZData { get { return (Location.Hierarchy.Parent as Sector).Zombies; } }
        /// <summary>
        /// Only the equipped primary counts, and it must have a SNIPING final bonus; the bonus
        /// value itself is discarded.
        /// </summary>
        private bool HasSnipeWeapon(AgentWorldData agent)
        {
            ArtifactWorldData art = agent.Inventory.Primary;
            return art != null && art.TryGetFinalBonus(ArtifactWorldData.FinalBonuses.SNIPING, out _);
        }
        /// <summary>
        /// Needs ammo at the location and at least one of those items usable by the primary. When
        /// no ammo is present, ConsumablesAvailable is never called.
        /// </summary>
        private bool HasAmmo(AgentWorldData agent)
        {
            ArtifactWorldData artifact = agent.Inventory.Primary;
            HashSet<ArtifactWorldData> ammoSources = AmmoHere;
            return ammoSources.Any() && artifact.ConsumablesAvailable(ammoSources).Any();
        }
        public bool HasSnipeWeaponAndAmmo(AgentWorldData agent)
        {
            return HasSnipeWeapon(agent) && HasAmmo(agent);
        }
        /// <summary>
        /// Checks every agent at the location, not just the assigned ones, so the order can be
        /// offered before anyone is assigned.
        /// </summary>
        public override bool IsAvailable()
        {
            if (!base.IsAvailable())
                return false;
            if (!Location.Agents.AgentsHere.Any(HasSnipeWeaponAndAmmo))
            {
                WhyUnavailable = "Must be at least one survivor here with an equipped sniping weapon and ammunition";
                return false;
            }
            return true;
        }
        private bool AreAssignedStillAvailable()
        {
            return Assigned.Any(HasSnipeWeaponAndAmmo);
        }
        /// <summary>
        /// An attempt where the agent lacks gear still uses up one of the five attempts. The whole
        /// Execute stops as soon as no assigned agent is equipped or the order becomes unavailable,
        /// which skips any agents still waiting. A failed shot, or a success scoring below
        /// EXCELLENT, ends that agent's turn. An EXCELLENT result earns another attempt when the
        /// roll is at most 0.25; for example, 0.2 continues and 0.6 stops.
        /// </summary>
        public override void Execute()
        {
            foreach (AgentWorldData agent in Assigned)
            {
                int maxSnipes = 5;
                for (int i = 0; i < maxSnipes; i++)
                {
                    bool hasAmmoAndWeapon = true;
                    if (!HasSnipeWeapon(agent))
                    {
                        NoWeapon.Add(agent);
                        hasAmmoAndWeapon = false;
                    }
                    // The ammo check runs only for agents not already marked as weaponless, so an
                    // agent with no weapon is never also put in NoAmmo.
                    if (!NoWeapon.Contains(agent) && !HasAmmo(agent))
                    {
                        NoAmmo.Add(agent);
                        hasAmmoAndWeapon = false;
                    }
                    bool stillAvailable = AreAssignedStillAvailable() && IsAvailable();
                    if (stillAvailable && !hasAmmoAndWeapon)
                        continue;
                    if (!stillAvailable)
                        return;
                    if (!TrySnipe(agent))
                        break;
                    // The agent's latest score is read here, after TrySnipe has rolled its
                    // challenge.
                    Results agentResults = Scores[agent].Last();
                    if (agentResults < Results.EXCELLENT)
                        break;
                    if (Rng.Range(0f, 1f) <= 0.25f)
                        continue;
                    break;
                }
            }
        }
        /// <summary>
        /// Removes the agent's per-agent tallies as well, so Report cannot name someone who has
        /// left; the per-weapon tallies are kept.
        /// </summary>
        public override void RemoveAgent(AgentWorldData agent)
        {
            base.RemoveAgent(agent);
            RecentBorderKills.Remove(agent);
            NoAmmo.Remove(agent);
            NoWeapon.Remove(agent);
            RecentSleeperKills.Remove(agent);
            RecentRoamerKills.Remove(agent);
            RecentRoamerMisses.Remove(agent);
        }
        /// <summary>
        /// The sentences come in a fixed order: roamer kills, roamer misses, border kills, sleeper
        /// kills, missing weapons, missing ammo, and then who stops sniping. "assigned" here means
        /// the agents who have border or sleeper kills, not the order's Assigned list.
        /// </summary>
        public override void Report()
        {
            List<AgentWorldData> assigned = RecentBorderKills.Keys.Concat(RecentSleeperKills.Keys).ToList();
            StringBuilder rep = new StringBuilder();
            if (RecentRoamerKills.Any())
            {
                List<AgentWorldData> shootingCreatures = RecentRoamerKills.Keys.ToList();
                int totalKills = RecentRoamerKills.Values.Sum();
                rep.AppendLine($"{shootingCreatures.FirstNames()} killed {StringUtilities.DigitToWordApproximate(totalKills, false)} mutated {(totalKills == 1 ? "zombie" : "zombies") } near the {Location.Name.ToLower()}. ");
            }
            if (RecentRoamerMisses.Any())
            {
                List<AgentWorldData> missingCreatures = RecentRoamerMisses.Keys.ToList();
                // When a roamer-kill sentence already exists, the shorter wording refers back to
                // it with "one".
                if (rep.Length > 0)
                    rep.AppendLine($"{missingCreatures.FirstNames()} missed while trying to shoot one. ");
                else
                    rep.AppendLine($"{missingCreatures.FirstNames()} failed to take down a mutated zombie near the {Location.Name.ToLower()}. ");
            }
            if (RecentBorderKills.Any())
            {
                // Adds up every agent's counts across all directions; for example {NORTH:2} and
                // {EAST:3} give five zombies.
                int borderTotal = RecentBorderKills.SelectMany(x => x.Value).Sum(x => x.Value);
                rep.AppendFormat("{0} shot {1} {2} outside the {3}. ", assigned.FirstNames(), StringUtilities.DigitToWordApproximate(borderTotal, false), (borderTotal == 1 ? "zombie" : "zombies"), Location.Name.ToLower());
            }
            if (RecentSleeperKills.Any())
            {
                // Collects the name of every target building across all agents.
                string buildings = StringUtilities.JoinAsString(RecentSleeperKills.SelectMany(x => x.Value.Keys).Select(x => x.Name.ToLower()), ",", "and", true, true);
                // The direction word comes from the first entry of the option's direction list,
                // which for ANYWHERE is the first Directions value.
                string direction = SnipeOption == SnipeOptions.ANYWHERE ? StringUtilities.Capitalise(_ordersToDirection[Snipe.SnipeOptions.ANYWHERE].First().ToString().ToLower()) : StringUtilities.Capitalise(_ordersToDirection[SnipeOption].First().ToString().ToLower());
                int sleeperKills = RecentSleeperKills.SelectMany(x => x.Value).Sum(x => x.Value);
                string zn = sleeperKills == 1 ? "zombie" : "zombies";
                // The "also" wording is used when earlier sentences about this location's shooting
                // are already present.
                if (rep.Length > 0)
                    rep.Append(assigned.HeSheItThey() + " also shot into the windows of the " + buildings + " to the " + direction + ". ");
                else
                    rep.Append(assigned.FirstNames() + " shot into the windows of the " + buildings + " to the " + direction + ". ");
                rep.Append(assigned.HeSheItThey() + " killed " + StringUtilities.DigitToWordApproximate(sleeperKills, false) + " " + zn + ". ");
            }
            // No weapon or ammo
            if (NoWeapon.Any())
                rep.AppendLine(NoWeapon.FirstNames() + " tried to snipe, but " + NoWeapon.HeSheItThey(false) + " didn't have a weapon equipped. ");
            if (NoAmmo.Any())
                rep.AppendLine(NoAmmo.FirstNames() + " " + NoAmmo.WasWere(false) + " sniping, but ran out of ammo. ");
            // These agents are removed from the order in ResetOrEnd, which runs right after this.
            List<AgentWorldData> ineffective = NoAmmo.Concat(NoWeapon).ToList();
            if (ineffective.Any())
                rep.AppendLine(ineffective.HeSheItThey() + " " + ineffective.IsAre(false) + " no longer sniping. ");
            // An entry is written only when some text was produced, but ResetOrEnd below runs
            // either way.
            if (rep.Length > 0)
            {
                SnipeEntry pnd = new SnipeEntry(RecentBorderKills, Location, rep.ToString());
                if (assigned.Any() || RecentMisses > 0)
                    pnd.AppendText(AdjustRelationshipsAndGenerateReport());
                CinematicData cd = new CinematicData();
                cd.ParseWeaponItemUseToSounds(WeaponsUsedToKill);
                cd.ParseWeaponItemUseToSounds(WeaponsUsedToMiss);
                pnd.AttachCinematicData(cd);
                pnd.AppendText(GetBrokenDescription());
                SendEntryToDiary(pnd);
            }
            ResetOrEnd();
        }
        /// <summary>
        /// Copying to a list first is needed because RemoveAgent removes agents from NoAmmo and
        /// NoWeapon while the loop runs. After that, every per-cycle tally is cleared.
        /// </summary>
        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            foreach (AgentWorldData agent in NoAmmo.Concat(NoWeapon).ToList())
            {
                RemoveAgent(agent);
            }
            RecentBorderKills.Clear();
            NoAmmo.Clear();
            NoWeapon.Clear();
            RecentMisses = 0;
            RecentSleeperKills.Clear();
            WeaponsUsedToKill.Clear();
            WeaponsUsedToMiss.Clear();
            RecentSleeperKills.Clear();
            RecentRoamerKills.Clear();
            RecentRoamerMisses.Clear();
        }
        /// <summary>
        /// The target border location gains knowledge even when it has no walkers. An empty
        /// location returns false without rolling and without counting a miss.
        /// </summary>
        private bool TryBorderSnipe(AgentWorldData agent)
        {
            Directions dir = _ordersToDirection[SnipeOption].Random();
            Location targetLoc = Location.Borders.GetBorderLocation(dir);
            targetLoc.Knowledge.AdjustKnowledge(0.5f, TimeManager.GameWorldTime);
            int count = ZData.GetWalkersHere(targetLoc);
            if (count <= 0)
                return false;
            float ammoConsumptionRate = HasSnipeNest ? 0.25f : 1f;
            Results agentResults = RollChallenge(agent, new HashSet<ArtifactWorldData> { agent.Inventory.Primary }, ammoConsumptionRate);
            ArtifactWorldData artifact = agent.Inventory.Primary;
            int numberHit = 0;
            // How many walkers can be hit grows with the result tier, from none on TERRIBLE up to
            // the widest range on EXCELLENT.
            switch (agentResults)
            {
                case Results.TERRIBLE:
                    numberHit = 0;
                    break;
                case Results.POOR:
                    numberHit = Rng.Range(0, 2);
                    break;
                case Results.AVERAGE:
                    numberHit = Rng.Range(1, 3);
                    break;
                case Results.GOOD:
                    numberHit = Rng.Range(2, 4);
                    break;
                case Results.EXCELLENT:
                    numberHit = Rng.Range(2, 6);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            List<ArtifactWorldData> ammos = artifact.ConsumablesAvailable(AmmoHere);
            // The hit count is capped by the walkers present and by the ammo available. For
            // example, EXCELLENT rolls 4 with 3 walkers and 10 ammo, giving 3 hits.
            numberHit = Math.Min(numberHit, Math.Min(count, ammos.Count(true)));
            // Zero hits counts as one miss, both in RecentMisses and against the weapon.
            if (numberHit <= 0)
            {
                RecentMisses++;
                LogWeaponMiss(agent, 1);
                return false;
            }
            // One ammo item is consumed per walker hit.
            for (int i = 0; i < numberHit; i++)
                artifact.Consume(ammos);
            ZData.AdjustWalkerCount(targetLoc, -numberHit, false);
            if (!RecentBorderKills.ContainsKey(agent))
                RecentBorderKills.Add(agent, new Dictionary<Directions, int>());
            if (!RecentBorderKills[agent].ContainsKey(dir))
                RecentBorderKills[agent].Add(dir, 0);
            RecentBorderKills[agent][dir] += numberHit;
            LogWeaponKill(agent, numberHit);
            return true;
        }
        /// <summary>
        /// Records the kills against the agent's current primary and logs them as SNIPE kills in
        /// the town's zombie data.
        /// </summary>
        private void LogWeaponKill(AgentWorldData a, int kills)
        {
            ArtifactWorldData artifact = a.Inventory.Primary;
            if (!WeaponsUsedToKill.ContainsKey(artifact))
                WeaponsUsedToKill.Add(artifact, 0);
            WeaponsUsedToKill[artifact] += kills;
            Location.Town.Zombies.LogKill(a, ZombieData.ZombieKillTypes.SNIPE, kills);
        }
        /// <summary>
        /// Misses are tallied only for weapon sounds and are not logged to the town.
        /// </summary>
        private void LogWeaponMiss(AgentWorldData a, int misses)
        {
            ArtifactWorldData artifact = a.Inventory.Primary;
            if (!WeaponsUsedToMiss.ContainsKey(artifact))
                WeaponsUsedToMiss.Add(artifact, 0);
            WeaponsUsedToMiss[artifact] += misses;
        }
        /// <summary>
        /// Shoots one sleeper in the building in the chosen direction. A little-known building,
        /// with knowledge at or below 0.1, gains between 0.1 and 0.3 knowledge even if no shot
        /// follows. The target building comes from a separate lookup, GetSnipeableSleepers, so it
        /// can be null here even when a close building exists.
        /// </summary>
        private bool TrySleeperSnipe(AgentWorldData agent)
        {
            Directions dir = _ordersToDirection[SnipeOption].Random();
            Dictionary<Directions, Location> adjacentBuildings = Location.Town.Zombies.GetCloseBuildingsByDirection(Location);
            if (!adjacentBuildings.ContainsKey(dir))
                return false;
            if (adjacentBuildings[dir].Knowledge.CalculateKnowledge() <= 0.1f)
                adjacentBuildings[dir].Knowledge.AdjustKnowledge(Rng.Range(0.1f, 0.3f), TimeManager.GameWorldTime);
            Location building = GetBuildingToDirection(Location, dir);
            if (building == null)
                return false;
            // Only partitions open toward the shooter, on the opposite side of the building, can
            // be targeted.
            List<Partition> snipeableSleepers = Location.Town.Zombies.GetSnipeableSleepersInPartitions(building, OppositeDirection(dir));
            if (!snipeableSleepers.Any())
                return false;
            Partition p = snipeableSleepers.Random();
            // A partition listed as snipeable must have at least one sleeper; otherwise this
            // throws.
            if (ZData.GetSleepers(p) <= 0)
                throw new Exception("Found a room with snipeable sleepers, but no sleepers?");
            float ammoConsumptionRate = HasSnipeNest ? 0.25f : 1f;
            Results agentResults = RollChallenge(agent, new HashSet<ArtifactWorldData> { agent.Inventory.Primary }, ammoConsumptionRate);
            ArtifactWorldData artifact = agent.Inventory.Primary;
            List<ArtifactWorldData> ammos = artifact.ConsumablesAvailable(AmmoHere);
            // One ammo item is used whatever the result. AVERAGE or worse counts as a miss here, a
            // stricter bar than for roamers.
            artifact.Consume(ammos);
            if (agentResults <= Results.AVERAGE)
            {
                RecentMisses++;
                return false;
            }
            // A kill removes one sleeper and leaves one corpse in that partition's parent
            // location.
            ZData.AddSleepersToRoom(p, -1);
            (p.Hierarchy.Parent as Location).Waste.AddCorpses(1, p);
            if (!RecentSleeperKills.ContainsKey(agent))
                RecentSleeperKills.Add(agent, new Dictionary<Location, int>());
            if (!RecentSleeperKills[agent].ContainsKey(building))
                RecentSleeperKills[agent].Add(building, 0);
            RecentSleeperKills[agent][building] += 1;
            LogWeaponKill(agent, 1);
            return true;
        }
        /// <summary>
        /// Roamers within radius always take priority; otherwise a coin toss chooses between a
        /// border shot and a sleeper shot.
        /// </summary>
        private bool TrySnipe(AgentWorldData agent)
        {
            // Get CreatureRoamers
            List<PowerCreatureRoamer> nearbyCreatures = NearbyCreatureRoamers();
            if (nearbyCreatures.Any())
                return TrySnipePowerRoamers(agent, nearbyCreatures);
            // Sniping into neighbouring locations
            if (Coin.Toss())
                return TryBorderSnipe(agent);
            return TrySleeperSnipe(agent);
        }
        /// <summary>
        /// No nest-based consumption rate is passed here. One ammo item is used per shot, and
        /// AVERAGE or better kills the target outright by setting its health to 0.
        /// </summary>
        private bool TrySnipePowerRoamers(AgentWorldData agent, List<PowerCreatureRoamer> nearbyPowerRoamers)
        {
            // No targets
            if (!nearbyPowerRoamers.Any())
                return false;
            PowerCreatureRoamer target = nearbyPowerRoamers.Random();
            Results agentResults = RollChallenge(agent, new HashSet<ArtifactWorldData> { agent.Inventory.Primary });
            ArtifactWorldData artifact = agent.Inventory.Primary;
            List<ArtifactWorldData> ammos = artifact.ConsumablesAvailable(AmmoHere);
            artifact.Consume(ammos);
            if (agentResults >= Results.AVERAGE)
            {
                if (!RecentRoamerKills.ContainsKey(agent))
                    RecentRoamerKills.Add(agent, 1);
                else
                    RecentRoamerKills[agent] += 1;
                target.Health = 0;
                LogWeaponKill(agent, 1);
                return true;
            }
            if (!RecentRoamerMisses.ContainsKey(agent))
                RecentRoamerMisses.Add(agent, 1);
            else
                RecentRoamerMisses[agent] += 1;
            LogWeaponMiss(agent, 1);
            return false;
        }
        /// <summary>
        /// Keeps active roamers that are PowerCreatureRoamer and stand in one of this location's
        /// radius locations; the radius set is not built when no such roamer exists.
        /// </summary>
        private List<PowerCreatureRoamer> NearbyCreatureRoamers()
        {
            List<PowerCreatureRoamer> roamers = Location.Town.Roamers.ActiveRoamers.Where(r => r is PowerCreatureRoamer).Select(r => r as PowerCreatureRoamer).ToList();
            if (!roamers.Any())
                return roamers;
            HashSet<Location> radialLocations = Location.Borders.RadiusLocations;
            return roamers.Where(r => radialLocations.Contains(r.CurrentLocation)).ToList();
        }
        /// <summary>
        /// Returns null when the origin has no snipeable building in that direction.
        /// </summary>
        public static Location GetBuildingToDirection(Location origin, Directions dir)
        {
            Dictionary<Directions, Location> adjBuildings = origin.Town.Zombies.GetSnipeableSleepers(origin);
            return !adjBuildings.ContainsKey(dir) ? null : adjBuildings[dir];
        }
        /// <summary>
        /// The change goes through the player's commands rather than setting SnipeOption directly.
        /// </summary>
        public void SetSnipeDirection(PlayerController player, SnipeOptions option)
        {
            player.Commands.ChangeSnipeDirection(this, option);
        }
        public override string GetOptionSummary()
        {
            StringBuilder sb = new StringBuilder();
            string direction = String.Empty;
            // The notes text is always non-empty, so it is always appended to the summary.
            string notes = "If a neighbouring building is in the line of sight, " + Assigned.HeSheItThey(false) + " will attempt to shoot zombies inside. This will be much more effective if the building has been investigated recently. ";
            if (SnipeOption == SnipeOptions.ANYWHERE)
                direction = "indiscriminately";
            else if (SnipeOption == SnipeOptions.NORTH)
                direction = "to the North";
            else if (SnipeOption == SnipeOptions.SOUTH)
                direction = "to the South";
            else if (SnipeOption == SnipeOptions.EAST)
                direction = "to the East";
            else if (SnipeOption == SnipeOptions.WEST)
                direction = "to the West";
            sb.AppendLine(Assigned.FirstNames() + " will shoot zombies " + direction + ". ");
            if (!String.IsNullOrEmpty(notes))
                sb.AppendLine(notes);
            return sb.ToString();
        }
        /// <summary>
        /// Returns null while the order is unavailable.
        /// </summary>
        public Dictionary<string, Snipe.SnipeOptions> Options()
        {
            return !IsAvailable() ? null : GeneralUtilities.ToDictionary(_options);
        }
        /// <summary>
        /// The option is stored by name under key 1, while LoadOptionSettings reads settings[0];
        /// the case-insensitive Enum.Parse throws for a name that is not a SnipeOptions member.
        /// </summary>
        public override Dictionary<int, string> GetOptionSettings()
        {
            return new Dictionary<int, string>
            {
                { 1, SnipeOption.ToString() }
            };
        }
        public override void LoadOptionSettings(String[] settings)
        {
            SnipeOption = (SnipeOptions)Enum.Parse(typeof(SnipeOptions), settings[0], true);
        }
    }
}
