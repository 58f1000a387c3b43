/*
 * Models a passage between two points inside a location's rooms. Its integer strength maps onto a
 * status band, and it can carry an optional trap that is fired and then cleared. The rooms on each
 * side are looked up from the owning EntranceData by position on every read. Strength changes go
 * through AdjustStrength, which keeps the value within 0..100 and can cap it at a status, or
 * through the SetToStrength overloads, which write it directly.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Dalrolin.Core;
using UnityEngine;

namespace Assets.Scripts.WorldData.Places {
	/// <summary>
	/// Represents a connection between two rooms.
	/// </summary>
	public abstract class Entrance {
		public readonly EntranceData Entrances;
		public readonly Vector3 Position1;
		public readonly Vector3 Position2;

		public EntranceTrap Trap { get; set; }

		public Partition RoomA {
			// Null when Position1 lies in no child of the location.
			get { return Entrances.ContainsPoint(Position1); }
		}

		public Partition RoomB {
			get { return Entrances.ContainsPoint(Position2); }
		}

		/// <summary>
		/// Starts at 0, which falls in the NORMAL band.
		/// </summary>
		public int Strength { get; private set; }

		/// <summary>
		/// Callers should check Trap and call TryCleanupTrap first, because a missing or spent trap
		/// throws here instead of returning false.
		/// </summary>
		public bool TryTriggerTrap() {
			if (Trap == null || Trap.Uses <= 0) {
				throw new Exception("Can't trigger trap - it's null or has no uses left. Make sure traps are applied or cleaned up before trying to trigger.");
			}

		    return Trap.TryTrigger();
		}

        public void TryCleanupTrap() {
            if (Trap != null && Trap.Uses <= 0)
                Trap = null;
        }

		public float StrengthPercent {
			get {
				if (Strength == 0)
					return 0f;
				return Strength / 100f;
			}
		}
		
		/// <summary>
		/// Returns strength / fortified minimum, clamped between 0f and 1f.
		/// </summary>
		public float StrengthPercentOfFortify {
			// Divides by FORTIFIED's minimum of 50, so a strength of 25 gives 0.5 and 60 clamps to
			// 1.
			get { return Maths.Clamp((float) Strength / StrengthValues[Statuses.FORTIFIED].Min, 0f, 1f); }
		}

		public Statuses Status {
			get {
				// The bands are contiguous from Int32.MinValue to Int32.MaxValue, and the first
				// band containing Strength wins.
				foreach (KeyValuePair<Statuses, MinMaxInt> v in StrengthValues) {
					if (v.Value.IsValueInRange(Strength))
						return v.Key;
				}

				throw new Exception("Couldn't find strength flag for value: " + Strength);
			}
		}

		private static readonly Dictionary<Statuses, MinMaxInt> StrengthValues = new Dictionary<Statuses, MinMaxInt> {
			 {Statuses.DESTROYED, new MinMaxInt(Int32.MinValue, -1)},
			 {Statuses.NORMAL, new MinMaxInt(0, 24)},
			 {Statuses.SECURED, new MinMaxInt(25, 49)},
			 {Statuses.FORTIFIED, new MinMaxInt(50, 75)},
			 {Statuses.UNBREAKABLE, new MinMaxInt(76, Int32.MaxValue)}
		};

		public virtual bool CanBarricade {
			get { return false; }
		}

		/// <summary>
		/// Declaration order matters: AdjustStrength compares statuses with &gt;.
		/// </summary>
		public enum Statuses {
			DESTROYED,
			NORMAL,
			SECURED,
			FORTIFIED,
			UNBREAKABLE
		}

		protected Entrance(EntranceData entrances, Vector3 p1, Vector3 p2) {
			Entrances = entrances;
			Position1 = p1;
			Position2 = p2;
		}

	    public override string ToString() {
	        return "Entrance [" + Status + " - " + Strength + "] between " + RoomA.Template.Name + " " + Position1 + " and " + RoomB.Template.Name + " " + Position2;
	    }

		/// <summary>
		/// Adjusts the entrance strength. As ints to allow better control. Set maxStatus to prevent it from going above a certain point.
		/// </summary>
		public void AdjustStrength(float adjustment, Statuses maxStatus = Statuses.FORTIFIED) {
			if (adjustment < -1f || adjustment > 1f) {
				throw new Exception("Can only adjust strength between -1f and 1f, supplied adjustment is " + adjustment);
			}

			// Adds floor(adjustment*100) and keeps the result within 0..100. For example, strength
			// 40 plus 0.25 gives 65 (FORTIFIED); with maxStatus SECURED it then drops to 49.
			// Strength 30 minus 0.5 gives 0, so this path never reaches DESTROYED.
			Strength = (int)Math.Max(0L, Math.Min(100L, (long)Strength + (long)Math.Floor(adjustment * 100)));
            Strength = Mathf.Clamp(Strength, 0, 100);
		    if (Status > maxStatus) {
		        SetToStrength(maxStatus);
		    }
		}

		public void SetToStrength(Statuses status) {
			// Uses the band's upper bound, so DESTROYED sets -1 and UNBREAKABLE sets
			// Int32.MaxValue.
			Strength = StrengthValues[status].Max;
		}

        public void SetToStrength(int strength) {
            Strength = strength;
        }

		public bool IsBetweenRoom(Partition room) {
            return RoomA == room || RoomB == room;
		}
	}
}
