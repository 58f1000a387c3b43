/*
 * Roamer that needs a town power grid and is drawn to powered grid action nodes or to open ground
 * beside living agents.
 */
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Core;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class PowerCreatureRoamer : CreatureRoamer
    {
        public PowerCreatureRoamer(Location startLoc, System.DateTime? creationTime = null) : base(startLoc, creationTime)
        {
            // Construction fails outright on a town without a grid, so this check must pass before
            // any later grid lookups.
            if (!startLoc.Town.TownMap.PowerGrid.HasGrid) throw new System.Exception("Can't create a power creature roamer - no power grid");
            Category = Categories.POWER_ZOMBIE;
        }

        public override Location SelectDestination(System.Collections.Generic.IEnumerable<Location> candidateLocations)
        {
            // Keeps only candidates that are on the grid, powered and listed among the grid's
            // action nodes; the filter runs lazily when the random pick enumerates it.
            var poweredActionNodes = candidateLocations.Where(c => c.Power.IsOnGrid && c.Power.IsPowered && Loc.Town.TownMap.PowerGrid.ActionNodes.Contains(c));
            var tryPoweredActionNode = NumericUtilities.Random(poweredActionNodes);
            // A powered action node is used only when Coin.Toss() is true and a node was picked;
            // otherwise the fallback below decides.
            if (Coin.Toss() && tryPoweredActionNode != null) return tryPoweredActionNode;
            // Fields and roads that border any location with living agents sort first, because
            // true ranks above false in a descending sort; the stable sort keeps candidate order
            // within each group, and First throws if no field or road is offered.
            return candidateLocations.Where(candidate => candidate.Category == Location.Categories.FIELD || candidate.Category == Location.Categories.ROAD)
                .Select(candidate => new
                {
                    candidate,
                    nearPopulated = candidate.Borders.BorderLocations.Values.Any(b => b.Agents.AgentsHere.Living().Any())
                }).OrderByDescending(a => a.nearPopulated).Select(a => a.candidate).First();
        }
    }
}
