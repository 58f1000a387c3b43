using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using static Dalrolin.Data.BoxSpatial;

namespace Assets.Scripts.WorldData.Orders.Missions
{
    /// <summary>
    /// An order carried out away from home: the assigned survivors travel the route from the
    /// origin to the destination, a few locations per orders phase, taking their cargo. The
    /// mission belongs to the MissionData of the location the group is at, so it moves from
    /// controller to controller as it travels.
    /// </summary>
    public abstract class Mission : Order
    {
        /// <summary>
        /// ASSIGNED is the planning state: created, survivors being assigned, not yet left. The
        /// screens call it BEFORE_EMBARK or PENDING too. None is a cancelled mission.
        /// </summary>
        public enum Statuses
        {
            None,
            ASSIGNED,
            EN_ROUTE,
            AT_DESTINATION,
            BEFORE_EMBARK = ASSIGNED,
            PENDING = ASSIGNED
        }

        /// <summary>
        /// How much risk the group takes, least first; UNSET is an order not yet configured.
        /// </summary>
        public enum RiskAversions
        {
            UNSET = -1,
            NONE,
            LOW,
            MEDIUM,
            HIGH
        }

        /// <summary>
        /// Load over capacity: up to capacity NONE (the screens say NORMAL), up to a quarter over
        /// MINOR, up to half over MAJOR, beyond that IMMOVABLE.
        /// </summary>
        public enum EncumbranceLevels
        {
            NONE,
            MINOR,
            MAJOR,
            IMMOVABLE,
            NORMAL = NONE
        }

        /// <summary>
        /// Capacity per survivor: half of it for anyone, the other half by vigor.
        /// </summary>
        private const int BaseCapacityPerAgent = 50;

        private readonly HashSet<ArtifactWorldData> _cargo = new HashSet<ArtifactWorldData>();
        private Statuses _status = Statuses.ASSIGNED;
        private DateTime? _lastExecution;
        private List<Location> _route;
        private Directions? _startBorder;
        private int _stumbles;
        private int _movesThisPhase;

        public MissionData Controller { get; private set; }
        public Location Origin { get; private set; }
        public Location Destination { get; private set; }
        public RiskAversions RiskAversion { get; set; }
        public bool IsReturning { get; private set; }
        public TravelDisruptor Disruptor { get; private set; }

        /// <summary>
        /// Moves made in the current orders phase; MaxSpeedCounter is the limit.
        /// </summary>
        public int SpeedCounter { get; set; }
        public int MaxSpeedCounter { get { return _movesThisPhase; } }
        public int Stumbles { get { return _stumbles; } }
        public DateTime? LastExecution { get { return _lastExecution; } }

        public Statuses Status { get { return _status; } }

        /// <summary>
        /// The locations from origin to destination, both included, worked out on first use.
        /// </summary>
        public List<Location> Route
        {
            get { return _route ?? (_route = Origin.Town.TownMap.GetRoute(Origin, Destination)); }
        }

        /// <summary>
        /// The side of the destination the group arrives at: the border the route comes in
        /// through, unless set.
        /// </summary>
        public Directions StartBorder
        {
            get
            {
                if (_startBorder == null)
                {
                    var approach = Route.Count > 1 ? Route[Route.Count - 2] : Origin;
                    var borders = Destination.Borders.BorderLocations.Where(b => b.Value == approach).Select(b => b.Key).ToList();
                    _startBorder = borders.Any() ? borders.First() : Destination.Borders.BorderLocations.Keys.Random();
                }
                return _startBorder.Value;
            }
            set { _startBorder = value; }
        }

        public TimeSpan TimeSinceExecution
        {
            get { return _lastExecution == null ? TimeSpan.MaxValue : TimeManager.GameWorldTime - _lastExecution.Value; }
        }

        protected Mission(OrderTemplate template, MissionData controller, Location origin, Location destination) : base(template, origin)
        {
            Controller = controller;
            Origin = origin;
            Destination = destination;
            RiskAversion = RiskAversions.LOW;
            Disruptor = new TravelDisruptor(this);
        }

        #region Travel

        /// <summary>
        /// Drops the dead and cancels a mission nobody is left to carry out; stamps the time so the
        /// same orders phase does not run it twice.
        /// </summary>
        public override void Execute()
        {
            _lastExecution = TimeManager.GameWorldTime;
            RemoveAgents(Assigned.Where(a => a.Status.IsDead).ToList());
            if (!Assigned.Any())
            {
                Cancel();
                _movesThisPhase = 0;
                return;
            }
            _movesThisPhase = RollMoves();
        }

