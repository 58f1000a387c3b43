/*
 * A trap tied to an entrance; its constructor assigns itself to that entrance's Trap property.
 */
namespace Assets.Scripts.WorldData.Orders
{
    using Assets.Scripts.WorldData.Places;
    using Assets.Scripts.WorldData.Templates.Artifacts;

    public class EntranceTrap : Trap
    {
        public EntranceTrap(Entrance entrance, TrapOptions trapOption, ArtifactQualityLevel.Flags quality) : base(trapOption, quality)
        {
            entrance.Trap = this;
        }
    }
}
