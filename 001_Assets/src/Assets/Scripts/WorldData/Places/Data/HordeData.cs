/*
 * Runs a timed zombie horde across a town map. CreateHorde picks a travel direction, puts entry
 * points on the opposite edge and exit points on the facing edge, and marks everything outside the
 * entry strip as out of bounds. Once UpcomingHorde has passed since StartTime, each TryGo or Go
 * call adds walkers at the entry points, pushes each location's excess over five one step in
 * MoveDirection, and detours blocked groups sideways. When the path touches an exit, a tail
 * countdown runs before Reset clears the state and records the time for CanTriggerHorde's delay.
 * Initialise must run before Go; CreateHorde calls it when needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Assets.Scripts.Utilities;

using Dalrolin.Core;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data
{
	// The pair of the framework (First, Second), not System.Tuple.
	using System.Collections.Generic;

	public class HordeData
	{
		private Sector town;
		
		private TownMapData townMap;
		private ZombieData _zData;

		private enum MoveAlignments { VERTICAL, HORIZONTAL }
		public Dalrolin.Data.BoxSpatial.Directions MoveDirection { get; private set; }
		/// <summary>
		/// NORTH and SOUTH count as vertical; every other direction counts as horizontal.
		/// </summary>
		private MoveAlignments MoveAlignment
		{
			get
			{
				return (MoveDirection == Dalrolin.Data.BoxSpatial.Directions.NORTH || MoveDirection == Dalrolin.Data.BoxSpatial.Directions.SOUTH) ? MoveAlignments.VERTICAL : MoveAlignments.HORIZONTAL;
			}
		}

		/// <summary>
		/// A non-empty set marks a horde as pending or running; CanTriggerHorde and CreateHorde
		/// refuse to start another while it holds anything.
		/// </summary>
		public HashSet<Location> EntryPoints = new HashSet<Location>();
		public HashSet<Location> ExitPoints = new HashSet<Location>();
		/// <summary>
		/// Null until an exit is reached, then a countdown in hours set by SetTailTime and lowered
		/// by TryFinish.
		/// </summary>
		public TimeSpan? TailTime;

		/// <summary>
		/// Every location the horde has reached; it only grows during a run and is emptied by
		/// Reset.
		/// </summary>
		public HashSet<Location> HordePath = new HashSet<Location>();
		/// <summary>
		/// Locations a move or detour may never target, filled by ConfigureOutOfBounds.
		/// </summary>
		public HashSet<Location> OutOfBounds = new HashSet<Location>();
		public int ZombiesToAdd;
		public float ScoopPercent;
		public bool HordesAvailable = true;

		public DateTime? StartTime;
		public TimeSpan? UpcomingHorde { get; private set; }

		private DateTime? _lastHorde;
		private readonly TimeSpan _hordeDelay = TimeSpan.FromHours(3);
		private readonly TimeSpan _startDelay = TimeSpan.FromHours(-1);

		public HordeData(Sector town)
		{
			this.town = town;
		}

		public void Initialise()
		{
			_zData = town.Zombies;
			townMap = town.TownMap;
		}

		/// <summary>
		/// Returns false while hordes are disabled, while a horde is set up, before the start delay
		/// has passed since the town's start time, or within three hours of the last finished
		/// horde.
		/// </summary>
		public bool CanTriggerHorde()
		{
			if (!HordesAvailable)
				return false;

			if (EntryPoints.Any())
				return false;

			if (!TimeManager.GameWorldTime.HasDurationPassed(town.Time.StartTime, _startDelay))
				return false;

			if (_lastHorde != null && !TimeManager.GameWorldTime.HasDurationPassed(_lastHorde.Value, _hordeDelay))
				return false;

			return true;
		}

		/// <summary>
		/// Finishing starts only once an exit is on the path. With a map width of 10 on a
		/// horizontal run, the first call sets the tail to 10 and lowers it to 9. Ten calls return
		/// false, and the eleventh finishes.
		/// </summary>
		public bool TryFinish()
		{
			if (!ExitPoints.Intersect(HordePath).Any())
				return false;

			if (!TailTime.HasValue)
				SetTailTime();

			if (TailTime > TimeSpan.Zero)
			{
				TailTime -= TimeSpan.FromHours(1);
				return false;
			}

			// Recorded before Reset so CanTriggerHorde can enforce the three-hour gap.
			_lastHorde = TimeManager.GameWorldTime;

			Reset();

			return true;
		}

		/// <summary>
		/// MoveDirection, ZombiesToAdd and _lastHorde survive a reset; only per-run state is
		/// cleared.
		/// </summary>
		public void Reset()
		{
			HordePath.Clear();
			EntryPoints.Clear();
			ExitPoints.Clear();
			OutOfBounds.Clear();
			TailTime = null;
			StartTime = null;
			UpcomingHorde = null;
		}

		private void SetTailTime()
		{
			if (TailTime.HasValue)
				throw new Exception("Can't set tail time - already been set. Has the horde been reset?");

			// The tail lasts one hour per map unit along the travel axis: width for horizontal
			// runs, length for vertical ones.
			TailTime = TimeSpan.FromHours((MoveAlignment == MoveAlignments.HORIZONTAL) ? townMap.MapWidth : townMap.MapLength);
		}

		public void CreateHorde()
		{
			CreateHorde(
				direction: NumericUtilities.Random(Enum.GetValues(typeof(BoxSpatial.Directions)).Cast<BoxSpatial.Directions>().ToArray()),
				zsPerEntryPoint: 150,
				inHours: 3
				);
		}

		public void CreateHorde(BoxSpatial.Directions direction, int zsPerEntryPoint = 150, int inHours = 3)
		{
			if (townMap == null)
				Initialise();
			// These checks come before CanTriggerHorde so leftover run state gets its own message.
			if (HordePath.Any() || EntryPoints.Any() || ExitPoints.Any())
				throw new Exception("Can't create horde - horde is either not finished or hasn't been reset");
			if (!CanTriggerHorde())
				throw new Exception("Can't create horde - check CanTriggerHorde first");

			MoveDirection = direction;
			ZombiesToAdd = zsPerEntryPoint;

			// The horde enters on the edge opposite its travel direction: a run moving EAST enters
			// from the WEST edge.
			BoxSpatial.Directions entryPointDirection = BoxSpatial.Directions.EAST;

			switch (direction)
			{
				case BoxSpatial.Directions.EAST:
					entryPointDirection = BoxSpatial.Directions.WEST;
					break;
				case BoxSpatial.Directions.WEST:
					entryPointDirection = BoxSpatial.Directions.EAST;
					break;					
				case BoxSpatial.Directions.NORTH:
					entryPointDirection = BoxSpatial.Directions.SOUTH;
					break;					
				case BoxSpatial.Directions.SOUTH:
					entryPointDirection = BoxSpatial.Directions.NORTH;
					break;
			}

			ConfigureEntryPoints(entryPointDirection);

			StartTime = TimeManager.GameWorldTime;
			UpcomingHorde = TimeSpan.FromHours(inHours);
			Debugging.Log(this, Debugging.MessageTypes.Default);
		}

		/// <summary>
		/// Uses the bounding box of the fields and roads. Locations touching the entry edge are
		/// start candidates and those touching the opposite edge are end candidates. Half of the
		/// start count, rounded down, is taken from each list. With 9 start locations, 4 entry and
		/// 4 exit points are used. With only one start location the count is 0, and the Min calls
		/// in ConfigureOutOfBounds throw on the empty set.
		/// </summary>
		private void ConfigureEntryPoints(BoxSpatial.Directions edge)
		{
			List<Location> startLocs = new List<Location>();
			List<Location> endLocs = new List<Location>();

			float minX = townMap.FieldsAndRoads.Min(x => x.Spatial.X1);
			float maxX = townMap.FieldsAndRoads.Max(x => x.Spatial.X2);
			float minY = townMap.FieldsAndRoads.Min(x => x.Spatial.Y1);
			float maxY = townMap.FieldsAndRoads.Max(x => x.Spatial.Y2);
			
			switch (edge)
			{
				case BoxSpatial.Directions.WEST:
					startLocs = townMap.FieldsAndRoads.Where(b => b.Spatial.X1 == minX).OrderBy(b => b.Spatial.X).ToList();
					endLocs = townMap.FieldsAndRoads.Where(b => b.Spatial.X2 == maxX).OrderBy(b => b.Spatial.X).ToList();
					break;
				case BoxSpatial.Directions.EAST:
					startLocs = townMap.FieldsAndRoads.Where(b => b.Spatial.X2 == maxX).OrderBy(b => b.Spatial.X).ToList();
					endLocs = townMap.FieldsAndRoads.Where(b => b.Spatial.X1 == minX).OrderBy(b => b.Spatial.X).ToList();
					break;
				case BoxSpatial.Directions.SOUTH:
					startLocs = townMap.FieldsAndRoads.Where(b => b.Spatial.Y1 == minY).OrderBy(b => b.Spatial.Y).ToList();
					endLocs = townMap.FieldsAndRoads.Where(b => b.Spatial.Y2 == maxY).OrderBy(b => b.Spatial.Y).ToList();
					break;
				case BoxSpatial.Directions.NORTH:
					startLocs = townMap.FieldsAndRoads.Where(b => b.Spatial.Y2 == maxY).OrderBy(b => b.Spatial.Y).ToList();
					endLocs = townMap.FieldsAndRoads.Where(b => b.Spatial.Y1 == minY).OrderBy(b => b.Spatial.Y).ToList();
					break;
			}

			// When Coin.Toss is true, both lists are reversed so Take draws from their other ends.
			if (Coin.Toss())
			{
				startLocs.Reverse();
				endLocs.Reverse();
			}

			int entryPointCount = (startLocs.Count / 2);
			
			EntryPoints = startLocs.Take(entryPointCount).ToHashSet();
			ExitPoints = endLocs.Take(entryPointCount).ToHashSet();

			foreach (Location entryPoint in EntryPoints)
				HordePath.Add(entryPoint);

			ConfigureOutOfBounds();
		}

		/// <summary>
		/// A location is out of bounds unless it lies entirely inside the entry points' span across
		/// the travel axis: the X span for vertical runs, the Y span for horizontal ones.
		/// </summary>
		private void ConfigureOutOfBounds()
		{
			float entryPointXMin = EntryPoints.Min(x => x.Spatial.X1);
			float entryPointXMax = EntryPoints.Max(x => x.Spatial.X2);
			float entryPointYMin = EntryPoints.Min(x => x.Spatial.Y1);
			float entryPointYMax = EntryPoints.Max(x => x.Spatial.Y2);

			switch (MoveAlignment)
			{
				case MoveAlignments.VERTICAL:
					foreach (Location location in townMap.AllLocations)
						if (!(location.Spatial.X1 >= entryPointXMin && location.Spatial.X2 <= entryPointXMax))
							OutOfBounds.Add(location);
					break;
				case MoveAlignments.HORIZONTAL:
					foreach (Location location in townMap.AllLocations)
						if (!(location.Spatial.Y1 >= entryPointYMin && location.Spatial.Y2 <= entryPointYMax))
							OutOfBounds.Add(location);
					break;
			}
		}

		public void TryGo()
		{
			// StartTime and UpcomingHorde are set together by CreateHorde and cleared together by
			// Reset.
			if (UpcomingHorde == null || !TimeManager.GameWorldTime.HasDurationPassed(StartTime.Value, UpcomingHorde.Value))
				return;

			if (EntryPoints.Any())
				Go();
		}

		/// <summary>
		/// Each call is one step: inject, move forward, detour, then spread sideways. Orders are
		/// applied after each phase so the next phase reads updated walker counts.
		/// </summary>
		public void Go()
		{
			if (!EntryPoints.Any())
				throw new Exception("Can't run horde - no entry points. Use CreateHorde to start a horde");

			if (TryFinish())
				return;

			Dictionary<Tuple<Location, Location>, int> moveOrders = new Dictionary<Tuple<Location, Location>, int>();
				
			// Are we on a tail (the horde has been cleared)
			if (!TailTime.HasValue)
			{
				foreach (Location loc in EntryPoints)
				{
					float adjustment = GetInsertionAdjustment(loc);
					// With 150 per entry point and an edge-point adjustment of 0.0625, 9.375
					// rounds to 9.
					int numToAdd = (int)Math.Round(ZombiesToAdd * adjustment);

					// Equal origin and destination makes DoMoveOrders add the count in place
					// rather than transfer it.
					ZombieData.LogMoveOrder(loc, loc, numToAdd, moveOrders);
				}

				DoMoveOrders(moveOrders);
			}

			// Locations left in this copy after the forward pass are those with a blocked target,
			// which the detour pass handles.
			var remainingOldPath = GeneralUtilities.ToHashSet(HordePath);
						
			foreach (Location loc in remainingOldPath.ToList())
			{
				int walkers = _zData.GetWalkersHere(loc);

				// If there aren't enough zombies here to legitimately count as a horde
				if (walkers <= 5)
				{
					remainingOldPath.Remove(loc);
					continue;
				}

				// Five walkers always stay behind, so 12 walkers means 7 move.
				int numToMove = walkers - 5;
				
				// If it goes nowhere
				if (ExitPoints.Contains(loc))
				{
					// A negative in-place order removes the excess at an exit, so the horde leaves
					// the map there.
					ZombieData.LogMoveOrder(loc, loc, -numToMove, moveOrders);
					remainingOldPath.Remove(loc);
					continue;
				}
				
				Location target = loc.Borders.GetBorderLocation(MoveDirection);

				// A location with no neighbour in the travel direction is dropped rather than
				// detoured.
				if (target == null)
				{
					remainingOldPath.Remove(loc);
					continue;
				}
				
				// An invalid target leaves the location in remainingOldPath so the detour pass can
				// split its walkers sideways.
				if (IsDestinationValid(target))
				{
					ZombieData.LogMoveOrder(loc, target, numToMove, moveOrders);
					
					HordePath.Add(target);
					remainingOldPath.Remove(loc);
				}
			}


			DoMoveOrders(moveOrders);

			// The only locations left here have more than five walkers, are not exits and have a
			// non-null but invalid target. Their excess is split evenly between the target's two
			// sideways neighbours. An excess of 9 with two valid neighbours sends 4 to each, and
			// one walker stays.
			foreach (Location loc in remainingOldPath.ToList())
			{
				int numToMove = _zData.GetWalkersHere(loc);

				if (numToMove > 5)
				{
					int numToMove2 = numToMove - 5;

					Location target = loc.Borders.GetBorderLocation(MoveDirection);
					Location aroundLeft, aroundRight;

					if (MoveAlignment == MoveAlignments.HORIZONTAL)
					{
						aroundLeft = target.Borders.GetBorderLocation(BoxSpatial.Directions.NORTH);
						aroundRight = target.Borders.GetBorderLocation(BoxSpatial.Directions.SOUTH);
					}
					else
					{
						aroundLeft = target.Borders.GetBorderLocation(BoxSpatial.Directions.EAST);
						aroundRight = target.Borders.GetBorderLocation(BoxSpatial.Directions.WEST);
					}

					List<Location> around = new List<Location>();

					if (IsDestinationValid(aroundLeft))
						around.Add(aroundLeft);

					if (IsDestinationValid(aroundRight))
						around.Add(aroundRight);

					int cnt = around.Count;

					// Having neither sideways neighbour valid is an error rather than a stall.
					if (cnt == 0)
						throw new Exception("Can't move horde around building; from " + loc.NameAndCoord + " to " + target.NameAndCoord);
					
					foreach (Location loc2 in around)
					{
						int numToMove3 = (int)Math.Floor(numToMove2 / (float)cnt);

						ZombieData.LogMoveOrder(loc, loc2, numToMove3, moveOrders);

						HordePath.Add(loc2);
						remainingOldPath.Remove(loc);
					}
				}
			}

			DoMoveOrders(moveOrders);
			
			// Head around empty buildings
			foreach (Location loc in HordePath.ToList())
			{
				if (_zData.GetWalkersHere(loc) >= 5)
					switch (MoveAlignment)
					{
						case MoveAlignments.VERTICAL:
							Location aroundLeft = loc.Borders.GetBorderLocation(BoxSpatial.Directions.EAST);
							Location aroundRight = loc.Borders.GetBorderLocation(BoxSpatial.Directions.WEST);
							TryLogMove(loc, moveOrders, aroundLeft, aroundRight);
							break;
						case MoveAlignments.HORIZONTAL:
							Location aroundUp = loc.Borders.GetBorderLocation(BoxSpatial.Directions.NORTH);
							Location aroundDown = loc.Borders.GetBorderLocation(BoxSpatial.Directions.SOUTH);
							TryLogMove(loc, moveOrders, aroundUp, aroundDown);
							break;
					}
			}
			
			DoMoveOrders(moveOrders);
		}

		/// <summary>
		/// Weights an entry point by its distance from the middle of the entry strip as (1 -
		/// d/span)^4. The centre gets 1, and an end point, at half the span, gets 0.5^4 = 0.0625.
		/// Entry points sharing one coordinate get 1.
		/// </summary>
		private float GetInsertionAdjustment(Location field)
		{
			float pointsMin, pointsMax, fieldPos;

			if (MoveAlignment == MoveAlignments.HORIZONTAL)
			{
				pointsMin = EntryPoints.Min(x => x.Spatial.GetCentre().y);
				pointsMax = EntryPoints.Max(x => x.Spatial.GetCentre().y);
				fieldPos = field.Spatial.GetCentre().y;
			}
			else
			{
				pointsMin = EntryPoints.Min(x => x.Spatial.GetCentre().x);
				pointsMax = EntryPoints.Max(x => x.Spatial.GetCentre().x);
				fieldPos = field.Spatial.GetCentre().x;
			}

			float entryPointsDist = (pointsMax - pointsMin);
			if (entryPointsDist == 0)
				return 1;
			float midPoint = (pointsMin + pointsMax) / 2;
			float dist = Math.Abs(fieldPos - midPoint);

			float result = (float)Math.Pow(1 - (dist / entryPointsDist), 4);

			return result;
		}

		private void TryLogMove(Location sourceLoc, Dictionary<Tuple<Location, Location>, int> orderCache, params Location[] locs)
		{
			foreach (Location loc in locs.Where(IsDestinationValid))
			{
				// The count is read at log time, before any order is applied.
				ZombieData.LogMoveOrder(sourceLoc, loc, (int)Math.Floor(_zData.GetWalkersHere(sourceLoc) / 4f), orderCache);
				HordePath.Add(loc);
			}
		}

		private bool IsDestinationValid(Location loc)
		{
			if (loc == null)
				return false;
			if (OutOfBounds.Contains(loc))
				return false;
			// Only locations whose template is named "Field" can be targets.
			if (loc.Template.Name != "Field")
				return false;

			return true;
		}

		/// <summary>
		/// Same-place or negative orders adjust the destination's count; other orders transfer
		/// walkers. The dictionary is cleared so it can be reused for the next phase.
		/// </summary>
		private void DoMoveOrders(Dictionary<Tuple<Location, Location>, int> orders)
		{
			foreach (var order in orders)
			{
				if (order.Key.First == null)
					throw new Exception("Can't process order - origin is null");
				if (order.Key.Second == null)
					throw new Exception("Can't process order - destination is null");

				if (order.Key.First == order.Key.Second || order.Value < 0)
					_zData.AdjustWalkerCount(order.Key.Second, order.Value);
				else
					_zData.TransferWalkers(order.Key.First, order.Key.Second, order.Value);
			}

			orders.Clear();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendLine("HORDE CREATED: " + MoveDirection + " / " + MoveAlignment);
			sb.AppendLine("INIT TIME: " + StartTime);
			// Throws unless CreateHorde has set UpcomingHorde and no Reset has cleared it since.
			sb.AppendLine("UPCOMING: " + UpcomingHorde.Value);
			sb.AppendLine("ENTRY POINTS: " + EntryPoints.Select(x => x.NameAndCoord).JoinAsString(",", true));
			sb.AppendLine("EXIT POINTS: " + ExitPoints.Select(x => x.NameAndCoord).JoinAsString(",", true));
			sb.AppendLine("TAIL TIMER: " + (!TailTime.HasValue ? "NULL" : TailTime.Value.TotalHours.ToString()));
			sb.AppendLine("IS FINISHED: " + TryFinish());

			return sb.ToString();
		}
	}
}
