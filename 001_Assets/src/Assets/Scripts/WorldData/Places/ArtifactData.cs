using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// The artifacts of a place. Artifacts lie in partitions; a location, sector or domain holds
    /// the artifacts of all the places under it.
    /// </summary>
    public class ArtifactData
    {
        private readonly PlaceData _place;
        private readonly HashSet<ArtifactWorldData> _placedHere = new HashSet<ArtifactWorldData>();

        public ArtifactData(PlaceData place)
        {
            _place = place;
        }

        /// <summary>
        /// A new set on each read, holding the artifacts of this place and of every place under it.
        /// </summary>
        public HashSet<ArtifactWorldData> ArtifactsHere
        {
            get
            {
                var all = _placedHere.ToHashSet();
                foreach (var child in _place.Hierarchy.Children)
                {
                    all.UnionWith(child.Artifacts.ArtifactsHere);
                }
                return all;
            }
        }

        /// <summary>
        /// Visible artifacts here grouped by primary category, for the categories traders deal in.
        /// </summary>
        public Dictionary<ArtifactCategory.Flags, List<ArtifactWorldData>> Tradeable
        {
            get
            {
                return ArtifactsHere
                    .Where(a => a.Concealment.Flag == ConcealmentState.Flags.VISIBLE && a.Template.Category.IsTradeable)
                    .GroupBy(a => a.Template.PrimaryCategory)
                    .ToDictionary(g => g.Key, g => g.ToList());
            }
        }

        public List<ArtifactWorldData> GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags category, bool visibleOnly = false)
        {
            return ArtifactsHere
                .Where(a => a.Template.PrimaryCategory == category)
                .Where(a => !visibleOnly || a.Concealment.Flag == ConcealmentState.Flags.VISIBLE)
                .ToList();
        }

        /// <summary>
        /// Artifacts that belong to the category as their primary one or through one of their
        /// components.
        /// </summary>
        public List<ArtifactWorldData> ArtifactsOfCategory(ArtifactCategory.Flags category)
        {
            return ArtifactsHere.Where(a => a.Template.PrimaryCategory == category || a.Template.AllCategories.Contains(category)).ToList();
        }

        public List<ArtifactWorldData> ArtifactsWithProperty(ComponentTemplate.Flags property)
        {
            return ArtifactsHere.Where(a => a.HasProperty(property)).ToList();
        }

        /// <summary>
        /// Places an artifact that isn't in the world yet. Given a place above a partition, it goes
        /// into a random room of it (a random partition when it has no room).
        /// </summary>
        public static void AddNewArtifact(ArtifactWorldData artifact, PlaceData place, bool attemptMerge = false)
        {
            var partition = ChoosePartition(place);
            artifact.CurrentPartition = partition;
            partition.Artifacts._placedHere.Add(artifact);

            if (attemptMerge)
            {
                TryMergeAll(partition, artifact.Concealment.Flag);
            }
        }

        /// <summary>
        /// Creates count artifacts of the template at the place, with the given concealment when
        /// one is given, and returns them (a merged stack counts as one).
        /// </summary>
        public static List<ArtifactWorldData> CreateAndAddNewArtifact(ArtifactTemplate template, int count, PlaceData place, ConcealmentState.Flags? concealment = null)
        {
            var partition = ChoosePartition(place);
            var created = new List<ArtifactWorldData>();
            for (var i = 0; i < count; i++)
            {
                var artifact = new ArtifactWorldData(template);
                if (concealment != null)
                {
                    artifact.ChangeConcealment(concealment.Value);
                }
                AddNewArtifact(artifact, partition);
                created.Add(artifact);
            }

            foreach (var flag in created.Select(a => a.Concealment.Flag).Distinct().ToList())
            {
                TryMergeAll(partition, flag);
            }
            return created.Where(a => !a.IsDestroyed).ToList();
        }

        /// <summary>
        /// Takes the artifact out of the world; it no longer lies in any partition.
        /// </summary>
        public static void DestroyArtifact(ArtifactWorldData artifact)
        {
            if (artifact.CurrentPartition != null)
            {
                artifact.CurrentPartition.Artifacts._placedHere.Remove(artifact);
            }
            artifact.CurrentPartition = null;
        }

        public static void MoveArtifact(ArtifactWorldData artifact, Partition from, Partition to, bool attemptMerge, ConcealmentState.Flags concealment)
        {
            if (from != null)
            {
                from.Artifacts._placedHere.Remove(artifact);
            }
            artifact.ChangeConcealment(concealment);
            AddNewArtifact(artifact, to, attemptMerge);
        }

        /// <summary>
        /// Joins stackable artifacts of one template lying in the partition with the given
        /// concealment into a single stack; the emptied ones are destroyed. Modified artifacts
        /// stay apart. True when anything was merged.
        /// </summary>
        public static bool TryMergeAll(Partition partition, ConcealmentState.Flags concealment = ConcealmentState.Flags.VISIBLE)
        {
            var merged = false;
            var stacks = partition.Artifacts._placedHere
                .Where(a => !a.IsModified && a.Concealment.Flag == concealment && a.HasProperty(ComponentTemplate.Flags.ACCUMULATION))
                .GroupBy(a => a.Template)
                .Where(g => g.Count() > 1)
                .ToList();

            foreach (var stack in stacks)
            {
                var keep = stack.First();
                foreach (var other in stack.Skip(1).ToList())
                {
                    keep.AdjustPropertyValue(ComponentTemplate.Flags.ACCUMULATION, other.Accumulation);
                    other.Destroy();
                    merged = true;
                }
            }
            return merged;
        }

        private static Partition ChoosePartition(PlaceData place)
        {
            var partition = place as Partition;
            if (partition != null) return partition;

            var location = place as Location;
            if (location != null)
            {
                return location.GetRandomIndoorRoom() ?? location.Hierarchy.Children.Cast<Partition>().Random();
            }
            return ChoosePartition(place.Hierarchy.Children.Random());
        }
    }
}