        /// <summary>
        /// The group's pace comes from how well its members get on (a lone survivor has a fixed
        /// pace); each step of it is then taken only if the load lets the group move on, and after
        /// enough failed steps it always does.
        /// </summary>
        private int RollMoves()
        {
            var balance = Origin.Town.Players.ActivePlayer.Balance;
            var ceiling = balance.GetOption<MoveSpeedCeiling>();
            var living = Assigned.Living().ToList();
            int pace = living.Count < 2
                ? ceiling.SoloSpeedMod
                : ceiling.GetMoveSpeed(living.First().Controller.Social.GetAverageRelationshipsAsState(living));
            var stumbleLimit = balance.GetOption<MoveStumbleLimit>();
            var level = EncumbranceLevel;
            int moves = 0;
            for (int i = 0; i < pace; i++)
            {
                if (stumbleLimit.CanStumble(_stumbles, level))
                {
                    moves++;
                }
                else
                {
                    _stumbles++;
                }
            }
            return moves;
        }

        /// <summary>
        /// The next location along the route, or back along it when returning; null at the end.
        /// </summary>
        public Location GetNextLocation()
        {
            int index = Route.IndexOf(Location);
            int next = IsReturning ? index - 1 : index + 1;
            if (index < 0 || next < 0 || next >= Route.Count)
            {
                return null;
            }
            return Route[next];
        }

        /// <summary>
        /// Moves the group and the mission to the next location. On the way the group may be
        /// disrupted, which ends its moves for this phase.
        /// </summary>
        public void Transition(Location next)
        {
            if (next == null || _status == Statuses.None)
            {
                return;
            }
            MoveMissionTo(next);
            _status = next == Destination && !IsReturning ? Statuses.AT_DESTINATION : Statuses.EN_ROUTE;
            if (_status == Statuses.EN_ROUTE && Disruptor.TryDisrupt())
            {
                SpeedCounter = MaxSpeedCounter;
            }
        }

        /// <summary>
        /// The group goes straight home with the mission.
        /// </summary>
        public void ReturnToOrigin()
        {
            IsReturning = true;
            MoveMissionTo(Origin);
        }

        private void MoveMissionTo(Location location)
        {
            Controller.DeregisterMission(this);
            Controller = location.MissionController;
            Controller.RegisterMission(this);
            Location = location;
            foreach (var agent in Assigned.Living().ToList())
            {
                agent.Place.MoveTo(location);
            }
        }

        /// <summary>
        /// The mission is taken off its location and ends; survivors stay where they are.
        /// </summary>
        public void Cancel()
        {
            Controller.CancelMission(this);
            _status = Statuses.None;
        }

        /// <summary>
        /// Puts a mission from a save back where it was on its way; its survivors are already in
        /// place, so none is moved.
        /// </summary>
        public void RestoreTravel(Statuses status, Location location, bool isReturning, List<Location> route, Directions startBorder, int stumbles, DateTime? lastExecution)
        {
            Controller.DeregisterMission(this);
            Controller = location.MissionController;
            Controller.RegisterMission(this);
            Location = location;
            _status = status;
            IsReturning = isReturning;
            _route = route;
            _startBorder = startBorder;
            _stumbles = stumbles;
            _lastExecution = lastExecution;
        }

        public abstract string GetRiskText();

        /// <summary>
        /// The borders of the destination looked at: all of them from outside only with no risk,
        /// the arrival side at low risk, it and its two neighbours at medium, all four at high.
        /// </summary>
        public static List<Directions> GetBordersForRiskAndStartBorder(RiskAversions risk, Directions start)
        {
            var all = ((Directions[])Enum.GetValues(typeof(Directions))).ToList();
            switch (risk)
            {
                case RiskAversions.LOW:
                    return new List<Directions> { start };
                case RiskAversions.MEDIUM:
                    int i = all.IndexOf(start);
                    return new List<Directions> { start, all[(i + 1) % all.Count], all[(i + all.Count - 1) % all.Count] };
                case RiskAversions.NONE:
                case RiskAversions.HIGH:
                    return all;
                default:
                    throw new ArgumentOutOfRangeException("risk", risk, "Mission risk aversion not set");
            }
        }

