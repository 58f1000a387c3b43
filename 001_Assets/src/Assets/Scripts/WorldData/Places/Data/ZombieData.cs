/*
 * Tracks the zombies of one sector: walkers as counts on open map locations, and sleepers as
 * counts per room inside buildings. Call InitialiseNew or InitialiseFromSave once before anything
 * else. They fill the count table for every map location, mark the edge locations, and build the
 * walker graph that movement follows. After that, phase callbacks drive each turn: new walkers
 * arrive at the edges, walkers move toward noise, drift toward attractive building borders, and
 * may break the power grid. Callers can read counts raw, or scaled by how fresh the player's
 * knowledge is; the scaled results are kept as last-known values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places.Data.Noise;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Core;
using Dalrolin.Data;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Places.Data
{
    // The pair of the framework (First, Second), not System.Tuple.
    using System.Collections.Generic;

    /// <summary>
    /// Registers Trigger with the phase manager when constructed and owns every zombie count for
    /// its sector. The count tables are only valid after one of the initialise methods has run.
    /// </summary>
    public class ZombieData : IWorldListener, IDisposable
    {
        /// <summary>
        /// Each value gets its own per-agent tally in _killsByType.
        /// </summary>
        public enum ZombieKillTypes
        {
            BREACH, DEFEND, SNIPE
        }

        public enum ThreatLevels
        {
            NONE, VERY_LOW, LOW, MODERATE, HIGH, VERY_HIGH, CERTAIN
        }

        /// <summary>
        /// Holds one entry per map location, each starting at 0 after BaseInitialise. Open
        /// locations hold walkers. A building's entry is the running sum that AddSleepersToRoom
        /// adds, so it reflects sleepers, not walkers. Indexing a location that is not in the map
        /// throws, as any Dictionary indexer does.
        /// </summary>
        private readonly Dictionary<Location, int> _locations = new Dictionary<Location, int>();
        /// <summary>
        /// Locations on the outermost row or column of the sector grid. New walkers from
        /// TryAddWalkers only ever enter here.
        /// </summary>
        private readonly HashSet<Location> _edgeLocations = new HashSet<Location>();
        /// <summary>
        /// Sleeper counts per room. Entries are created lazily by CanRoomTakeSleepers,
        /// AddSleepersToRoom and SetSleeperCount.
        /// </summary>
        private readonly Dictionary<Partition, int> _sleeperRooms = new Dictionary<Partition, int>();

        /// <summary>
        /// Stores each location's loudest external noise until FlushNoiseCache clears it. The
        /// public getter hands out the live dictionary, not a copy.
        /// </summary>
        private readonly Dictionary<Location, float> _cumulativeNoiseCache = new Dictionary<Location, float>();
        public Dictionary<Location, float> CumulativeNoiseCache { get { return _cumulativeNoiseCache; } }

        private readonly Sector _sector;
        /// <summary>
        /// Adjacency list of the locations walkers may stand on, with links only between such
        /// locations. It is null until BaseInitialise runs.
        /// </summary>
        private Dictionary<Location, List<Location>> _walkerGraph; 
        /// <summary>
        /// Read again from the active player's balance options on every access, so a changed option
        /// takes effect on the next call.
        /// </summary>
        public ZombiePreferences Preferences { get { return _sector.Players.ActivePlayer.Balance.GetOption<ZombiePreferences>(); } }
        public HordeData Horde { get; private set; }

        /// <summary>
        /// Considers only the distinct locations of living agents and prefers any building over
        /// open ground, then the highest level. Example: agents on a field at HIGH and in a
        /// building at LOW give LOW, because the building sorts first. With no living agents the
        /// result is NONE.
        /// </summary>
        public Location.ZombieGatherLevels CurrentZombieGatherLevel
        {
            get
            {
                var locations = _sector.Agents.AgentsHere.Living()
                    .Select((x) => x.Place.CurrentLocation)
                    .Distinct()
                    .ToList();

                if (locations.Count == 0)
                    return Location.ZombieGatherLevels.NONE;

                return locations.Select((loc) => new
                    {
                        loc,
                        level = loc.ZombieLevel
                    }).OrderByDescending((a) => a.loc.Category == Location.Categories.BUILDING)
                        .ThenByDescending((a) => a.level)
                        .Select((a) => a.level)
                        .FirstOrDefault();
            }
        }

        /// <summary>
        /// Only buildings' last or active defence results are considered; open locations never
        /// contribute.
        /// </summary>
        public DateTime? MostRecentZombieAttack
        {
            get
            {
                // Returns the most recent attack, since the list is sorted descending, or null when
                // there has been none.
                return
                     _sector.TownMap.Buildings.Select((loc) => new
                         {
                             loc,
                             lastAttack = loc.Combat.LastOrActiveZombieDefenseResult
                         })
                         .Where((a) => a.lastAttack != null)
                         .OrderByDescending((a) => a.lastAttack.Time)
                         .Select((a) => a.lastAttack.Time)
                         .FirstOrDefault();
            }
        }

        public DiffController Diff { get { return _sector.Players.ActivePlayer.Difficulty; } }

        /// <summary>
        /// Sums the counts of locations whose template name is "Field", which leaves buildings'
        /// sleeper totals out. It is recomputed by scanning every location on each read.
        /// </summary>
        private int _walkers
        {
            get
            {
                return _locations
                    .Where((pos) => pos.Key.Template.Name == "Field")
                    .Select((pos) => pos.Value)
                    .Sum();
            }
        }
        public int WalkerCount { get { return _walkers; } }

        /// <summary>
        /// The walker counts the player was last shown, per location. They are returned unchanged
        /// while knowledge is only partly fresh.
        /// </summary>
        private readonly Dictionary<Location, int> _lastKnownWalkers = new Dictionary<Location, int>();
        /// <summary>
        /// The sleeper counts the player was last shown, per room, with the same freshness rules as
        /// _lastKnownWalkers.
        /// </summary>
        private readonly Dictionary<Partition, int> _lastKnownSleepers = new Dictionary<Partition, int>();
        private readonly Dictionary<ZombieKillTypes, Dictionary<AgentWorldData, int>> _killsByType
            = new Dictionary<ZombieKillTypes, Dictionary<AgentWorldData, int>>();

        /// <summary>
        /// The kill table is rebuilt here with one inner dictionary per ZombieKillTypes value. That
        /// way LogKill and GetKillsByType can index any kill type without a missing-key check.
        /// </summary>
        public ZombieData(Sector sector)
        {
            _sector = sector;
            Horde = new HordeData(_sector);

            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(this, Trigger);

            _killsByType = ((ZombieKillTypes[])Enum.GetValues(typeof(ZombieKillTypes)))
                .ToDictionary((x) => x, (x) => new Dictionary<AgentWorldData, int>());
        }

        /// <summary>
        /// Populates _locations, _edgeLocations and _walkerGraph. It throws if either table already
        /// has entries, so reinitialising needs Clear first.
        /// </summary>
        void BaseInitialise()
        {
            Debugging.Log("Initialising: " + _locations.Count + " " + _edgeLocations.Count);
            if (_locations.Any() || _edgeLocations.Any())
            {
                throw new Exception("ZombieData already initialised; to reinitialise, Clear() first");
            }

            // The grid bounds come from the sector's child positions, truncated to int. They are
            // then compared with each location's own X and Y.
            int minX = (int)_sector.Hierarchy.Children.Min((x) => x.Spatial.X);
            int maxX = (int)_sector.Hierarchy.Children.Max((x) => x.Spatial.X);
            int minY = (int)_sector.Hierarchy.Children.Min((x) => x.Spatial.Y);
            int maxY = (int)_sector.Hierarchy.Children.Max((x) => x.Spatial.Y);

            // A location counts as an edge if it lies on any of the four bounds, so a corner
            // matches two of the tests but is added once.
            foreach (Location location in _sector.TownMap.AllLocations)
            {
                _locations.Add(location, 0);

                if (location.Spatial.X == minX || location.Spatial.X == maxX
                    || location.Spatial.Y == minY || location.Spatial.Y == maxY)
                {
                    _edgeLocations.Add(location);
                }
            }

            // Walkers may only stand on locations none of whose partitions is a room. This keeps
            // them out of building interiors.
            var acceptableWalkerLocs = _locations.Keys
                .Where((Location loc) =>
                    !loc.Hierarchy.Children.Cast<Partition>().Any((Partition c) => c.IsRoom))
                .ToHashSet();

            // Connections to room-bearing locations are dropped, so the graph never leads a walker
            // into one. The second Select passes the pair through unchanged.
            _walkerGraph = acceptableWalkerLocs.Select((loc) => new
            {
                loc,
                connections = loc.Hierarchy.Connections.Cast<Location>()
                    .Where((conn) => acceptableWalkerLocs.Contains(conn))
            }).Select((a) => new
            {
                a.loc,
                a.connections
            }).ToDictionary((x) => x.loc, (x) => x.connections.ToList());
        }
        
        /// <summary>
        /// After the base tables, builds a noise array sized by sector width and length. Each
        /// building border location then takes its attraction from the array cell at its X and Y. A
        /// border shared by two buildings keeps the value from the first building that reaches it.
        /// </summary>
        public void InitialiseNew()
        {
            BaseInitialise();
            _attractionArray = NumericUtilities.Get2DNoise((int)_sector.Spatial.Width, (int)_sector.Spatial.Length, 3, 1, 3);
            foreach (var building in _sector.TownMap.Buildings)
            {
                foreach (var borderLoc in building.Borders.BorderLocations.Values)
                {
                    if (!_walkerAttraction.ContainsKey(borderLoc))
                    {
                        _walkerAttraction.Add(borderLoc, _attractionArray[(int)borderLoc.Spatial.X, (int)borderLoc.Spatial.Y]);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the attraction noise, so _attractionArray stays null and _walkerAttraction keeps
        /// only what ForceSetWalkerAttraction sets.
        /// </summary>
        public void InitialiseFromSave()
        {
            BaseInitialise();
        }

        public void TryScatterWalkers(MinMaxInt minMax)
        {
            TryScatterWalkers(minMax.Min, minMax.Max);
        }

        /// <summary>
        /// Free space is WalkerMax minus the current field walkers; a negative value throws here,
        /// unlike TryAddWalkers. Example: WalkerMax 100 with 95 walkers and a range of 2 to 10
        /// draws from Rng.Range(2, 5). Each walker lands on a uniformly chosen node of the walker
        /// graph, so scattered walkers can appear anywhere walkable, not just at edges.
        /// </summary>
        public void TryScatterWalkers(int min, int max)
        {
            int space = Preferences.WalkerMax - _walkers;
            if (space < 0)
                throw new Exception("More roamers than max; should be impossible");
            int toAdd = Rng.Range(min, Math.Min(max, space));
            for (int i = 0; i < toAdd; i++)
            {
                Location randomLoc = NumericUtilities.Random(_walkerGraph.Keys);
                _locations[randomLoc]++;
            }
        }
        
        public void TryAddWalkers(MinMaxInt minMax)
        {
            TryAddWalkers(minMax, Preferences.BiasLowDensity);
        }

        public void TryAddWalkers(MinMaxInt minMax, bool biasLowDensity)
        {
            TryAddWalkers(minMax.Min, minMax.Max, biasLowDensity);
        }

        /// <summary>
        /// Logs a warning and adds nothing when over the cap. The upper bound is max scaled by the
        /// difficulty's flow modifier and rounded up, then limited by free space. Example: max 10
        /// with modifier 0.75 gives ceil(7.5) = 8. A flow of 0 or less ends the call before any
        /// draw.
        /// </summary>
        public void TryAddWalkers(int min, int max, bool biasLowDensity)
        {
            int space = Preferences.WalkerMax - _walkers;
            if (space < 0)
            {
                Debugging.Log("More roamers than max; should be impossible", Debugging.MessageTypes.Warning);
                return;
            }

            int flow = (int)Math.Ceiling(max * Diff.GetModifier(DiffOption.DiffFlags.ZOMBIE_FLOW_RATE));
            if (flow <= 0) return;
            int toAdd = Rng.Range(min, Math.Min(flow, space));
            for (int i = 0; i < toAdd; i++)
            {
                // With the bias on, each edge is weighted WalkerMax minus its count plus one.
                // Example: with WalkerMax 50, an empty edge weighs 51 and one holding 50 weighs 1,
                // so emptier edges fill first.
                Location pickLoc = biasLowDensity
                    ? NumericUtilities.RandomElementByWeight(_edgeLocations, (x => Preferences.WalkerMax - _locations[x] + 1))
                    : NumericUtilities.Random(_edgeLocations);

                // An edge location that is a building is refused with an exception rather than
                // given walkers.
                if (pickLoc.Category == Location.Categories.BUILDING)
                    throw new Exception("Can't add walkers to building: " + pickLoc.NameAndCoord);

                _locations[pickLoc]++;
            }

            Debugging.Log("Added new zombies: " + toAdd + "; current count: " + _walkers);
        }

        public void TryAddWalkers()
        {
            TryAddWalkers(Preferences.EdgeAdditions.Min, 
                Preferences.EdgeAdditions.Max,
                Preferences.BiasLowDensity);
        }

        /// <summary>
        /// Sleepers per building start from a quarter of the summed room area, rounded up before
        /// dividing and truncated after. That figure is scaled by the building's importance squared
        /// over the top importance squared, rounded up. One sleeper is added per artifact whose
        /// base quality is above 3. Example: rooms of 10 and 14 give 24 / 4 = 6; importance 3
        /// against a top of 6 gives 9 / 36 = 0.25, so ceil(1.5) = 2; two such artifacts make 4.
        /// </summary>
        public void AddSleepers(float densityMultiplier, bool ignoreOccupied = true, bool debugRestrictions = false)
        {
            float maxImportance = (float) Math.Pow(_sector.TownMap.Buildings.Max((b) => b.TownMapImportance), 2);
            float threatModifier = _sector.Players.ActivePlayer.GetDifficulty(DiffOption.DiffFlags.BREACH_CHALLENGE);
            foreach (var building in _sector.TownMap.Buildings)
            {
                // By default, buildings that already hold agents get no sleepers.
                if (ignoreOccupied && building.Agents.AgentsHere.Any()) continue;

                int area = (int)(Math.Ceiling((double)(int)building.Hierarchy.Children.Cast<Partition>()
                        .Where((p) => p.IsRoom)
                        .ToList()
                        .Sum((c) => c.Spatial.Area)) / 4f);

                float impMultiplier = (float)Math.Pow(building.TownMapImportance, 2) / maxImportance;

                int toAdd = (int) Math.Ceiling(area * impMultiplier)
                    + building.Artifacts.ArtifactsHere.Count((a) => (int) a.Template.GetBaseQuality() > 3);

                // Example continued: 4 with density 1.5 and breach difficulty 1 gives ceil(6) = 6
                // sleepers. A result of 0 skips the building.
                toAdd = (int)Math.Ceiling(toAdd * densityMultiplier * threatModifier);
                if (toAdd > 0)
                {
                    AddSleepersToLocation(building, toAdd);
                }
            }
        }

        /// <summary>
        /// Places sleepers one at a time, so each pick sees the counts left by the previous one. A
        /// null pick ends the loop, leaving the remaining sleepers unplaced.
        /// </summary>
        public void AddSleepersToLocation(Location loc, int toAdd)
        {
            var rooms = loc.Hierarchy.Children.Cast<Partition>()
                    .Where((x) => x.IsRoom)
                    .ToList();
            for (int j = 0; j < toAdd; j++)
            {
                var roomToUse = NumericUtilities.RandomElementByWeight(rooms, (r) => GetSleeperPotentialScore(r));
                if (roomToUse == null)
                    return;
                AddSleepersToRoom(roomToUse, 1);
            }
        }

        /// <summary>
        /// Rooms that already hold sleepers weigh more, which clusters sleepers together. Example:
        /// a room of area 12 holding 2 scores (2 + 1) * 12 = 36, while the same room empty scores
        /// 12. Rooms at their cap score 0.
        /// </summary>
        private int GetSleeperPotentialScore(Partition p)
        {
            if (!CanRoomTakeSleepers(p)) return 0;
            return (int)Math.Ceiling((_sleeperRooms[p] + 1) * p.Spatial.Area);
        }

        /// <summary>
        /// Besides answering, this registers an unseen room with a count of 0, so the caller can
        /// then index _sleeperRooms safely. The cap is half the room's area; for example, an area
        /// of 12 allows up to 6.
        /// </summary>
        private bool CanRoomTakeSleepers(Partition p)
        {
            if (!p.IsRoom) return false;
            if (!_sleeperRooms.ContainsKey(p))
            {
                _sleeperRooms.Add(p, 0);
                return true;
            }
            var count = _sleeperRooms[p];
            var max = p.Spatial.Area / 2;
            return count < max;
        }

        /// <summary>
        /// Shuffles the rooms and puts those behind an outer entrance first, then keeps at most
        /// three. Sleepers are then spread over those three, weighted only by area and ignoring any
        /// cap. A null pick throws with the candidate list in the message.
        /// </summary>
        public void AddSleepersToLocationDebug(Location loc, int toAdd)
        {
            var rooms = loc.Hierarchy.Children.Cast<Partition>()
                    .Where((x) => x.IsRoom)
                    .Shuffle()
                    .OrderByDescending((r) => loc.EntranceInfo.OuterEntrances.Any((e) => e.GetInnerRoom() == r))
                    .Take(3)
                    .ToList();
            for (int j = 0; j < toAdd; j++)
            {
                var roomToUse = NumericUtilities.RandomElementByWeight(rooms, (r) => r.Spatial.Area);
                if (roomToUse == null)
                    throw new Exception("Trying to add sleepers to rooms in loc, but got a null " + loc.NameAndCoord
                                        + ": " + rooms.Count() + " > "
                                        + rooms.Select((y) => y.NameWithCoord + " | " + y.Spatial.Area).JoinAsString(","));
                AddSleepersToRoom(roomToUse, 1);
            }
        }

        /// <summary>
        /// Adds to both the room and its building's entry in _locations, so a negative toAdd
        /// removes sleepers. The below-zero check runs after both counts have already changed.
        /// </summary>
        public void AddSleepersToRoom(Partition partition, int toAdd)
        {
            if (!partition.IsRoom)
                throw new Exception("Can't add sleeper - partition must be a room - " + partition.Template.Name);
            if (((Location)partition.Hierarchy.Parent).Category != Location.Categories.BUILDING)
                throw new Exception("Can't add sleeper - partition must be a room inside a building - " + partition.Template.Name);
            _locations[(Location) partition.Hierarchy.Parent] += toAdd;
            if(!_sleeperRooms.ContainsKey(partition)) _sleeperRooms.Add(partition, 0);
            _sleeperRooms[partition] += toAdd;
            if (_sleeperRooms[partition] < 0)
                throw new Exception("Can't remove sleepers from room, less than zero remaining");
        }

        /// <summary>
        /// Only the room table changes; the building's entry in _locations keeps its previous
        /// value. Negative values are stored as 0.
        /// </summary>
        public void SetSleeperCount(Partition partition, int value)
        {
            if (value < 0) value = 0;
            if (!_sleeperRooms.ContainsKey(partition))
            {
                _sleeperRooms.Add(partition, value);
                return;
            }
            _sleeperRooms[partition] = value;
        }

        /// <summary>
        /// The total line sums every entry of _locations, field walkers included. It then lists
        /// each room with its building's template name.
        /// </summary>
        public string DebugOutput()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("TOTAL SLEEPERS: " + _locations.Values.Sum());
            foreach (var sleeperRoom in _sleeperRooms)
            {
                sb.AppendLine(sleeperRoom.Key.Hierarchy.Parent.Template.Name 
                    + " - " + sleeperRoom.Key.Template.Name 
                    + ": " + sleeperRoom.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gives actual minus what the player knows. Example: 5 actual and 3 known give 2. The
        /// known count goes through GetSleepers with knowledge filtering, which can also update the
        /// last-known table.
        /// </summary>
        public int GetUndiscoveredSleepers(Partition partition)
        {
            int actual = GetSleepers(partition, false);
            if (actual <= 0)
                return 0;
            int known = GetSleepers(partition, true);
            return actual - known;
        }

        /// <summary>
        /// With filtering on, freshness at or below 0.05 resets the memory to 0. Freshness below 1
        /// returns the remembered count without recalculating. Only full freshness rescales the
        /// true count by knowledge and stores the result. Example: 8 sleepers at knowledge 0.6 give
        /// round(4.8) = 5.
        /// </summary>
        public int GetSleepers(Partition partition, bool filterByKnowledge = false)
        {
            int toRet = 0;
            _sleeperRooms.TryGetValue(partition, out toRet);
            if (!filterByKnowledge)
                return toRet;

            if (partition.Knowledge.FreshnessPercent <= 0.05f)
            {
                SetLastKnownSleepersHere(partition, 0);
                return 0;
            }

            if (partition.Knowledge.FreshnessPercent < 1f)
            {
                return GetLastKnownSleepersHere(partition);
            }

            float knowledge = partition.Knowledge.CalculateKnowledge();
            int toRetWithKnowledge = ModifyByKnowledge(toRet, knowledge);

            SetLastKnownSleepersHere(partition, toRetWithKnowledge);
            return toRetWithKnowledge;
        }
        
        private int GetLastKnownSleepersHere(Partition p)
        {
            if (!_lastKnownSleepers.ContainsKey(p))
                return 0;
            return _lastKnownSleepers[p];
        }

        public void SetLastKnownSleepersHere(Partition p, int count)
        {
            if (!_lastKnownSleepers.ContainsKey(p))
            {
                _lastKnownSleepers.Add(p, count);
                return;
            }
            _lastKnownSleepers[p] = count;
        }

        /// <summary>
        /// Sums over every child partition. Partitions missing from the room table contribute 0.
        /// </summary>
        public int GetSleepers(Location location, bool filterByKnowledge = false)
        {
            return location.Hierarchy.Children.Cast<Partition>()
                .Sum((x) => GetSleepers(x, filterByKnowledge));
        }

        public void FlushNoiseCache()
        {
            _cumulativeNoiseCache.Clear();
        }

        /// <summary>
        /// Takes the loudest external source, not their sum, or 0 when there are none. The value
        /// stays cached until the next flush, which TryMoveWalkers and TryDriftToStickyZones both
        /// do first.
        /// </summary>
        public float GetCumulativeNoise(Location loc)
        {
            float toRet;
            if (!_cumulativeNoiseCache.TryGetValue(loc, out toRet))
            {
                var extSources = loc.Noise.GetExternalNoiseSources().Values;
                toRet = extSources.Any()
                    ? extSources.Max()
                    : 0f;

                _cumulativeNoiseCache.Add(loc, toRet);
            }
            return toRet;
        }

        /// <summary>
        /// Static, so every ZombieData instance shares this scratch table. It holds the walker's
        /// current location and its graph neighbours, and is valid only until the next
        /// SetRelativeNoiseInAndAroundHere call.
        /// </summary>
        private static readonly Dictionary<Location, float> TempNoiseGroups = new Dictionary<Location, float>();

        /// <summary>
        /// Rebuilds TempNoiseGroups from scratch with the centre's noise, then each neighbour's.
        /// The centre must be a walker-graph node, or this throws.
        /// </summary>
        private void SetRelativeNoiseInAndAroundHere(Location centreLoc)
        {
            TempNoiseGroups.Clear();
            TempNoiseGroups.Add(centreLoc, GetCumulativeNoise(centreLoc));

            if (!_walkerGraph.ContainsKey(centreLoc))
            {
                throw new Exception("Can't find walker's location in walker graph, which should be impossible: "
                    + centreLoc.Template.Name + " - " + centreLoc.Spatial + " - " + centreLoc.Hierarchy.Children.Select(c => c.Template.Name).JoinAsString(",")
                );
            }

            foreach (Location connection in _walkerGraph[centreLoc])
            {
                TempNoiseGroups.Add(connection, GetCumulativeNoise(connection));
            }
        }

        /// <summary>
        /// The horde acts first, and the noise cache is flushed so this turn reads current noise.
        /// Only field locations that hold walkers and are off the horde path are processed, in
        /// random order.
        /// </summary>
        public void TryMoveWalkers()
        {
            Horde.TryGo();
            FlushNoiseCache();

            Dictionary<Tuple<Location, Location>, int> cache =
                new Dictionary<Tuple<Location, Location>, int>();

            // The location list is a snapshot, so each count read here is its start-of-turn value.
            // Moves are only collected in the cache, which means walkers arriving this turn are
            // not moved again.
            foreach (var loc in _locations.Where((loc) => loc.Value > 0
                                                          && loc.Key.Template.Name == "Field" 
                                                          && !Horde.HordePath.Contains(loc.Key))
                .Shuffle().ToList())
            {
                int total = loc.Value;
                int totalInitial = loc.Value;
                SetRelativeNoiseInAndAroundHere(loc.Key);

                while (total > 0)
                {
                    // Walkers roll in batches of a fifth of the starting count, rounded up.
                    // Example: 12 walkers roll as 3, 3, 3, 3; 7 walkers roll as 2, 2, 2, 1. A
                    // batch that fails the move chance stays where it is.
                    int toRollFor = (int)Math.Ceiling(totalInitial/5f);
                    toRollFor = Math.Min(total, toRollFor);
                    total -= toRollFor;
                    if (Rng.Value > Preferences.BaseMoveChance*Diff.GetModifier(DiffOption.DiffFlags.ZOMBIE_MAP_MOVEMENT))
                        continue;
                    Location chosenMove = GetNoisiestFromTempGroup(false);

                    // A batch follows the noisiest spot when a roll up to that spot's noise meets
                    // a roll up to NoiseThreshold. Otherwise it picks any group member, which may
                    // be its own location.
                    float roll = Rng.Range(0f, TempNoiseGroups[chosenMove]);
                    float threshold = Rng.Range(0f, Preferences.NoiseThreshold);
                    LogMoveOrder(loc.Key, roll >= threshold
                        ? chosenMove
                        : NumericUtilities.Random(TempNoiseGroups.Keys), 
                        toRollFor, cache);
                }
            }

            // All collected moves are applied together once every location has rolled.
            foreach (var a in cache)
            {
                TransferWalkers(a.Key.First, a.Key.Second, a.Value);
            }
        }

        /// <summary>
        /// Each border location is handled at most once per call. A border already holding enough
        /// attraction (3 or more) or noise above 0.15 keeps its walkers.
        /// </summary>
        public void TryDriftToStickyZones()
        {
            FlushNoiseCache();
            HashSet<Location> seenLocations = new HashSet<Location>();
            foreach (Location building in _sector.TownMap.Buildings)
            {
                foreach (Location borderLoc in building.Borders.BorderLocations.Values)
                {
                    if (seenLocations.Contains(borderLoc))
                        continue;
                    seenLocations.Add(borderLoc);

                    if (borderLoc.Borders.BorderLocations == null)
                        borderLoc.Borders.SetBorderData();
                    
                    int walkersHere = GetWalkersHere(borderLoc);
                    if (walkersHere <= 0) continue;

                    int stickinessHere = GetWalkerAttraction(borderLoc);
                    if (stickinessHere >= 3 || GetCumulativeNoise(borderLoc) > 0.15f)
                        continue;

                    Location thisBorder = borderLoc;
                    // Only other open borders of the same building with higher attraction qualify,
                    // and only if not yet handled. The filter is lazy and is evaluated when Random
                    // draws from it.
                    var betterBorders = building.Borders.BorderLocations.Values
                        .Where((b) =>
                                    b.Category != Location.Categories.BUILDING
                                    && b != thisBorder
                                    && GetWalkerAttraction(b) > stickinessHere
                                    && !seenLocations.Contains(b)
                        );

                    var max = NumericUtilities.Random(betterBorders);
                    if (max == null)
                        continue;

                    // The target is marked as seen so its walkers do not move again this pass.
                    // Half the walkers move, rounded up; for example, 5 send 3.
                    seenLocations.Add(max);
                    int toMove = (int)Math.Ceiling(walkersHere/2f);
                    TransferWalkers(borderLoc, max, toMove);
                }
            }
        }

        /// <summary>
        /// Accumulates walker counts per origin and destination pair so repeated picks of the same
        /// move add up. The parameter named source is the destination.
        /// </summary>
        public static void LogMoveOrder(Location origin, Location source, int toMove, IDictionary<Tuple<Location, Location>, int> cache)
        {
            Tuple<Location, Location> tuple = new Tuple<Location, Location>(origin, source);
            if (!cache.ContainsKey(tuple))
            {
                cache.Add(tuple, 0);
            }
            cache[tuple] += toMove;
        }

        /// <summary>
        /// Ties within 0.00001 of the top noise are broken at random by the shuffle. With stepping
        /// on, any member in the same coarse noise level as the loudest counts as a tie.
        /// </summary>
        private Location GetNoisiestFromTempGroup(bool stepToNoiselevel = false)
        {
            float maxNoise = TempNoiseGroups.Max(x => x.Value);
            if (stepToNoiselevel)
            {
                int steppedMax = (int) NoiseData.ConvertFloatToNoiseLevel(maxNoise);
                return TempNoiseGroups.Shuffle().First((x) => (int) NoiseData.ConvertFloatToNoiseLevel(x.Value) == steppedMax).Key;
            }
            return TempNoiseGroups.Shuffle().First((x) => Math.Abs(x.Value - maxNoise) < 0.00001f).Key;
        }

        /// <summary>
        /// Both ends must be open locations. The origin is reduced first and throws if it falls
        /// below zero, after the subtraction has been applied. Moving a count onto the same
        /// location leaves it unchanged.
        /// </summary>
        public void TransferWalkers(Location l1, Location l2, int count)
        {
            if (l1.Category == Location.Categories.BUILDING)
                throw new Exception("Can't transfer walkers at a building: " + l1.NameAndCoord + " -> " + l2.NameAndCoord);

            if (l2.Category == Location.Categories.BUILDING)
                throw new Exception("Can't transfer walkers at a building: " + l1.NameAndCoord + " -> " + l2.NameAndCoord);

            _locations[l1] -= count;
            if (_locations[l1] < 0)
                throw new Exception("Can't have negative walkers in a location");

            _locations[l2] += count;
        }

        /// <summary>
        /// Buildings always report 0 here, because their _locations entry holds sleepers. The
        /// knowledge filter follows the same freshness rules as GetSleepers, using the walker
        /// memory instead.
        /// </summary>
        public int GetWalkersHere(Location loc, bool filterByKnowledge = false)
        {
            if (loc.Category == Location.Categories.BUILDING)
                return 0;
            int toRet = _locations[loc];

            if (!filterByKnowledge)
                return toRet;

            if (loc.Knowledge.FreshnessPercent <= 0.05f)
            {
                SetLastKnownWalkersHere(loc, 0);
                return 0;
            }

            if (loc.Knowledge.FreshnessPercent < 1f)
            {
                return GetLastKnownWalkersHere(loc);
            }

            float knowledge = loc.Knowledge.CalculateKnowledge();
            int toRetWithKnowledge = ModifyByKnowledge(toRet, knowledge);

            SetLastKnownWalkersHere(loc, toRetWithKnowledge);
            return toRetWithKnowledge;
        }

        private int GetLastKnownWalkersHere(Location loc)
        {
            if (!_lastKnownWalkers.ContainsKey(loc))
                return 0;
            return _lastKnownWalkers[loc];
        }

        public void SetLastKnownWalkersHere(Location loc, int count)
        {
            if (!_lastKnownWalkers.ContainsKey(loc))
            {
                _lastKnownWalkers.Add(loc, count);
                return;
            }
            _lastKnownWalkers[loc] = count;
        }
        
        /// <summary>
        /// Snaps knowledge close to 0 or 1 to the exact ends; anything between scales and rounds.
        /// Example: 10 at knowledge 0.42 gives 4. Counts of 0 or less pass through unchanged.
        /// </summary>
        private int ModifyByKnowledge(int count, float knowledge)
        {
            if (count <= 0) return count;
            if (knowledge <= 0.001f)
                return 0;
            if (knowledge >= 0.999f)
                return count;
            return (int) Math.Round(count*knowledge);
        }
        
        /// <summary>
        /// With clamp on, a count that would go negative becomes 0 instead of throwing. Example: 3
        /// walkers adjusted by -5 become 0.
        /// </summary>
        public void AdjustWalkerCount(Location loc, int toAddOrRemove, bool clamp = false)
        {
            if (loc.Category == Location.Categories.BUILDING)
                throw new Exception("Can't set walkers at a building: " + loc.NameAndCoord);
            _locations[loc] += toAddOrRemove;
            if (_locations[loc] < 0)
            {
                if (clamp)
                {
                    _locations[loc] = 0;
                    return;
                }
                throw new Exception("Tried to remove " + toAddOrRemove + " from " + loc.NameAndCoord + " but now there's " + _locations[loc] + " remaining");
            }
        }

        public void WipeWalkersEverywhere()
        {
            foreach (var loc in _locations.Keys.ToList())
            {
                WipeWalkersHere(loc);
            }
        }

        /// <summary>
        /// Also zeroes a building's entry if given one, without touching that building's rooms in
        /// _sleeperRooms.
        /// </summary>
        public void WipeWalkersHere(Location loc)
        {
            _locations[loc] = 0;
        }

        /// <summary>
        /// By default also clears every location in the given location's border radius.
        /// </summary>
        public void NukeWalkers(Location loc, bool borders = true)
        {
            WipeWalkersHere(loc);
            if (borders)
            {
                foreach (var border in loc.Borders.RadiusLocations)
                {
                    WipeWalkersHere(border);
                }
            }
        }

        /// <summary>
        /// Zeroes only room entries that already exist; the building's entry in _locations is left
        /// as it was.
        /// </summary>
        public void NukeSleepers(Location loc)
        {
            foreach (Partition p in loc.Hierarchy.Children)
            {
                if (_sleeperRooms.ContainsKey(p))
                    _sleeperRooms[p] = 0;
            }
        }

        /// <summary>
        /// Writes the value directly, with no building or sign check.
        /// </summary>
        public void SetWalkerCount(Location location, int value)
        {
            _locations[location] = value;
        }

        public void SetWalkerCountAtBorderLocation(Location centreLocation, BoxSpatial.Directions border, int value)
        {
            SetWalkerCount(centreLocation.Borders.GetBorderLocation(border), value);
        }

        public void AdjustWalkerCountAtBorderLocation(Location centreLocation, BoxSpatial.Directions border, 
            int toAddOrRemove, bool clamp = false)
        {
            AdjustWalkerCount(centreLocation.Borders.GetBorderLocation(border), toAddOrRemove, clamp);
        }

        /// <summary>
        /// Treats percent as the share of walkers to keep, rounded up. Example: 9 walkers at 0.5
        /// become ceil(4.5) = 5, an adjustment of -4. A percent above 1 adds walkers.
        /// </summary>
        public void AdjustWalkerCountAtBorderLocation(Location centreLocation, BoxSpatial.Directions border, float percent)
        {
            var loc = centreLocation.Borders.GetBorderLocation(border);
            int currentCount = GetWalkersHere(loc);
            int countToSet = (int) Math.Ceiling(currentCount*percent);
            AdjustWalkerCount(loc, countToSet - currentCount);
        }

        public void AdjustWalkerCountAtBorderLocations(Location centreLocation, int toAddOrRemove, bool clamp = false)
        {
            AdjustWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.NORTH, toAddOrRemove, clamp);
            AdjustWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.SOUTH, toAddOrRemove, clamp);
            AdjustWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.EAST, toAddOrRemove, clamp);
            AdjustWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.WEST, toAddOrRemove, clamp);
        }
        
        /// <summary>
        /// Buildings inside the radius are skipped rather than rejected.
        /// </summary>
        public void AdjustWalkerCountAtRadialLocations(Location centreLocation, int toAddOrRemove, bool clamp = false)
        {
            foreach (var loc in centreLocation.Borders.RadiusLocations)
            {
                if (loc.Category == Location.Categories.BUILDING) continue;
                AdjustWalkerCount(loc, toAddOrRemove, clamp);
            }
        }

        public void SetWalkerCountAtBorderLocations(Location centreLocation, int value)
        {
            SetWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.NORTH, value);
            SetWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.SOUTH, value);
            SetWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.EAST, value);
            SetWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.WEST, value);
        }

        public void AdjustWalkerCountAtBorderLocations(Location centreLocation, float percent)
        {
            AdjustWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.NORTH, percent);
            AdjustWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.SOUTH, percent);
            AdjustWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.EAST, percent);
            AdjustWalkerCountAtBorderLocation(centreLocation, BoxSpatial.Directions.WEST, percent);
        }

        /// <summary>
        /// Every building with any agents, living or not, gets each of its four border locations
        /// set to the given count.
        /// </summary>
        public void SurroundSurvivorLocations(int zsPerBorder)
        {
            var survivorLocs = _sector.TownMap.Buildings.Where((b) => b.Agents.AgentsHere.Any());
            foreach (var survivorLoc in survivorLocs)
            {
                SetWalkerCountAtBorderLocations(survivorLoc, zsPerBorder);
            }
        }

        /// <summary>
        /// Only non-field locations are allowed. Border data is built on first use, and each of the
        /// four border counts can be knowledge-filtered.
        /// </summary>
        public Dictionary<BoxSpatial.Directions, int> GetZombieBorderCounts(Location loc, bool filterByKnowledge = false)
        {
            if (loc.Template.Name == "Field")
                throw new Exception("Can only get zombie border pressure around buildings, not empty/field/road locations");
            if (loc.Borders.BorderLocations == null)
            {
                loc.Borders.SetBorderData();
            }
            int northCount = GetWalkersHere(loc.Borders.BorderLocations[BoxSpatial.Directions.NORTH], filterByKnowledge);
            int southCount = GetWalkersHere(loc.Borders.BorderLocations[BoxSpatial.Directions.SOUTH], filterByKnowledge);
            int eastCount = GetWalkersHere(loc.Borders.BorderLocations[BoxSpatial.Directions.EAST], filterByKnowledge);
            int westCount = GetWalkersHere(loc.Borders.BorderLocations[BoxSpatial.Directions.WEST], filterByKnowledge);
            return new Dictionary<BoxSpatial.Directions, int>()
            {
                { BoxSpatial.Directions.NORTH, northCount },
                { BoxSpatial.Directions.SOUTH, southCount },
                { BoxSpatial.Directions.WEST, westCount },
                { BoxSpatial.Directions.EAST, eastCount },
            };
        }

        /// <summary>
        /// Returns rooms where the player knows fewer sleepers than there are, largest gap first.
        /// Because it reads filtered counts, it can also update the last-known sleeper table.
        /// </summary>
        public List<Partition> GetDiscoverableSleepers(Location loc)
        {
            List<Partition> filteredRooms = loc.Hierarchy.Children.Cast<Partition>()
                    .Select((r) => new
                    {
                        r,
                        undiscovered = GetUndiscoveredSleepers(r)
                    }).Where((a) => a.undiscovered > 0)
                    .OrderByDescending((a) => a.undiscovered)
                    .Select((a) => a.r)
                    .ToList();
            return filteredRooms;
        }

        /// <summary>
        /// Keeps only the discoverable rooms that GetVisuallyAccessibleRoomsForBorder reports for
        /// that side of the building.
        /// </summary>
        public List<Partition> GetDiscoverableSleepers(Location loc, BoxSpatial.Directions border)
        {
            var borderRooms = Mission.GetVisuallyAccessibleRoomsForBorder(loc, border).ToList();
            return GetDiscoverableSleepers(loc)
                .Where((r) => borderRooms.Contains(r))
                .ToList();
        }

        /// <summary>
        /// A room qualifies when both the real and the known count are above zero. The smaller of
        /// the two is used, so a stale memory larger than the real count cannot overstate a target.
        /// </summary>
        public List<Partition> GetSnipeableSleepersInPartitions(Location loc, BoxSpatial.Directions border)
        {
            List<Partition> filteredRooms = loc.Hierarchy.Children.Cast<Partition>()
                    .Select((r) => new
                        {
                            r,
                            actualSleepers = GetSleepers(r)
                        })
                    .Select((a) => new
                        {
                            a,
                            knownSleepers = GetSleepers(a.r, true)
                        })
                    .Select((a) => new
                        {
                            a,
                            shootables = Math.Min(a.a.actualSleepers, a.knownSleepers)
                        })
                    .Where((a) => a.shootables > 0)
                    .Select((a) => a.a.a.r)
                    .ToList();
            return filteredRooms;
        }

        /// <summary>
        /// Looks at each nearby building from the side facing origin, which is the opposite of its
        /// direction from origin. Directions whose building offers nothing to discover are dropped.
        /// </summary>
        public Dictionary<BoxSpatial.Directions, Location> GetPeepingTomLocations(Location origin)
        {
            var locs = GetCloseBuildingsByDirection(origin);
            foreach (BoxSpatial.Directions key in locs.Keys.ToList())
            {
                if (!GetDiscoverableSleepers(locs[key], BoxSpatial.OppositeDirection(key)).Any())
                    locs.Remove(key);
            }
            return locs;
        }

        /// <summary>
        /// Same filtering as GetPeepingTomLocations, but keeps buildings that hold sleepers the
        /// player can see and shoot.
        /// </summary>
        public Dictionary<BoxSpatial.Directions, Location> GetSnipeableSleepers(Location origin)
        {
            var locs = GetCloseBuildingsByDirection(origin);
            foreach (BoxSpatial.Directions key in locs.Keys.ToList())
            {
                if (!GetSnipeableSleepersInPartitions(locs[key], BoxSpatial.OppositeDirection(key)).Any())
                    locs.Remove(key);
            }
            return locs;
        }

        /// <summary>
        /// Returns every other building within a distance of 2 of origin.
        /// </summary>
        public List<Location> GetCloseBuildings(Location origin)
        {
            return _sector.TownMap.Buildings.Where((loc) => loc != origin)
                .Select((loc) => new
                    {
                        loc,
                        distance = loc.Spatial.DistanceTo(origin.Spatial)
                    })
                .Where((a) => a.distance <= 2f)
                .Select((a) => a.loc)
                .ToList();
        }

        /// <summary>
        /// A building with the same X goes north or south by Y; any other building goes east or
        /// west by X alone, so diagonals count as east or west. Each direction holds one building,
        /// and a second close building in the same direction makes Add throw.
        /// </summary>
        public Dictionary<BoxSpatial.Directions, Location> GetCloseBuildingsByDirection(Location origin)
        {
            var toRet = new Dictionary<BoxSpatial.Directions, Location>();
            var closeBuildings = GetCloseBuildings(origin);
            if (!closeBuildings.Any())
                return toRet;

            float originX = origin.Spatial.X;
            float originY = origin.Spatial.Y;

            foreach (Location loc in closeBuildings)
            {
                float locX = loc.Spatial.X;
                float locY = loc.Spatial.Y;

                if (Math.Abs(originX - locX) < 0.00001f)
                {
                    toRet.Add(locY > originY ? BoxSpatial.Directions.NORTH : BoxSpatial.Directions.SOUTH, loc);
                    continue;
                }

                toRet.Add(locX > originX ? BoxSpatial.Directions.EAST : BoxSpatial.Directions.WEST, loc);
            }

            return toRet;
        }

        /// <summary>
        /// Only InitialiseNew fills this array; after loading from a save it stays null.
        /// </summary>
        private int[,] _attractionArray;

        public int[,] GetAttractionArray()
        {
            return _attractionArray;
        }

        private readonly Dictionary<Location, int> _walkerAttraction
            = new Dictionary<Location, int>();

        /// <summary>
        /// Locations without an attraction entry read as 0.
        /// </summary>
        public int GetWalkerAttraction(Location loc)
        {
            int toRet = 0;
            _walkerAttraction.TryGetValue(loc, out toRet);
            return toRet;
        }

        public void ForceSetWalkerAttraction(Location loc, int att)
        {
            if (!_walkerAttraction.ContainsKey(loc))
            {
                _walkerAttraction.Add(loc, att);
                return;
            }
            _walkerAttraction[loc] = att;
        }

        /// <summary>
        /// Each phase flag is checked separately. At TRY_END_GAME, sleepers in every building that
        /// holds agents are cleared.
        /// </summary>
        public void Trigger(Phase phase)
        {
            if (phase.Flag == Phase.Phases.TRY_END_GAME)
            {
                foreach (var building in _sector.TownMap.AllBuildings)
                {
                    if (!building.Agents.AgentsHere.Any())
                        continue;
                    if (GetSleepers(building) <= 0)
                        continue;

                    NukeSleepers(building);
                }
            }

            if (phase.Flag == Phase.Phases.TRY_ZOMBIE_ATTACK)
            {
                // Nothing attacks while no survivors are in town.
                if (!_sector.Players.ActivePlayer.SurvivorsInTown)
                    return;

                // The walkers at the borders of every building with survivors inside try to get in,
                // as often as the difficulty's attack rate says: its value is the chance they try
                // this hour (off, -1: never).
                float attackRate = _sector.Players.ActivePlayer.GetDifficulty(DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY);
                foreach (var building in _sector.TownMap.AllBuildings.Where((b) => b.Agents.AgentsHere.Living().Any()).ToList())
                {
                    if (Rng.Value > attackRate)
                        continue;
                    building.Combat.TryZombieAttack();
                }
            }

            // Order matters: new edge walkers arrive before movement, so they can move in the same
            // turn. The drift step flushes the noise cache again, so it sees noise after this
            // turn's decay. Power damage runs last, on the final walker counts.
            if (phase.Flag == Phase.Phases.ZOMBIE_MOVE)
            {
                if (!_sector.Players.ActivePlayer.SurvivorsInTown)
                    return;

                TryAddWalkers(4,  10, false);
                TryMoveWalkers();
                TryDecayNoise();
                TryDriftToStickyZones();
                TryDestroyPower();
            }
        }

        /// <summary>
        /// Only locations with raw noise above zero decay.
        /// </summary>
        public void TryDecayNoise()
        {
            var decayLocs = _sector.TownMap.AllLocations.Where((l) => l.Noise.RawValue > 0f);
            foreach (Location loc in decayLocs)
            {
                loc.Noise.NaturalNoiseDecay();
            }
        }

        /// <summary>
        /// A power-security modifier of 0 or less turns power damage off. Candidates are powered,
        /// unbroken open locations with more than 10 walkers next to an accessible building;
        /// walkers count at most 40 toward the weight.
        /// </summary>
        public void TryDestroyPower()
        {
            float securityModifier = _sector.Players.ActivePlayer.Difficulty.GetModifier(DiffOption.DiffFlags.POWER_SECURITY);
            if (securityModifier <= 0f)
            {
                return;
            }
            var destroyableLocs = _sector.TownMap.FieldsAndRoads
                .Where((f) => f.Power.IsOnGrid && !f.Power.IsBroken)
                .Select((f) => new { f, walkers = Math.Min((float)GetWalkersHere(f), 40f) })
                .Where((a) => a.walkers > 10 && IsFieldNearABuilding(a.f))
                .Select((a) => new { a.f, a.walkers });
            if (!destroyableLocs.Any())
            {
                return;
            }

            // A candidate is picked weighted by its walkers. The break chance runs from 0.01 to
            // 0.1 with walkers out of 40, then is divided by the modifier. Example: 20 walkers
            // give 0.055, and a modifier of 2 makes it 0.0275.
            var initialSourceTuple = NumericUtilities.RandomElementByWeight(destroyableLocs, (f) => f.walkers);

            // what percent are we rolling at?
            float basePercent = InterpolationUtilities.Lerp(0.01f, 0.1f, initialSourceTuple.walkers/40f);
            basePercent /= securityModifier;

            Location source = initialSourceTuple.f;
            Location affected;
            // Nothing is recorded unless TryBreakGridPoint reports a break; on success a diary
            // entry is registered for the source and affected locations.
            if (!_sector.TownMap.PowerGrid.TryBreakGridPoint(basePercent, source, out affected))
                return;

            var sb = new StringBuilder();
            sb.AppendLine("Something has disrupted the power grid in the town. The town map will show which buildings are affected. ");

            PowerDestroyEntry entry =
                new PowerDestroyEntry(source, affected, sb.ToString());

            CinematicData customEffectsData = new CinematicData();
            customEffectsData.CustomEffects.Add(CinematicData.CustomEffectTypes.DISTANCE_CREATURE);
            customEffectsData.CustomEffects.Add(CinematicData.CustomEffectTypes.POWER_OFF);
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
        }

        /// <summary>
        /// True when any accessible building lies within 1.5 of the location.
        /// </summary>
        private bool IsFieldNearABuilding(Location loc)
        {
            return loc.Town.TownMap.AllBuildings.Where(building => building.Accessibility == Location.Accessibilities.ACCESSIBLE && building.Spatial.DistanceTo(loc.Spatial) < 1.5f)
                .ToHashSet().Any();
        }

        /// <summary>
        /// Starts an agent's tally at 0 on its first kill of a type, then adds count.
        /// </summary>
        public void LogKill(AgentWorldData agent, ZombieKillTypes killType, int count = 1)
        {
            if (!_killsByType[killType].ContainsKey(agent))
            {
                _killsByType[killType].Add(agent, 0);
            }
            _killsByType[killType][agent] += count;
        }

        /// <summary>
        /// Agents with no kills of the type read as 0.
        /// </summary>
        public int GetKillsByType(AgentWorldData agent, ZombieKillTypes killType)
        {
            if (_killsByType[killType].ContainsKey(agent))
            {
                return _killsByType[killType][agent];
            }
            return 0;
        }

        /// <summary>
        /// Deregisters this listener through BroadcastRegister.
        /// </summary>
        public void Dispose()
        {
            BroadcastRegister.DeregisterListener(this);
        }
    }
}
