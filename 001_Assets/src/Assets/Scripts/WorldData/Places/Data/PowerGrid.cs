/*
 * Power grid for a sector, built on UtilityGrid.
 */
namespace Assets.Scripts.WorldData.Places.Data
{
    public class PowerGrid : UtilityGrid
    {
        public PowerGrid(Sector sector) : base(sector)
        {
            _sector = sector;
        }
    }
}
