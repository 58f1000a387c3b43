/*
 * A trap on a non-building location that also records which location created it. Its constructor
 * rejects buildings and then registers the trap as that location's field trap.
 */
namespace Assets.Scripts.WorldData.Orders
{
    using System;

    using Assets.Scripts.WorldData.Places;
    using Assets.Scripts.WorldData.Templates.Artifacts;

    public class FieldTrap : Trap
    {
        public Location Location { get; private set; }

        public Location CreatedByLocation { get; private set; }

        public FieldTrap(Location location, Location createdByLocation, TrapOptions trapOption, ArtifactQualityLevel.Flags quality) : base(trapOption, quality)
        {
            // This check throws before any assignment, so a rejected trap leaves the location's
            // Traps untouched.
            if (location.Category == Places.Location.Categories.BUILDING)
            {
                throw new Exception("Can't place field trap on a building");
            }

            this.Location = location;
            this.Location.Traps.FieldTrap = this;

            this.CreatedByLocation = createdByLocation;
        }
    }
}
