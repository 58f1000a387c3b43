/*
 * Runs a sniping ambush order: each assigned agent fires from this location into the bordering
 * field in the chosen direction. Every shot spends local ammunition, and a good enough roll kills
 * a walker, or the scenario patrol's passing element if the patrol is in that field. Execute
 * drives repeated TryAmbush attempts per agent, and LogWeaponKill tallies each kill into
 * WeaponsUsedToKill and Sniped. Report turns the tallies into a diary entry with weapon sounds,
 * then ResetOrEnd clears them for the next run. Direction and target type come from player option
 * commands and are saved and restored as two strings.
 */
namespace Assets.Scripts.WorldData.Orders
{
    using Assets.Scripts.Extensions;
    using Assets.Scripts.WorldData.Agents;
    using Assets.Scripts.WorldData.Artifacts;
    using Assets.Scripts.WorldData.Places;
    using Player.Diary.Categories;

    using Dalrolin.Core;
    using Dalrolin.Data;

    using Templates.Artifacts;
    using Templates.Scenarios;

    using Player;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class Ambush : Order
    {
        public enum AmbushTargets
        {
            SOLDIERS,
            ARMOUR,
            VEHICLES
        }

        /// <summary>
        /// Per-agent kill counts keyed by target type. In this class only LogWeaponKill adds to it,
        /// and Report treats any key here, in Trapped or in Slaughtered as an ambusher.
        /// </summary>
        public Dictionary<AgentWorldData, Dictionary<AmbushTargets, int>> Sniped = new Dictionary<AgentWorldData, Dictionary<AmbushTargets, int>>();

        public Dictionary<AgentWorldData, Dictionary<AmbushTargets, int>> Trapped = new Dictionary<AgentWorldData, Dictionary<AmbushTargets, int>>();

        public Dictionary<AgentWorldData, Dictionary<AmbushTargets, int>> Slaughtered = new Dictionary<AgentWorldData, Dictionary<AmbushTargets, int>>();

        public Dictionary<ArtifactWorldData, int> WeaponsUsedToKill = new Dictionary<ArtifactWorldData, int>();

        /// <summary>
        /// Player-facing labels for each border direction, handed out by Options.
        /// </summary>
        private readonly Dictionary<string, BoxSpatial.Directions> _options = new Dictionary<string, BoxSpatial.Directions>()
                                                                              {
                                                                                { "North", BoxSpatial.Directions.NORTH },
                                                                                { "South", BoxSpatial.Directions.SOUTH },
                                                                                { "West", BoxSpatial.Directions.WEST },
                                                                                { "East", BoxSpatial.Directions.EAST }
                                                                              };

        private readonly Dictionary<string, AmbushTargets> _altOptions = new Dictionary<string, AmbushTargets>()
                                                                           {
                                                                             { "Armour", AmbushTargets.ARMOUR },
                                                                             { "Infantry", AmbushTargets.SOLDIERS },
                                                                             { "Vehicles", AmbushTargets.VEHICLES }
                                                                           };

        public Ambush(OrderTemplate template, Location loc) : base(template, loc)
        {
        }

        public BoxSpatial.Directions AmbushDirection { get; set; }

        public AmbushTargets AmbushTarget { get; set; }

        /// <summary>
        /// Null when no assigned agent is living; otherwise the bordering location in
        /// AmbushDirection, the same field TryAmbush shoots into.
        /// </summary>
        public Location FieldToAmbush { get { return Assigned.Living().Any() ? Location.Borders.GetBorderLocation(AmbushDirection) : null; } }

        /// <summary>
        /// Rebuilt on every read, so each check and each shot sees the ammunition left at this
        /// location at that moment.
        /// </summary>
        private HashSet<ArtifactWorldData> AmmoHere
        {
            get
            {
                return Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.AMMUNITION, true).ToHashSet();
            }
        }

        private Places.Data.ZombieData ZData
        {
            get
            {
                // Zombie counts are held by the sector that parents this location; walkers in the
                // target field are read and reduced through it.
                return (Location.Hierarchy.Parent as Sector).Zombies;
            }
        }

        private bool HasSnipeWeapon(AgentWorldData agent)
        {
            ArtifactWorldData w = agent.Inventory.Primary;

            if (w == null) return false;

            // A weapon counts for sniping only if it has a SNIPING final bonus; the bonus value
            // itself is discarded.
            return w.TryGetFinalBonus(ArtifactWorldData.FinalBonuses.SNIPING, out float _);
        }

