/*
 * Runs a collection order that unloads ingredients from a location's generators and reports what
 * was gathered. IsAvailable requires a greenhouse that holds at least one ingredient. Execute does
 * not look at that greenhouse: it unloads every generator whose template has an ingredient
 * container and adds the results to _collected. Report writes a diary entry from _collected, then
 * ResetOrEnd unassigns everyone and empties the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.WorldData.Orders
{
    public class CollectIngredients : Order
    {
        public CollectIngredients(OrderTemplate template, Location loc) : base(template, loc) { }

        /// <summary>
        /// This is null unless the location summary reports a greenhouse. Otherwise it returns the
        /// summary's special structure.
        /// </summary>
        public ArtifactWorldData GreenhouseHere
        {
            get
            {
                if (!Location.Summary.HasGreenhouse)
                {
                    return null;
                }

                return Location.Summary.SpecialStructure;
            }
        }

        public override bool IsAvailable()
        {
            if (!base.IsAvailable())
            {
                return false;
            }

            if (GreenhouseHere == null)
            {
                WhyUnavailable = "No greenhouse here";
                return false;
            }

            if (GreenhouseHere.ContainedArtifacts(ArtifactCategory.Flags.INGREDIENT).Count <= 0)
            {
                WhyUnavailable = "Not enough resources available to collect";
                return false;
            }

            return true;
        }

        public override void Execute()
        {
            // The ToList takes a snapshot of the matching generators before any container is
            // unloaded.
            foreach (var collection in Location.Generators.GeneratorsHere.Where(g => g.Template.Containers.ContainsKey(ArtifactCategory.Flags.INGREDIENT)).ToList())
            {
                _collected.AddRange(collection.UnloadContainer());
            }
        }

        /// <summary>
        /// Collects items across Execute calls until ResetOrEnd clears it.
        /// </summary>
        private readonly List<ArtifactWorldData> _collected = new List<ArtifactWorldData>();

        public override void Report()
        {
            // With no one assigned, the order resets without writing a diary entry.
            if (!Assigned.Any())
            {
                ResetOrEnd();
                return;
            }

            var report = new StringBuilder();
            report.AppendLine(Assigned.FirstNames() + " collected " + _collected.GroupsAndCountsAsString() + ". ");
            var entry = new CollectEntry(Location, report.ToString(), null, null);
            SendEntryToDiary(entry);
            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            RemoveAll();
            _collected.Clear();
        }

        public override string GetOptionSummary()
        {
            // The summary lists the ingredients now in the ingredient-holding generators, grouped
            // and counted. Those are the most that Execute can unload.
            var summary = Location.Generators.GeneratorsHere.Where(g => g.Template.Containers.ContainsKey(ArtifactCategory.Flags.INGREDIENT)).SelectMany(gen => gen.ContainedArtifacts(ArtifactCategory.Flags.INGREDIENT), (gen, resource) => resource).GroupsAndCountsAsString();
            return Assigned.FirstNames() + " will try to collect up to " + summary + ". ";
        }
    }
}