        /// <summary>
        /// The rooms of a building seen through its outer entrances and windows on one side.
        /// </summary>
        public static List<Partition> GetVisuallyAccessibleRoomsForBorder(Location loc, Directions border)
        {
            return loc.EntranceInfo.OuterEntrances
                .Where(e => e.GetProximityVulnerability(border) > 0f)
                .Select(e => e.GetInnerRoom())
                .Where(r => r != null && r.IsRoom)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The rooms a group reaches for its risk: those seen from the borders it covers, or every
        /// room of the building at high risk.
        /// </summary>
        public static List<Partition> GetAccessibleRooms(Location loc, Directions startBorder, RiskAversions risk)
        {
            if (risk == RiskAversions.HIGH)
            {
                return loc.Hierarchy.Children.Cast<Partition>().Where(r => r.IsRoom).ToList();
            }
            var borders = GetBordersForRiskAndStartBorder(risk, startBorder);
            return borders.SelectMany(b => GetVisuallyAccessibleRoomsForBorder(loc, b)).Distinct().ToList();
        }

        #endregion

        #region Cargo

        public HashSet<ArtifactWorldData> Cargo { get { return _cargo; } }

        /// <summary>
        /// What the assigned survivors carry on them.
        /// </summary>
        public HashSet<ArtifactWorldData> Inventory
        {
            get { return Assigned.SelectMany(a => a.Inventory.All).ToHashSet(); }
        }

        public HashSet<ArtifactWorldData> CargoPlusInventory
        {
            get
            {
                var all = Inventory;
                all.UnionWith(_cargo.Where(c => !c.IsDestroyed));
                return all;
            }
        }

        /// <summary>
        /// Weight units: an item's encumbrance bonus times 100.
        /// </summary>
        public int UsedCapacity
        {
            get { return _cargo.Where(c => !c.IsDestroyed).Sum(c => GetWeight(c)); }
        }

        public int MaxCapacity
        {
            get { return Assigned.Living().Sum(a => BaseCapacityPerAgent + (int)(BaseCapacityPerAgent * a.Personal.FVigor)); }
        }

        public EncumbranceLevels EncumbranceLevel
        {
            get
            {
                int used = UsedCapacity;
                int max = MaxCapacity;
                if (used <= max)
                    return EncumbranceLevels.NONE;
                if (used <= max * 1.25f)
                    return EncumbranceLevels.MINOR;
                if (used <= max * 1.5f)
                    return EncumbranceLevels.MAJOR;
                return EncumbranceLevels.IMMOVABLE;
            }
        }

        private static int GetWeight(ArtifactWorldData item)
        {
            float weight;
            item.TryGetFinalBonus(ArtifactWorldData.FinalBonuses.ENCUMBRANCE, out weight);
            return (int)Math.Round(weight * 100);
        }

        private HashSet<ArtifactWorldData> VisibleHere
        {
            get { return Origin.Artifacts.ArtifactsHere.Where(a => !a.IsDestroyed && a.Concealment.Flag == ConcealmentState.Flags.VISIBLE).ToHashSet(); }
        }

        /// <summary>
        /// Visible items at the origin that are neither cargo nor carried by the assigned survivors.
        /// </summary>
        public HashSet<ArtifactWorldData> GetAllItemsExceptCargoAndInventory()
        {
            var carried = Inventory;
            return VisibleHere.Where(a => !_cargo.Contains(a) && !carried.Contains(a)).ToHashSet();
        }

        /// <summary>
        /// Visible items at the origin that are neither cargo nor carried by anyone there.
        /// </summary>
        public HashSet<ArtifactWorldData> GetAllItemsExceptCargoAndLocationInventory()
        {
            var carried = Origin.Agents.AgentsHere.SelectMany(a => a.Inventory.All).ToHashSet();
            return VisibleHere.Where(a => !_cargo.Contains(a) && !carried.Contains(a)).ToHashSet();
        }

        /// <summary>
        /// Items at the origin that cannot be carried: they have no carrying weight (fixtures).
        /// </summary>
        public HashSet<ArtifactWorldData> GetUnavailableItems()
        {
            return GetAllItemsExceptCargoAndLocationInventory().Where(a => !a.HasFinalBonus(ArtifactWorldData.FinalBonuses.ENCUMBRANCE)).ToHashSet();
        }

        /// <summary>
        /// Adds an item unless it is fixed, already cargo, or (when checking) would overload the
        /// group.
        /// </summary>
        public bool TryAddCargo(ArtifactWorldData artifact, bool checkCapacity = true)
        {
            if (artifact == null || artifact.IsDestroyed || _cargo.Contains(artifact) || !artifact.HasFinalBonus(ArtifactWorldData.FinalBonuses.ENCUMBRANCE))
            {
                return false;
            }
            if (checkCapacity && UsedCapacity + GetWeight(artifact) > MaxCapacity)
            {
                return false;
            }
            _cargo.Add(artifact);
            return true;
        }

        /// <summary>
        /// Adds count units of a stack: the whole stack, or a new stack split off it at the origin.
        /// </summary>
        public bool TryAddCargo(ArtifactWorldData artifact, int count, bool checkCapacity = true)
        {
            if (artifact.Accumulation <= count)
            {
                return TryAddCargo(artifact, checkCapacity);
            }
            var part = new ArtifactWorldData(artifact.Template, true);
            part.SetPropertyValue(ComponentTemplate.Flags.ACCUMULATION, count);
            part.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
            if (checkCapacity && UsedCapacity + GetWeight(part) > MaxCapacity)
            {
                return false;
            }
            artifact.AdjustPropertyValue(ComponentTemplate.Flags.ACCUMULATION, -count);
            ArtifactData.AddNewArtifact(part, Origin, true);
            _cargo.Add(part);
            return true;
        }

        /// <summary>
        /// True when every item went in.
        /// </summary>
        public bool TryAddCargo(IEnumerable<ArtifactWorldData> artifacts, bool checkCapacity = true)
        {
            bool all = true;
            foreach (var artifact in artifacts.ToList())
            {
                all &= TryAddCargo(artifact, checkCapacity);
            }
            return all;
        }

        public void RemoveCargo(ArtifactWorldData artifact)
        {
            if (_cargo.Remove(artifact) && artifact.CurrentPartition != null)
            {
                ArtifactData.TryMergeAll(artifact.CurrentPartition, ConcealmentState.Flags.VISIBLE);
            }
        }

        /// <summary>
        /// Takes count units of a cargo stack back out, splitting it when only part goes.
        /// </summary>
        public void RemoveCargo(ArtifactWorldData artifact, int count)
        {
            if (artifact.Accumulation <= count)
            {
                RemoveCargo(artifact);
                return;
            }
            var part = new ArtifactWorldData(artifact.Template, true);
            part.SetPropertyValue(ComponentTemplate.Flags.ACCUMULATION, count);
            part.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
            artifact.AdjustPropertyValue(ComponentTemplate.Flags.ACCUMULATION, -count);
            ArtifactData.AddNewArtifact(part, Origin, true);
        }

        public void RemoveCargo(IEnumerable<ArtifactWorldData> artifacts)
        {
            foreach (var artifact in artifacts.ToList())
            {
                RemoveCargo(artifact);
            }
        }

        /// <summary>
        /// Empties the cargo; split stacks left at the origin merge back unless told not to.
        /// </summary>
        public void ClearCargo(bool merge = true)
        {
            var rooms = _cargo.Select(c => c.CurrentPartition).Where(p => p != null).Distinct().ToList();
            _cargo.Clear();
            if (!merge)
            {
                return;
            }
            foreach (var room in rooms)
            {
                ArtifactData.TryMergeAll(room, ConcealmentState.Flags.VISIBLE);
            }
        }

        /// <summary>
        /// Items worth taking: those that help with this mission's order, best first, one per
        /// survivor.
        /// </summary>
        internal virtual List<ArtifactWorldData> GetRecommendedCargoForMission()
        {
            return GetAllItemsExceptCargoAndInventory()
                .Select(a => new { a, bonus = Template.GetBestEquipmentBonus(new[] { a }) })
                .Where(a => a.bonus > 0)
                .OrderByDescending(a => a.bonus)
                .Select(a => a.a)
                .Take(Assigned.Count)
                .ToList();
        }

        /// <summary>
        /// Loads the recommended items the group can carry, after emptying the cargo when told to.
        /// </summary>
        public void TryAddRecommendedCargoForMission(bool replace = false)
        {
            if (replace)
            {
                ClearCargo();
            }
            foreach (var item in GetRecommendedCargoForMission())
            {
                TryAddCargo(item);
            }
        }

        /// <summary>
        /// Cargo goes with the group into a room of the destination.
        /// </summary>
        protected void DeliverCargo(Partition room)
        {
            foreach (var item in _cargo.Where(c => !c.IsDestroyed).ToList())
            {
                ArtifactData.MoveArtifact(item, item.CurrentPartition, room, true, ConcealmentState.Flags.VISIBLE);
            }
            _cargo.Clear();
        }

        #endregion

        public override string ToString()
        {
            return Template.Name + " from " + Origin.NameAndCoord + " to " + Destination.NameAndCoord + " (" + Status + "): " + Assigned.FirstNames(false);
        }
    }
}