        private bool HasAmmo(AgentWorldData agent)
        {
            ArtifactWorldData w = agent.Inventory.Primary;

            HashSet<ArtifactWorldData> ammoInLocation = AmmoHere;

            // Needs some ammunition here and at least one item from it that the primary weapon can
            // consume.
            return ammoInLocation.Any() && w.ConsumablesAvailable(ammoInLocation).Any();
        }

        public bool HasSnipeWeaponAndAmmo(AgentWorldData agent)
        {
            return HasSnipeWeapon(agent) && HasAmmo(agent);
        }

        public override bool IsAvailable()
        {
            if (!base.IsAvailable()) return false;
            // Once the base checks pass the order adds no conditions of its own, and this marker
            // string is stored.
            WhyUnavailable = "[ALWAYS AVAILABLE]";
            return true;
        }

        public override void Execute()
        {
            // Each agent keeps shooting while the last attempt killed, the latest entry in Scores
            // for that agent is at least GREAT_SUCCESS, and a roll between 0 and 1 lands at or
            // under 0.25. Any attempt that returns false ends that agent's turn.
            foreach (AgentWorldData a in Assigned)
            {
                do
                {

                } while (TryAmbush(a) && Scores[a].Last() >= Results.GREAT_SUCCESS && !(Rng.Range(0f, 1f) > 0.25f));
            }
        }

        public override void RemoveAgent(AgentWorldData agent)
        {
            // Dropping the agent from all three tallies keeps a removed agent out of the report;
            // WeaponsUsedToKill keeps its counts.
            base.RemoveAgent(agent);
            Sniped.Remove(agent);
            Trapped.Remove(agent);
            Slaughtered.Remove(agent);
        }

        public override void Report()
        {
            // Keys from the three tallies are joined, so an agent present in more than one appears
            // more than once in the name list.
            List<AgentWorldData> everyone = Sniped.Keys.Concat(Trapped.Keys).Concat(Slaughtered.Keys).ToList();

            var preDiaryEntry = new StringBuilder();

            if (everyone.Any()) preDiaryEntry.AppendLine("AMBUSHERS: " + everyone.FirstNames());

            // An entry is written only when at least one agent is in a tally; ResetOrEnd runs
            // either way.
            if (preDiaryEntry.Length > 0)
            {
                var entry = new AmbushEntry(Sniped, Trapped, Slaughtered, Location, preDiaryEntry.ToString());
                var cinematicEntry = new CinematicData();
                // Per-weapon kill counts become sound cues for the cinematic.
                cinematicEntry.ParseWeaponItemUseToSounds(WeaponsUsedToKill);
                entry.AttachCinematicData(cinematicEntry);
                entry.AppendText(GetBrokenDescription());

                SendEntryToDiary(entry);
            }

            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();

            // Tallies are cleared after the base reset so the next run's report starts from zero.
            Sniped.Clear();
            Trapped.Clear();
            Slaughtered.Clear();

            WeaponsUsedToKill.Clear();
        }

        /// <summary>
        /// Send out an agent.
        /// </summary>
        private bool TryAmbush(AgentWorldData agent)
        {
            // Returns true only for a kill. It returns false when the field has neither walkers
            // nor the patrol, when the agent lacks a sniping weapon or ammo, when the roll is
            // SUCCESS or lower, or when the patrol element survives. Ammo is spent on every
            // attempt that reaches the roll.
            BoxSpatial.Directions direction = AmbushDirection;

            Location target = Location.Borders.GetBorderLocation(direction);

            // Agent will know more about the field we are ambushing.
            target.Knowledge.AdjustKnowledge(0.1f, TimeManager.GameWorldTime);

            // The patrol passing through the field is shot at before the walkers there.
            AmbushScenarioTemplate scenario = Location.Town.Scenario.GetTemplate<AmbushScenarioTemplate>();
            // The patrol is in range only when the scenario has an ambush template and its patrol
            // currently stands in the target field.
            bool patrolHere = scenario != null && scenario.Patrol?.CurrentLocation == target;

            // Not worth the effort if the field is empty!
            int walkersHere = ZData.GetWalkersHere(target);

            if (walkersHere <= 0 && !patrolHere) return false;

            // Only a gun with ammunition here can shoot.
            if (!HasSnipeWeaponAndAmmo(agent)) return false;

            // See if we kill a zombie.

            Results r = RollChallenge(agent, new HashSet<ArtifactWorldData> { agent.Inventory.Primary }, 1f);
            
            // Consume ammo - regardless of success.
            ArtifactWorldData weapon = agent.Inventory.Primary;
            
            // Every ammunition item the weapon can consume here is passed to Consume for this one
            // shot.
            List<ArtifactWorldData> consumables = weapon.ConsumablesAvailable(AmmoHere).ToList();
            
            weapon.Consume(consumables);

            // Only results above SUCCESS count as a kill.
            if (r <= Results.SUCCESS) return false;


            // A kill on the patrol counts only where it takes the passing element down.
            if (patrolHere && !scenario.TryKillPassingElement(AmbushTarget)) return false;

            // Remove zombies.
            if (!patrolHere) ZData.AdjustWalkerCount(target, -1, false);
            // Kills are counted per weapon to drive the sounds in the report cinematic, and per
            // agent and target as sniped for the report.
            LogWeaponKill(agent, 1);

            return true;
        }

