/*
 * A field-bound roamer that refuses to start inside a building, routes itself over the town map
 * and, when choosing where to go next, only considers field locations and leans towards distant
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data
{
	public class FieldRoamer : Roamer
	{
		/// <summary>
		/// A zombie that moves through fields
		/// </summary>
		/// <param name="startLoc"></param>
		public FieldRoamer(Location startLoc, DateTime? creationTime = null)
			: base(startLoc, creationTime)
		{
			// Only the building category is rejected, so any other category is accepted as a
			// start.
			if (startLoc.Category == Location.Categories.BUILDING)
				throw new Exception("Field roamers must start in a field - " + startLoc.NameAndCoord + " is not acceptable");

			Category = Categories.HIDDEN;
		}


		#region IRoamer

		public override void SetRoute(Location destination)
		{
			Route = Loc.Town.TownMap.GetRoute(Loc, destination);

			if (!Route.Any())
				throw new Exception("Couldn't find route from " + Loc.NameAndCoord + " to " + destination.NameAndCoord);

			// When the route includes the current location as its first step, that step is dropped
			// so the route holds only locations still ahead.
			if (Route.First() == Loc)
				Route.RemoveAt(0);
		}

		public override Location SelectDestination(IEnumerable<Location> candidateLocations)
		{
			// Each field's distance is scaled by a random factor from Rng.Range(0.25f, 1f) and the
			// largest score wins. A field 10 away scored 0.3 (3) loses to one 6 away scored 0.9
			// (5.4). First throws when no candidate is a field.
			return (
				from location in candidateLocations
				where location.Category == Location.Categories.FIELD
				select new { candidate = location, dist = Rng.Range(0.25f, 1f) * location.Spatial.DistanceTo(Loc.Spatial) }
				).OrderByDescending(a => a.dist).Select(a => a.candidate).First();
		}

		#endregion
	}
}
