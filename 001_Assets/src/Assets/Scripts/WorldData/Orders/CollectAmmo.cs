/*
 * Models an order that empties ammunition from a generator at a location and records what was
 * taken in the diary. IsAvailable allows it only when the location's ammo reloader holds
 * ammunition. Execute saves the first ammunition-holding generator's contents as text, then
 * unloads it. Report uses that saved text, so Execute must run before Report. ResetOrEnd clears
 * the assignees and the saved text.
 */
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.WorldData.Orders
{
    public class CollectAmmo : Order
    {
        /// <summary>
        /// Text of the ammunition counts taken in Execute and read by Report; null before Execute
        /// and after ResetOrEnd.
        /// </summary>
        private string _preCollected;

        public CollectAmmo(OrderTemplate template, Location loc)
            : base(template, loc)
        {
        }

        /// <summary>
        /// Null when the location summary reports no ammo reloader, otherwise the summary's special
        /// structure.
        /// </summary>
        public ArtifactWorldData AmmoReloaderHere =>
            Location.Summary.HasAmmoReloader
                ? Location.Summary.SpecialStructure
                : null;

        public override bool IsAvailable()
        {
            if (!base.IsAvailable()) return false;
            if (AmmoReloaderHere == null)
            {
                WhyUnavailable = "No ammo reloader here";
                return false;
            }

            // A reloader that exists but holds no ammunition still makes the order unavailable.
            if (AmmoReloaderHere.ContainedArtifacts(ArtifactCategory.Flags.AMMUNITION).Count <= 0)
            {
                WhyUnavailable = "Not enough resources available to collect";
                return false;
            }

            return true;
        }

        public override void Execute()
        {
            // First throws if no generator here has an ammunition container.
            var gen =
                Location.Generators
                    .GeneratorsHere
                    .First(g => g.Template.Containers.ContainsKey(ArtifactCategory.Flags.AMMUNITION));
            // Captured before UnloadContainer, because unloading empties the contents this text
            // lists.
            _preCollected =
                gen.ContainedArtifacts(ArtifactCategory.Flags.AMMUNITION)
                    .GroupsAndCountsAsString();

            gen.UnloadContainer();
        }

        public override void Report()
        {
            // With nobody assigned, no diary entry is written, but the order still resets.
            if (!Assigned.Any())
            {
                ResetOrEnd();
                return;
            }

            var result = new StringBuilder();
            result.AppendLine(Assigned.FirstNames() + " collected " + _preCollected + ". ");
            var entry = new CollectEntry(Location, result.ToString());
            SendEntryToDiary(entry);

            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            RemoveAll();
            _preCollected = null;
        }

        public override string GetOptionSummary()
        {
            // Pools ammunition from every generator with an ammunition container, while Execute
            // unloads only the first, which is why the preview says "up to".
            var resources =
                Location.Generators
                    .GeneratorsHere
                    .Where(g => g.Template.Containers.ContainsKey(ArtifactCategory.Flags.AMMUNITION))
                    .SelectMany(
                        gen => gen.ContainedArtifacts(ArtifactCategory.Flags.AMMUNITION),
                        (gen, resource) => resource)
                    .GroupsAndCountsAsString();

            return Assigned.FirstNames() + " will collect up to " + resources + ". ";
        }
    }
}
