/*
 * Runs a spotting order in which assigned agents watch the location's borders and raise knowledge
 * of nearby places. Execute records walker counts at each border neighbour, lets each agent roll
 * one or more times, then records the counts again. An undirected roll raises knowledge of every
 * field within a visibility radius. A directed roll raises knowledge of one border location and
 * may reveal sleepers in the building that way. Report turns the two snapshots and any sleepers
 * found into a diary entry and then calls ResetOrEnd, which must clear the per-turn dictionaries
 * before the next Execute or the snapshot guard throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using static Dalrolin.Data.BoxSpatial;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Orders
{
    public class Spot : Order
    {
        /// <summary>
        /// Saved by member name in GetOptionSettings and read back by a case-insensitive parse, so
        /// renaming a member stops saved settings from loading.
        /// </summary>
        public enum SpotOptions
        {
            ANYWHERE = 0, //Must be index 0
            NORTH = 1,  //Must be index 1
            SOUTH = 2,  //Must be index 2
            EAST = 3,   //Must be index 3
            WEST = 4    //Must be index 4
        }

        /// <summary>
        /// Directions credited to each agent this turn; its keys are the spotters that Report names
        /// and passes to SpotEntry. Undirected rolls add every direction once per visible field, so
        /// entries repeat.
        /// </summary>
        public Dictionary<AgentWorldData, List<Directions>> RecentKnowledgeBoosts = new Dictionary<AgentWorldData, List<Directions>>();
        /// <summary>
        /// Walkers per border direction, taken before the agents roll; Report compares its total
        /// with EndingZombies.
        /// </summary>
        public Dictionary<Directions, int> StartingZombies = new Dictionary<Directions, int>();
        public Dictionary<Directions, int> EndingZombies = new Dictionary<Directions, int>();
        /// <summary>
        /// Sleepers newly revealed in each neighbouring building, summed over all directed rolls
        /// this turn.
        /// </summary>
        public Dictionary<Location, int> NeighbourSleepers = new Dictionary<Location, int>();

        /// <summary>
        /// ANYWHERE offers every direction, while each directed option offers one, which makes
        /// NumericUtilities.Random return that same direction.
        /// </summary>
        private readonly Dictionary<SpotOptions, List<Directions>> _ordersToDirection = new Dictionary<SpotOptions, List<Directions>>
        {
            {SpotOptions.ANYWHERE, ((Directions[]) Enum.GetValues(typeof(Directions))).ToList()},
            {SpotOptions.NORTH, new List<Directions> {Directions.NORTH}},
            {SpotOptions.SOUTH, new List<Directions> {Directions.SOUTH}},
            {SpotOptions.EAST, new List<Directions> {Directions.EAST}},
            {SpotOptions.WEST, new List<Directions> {Directions.WEST}}
        };

        /// <summary>
        /// Display labels for the options; Options returns a copy of this map.
        /// </summary>
        private readonly Dictionary<string, SpotOptions> _options = new Dictionary<string, SpotOptions>
        {
            {"Anywhere ", SpotOptions.ANYWHERE},
            {"North", SpotOptions.NORTH},
            {"South", SpotOptions.SOUTH},
            {"West", SpotOptions.WEST},
            {"East", SpotOptions.EAST},
        };

        public Spot(OrderTemplate template, Location loc) : base(template, loc)
        {
        }

        public SpotOptions SpotOption { get; set; } = SpotOptions.ANYWHERE;

        public VisibilityFactors Visibility => Location.Town.Players.ActivePlayer.Balance.GetOption<VisibilityFactors>();

        /// <summary>
        /// Recomputed on every read from the current weather, the weather-impact difficulty and the
        /// active time windows.
        /// </summary>
        private float EnvironmentVisibility => Visibility.GetEnvironmentalVisibilityModifier(Location.Town.Weather.Currentweather, Location.Town.Players.ActivePlayer.GetDifficulty(Player.DiffOptions.DiffOption.DiffFlags.WEATHER_IMPACT), Location.Town.Time.ActiveTimeWindows());

        /// <summary>
        /// True when any defence artifact here has SPOT_ASSIST; it widens the radius in TrySpot and
        /// lets Report add searchlight hints.
        /// </summary>
        public bool HasWatchtower => Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.DEFENSE).
            Where(a => a.HasProperty(ComponentTemplate.Flags.SPOT_ASSIST)).Any();

        public override bool IsAvailable()
        {
            if (!base.IsAvailable()) return false;
            return true;
        }

        public override void Execute()
        {
            //Local timeframe snapshot
            SetSpottedZombieSnapshot(StartingZombies);

            // Each agent keeps rolling while the last entry in Scores for them is at least GOOD
            // and a draw of at most 0.25 passes, so a good result earns another roll roughly one
            // time in four. TrySpot returns true on every path, so only the score and the draw end
            // the loop.
            foreach (AgentWorldData agent in Assigned)
            {
                while (TrySpot(agent) && Scores[agent].Last() >= Results.GOOD && !(Rng.Range(0f, 1f) > 0.25f)) ;
            }

            //Local timeframe snapshot
            SetSpottedZombieSnapshot(EndingZombies);
        }

        private void SetSpottedZombieSnapshot(Dictionary<Directions, int> record)
        {
            // A non-empty record means the last ResetOrEnd never ran; throwing here keeps two
            // turns' counts from mixing.
            if (record.Any()) throw new Exception("Can't record spotted zombies; records already exist. Make sure records are cleared every turn. ");
            foreach (Directions dir in (Directions[])Enum.GetValues(typeof(Directions)))
            {
                // Stores walkers on the border location in each direction, giving one entry per
                // Directions value.
                record.Add(dir, Location.Town.Zombies.GetWalkersHere(Location.Borders.GetBorderLocation(dir)));
            }
        }

        public override void RemoveAgent(AgentWorldData agent)
        {
            base.RemoveAgent(agent);
            // Dropping the agent here stops Report from naming someone who is no longer assigned.
            RecentKnowledgeBoosts.Remove(agent);
        }

        public override void Report()
        {
            List<AgentWorldData> spotters = RecentKnowledgeBoosts.Keys.ToList();

            //However many we came in with are how many we face at the end of the command -- our relative distance matters.
            float endingTotal = EndingZombies.Values.Sum();
            float startingTotal = StartingZombies.Values.Sum();
            // A trend is reported only when the rounded change exceeds 3 and the ratio leaves the
            // 0.9 to 1.1 band. From 10 to 15: change 5, ratio 1.5, so "increasing". From 40 to 44:
            // change 4, but ratio 1.1 is not above 1.1, so nothing is said.
            int variation = (int)Math.Round((float)(endingTotal - startingTotal));
            StringBuilder reportTextBuilder = new StringBuilder();

            //If the variation (pos or neg) was more than our boundary, then we saw it - sometimes.
            if (Math.Abs(variation) > 3)
            {
                if (endingTotal / startingTotal > 1.1f)
                {
                    reportTextBuilder.AppendLine(spotters.First().Identity.FirstName + " says zombie numbers are increasing around the " + Location.Name.ToLower() + ". ");
                }
                else if (endingTotal / startingTotal < 0.9f)
                {
                    reportTextBuilder.AppendLine(spotters.First().Identity.FirstName + " says zombie numbers are decreasing around the " + Location.Name.ToLower() + ". ");
                }
            }
            // Sleeper findings come only from directed rolls. The wording switches to a pronoun
            // with "also" when a trend line already opened the report.
            if (SpotOption != SpotOptions.ANYWHERE && NeighbourSleepers.Any())
            {
                // Neighbour names are joined with commas and a final "and".
                string from = NeighbourSleepers.Select(x => x.Key.Name.ToLower()).JoinAsString(",", "and");
                string sleeperInfo = NeighbourSleepers.Values.Sum().DigitToWord();
                string sleepersPlural = NeighbourSleepers.Values.Sum() == 1 ? "zombie" : "zombies";
                if (reportTextBuilder.Length > 0)
                {
                    reportTextBuilder.AppendLine(spotters.First().HeSheIt(true) + " also spotted " + sleeperInfo + " " + sleepersPlural + " inside the " + from + " to the " + Utilities.StringUtilities.Capitalise(NumericUtilities.Random(_ordersToDirection[SpotOption]).ToString().ToLower()) + ". ");
                }
                else
                {
                    reportTextBuilder.AppendLine(spotters.First().Identity.FirstName + " spotted " + sleeperInfo + " " + sleepersPlural + " inside the " + from + " to the " + Utilities.StringUtilities.Capitalise(NumericUtilities.Random(_ordersToDirection[SpotOption]).ToString().ToLower()) + ". ");
                }
            }
            //Spotted something notable here, so maybe give another hint about our surroundings.
            if (reportTextBuilder.Length > 0 && HasWatchtower && Location.Town.TownMap.PowerGrid.HasGrid && Coin.Toss())
            {
                // Reached only when the report has text, a watchtower exists, the town has a grid
                // and a coin toss passes. Without power, a second toss is needed, so the unpowered
                // hint needs two tosses to pass.
                if (Location.Power.IsPowered)
                {
                    reportTextBuilder.AppendLine("The powered searchlight in the watchtower is significantly helping " + spotters.HimHerItThem(false) + " spot zombies. ");
                }
                else if (Coin.Toss())
                {
                    reportTextBuilder.AppendLine("If the watchtower had power, " + spotters.HeSheItThey(false) + " could spot zombies at a greater distance. ");
                }
            }

            // No diary entry is made when nothing was worth reporting; the broken-equipment
            // description is appended only to an entry that exists.
            if (reportTextBuilder.Length > 0)
            {
                SpotEntry diaryEntry = new SpotEntry(RecentKnowledgeBoosts, Location, reportTextBuilder.ToString());
                diaryEntry.AppendText(GetBrokenDescription());
                DomainGameEntity.CurrentModel.Diary.RegisterEntry(diaryEntry);
            }

            // Always runs, so the snapshots are empty again for the next Execute.
            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            RecentKnowledgeBoosts.Clear();
            StartingZombies.Clear();
            EndingZombies.Clear();
            NeighbourSleepers.Clear();
        }

        private bool TrySpot(AgentWorldData agent)
        {
            // One challenge roll with the available equipment; the same score drives both directed
            // and radius spotting.
            Results score = RollChallenge(agent, GetAvailableEquipment(), 1.0f, true);

            if (SpotOption != SpotOptions.ANYWHERE)
            {
                // A directed order looks only at its one direction and skips the radius search.
                DoDirectedSpot(_ordersToDirection[SpotOption].First(), agent, score);
                return true;
            }

            //Get final visibility and check how many fields we can see with that radius. Increase knowledge accordingly.
            float officerVisibility = Visibility.GetVisibilityRadius(score, Location, HasWatchtower);
            float environmentVisibility = EnvironmentVisibility;
            // The officer's radius is scaled by the environment and held between
            // MinVisibilityRadius and HardRadiusCeiling; a radius of 4 under a modifier of 0.5
            // gives 2 before clamping.
            float visibility = Maths.Clamp(officerVisibility * environmentVisibility, Visibility.MinVisibilityRadius, Visibility.HardRadiusCeiling);

            List<Location> visibleLocations = GetFieldsInRadius(visibility).Keys.ToList();

            // Each field in range gains one knowledge point at the current game time.
            foreach (Location loc in visibleLocations)
            {
                loc.Knowledge.AdjustKnowledge(1, TimeManager.GameWorldTime);
                if (!RecentKnowledgeBoosts.ContainsKey(agent)) RecentKnowledgeBoosts.Add(agent, new List<Directions>());
                List<Directions> adjacents = ((Directions[])Enum.GetValues(typeof(Directions))).ToList();
                RecentKnowledgeBoosts[agent].AddRange(adjacents);
            }

            return true;
        }

        private void DoDirectedSpot(Directions dir, AgentWorldData agent, Results score)
        {
            //Get the place we're looking at and up our knowledge of it...
            Location loc = Location.Borders.GetBorderLocation(dir);
            // The border location in the chosen direction gains one knowledge point, and the agent
            // is credited with that direction.
            loc.Knowledge.AdjustKnowledge(1, TimeManager.GameWorldTime);
            if (!RecentKnowledgeBoosts.ContainsKey(agent)) RecentKnowledgeBoosts.Add(agent, new List<Directions>());
            RecentKnowledgeBoosts[agent].Add(dir);

            //We might need to figure this out again if the player hasn't provided a direction to look.
            Directions targetDirection = NumericUtilities.Random(_ordersToDirection[SpotOption]);
            Location adjacent = GetBuildingToDirection(Location, targetDirection);

            //there's no building over there, so there's nothing worth looking at.
            if (adjacent == null) return;

            //If there are no discoverable sleepers (justlooking confirmed OR no walls), there's nothing worth looking at.
            List<Partition> discoverables = Location.Town.Zombies.GetDiscoverableSleepers(adjacent, OppositeDirection(targetDirection)).ToList();
            // Sleepers are looked for from the side facing this location, hence the opposite
            // direction.
            if (!discoverables.Any()) return;
            int startSleepers = 0, endSleepers = 0;
            // Sleeper counts are read before and after a half-point knowledge rise; the difference
            // is what the rise revealed. With 2 before and 5 after, 3 is added for that building.
            foreach (Partition partition in discoverables)
            {
                startSleepers += Location.Town.Zombies.GetSleepers(partition);
                partition.Knowledge.AdjustKnowledge(0.5f, TimeManager.GameWorldTime);
                endSleepers += Location.Town.Zombies.GetSleepers(partition);
            }

            //No change, or a negative change. Don't report.
            if (endSleepers <= startSleepers) return;
            int change = endSleepers - startSleepers;

            if (!NeighbourSleepers.ContainsKey(adjacent)) NeighbourSleepers.Add(adjacent, 0);

            NeighbourSleepers[adjacent] += change;
        }

        /// <summary>
        /// Roundabout, but we want to make sure we're only doing this for directed spotting.
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        private Location GetBuildingToDirection(Location origin, Directions dir)
        {
            Dictionary<Directions, Location> directions = origin.Town.Zombies.GetPeepingTomLocations(origin);

            // With no building listed in that direction, null makes DoDirectedSpot stop after the
            // knowledge gain.
            if (!directions.ContainsKey(dir)) return null;
            return directions[dir];
        }

        private Dictionary<Location, float> GetFieldsInRadius(float range)
        {
            return GetFieldsInRadius(Location, range);
        }

        /// <summary>
        /// Measures the distance from the origin to every field and road on the town map and keeps
        /// those at or within range, keyed to their distance.
        /// </summary>
        public static Dictionary<Location, float> GetFieldsInRadius(Location origin, float range)
        {
            //We want to accurately represent distance and to do that we could look further afield... but maybe we don't have to.                
            var reachable = origin.Town.TownMap.FieldsAndRoads.Select(f => new {f, dist = f.Spatial.DistanceTo(origin.Spatial)})
                .Where(a => a.dist <= range).Select(a => new {a.f, a.dist}).ToList();
            return reachable.ToDictionary(x => x.f, x => x.dist);
        }

        public void SetSpotFocus(PlayerController player, SpotOptions option)
        {
            player.Commands.ChangeSpotDirection(this, option);
        }

        public override string GetOptionSummary()
        {
            StringBuilder builder = new StringBuilder();
            // The neighbour sentence is cleared for ANYWHERE because only directed spotting looks
            // inside buildings.
            string direction = string.Empty, adjact = Assigned.HeSheItThey(true) + " will also try to look inside neighbouring locations. ";
            if (SpotOption == SpotOptions.ANYWHERE)
            {
                direction = "spot evenly around all borders";
                adjact = string.Empty;
            }
            else if (SpotOption == SpotOptions.NORTH)
            {
                direction = "focus on the Northern border";
            }
            else if (SpotOption == SpotOptions.SOUTH)
            {
                direction = "focus on the Southern border";
            }
            else if (SpotOption == SpotOptions.EAST)
            {
                direction = "focus on the Eastern border";
            }
            else if (SpotOption == SpotOptions.WEST)
            {
                direction = "focus on the Western border";
            }

            builder.AppendLine(Assigned.FirstNames(true) + " will " + direction + ". ");
            if(!string.IsNullOrEmpty(adjact)) builder.AppendLine(adjact);

            return builder.ToString();
        }

        public Dictionary<string, SpotOptions> Options()
        {
            // Returns null while the order is unavailable, and otherwise a copy that callers can
            // change freely.
            if (!IsAvailable()) return null;
            return _options.ToDictionary();
        }

        public override Dictionary<int, string> GetOptionSettings()
        {
            // Key 1 holds the option name, which LoadOptionSettings reads back from settings[0].
            return new Dictionary<int, string> { { 1, SpotOption.ToString() } };
        }

        public override void LoadOptionSettings(string[] settings)
        {
            SpotOption = (SpotOptions)Enum.Parse(typeof(SpotOptions), settings[0], true);
        }
    }
}
