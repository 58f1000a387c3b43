using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// What the town map tells of a location at a glance: how secure and how searched it is, its
    /// waste, its supplies, and the structures and improvements it holds. What the survivors don't
    /// know yet stays hidden: the floor plan until they have been there, the supplies until they
    /// have breached it.
    /// </summary>
    public class LocationSummary
    {
        public readonly Location Location;

        public LocationSummary(Location location)
        {
            Location = location;
        }

        public bool ShowFloorplan { get { return Location.VisitState != Location.VisitStates.UNVISITED; } }
        public bool ShowStructuresAndImprovements { get { return Location.VisitState != Location.VisitStates.UNVISITED; } }
        public bool ShowStatusAndSupplies { get { return Location.VisitState == Location.VisitStates.BREACHED; } }

        /// <summary>
        /// The generator of the location (a greenhouse, an ammo reloader, medical equipment), or
        /// null.
        /// </summary>
        public ArtifactWorldData SpecialStructure
        {
            get { return Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.GENERATOR).FirstOrDefault(); }
        }

        public bool HasGreenhouse { get { return SpecialStructureHolds(ArtifactCategory.Flags.INGREDIENT); } }
        public bool HasAmmoReloader { get { return SpecialStructureHolds(ArtifactCategory.Flags.AMMUNITION); } }
        public bool HasMedicalEquipment { get { return SpecialStructureHolds(ArtifactCategory.Flags.MEDICAL); } }

        public bool HasSpotlight { get { return HasDefense(ComponentTemplate.Flags.SURVIVOR_ATTRACTION); } }
        public bool HasSniperNest { get { return HasDefense(ComponentTemplate.Flags.SNIPE_ASSIST); } }
        public bool HasWatchTower { get { return HasDefense(ComponentTemplate.Flags.SPOT_ASSIST); } }
        public bool HasFence { get { return HasDefense(ComponentTemplate.Flags.ZOMBIE_GRIPPING); } }

        private bool SpecialStructureHolds(ArtifactCategory.Flags category)
        {
            var structure = SpecialStructure;
            return structure != null && structure.Template.Containers.ContainsKey(category);
        }

        private bool HasDefense(ComponentTemplate.Flags property)
        {
            return Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.DEFENSE).Any(a => a.HasProperty(property));
        }

        /// <summary>
        /// The artifacts here by primary category, only the visible ones when asked.
        /// </summary>
        public Dictionary<ArtifactCategory.Flags, List<ArtifactWorldData>> GetItems(bool visibleOnly = false)
        {
            return Location.Artifacts.ArtifactsHere
                .Where(a => !visibleOnly || a.Concealment.Flag == ConcealmentState.Flags.VISIBLE)
                .GroupBy(a => a.Template.PrimaryCategory)
                .ToDictionary(g => g.Key, g => g.ToList());
        }

        /// <summary>
        /// As secure as the weakest outer entrance.
        /// </summary>
        public Entrance.Statuses GetSecurityLevel()
        {
            var outer = Location.EntranceInfo.OuterEntrances;
            return outer.Any() ? outer.Min(e => e.Status) : Entrance.Statuses.NORMAL;
        }

        /// <summary>
        /// How far the outer entrances are barricaded towards fortified, on average (0 to 1).
        /// </summary>
        public float GetFortificationPercent()
        {
            var outer = Location.EntranceInfo.OuterEntrances;
            return outer.Any() ? outer.Average(e => e.StrengthPercentOfFortify) : 0f;
        }

        /// <summary>
        /// The share of the artifacts here that have been found (0 to 1); 1 when there are none.
        /// </summary>
        public float GetSearchPercent()
        {
            var artifacts = Location.Artifacts.ArtifactsHere;
            if (!artifacts.Any()) return 1f;
            return artifacts.Count(a => a.Concealment.Flag == ConcealmentState.Flags.VISIBLE) / (float)artifacts.Count;
        }

        public float GetSpoilageToPercent() { return (int)Location.Waste.SpoilageLevel / (float)WasteData.SpoilageLevels.NOXIOUS; }
        public float GetCorpsesToPercent() { return (int)Location.Waste.CorpseLevel / (float)WasteData.CorpseLevels.PILED_UP; }
        public float GetJunkToPercent() { return (int)Location.Waste.JunkLevel / (float)WasteData.JunkLevels.BURIED; }
    }
}