        private void LogWeaponKill(AgentWorldData a, int kills)
        {
            var w = a.Inventory.Primary;

            if (!WeaponsUsedToKill.ContainsKey(w)) WeaponsUsedToKill.Add(w, 0);
            WeaponsUsedToKill[w] += kills;
            // On an agent's first kill a count entry is created at zero for the current
            // AmbushTarget before the kills are added.
            if (!Sniped.ContainsKey(a)) Sniped.Add(a, new Dictionary<AmbushTargets, int> { { AmbushTarget, 0 } });
            Sniped[a][AmbushTarget] += kills;
        }

        public void SetAmbushDirection(PlayerController player, BoxSpatial.Directions option, AmbushTargets targetType)
        {
            // The change goes through the player's command object rather than setting the
            // properties here.
            player.Commands.ChangeAmbushOption(this, option, targetType);
        }

        public override string GetOptionSummary()
        {
            var sb = new StringBuilder();

            string targetDesc = string.Empty;
            string directionDesc = string.Empty;

            // targetDesc carries the direction phrase and directionDesc the target-type phrase;
            // each stays empty when no branch matches.
            if (AmbushDirection == BoxSpatial.Directions.NORTH) targetDesc = "to the North";
            else if (AmbushDirection == BoxSpatial.Directions.SOUTH) targetDesc = "to the South";
            else if (AmbushDirection == BoxSpatial.Directions.EAST) targetDesc = "to the East";
            else if (AmbushDirection == BoxSpatial.Directions.WEST) targetDesc = "to the West";
            
            sb.AppendLine(Assigned.FirstNames() + " will set up an ambush " + targetDesc + ". ");
           
           
            if (AmbushTarget == AmbushTargets.ARMOUR) directionDesc = "It will be most effective against armour. ";
            if (AmbushTarget == AmbushTargets.SOLDIERS) directionDesc = "It will be most effective against infantry. ";
            if (AmbushTarget == AmbushTargets.VEHICLES) directionDesc = "It will be most effective against vehicles. ";

            if (!string.IsNullOrEmpty(directionDesc))
            {
                sb.AppendLine(directionDesc);
            }
       
            return sb.ToString();
        }

        public Dictionary<string, BoxSpatial.Directions> Options()
        {
            // Both option lists are null while the order is unavailable, so callers must check
            // before use.
            return !IsAvailable() ? null : _options.ToDictionary();
        }

        public Dictionary<string, AmbushTargets> AltOptions()
        {
            return !IsAvailable() ? null : _altOptions.ToDictionary();
        }

        public override Dictionary<int, string> GetOptionSettings()
        {
            // Keys 1 and 2 hold direction then target as enum names; LoadOptionSettings reads them
            // back at indices 0 and 1 in that order.
            return new Dictionary<int, string>
                   {
                     { 1, AmbushDirection.ToString() },
                     { 2, AmbushTarget.ToString() }
                   };
        }

        public override void LoadOptionSettings(string[] settings)
        {
            // Enum.Parse ignores case here and throws on a name that is not a member, so "north"
            // loads as NORTH.
            AmbushDirection = (BoxSpatial.Directions)Enum.Parse(typeof(BoxSpatial.Directions), settings[0], true);
            AmbushTarget = (AmbushTargets)Enum.Parse(typeof(AmbushTargets), settings[1], true);
        }
    }
}
